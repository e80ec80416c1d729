/*
 * Draws a sky dome and a textured moon quad around the camera, using one effect that holds two
 * techniques. The constructor loads the dome model, the effect, its parameter handles and all sky
 * textures, then selects the sunny set. Initialize stores the sun object and picks the clouds map
 * from the scene weather. It must run before Update or Synchronize, which both read that sun. Each
 * frame, Update advances time and the sun, Synchronize copies the sun's Theta and Phi, and Draw
 * renders the dome and then the moon from those angles and the sun's current direction. The sunny
 * flag chooses the day, sunset and night textures and also decides whether stars and moon appear
 * at all.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Game.SceneManagement;
using Game.SceneManagement.Objects;
using Microsoft.Xna.Framework;
using Solletix.AI.Steering;

namespace Game.VideoManagement
{
    public class SkyDomeParameters
    {
    }

    public class SkyDomeRenderer
    {
        Game.SceneManagement.Model domeModel = null;
        Texture2D starsTexture = null;
        Texture2D cloudsTexture = null;
        Effect effect = null;
        EffectTechnique SkyTechnique = null;
        EffectTechnique MoonTechnique = null;
        EffectParameter ParametersCloudsOffset = null;
        EffectParameter ParametersWorld = null;
        EffectParameter ParametersViewProj = null;
        EffectParameter ParametersViewerPosition = null;
        EffectParameter ParametersSkyMap = null;
        EffectParameter ParametersSunsetMap = null;
        EffectParameter ParametersLightDirection = null;
        EffectParameter ParametersLightHorizontalDirection = null;
        EffectParameter ParametersSunsetIntensity = null;
        EffectParameter ParametersLightColor = null;
        EffectParameter ParametersLightColorAmbient = null;
        EffectParameter ParametersFogColor = null;
        EffectParameter ParametersfDensity = null;
        EffectParameter ParametersSunLightness = null;
        EffectParameter ParameterssunRadiusAttenuation = null;
        EffectParameter ParameterslargeSunLightness = null;
        EffectParameter ParameterslargeSunRadiusAttenuation = null;
        EffectParameter ParametersdayToSunsetSharpness = null;
        EffectParameter ParametershazeTopAltitude = null;
        EffectParameter ParametersStarsTexture = null;
        EffectParameter ParametersMoonTexture = null;
        EffectParameter ParametersCloudsMap = null;
        EffectParameter ParametersStarIntensity = null;
        EffectParameter ParametersMoonIntensity = null;
        private float time;
        /// <summary>
        /// Copies of the sun angles taken in Synchronize; the star and moon tests and the moon's
        /// orientation read these rather than the sun itself.
        /// </summary>
        private float Theta;
        private float Phi;
        private bool sunny;

        public Texture2D moonTexture = null;
        public Texture2D blackTexture = null;
        public Texture2D whiteTexture = null;
        private VertexDeclaration moonVertexDecl = null;
        /// <summary>
        /// Active sky textures, pointing at either the sunny or the cloudy set depending on the
        /// last SetSunnyWeather call.
        /// </summary>
        public Texture2D day = null;
        public Texture2D sunset = null;
        public Texture2D night = null;
        public Texture2D sunny_day = null;
        public Texture2D sunny_sunset = null;
        public Texture2D sunny_night = null;
        public Texture2D cloudy_day = null;
        public Texture2D cloudy_sunset = null;
        public Texture2D cloudy_night = null;

        /// <summary>
        /// Clouds texture offset, grown by UpdateClouds and passed to the dome effect on every
        /// draw; it is never wrapped back.
        /// </summary>
        public float CloudsOffset = 0.0f;
        private VertexPositionTexture[] quadVerts = null;
        private Int16[] quadIb = null; // Index buffer

        private SunObject sun = null;

        public SkyDomeRenderer()
        {
            domeModel = Globals.contentManager.Load<Game.SceneManagement.Model>("models/sky_skydome");
            effect = Globals.contentManager.Load<Effect>("Effects/Sky");
            
            // Techniques and parameters are looked up by name once here, and every draw reuses the
            // handles.
            SkyTechnique = effect.Techniques["SkyDome"];

            ParametersCloudsOffset = effect.Parameters["CloudsOffset"];
            ParametersWorld = effect.Parameters["World"];
            ParametersViewProj = effect.Parameters["ViewProj"];
            ParametersViewerPosition = effect.Parameters["ViewerPosition"];
            ParametersSkyMap = effect.Parameters["SkyMap"];
            ParametersSunsetMap = effect.Parameters["SunsetMap"];
            ParametersLightDirection = effect.Parameters["LightDirection"];
            ParametersLightHorizontalDirection = effect.Parameters["g_vLightHorizontalDirection"];
            ParametersSunsetIntensity = effect.Parameters["g_fSunsetIntensity"];
            ParametersLightColor = effect.Parameters["LightColor"];
            ParametersLightColorAmbient = effect.Parameters["LightColorAmbient"];
            ParametersFogColor = effect.Parameters["FogColor"];
            ParametersfDensity = effect.Parameters["fDensity"];
            ParametersSunLightness = effect.Parameters["SunLightness"];
            ParameterssunRadiusAttenuation = effect.Parameters["sunRadiusAttenuation"];
            ParameterslargeSunLightness = effect.Parameters["largeSunLightness"];
            ParameterslargeSunRadiusAttenuation = effect.Parameters["largeSunRadiusAttenuation"];
            ParametersdayToSunsetSharpness = effect.Parameters["dayToSunsetSharpness"];
            ParametershazeTopAltitude = effect.Parameters["hazeTopAltitude"];
            ParametersStarsTexture = effect.Parameters["StarsTexture"];
            ParametersCloudsMap = effect.Parameters["CloudsMap"];
            ParametersStarIntensity = effect.Parameters["starIntensity"];

            MoonTechnique = effect.Techniques["Moon"];
            ParametersMoonTexture = effect.Parameters["MoonTexture"];
            ParametersMoonIntensity = effect.Parameters["alphaMultiplier"];

            InitializeMoon();

            blackTexture = Globals.contentManager.Load<Texture2D>("textures/black");
            whiteTexture = Globals.contentManager.Load<Texture2D>("textures/white");

            sunny_day = Globals.contentManager.Load<Texture2D>("textures/sky_sunny_Day");
            sunny_sunset = Globals.contentManager.Load<Texture2D>("textures/sky_sunny_sunset");
            sunny_night = Globals.contentManager.Load<Texture2D>("textures/sky_sunny_night");

            cloudy_day = Globals.contentManager.Load<Texture2D>("textures/sky_cloudy_day");
            cloudy_sunset = Globals.contentManager.Load<Texture2D>("textures/sky_cloudy_sunset");
            cloudy_night = Globals.contentManager.Load<Texture2D>("textures/sky_cloudy_night");

            starsTexture = Globals.contentManager.Load<Texture2D>("textures/sky_stars");
            cloudsTexture = Globals.contentManager.Load<Texture2D>("textures/sky_cloudsocclusion");

            // Must follow the texture loads above, because it copies those references into day,
            // sunset and night.
            SetSunnyWeather(true);
        }

        private void InitializeMoon()
        {
            moonTexture = Globals.contentManager.Load<Texture2D>("textures/sky_moon");

            moonVertexDecl = new VertexDeclaration(Globals.graphicsDevice, VertexPositionTexture.VertexElements);

            // Quad spanning -1 to 1 in the XY plane, with the top vertices at texture V 0 and the
            // bottom ones at V 1.
            quadVerts = new VertexPositionTexture[]
            {
               new VertexPositionTexture( new Vector3( 1, -1, 0f), new Vector2(1, 1)) ,
               new VertexPositionTexture( new Vector3(-1, -1, 0f), new Vector2(0, 1)) ,
               new VertexPositionTexture( new Vector3(-1,  1, 0f), new Vector2(0, 0)) ,
               new VertexPositionTexture( new Vector3( 1,  1, 0f), new Vector2(1, 0)) ,
            };
            
            // Two triangles, 0-1-2 and 2-3-0, share the diagonal from vertex 0 to vertex 2 and
            // together cover the quad.
            quadIb = new Int16[] { 0, 1, 2, 2, 3, 0 }; // Index buffer
        }

        /// <summary>
        /// Only swaps the texture set and the sunny flag; when false, the flag also turns stars and
        /// moon off entirely in DrawSky and DrawMoon.
        /// </summary>
        public void SetSunnyWeather(bool i_sunny)
        {
            sunny = i_sunny;

            if (i_sunny)
            {
                day = sunny_day;
                sunset = sunny_sunset;
                night = sunny_night;
            }
            else
            {
                day = cloudy_day;
                sunset = cloudy_sunset;
                night = cloudy_night;
            }
        }

        public void Initialize(SceneWeather weather, SunObject i_sun)
        {
            sun = i_sun;

            //setear las texturas de acuerdo al clima            
            if (weather == SceneWeather.Sunny)
            {
                // Sunny weather uses the white texture as clouds map, while Cloudy, Foggy, Rainy
                // and Snowy use the cloud occlusion texture; any other value falls back to white.
                ParametersCloudsMap.SetValue(whiteTexture);
            }
            else if (weather == SceneWeather.Cloudy)
            {
                ParametersCloudsMap.SetValue(cloudsTexture);
            }
            else if (weather == SceneWeather.Foggy)
            {
                ParametersCloudsMap.SetValue(cloudsTexture);
            }
            else if (weather == SceneWeather.Rainy)
            {
                ParametersCloudsMap.SetValue(cloudsTexture);
            }
            else if (weather == SceneWeather.Snowy)
            {
                ParametersCloudsMap.SetValue(cloudsTexture);
            }
            else
            {
                //fallback
                ParametersCloudsMap.SetValue(whiteTexture);
            }

        }

        public void  Update(float i_elapsedTime)
        {
            time += i_elapsedTime;

            // Needs the sun set by Initialize; before that, sun is still null.
            sun.Update(i_elapsedTime);
        }

        public void UpdateClouds(float i_elapsedTime)
        {
            // Advances by 0.03 per unit of elapsed time, so an elapsed time of 2 moves the clouds
            // by 0.06.
            CloudsOffset += 0.03f * i_elapsedTime;
        }

        public void Synchronize()
        {
            // Snapshots the angles so that both draw steps of a frame use the same values.
            Theta = sun.Theta;
            Phi = sun.Phi;
        }

        public void Draw(CameraObject i_camera, SunObject i_sun)
        {
            // Sky first, moon second: the moon is alpha-blended over the dome, which draws without
            // depth writes.
            DrawSky(i_camera, i_sun);
            DrawMoon(i_camera, i_sun);
        }

        private void DrawSky(CameraObject i_camera, SunObject i_sun)
        {
            //Staring Intensity:
            float StarIntensity = 0.0f;
            // Stars show only in sunny weather while Theta is below a quarter pi or above seven
            // quarter pi. Within that window the intensity is the cosine of twice Theta: Theta 0
            // gives 1, both bounds give 0, and Theta at 7.5 quarter pi gives about 0.707.
            if (sunny && (Theta < MathUtils.QuarterPi || Theta > 7.0f * MathUtils.QuarterPi))
                StarIntensity = MathUtils.Cos(2 * Theta);
            else
                StarIntensity = 0.0f;


            // Depth writes are off so the dome around the viewer never hides geometry drawn later,
            // and they are switched back on after the loop. Alpha testing is turned off here and
            // not restored.
            Globals.graphicsDevice.RenderState.DepthBufferWriteEnable = false;
            Globals.graphicsDevice.RenderState.AlphaTestEnable = false;
            effect.CurrentTechnique = SkyTechnique;

            //-----------------------------------------------------------------
            // Draw the Dome Model
            //-----------------------------------------------------------------

            foreach (Game.SceneManagement.Model.Mesh sky in domeModel.meshes)
            {
                //---------------------------------------------------------
                // Perform Common Setup Here
                //---------------------------------------------------------
                ParametersCloudsOffset.SetValue(CloudsOffset);
                // Parameters are set inside the loop before Begin, so they are in place for each
                // mesh's pass.
                ParametersViewProj.SetValue(i_camera.renderData.viewProjectionMatrix);
                ParametersViewerPosition.SetValue(i_camera.renderData.worldMatrix.Translation);
                // A sun direction pointing downward (negative Y) selects the day map, otherwise
                // the night map. The light direction passed on is the reverse of the sun's
                // direction.
                ParametersSkyMap.SetValue((i_sun.renderData.Direction.Y < 0 ? day : night));
                ParametersSunsetMap.SetValue(sunset);
                ParametersLightDirection.SetValue(-i_sun.renderData.Direction);
                // The horizontal light direction drops the Y part and normalizes the rest, and
                // sunset intensity is the absolute vertical part; a direction of (0.6, -0.8, 0)
                // gives horizontal (-1, 0, 0) and intensity 0.8.
                ParametersLightHorizontalDirection.SetValue(Vector3.Normalize(new Vector3(-i_sun.renderData.Direction.X, 0, -i_sun.renderData.Direction.Z)));
                ParametersSunsetIntensity.SetValue(Math.Abs(i_sun.renderData.Direction.Y));
                
                ParametersSunLightness.SetValue(i_sun.SunLightness);
                ParameterssunRadiusAttenuation.SetValue(i_sun.SunRadiusAttenuation);
                ParameterslargeSunLightness.SetValue(i_sun.LargeSunLightness);
                ParameterslargeSunRadiusAttenuation.SetValue(i_sun.LargeSunRadiusAttenuation);

                ParametersStarsTexture.SetValue(starsTexture);
                ParametersStarIntensity.SetValue(StarIntensity);

                // Only the first pass of the SkyDome technique runs, and Begin and End wrap each
                // mesh separately.
                effect.Begin();
                effect.CurrentTechnique.Passes[0].Begin();

                // Binds this mesh's own buffers, and the draw covers its vertex and index ranges
                // inside them. IndexCount divided by three gives the triangle count, so 300
                // indices draw 100 triangles.
                Globals.graphicsDevice.VertexDeclaration = sky.buffer.VertexDeclaration;
                Globals.graphicsDevice.Vertices[0].SetSource(sky.buffer.VertexBuffer, 0, sky.buffer.VertexStride);
                Globals.graphicsDevice.Indices = sky.buffer.IndexBuffer;

                Globals.graphicsDevice.DrawIndexedPrimitives(
                    PrimitiveType.TriangleList,
                    0,
                    sky.FirstVertex,
                    sky.VertexCount,
                    sky.FirstIndex,
                    sky.IndexCount / 3);

                effect.CurrentTechnique.Passes[0].End();
                effect.End();
            }
            Globals.graphicsDevice.RenderState.DepthBufferWriteEnable = true;
        }
        private void DrawMoon(CameraObject i_camera, SunObject i_sun)
        {
            float MoonIntensity = 1.0f;
            // The moon shows only in sunny weather and when Theta lies outside the range between
            // the two literal bounds. Its alpha multiplier is the square of the sun direction's Y,
            // so Y of -0.5 gives 0.25 and the value is never negative.
            if (sunny && (Theta < 1.5707963267948966 || Theta > 4.71238898038469))
                MoonIntensity = (i_sun.renderData.Direction.Y) * (i_sun.renderData.Direction.Y);
            else
                MoonIntensity = 0.0f;


            Globals.graphicsDevice.RenderState.AlphaBlendEnable = true;
            // XNA applies these matrices left to right to row vectors. The quad is turned about X
            // by Theta plus a half pi and about Y by a half pi minus Phi, then scaled tenfold to
            // 20 units across. It is then moved 150 times the sun direction away and shifted to
            // the camera position, so it follows the viewer.
            Matrix worldMatrix = Matrix.CreateRotationX(Theta + MathHelper.PiOver2) * Matrix.CreateRotationY(-Phi + MathHelper.PiOver2) * Matrix.CreateScale(10, 10, 10) * Matrix.CreateTranslation(i_sun.renderData.Direction * 150) * Matrix.CreateTranslation(i_camera.renderData.worldMatrix.Translation);

            ParametersWorld.SetValue(worldMatrix);
            ParametersViewProj.SetValue(i_camera.renderData.viewProjectionMatrix);
            ParametersMoonTexture.SetValue(moonTexture);
            ParametersMoonIntensity.SetValue(MoonIntensity);

            // The quad comes from a user array, so only its vertex declaration needs binding;
            // every pass of the Moon technique draws the 4 vertices as 2 triangles.
            Globals.graphicsDevice.VertexDeclaration = moonVertexDecl;
            effect.CurrentTechnique = MoonTechnique;

            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                Globals.graphicsDevice.DrawUserIndexedPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList,
                    quadVerts, 0, 4, quadIb, 0, 2);
                pass.End();
            }
            effect.End();
            
            // Blending is switched off again so it does not carry over into later draws.
            Globals.graphicsDevice.RenderState.AlphaBlendEnable = false;
        }

    }

}
