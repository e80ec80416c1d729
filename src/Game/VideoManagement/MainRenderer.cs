/*
 * Draws one view of a scene with a single shader effect. DrawScene first pushes per-frame, camera
 * and light values into cached effect parameters, then draws opaque geometry, the optional sky
 * dome, and finally transparent geometry and particles. World layers are drawn by merging runs of
 * adjacent visible surfaces into one indexed draw. Model meshes come from two caches that
 * UpdateCache rebuilds, grouping instances by mesh and splitting them by material transparency.
 * BeginEffect and EndEffect bracket each technique and clear the memos that let UpdateBuffer and
 * UpdateEffectParameters skip repeated bindings. Initialize must run before any drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Game.SceneManagement;
using Model = Game.SceneManagement.Model;
using Game.SceneManagement.Objects;

namespace Game.VideoManagement
{
    public class MainRenderer : IDisposable
    {
        /// <summary>
        /// Groups every instance that shares one mesh, so consecutive draws reuse the same buffer
        /// and material and the memo checks skip rebinding them; each instance is still drawn with
        /// its own world or joint matrix.
        /// </summary>
        public class RenderCache
        {
            public Model.Mesh mesh;
            public List<ModelInstance> instances = new List<ModelInstance>();
        }
        /// <summary>
        /// Set by Dispose; once it is set, DrawScene returns without drawing.
        /// </summary>
        public bool IsDisposed = false;

        /// <summary>
        /// Initialize fills the first eight entries as four pairs: a vector with W set to
        /// float.MaxValue, then a zero vector. The remaining eight stay zero.
        /// </summary>
        public Vector4[] OcclusionData = new Vector4[16];
        /// <summary>
        /// Uploaded as one array to g_mOcclusionMatrix every frame; each entry defaults to
        /// identity.
        /// </summary>
        public Matrix[] OcclusionMatrix = new Matrix[4];
        /// <summary>
        /// Bound to OcclusionMap1 through OcclusionMap4 each frame in slot order; each slot
        /// defaults to the black texture.
        /// </summary>
        public Texture2D[] DynamicOcclusion = new Texture2D[4];
        /// <summary>
        /// Both caches are rebuilt by UpdateCache. opaqueCache feeds three passes in
        /// DrawOpaqueScene and one blended pass in DrawTransparentScene; transparentCache feeds
        /// only the blended pass.
        /// </summary>
        private List<RenderCache> opaqueCache = new List<RenderCache>();
        private List<RenderCache> transparentCache = new List<RenderCache>();

        /// <summary>
        /// Read once when the renderer is constructed, so the global graphics device must already
        /// exist. Render states and buffer bindings go through this copy, while draw calls read the
        /// global directly.
        /// </summary>
        GraphicsDevice device = Globals.graphicsDevice;
        /// <summary>
        /// Stays identity until SetShadowMap runs. UpdateLightParameters multiplies it into the
        /// light matrix, so SetShadowMap must be called before DrawScene for that matrix to include
        /// the clip-to-texture remap.
        /// </summary>
        Matrix OffsetMatrix = Matrix.Identity;

        // Effect
        private Effect drawModelEffect;
        /// <summary>
        /// Techniques from the Main effect; each drawing pass selects one through BeginEffect.
        /// </summary>
        private EffectTechnique drawObjectTechnique;
        private EffectTechnique drawWorldTechnique;
        private EffectTechnique zPrePassTechnique;
        private EffectTechnique drawWaterTechnique;
        private EffectTechnique drawTurboTechnique;
        /// <summary>
        /// Handles looked up by name once in InitializeEffect, so per-draw updates avoid repeated
        /// name lookups. All of them stay null until Initialize runs.
        /// </summary>
        private EffectParameter ParameterWorld;
        private EffectParameter ParameterView;
        private EffectParameter ParameterViewerPosition;
        private EffectParameter ParameterProjection;
        private EffectParameter ParameterViewProjection;
        private EffectParameter ParameterLightDirection;
        private EffectParameter ParameterLightHorizontalDirection;
        private EffectParameter ParameterSunsetIntensity;
        private EffectParameter ParameterLightViewProj;
        private EffectParameter ParameterTime;
        private EffectParameter ParameterCloudsOffset;
        private EffectParameter ParameterShadowMap;
        private EffectParameter ParameterReflectiveMap;
        private EffectParameter ParameterCloudsMap;
        private EffectParameter ParameterLightColor;
        private EffectParameter ParameterAmbientColor;
        private EffectParameter ParameterFogDensity;
        private EffectParameter ParameterSkyMap;
        private EffectParameter ParameterSunsetMap;
        private EffectParameter ParameterDiffuseMap;
        private EffectParameter ParameterSpecularMap;
        private EffectParameter ParameterNormalMap;
        private EffectParameter ParameterOcclusionMap1;
        private EffectParameter ParameterOcclusionMap2;
        private EffectParameter ParameterOcclusionMap3;
        private EffectParameter ParameterOcclusionMap4;
        private EffectParameter ParameterAmbientOcclusionMap;
        private EffectParameter ParameterOcclusionMatrices;
        private EffectParameter ParameterColorMultiplier;
        private EffectParameter ParameterUvShift;
        private EffectParameter ParameterNoiseMap;

        // Textures
        private Texture2D cloudsTexture;
        /// <summary>
        /// Loaded from the same white texture as whiteTexture, and bound to ShadowMap whenever a
        /// material gets no real shadow map.
        /// </summary>
        private Texture2D nullShadowMap;

        // Last state
        private Material lastMaterial;
        /// <summary>
        /// Memo of the bound geometry buffer, compared by reference in UpdateBuffer and cleared
        /// together with lastMaterial.
        /// </summary>
        private GeometryBuffer lastBuffer;
        /// <summary>
        /// Set by UpdateLightParameters and read by UpdateEffectParameters to decide whether the
        /// light's direction allows shadows. It is not cleared between techniques.
        /// </summary>
        private LightObject lastLight;

        // texture fallbacks
        private Texture2D flatTexture;
        /// <summary>
        /// Substitutes used when a material or the scene lacks a texture. White stands in for
        /// missing diffuse, specular, ambient occlusion, sky and clouds maps; black is the default
        /// for the dynamic occlusion slots.
        /// </summary>
        private Texture2D whiteTexture;
        private Texture2D blackTexture;

        // Shadow Map
        private Texture2D shadowMap;

        // Noise Map
        private Texture2D noiseMap;

        /// <summary>
        /// Loads nothing; Initialize must be called before any other method.
        /// </summary>
        public MainRenderer()
        {
        }

        /// <summary>
        /// Loads all textures and the effect through the global content manager, then resets the
        /// four occlusion slots to defaults. Calling update or draw methods before this throws,
        /// because the parameter handles are still null.
        /// </summary>
        public void Initialize()
        {
            cloudsTexture = Globals.contentManager.Load<Texture2D>("textures/sky_cloudsocclusion");
            whiteTexture = Globals.contentManager.Load<Texture2D>("textures/white");
            blackTexture = Globals.contentManager.Load<Texture2D>("textures/black");
            flatTexture = Globals.contentManager.Load<Texture2D>("textures/flat");
            nullShadowMap = Globals.contentManager.Load<Texture2D>("textures/white");
            noiseMap = Globals.contentManager.Load<Texture2D>("textures/rotation_noise");
            InitializeEffect();

            for (int i = 0; i < 4; i++)
            {
                // Slot i uses entries 2*i and 2*i+1. For i = 3 these are indices 6 and 7, so the
                // loop touches only indices 0 to 7 of the sixteen.
                OcclusionData[2 * i] = new Vector4(0, 0, 0, float.MaxValue);
                OcclusionData[2 * i + 1] = new Vector4(0, 0, 0, 0);
                OcclusionMatrix[i] = Matrix.Identity;
                DynamicOcclusion[i] = blackTexture;
            }
        }

        /// <summary>
        /// Only flips IsDisposed, and a second call returns at once. The textures and effect come
        /// from the content manager and are not released here.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
        }

        /// <summary>
        /// A null argument selects the white nullShadowMap, which Initialize must already have
        /// loaded.
        /// </summary>
        public void SetShadowMap(Texture2D i_shadowMap)
        {
            if (i_shadowMap==null)
                shadowMap = nullShadowMap;
            else
                shadowMap = i_shadowMap;

            // Remaps light clip space to texture space as x' = 0.5x + 0.5 and y' = 0.5 - 0.5y. So
            // x = -1 gives 0 and x = 1 gives 1, while y = 1 gives 0 and y = -1 gives 1. The y flip
            // matches texture rows growing downward; depth is unchanged.
            OffsetMatrix = Matrix.CreateScale(0.5f, -0.5f, 1.0f) * Matrix.CreateTranslation(0.5f, 0.5f, 0);
        }

        private void InitializeEffect()
        {
            // Technique and parameter names must match those in Effects/Main; the handles fetched
            // here are reused for the renderer's lifetime.
            drawModelEffect = Globals.contentManager.Load<Effect>("Effects/Main");
            drawObjectTechnique = drawModelEffect.Techniques["DrawObject3"];
            drawWorldTechnique = drawModelEffect.Techniques["DrawWorld3"];
            drawWaterTechnique = drawModelEffect.Techniques["DrawWater"];
            drawTurboTechnique = drawModelEffect.Techniques["DrawTurboArrow"];
            zPrePassTechnique = drawModelEffect.Techniques["DrawZPrepass"];

            ParameterWorld = drawModelEffect.Parameters["g_mWorld"];
            ParameterView = drawModelEffect.Parameters["g_mView"];
            ParameterProjection = drawModelEffect.Parameters["g_mProjection"];
            ParameterViewProjection = drawModelEffect.Parameters["g_mViewProjection"];
            ParameterLightDirection = drawModelEffect.Parameters["g_vLightDirection"];
            ParameterLightHorizontalDirection = drawModelEffect.Parameters["g_vLightHorizontalDirection"];
            ParameterSunsetIntensity = drawModelEffect.Parameters["g_fSunsetIntensity"];
            ParameterLightViewProj = drawModelEffect.Parameters["g_mLightViewProj"];
            ParameterTime = drawModelEffect.Parameters["g_fTime"];
            ParameterCloudsOffset = drawModelEffect.Parameters["g_fCloudsOffset"];
            ParameterLightColor = drawModelEffect.Parameters["g_vLightColor"];
            ParameterAmbientColor = drawModelEffect.Parameters["g_vAmbientColor"];
            ParameterViewerPosition = drawModelEffect.Parameters["g_vViewerPosition"];
            ParameterFogDensity = drawModelEffect.Parameters["g_fFogDensity"];
            ParameterSkyMap = drawModelEffect.Parameters["SkyMap"];
            ParameterSunsetMap = drawModelEffect.Parameters["SunsetMap"];
            ParameterDiffuseMap = drawModelEffect.Parameters["DiffuseMap"];
            ParameterSpecularMap = drawModelEffect.Parameters["SpecularMap"];
            ParameterNormalMap = drawModelEffect.Parameters["NormalMap"];
            ParameterOcclusionMap1 = drawModelEffect.Parameters["OcclusionMap1"];
            ParameterOcclusionMap2 = drawModelEffect.Parameters["OcclusionMap2"];
            ParameterOcclusionMap3 = drawModelEffect.Parameters["OcclusionMap3"];
            ParameterOcclusionMap4 = drawModelEffect.Parameters["OcclusionMap4"];
            ParameterAmbientOcclusionMap = drawModelEffect.Parameters["AmbientOcclusionMap"];
            ParameterShadowMap = drawModelEffect.Parameters["ShadowMap"];
            ParameterReflectiveMap = drawModelEffect.Parameters["ReflectiveMap"];
            ParameterCloudsMap = drawModelEffect.Parameters["CloudsMap"];
            ParameterOcclusionMatrices = drawModelEffect.Parameters["g_mOcclusionMatrix"];
            ParameterColorMultiplier = drawModelEffect.Parameters["g_fColorMultiplier"];
            ParameterUvShift = drawModelEffect.Parameters["g_vUvShift"];
            ParameterNoiseMap = drawModelEffect.Parameters["NoiseMap"];
        }

        /// <summary>
        /// The viewer position is the translation of the camera's world matrix; view, projection
        /// and their product come precomputed from the camera's render data.
        /// </summary>
        public void UpdateCameraParameters(SceneContext i_scene, CameraObject i_camera )
        {
            ParameterViewerPosition.SetValue(i_camera.renderData.worldMatrix.Translation);
            ParameterView.SetValue(i_camera.renderData.viewMatrix);
            ParameterProjection.SetValue(i_camera.renderData.projectionMatrix);
            ParameterViewProjection.SetValue(i_camera.renderData.viewProjectionMatrix);
        }

        /// <summary>
        /// Records the light for the shadow test in UpdateEffectParameters, then derives all shader
        /// light inputs from the light's forward vector.
        /// </summary>
        public void UpdateLightParameters(SceneContext i_scene, LightObject i_light)
        {
            lastLight = i_light;
            ParameterLightColor.SetValue(i_light.renderData.Color);
            ParameterAmbientColor.SetValue(i_light.renderData.AmbientColor);
            // Negating the forward vector gives the direction pointing back toward the light.
            ParameterLightDirection.SetValue(-i_light.renderData.worldMatrix.Forward);
            // Projects the reversed forward vector onto the XZ plane and normalizes it. For
            // forward (0, -0.6, 0.8) the reversed vector is (0, 0.6, -0.8), so the result is (0,
            // 0, -1).
            ParameterLightHorizontalDirection.SetValue(Vector3.Normalize(new Vector3(-i_light.renderData.worldMatrix.Forward.X, 0, -i_light.renderData.worldMatrix.Forward.Z)));
            // Magnitude of the vertical component: forward (0, -0.6, 0.8) gives 0.6, and a light
            // along the horizon gives 0.
            ParameterSunsetIntensity.SetValue(Math.Abs(i_light.renderData.worldMatrix.Forward.Y));
            // Appending OffsetMatrix turns the light's clip coordinates into shadow-map texture
            // coordinates with a single matrix.
            ParameterLightViewProj.SetValue(i_light.renderData.shadowViewProjectionMatrix * OffsetMatrix);
        }

        /// <summary>
        /// Sets scene-wide values once per frame: sky textures, occlusion data, time, and the fog
        /// density and clouds map chosen by the weather.
        /// </summary>
        public void UpdateFrameParameters(SceneContext i_scene)
        {
            if (i_scene.sceneRenderer.skyDomeRenderer != null)
            {
                // Chooses the day sky when the scene sun's direction has negative Y, and the night
                // sky otherwise, including at exactly zero. This reads i_scene.sun, not the light
                // passed to DrawScene.
                if (i_scene.sun.renderData.Direction.Y < 0)
                {
                    ParameterSkyMap.SetValue(i_scene.sceneRenderer.skyDomeRenderer.day);
                }
                else
                {
                    ParameterSkyMap.SetValue(i_scene.sceneRenderer.skyDomeRenderer.night);
                }
                ParameterSunsetMap.SetValue(i_scene.sceneRenderer.skyDomeRenderer.sunset);
            }
            else
            {
                // Without a sky dome renderer, both sky maps fall back to white.
                ParameterSkyMap.SetValue(whiteTexture);
                ParameterSunsetMap.SetValue(whiteTexture);
            }

            ParameterOcclusionMatrices.SetValue(OcclusionMatrix);

            ParameterTime.SetValue(i_scene.updateTime);
            // Clouds scroll at 0.03 per time unit, so an updateTime of 100 gives an offset of 3.
            ParameterCloudsOffset.SetValue(i_scene.updateTime * 0.03f);

            // Sunny weather uses density 2e-6 with no cloud texture. Cloudy, foggy, rainy and
            // snowy all use ten times that, 2e-5, with the clouds texture. Any other weather value
            // turns fog off and binds white.
            if (i_scene.weather == SceneWeather.Sunny)
            {
                ParameterFogDensity.SetValue(2e-6f);
                ParameterCloudsMap.SetValue(whiteTexture);
            }
            else if (i_scene.weather == SceneWeather.Cloudy)
            {
                ParameterFogDensity.SetValue(20.0e-6f);
                ParameterCloudsMap.SetValue(cloudsTexture);
            }
            else if (i_scene.weather == SceneWeather.Foggy)
            {
                ParameterFogDensity.SetValue(20.0e-6f);
                ParameterCloudsMap.SetValue(cloudsTexture);
            }
            else if (i_scene.weather == SceneWeather.Rainy)
            {
                ParameterFogDensity.SetValue(20.0e-6f);
                ParameterCloudsMap.SetValue(cloudsTexture);
            }
            else if (i_scene.weather == SceneWeather.Snowy)
            {
                ParameterFogDensity.SetValue(20.0e-6f);
                ParameterCloudsMap.SetValue(cloudsTexture);
            }
            else
            {
                ParameterFogDensity.SetValue(0);
                ParameterCloudsMap.SetValue(whiteTexture);
            }

            // The dynamic occlusion slots are rebound every frame, so replacing a DynamicOcclusion
            // entry takes effect on the next call.
            ParameterOcclusionMap1.SetValue(DynamicOcclusion[0]);
            ParameterOcclusionMap2.SetValue(DynamicOcclusion[1]);
            ParameterOcclusionMap3.SetValue(DynamicOcclusion[2]);
            ParameterOcclusionMap4.SetValue(DynamicOcclusion[3]);
            ParameterNoiseMap.SetValue(noiseMap);
        }

        /// <summary>
        /// Clears the memos so the first buffer and material after a technique switch are always
        /// bound. It also resets the world matrix to identity and the color multiplier to one, so
        /// draws that set neither come out untransformed and unmodulated.
        /// </summary>
        public void BeginEffect(EffectTechnique i_technique)
        {
            lastMaterial = null;
            lastBuffer = null;

            ParameterWorld.SetValue(Matrix.Identity);
            ParameterColorMultiplier.SetValue(Vector4.One);

            drawModelEffect.CurrentTechnique = i_technique;
            drawModelEffect.Begin();
            // Only pass 0 is begun, so each technique is drawn with its first pass. Parameter
            // changes made after this need CommitChanges to reach the active pass.
            drawModelEffect.CurrentTechnique.Passes[0].Begin();
        }

        /// <summary>
        /// Must follow a matching BeginEffect, since it ends the pass and effect that call began.
        /// </summary>
        public void EndEffect()
        {
            drawModelEffect.CurrentTechnique.Passes[0].End();
            drawModelEffect.End();

            lastMaterial = null;
            lastBuffer = null;
        }

        /// <summary>
        /// Rebinds the vertex declaration, stream 0 (from offset zero with the buffer's stride) and
        /// the index buffer only when a different buffer object arrives. Passing the same buffer
        /// twice in a row costs nothing.
        /// </summary>
        public void UpdateBuffer(GeometryBuffer i_buffer)
        {
            if (lastBuffer != i_buffer)
            {
                lastBuffer = i_buffer;

                device.VertexDeclaration = i_buffer.VertexDeclaration;
                device.Vertices[0].SetSource(i_buffer.VertexBuffer, 0, i_buffer.VertexStride);
                device.Indices = i_buffer.IndexBuffer;
            }
        }

        /// <summary>
        /// Skips all work when the material is the one last bound. Otherwise it binds each map with
        /// a fallback and commits, because parameters changed inside an active pass only take
        /// effect after CommitChanges.
        /// </summary>
        public void UpdateEffectParameters(Material i_material)
        {
            if (lastMaterial != i_material)
            {
                // Alpha testing follows the material's colorkey flag. The device state is written
                // only when the flag differs from the previous material or after a memo reset; the
                // compare function and reference come from the current scene pass.
                if (lastMaterial == null || lastMaterial.colorkey != i_material.colorkey)
                {
                    device.RenderState.AlphaTestEnable = i_material.colorkey;
                }
                if (i_material.diffusemap != null)
                {
                    ParameterDiffuseMap.SetValue(i_material.diffusemap);
                }
                else
                {
                    ParameterDiffuseMap.SetValue(whiteTexture);
                }
                if (i_material.specularmap != null)
                {
                    ParameterSpecularMap.SetValue(i_material.specularmap);
                }
                else
                {
                    // A missing specular map falls back to the diffuse map, and to white if that
                    // is missing too.
                    ParameterSpecularMap.SetValue(i_material.diffusemap ?? whiteTexture);
                }
                // A real shadow map is bound only when all of these hold: the material receives
                // shadows, a light has been recorded, its forward vector points downward (negative
                // Y), and a shadow map is set. Otherwise the white fallback is bound.
                if (i_material.shadowReceiver && lastLight != null && lastLight.renderData.worldMatrix.Forward.Y < 0 && shadowMap != null)
                {
                    ParameterShadowMap.SetValue(shadowMap);
                }
                else
                {
                    ParameterShadowMap.SetValue(nullShadowMap);
                }
                if (i_material.ambientocclusionmap != null)
                {
                    ParameterAmbientOcclusionMap.SetValue(i_material.ambientocclusionmap);
                }
                else
                {
                    ParameterAmbientOcclusionMap.SetValue(whiteTexture);
                }
                lastMaterial = i_material;

                drawModelEffect.CommitChanges();
            }
        }

        /// <summary>
        /// Static meshes use the instance's world matrix. When joint matrices exist, the matrix at
        /// the mesh's joint index replaces it, so each mesh of a jointed model follows its own
        /// joint.
        /// </summary>
        public void DrawMesh(Model.Mesh i_mesh, ref ModelRenderData i_renderData)
        {
            if (i_renderData.jointMatrices == null)
            {
                ParameterWorld.SetValue(i_renderData.worldMatrix);
                // Committed before drawing because the world matrix changes inside an active pass.
                drawModelEffect.CommitChanges();
            }
            else
            {
                ParameterWorld.SetValue(i_renderData.jointMatrices[i_mesh.joint.index]);
                drawModelEffect.CommitChanges();
            }
            i_mesh.Draw();
        }

        /// <summary>
        /// Draws, in order: the turbo arrow layer, water layers, transparent and color-keyed world
        /// layers, transparent meshes, faded opaque meshes and particle systems. All of them use
        /// alpha blending without depth writes, so each result blends over what is already drawn.
        /// </summary>
        private void DrawTransparentScene(SceneContext i_scene, CameraObject i_camera, LightObject i_light)
        {
            device.RenderState.DepthBufferWriteEnable = false;
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.AlphaTestEnable = false;
            // If a color-keyed material enables alpha testing, only pixels with alpha below 255
            // pass here. DrawOpaqueScene uses GreaterEqual with the same reference, so the two
            // passes split a color-keyed layer's pixels between them.
            device.RenderState.AlphaFunction = CompareFunction.Less;
            device.RenderState.ReferenceAlpha = 255;
            device.RenderState.BlendFunction = BlendFunction.Add;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            if (i_scene.turboArrowLayer != null)
            {
                WorldLayer layer = i_scene.turboArrowLayer;
                if (i_camera.renderData.frustum.Intersects(layer.aabb))
                {
                    // Shifting the texture horizontally by the global time scrolls the arrows.
                    ParameterUvShift.SetValue(new Vector2(Globals.time, 0));

                    BeginEffect(drawTurboTechnique);
                    for (int i = 0; i < layer.surfaces.Length; i++)
                    {
                        WorldSurface surface = layer.surfaces[i];
                        if (i_scene.surfaceVisibility[surface.id])
                        {
                            UpdateBuffer(surface.layer.buffer);
                            UpdateEffectParameters(layer.material);

                            int vertexCount = surface.VertexCount;
                            int indexCount = surface.IndexCount;
                            // Merges the run of visible surfaces after this one into a single
                            // draw. The inner loop advances i past each merged surface and stops
                            // at the first hidden one, which the outer i++ then skips. With
                            // visibility true, true, false, true, true, surfaces 0 and 1 form one
                            // draw and surfaces 3 and 4 another. This assumes adjacent surfaces
                            // occupy contiguous index and vertex ranges.
                            for (int x = (i = i + 1); x < layer.surfaces.Length; x++)
                            {
                                if (!i_scene.surfaceVisibility[layer.surfaces[x].id])
                                    break;
                                vertexCount += layer.surfaces[x].VertexCount;
                                indexCount += layer.surfaces[x].IndexCount;
                                i = x + 1;
                            }
                            // baseVertex is 0, so indices address the buffer directly, and the
                            // vertex range starts at the first merged surface's FirstVertex.
                            Globals.graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, surface.FirstVertex, vertexCount, surface.FirstIndex, indexCount / 3);
                        }
                    }
                    EndEffect();
                }
            }

            if (i_scene.HasSomeWaterLayers)
            {
                BeginEffect(drawWaterTechnique);
                foreach (WorldLayer layer in i_scene.model.layers)
                {
                    if (layer.material.water && i_camera.renderData.frustum.Intersects(layer.aabb))
                    {
                        for (int i = 0; i < layer.surfaces.Length; i++)
                        {
                            WorldSurface surface = layer.surfaces[i];
                            if (i_scene.surfaceVisibility[surface.id])
                            {
                                UpdateBuffer(surface.layer.buffer);
                                UpdateEffectParameters(layer.material);

                                // Water tracks the furthest vertex end instead of summing counts,
                                // so overlapping or unordered vertex ranges still fit. A first
                                // surface at 100 with 50 vertices and a next one at 120 with 60
                                // give ends of 150 and 180, so vertexCount is 80.
                                int vertices = surface.FirstVertex + surface.VertexCount;
                                int indexCount = surface.IndexCount;
                                for (int x = i + 1; x < layer.surfaces.Length; x++)
                                {
                                    // i is set before the visibility check, so on a break it
                                    // points at the hidden surface and the outer i++ skips it;
                                    // after the last surface the outer loop ends.
                                    i = x;
                                    if (!i_scene.surfaceVisibility[layer.surfaces[x].id])
                                    {
                                        break;
                                    }
                                    vertices = Math.Max(vertices, layer.surfaces[x].FirstVertex + layer.surfaces[x].VertexCount);
                                    indexCount += layer.surfaces[x].IndexCount;
                                }

                                int vertexCount = vertices - surface.FirstVertex;

                                Globals.graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, surface.FirstVertex, vertexCount, surface.FirstIndex, indexCount / 3);

                            }
                        }
                    }
                }
                EndEffect();
            }

            BeginEffect(drawWorldTechnique);

            foreach (WorldLayer layer in i_scene.model.layers)
            {
                // Color-keyed layers are drawn again here even though DrawOpaqueScene already drew
                // them, this time taking only their pixels below full alpha. Water and the turbo
                // arrow layer were drawn above with their own techniques.
                if (layer.material.transparent || layer.material.colorkey)
                {
                    if (!layer.material.water && layer != i_scene.turboArrowLayer && i_camera.renderData.frustum.Intersects(layer.aabb))
                    {
                        for (int i = 0; i < layer.surfaces.Length; i++)
                        {
                            WorldSurface surface = layer.surfaces[i];
                            if (i_scene.surfaceVisibility[surface.id])
                            {
                                UpdateBuffer(surface.layer.buffer);
                                UpdateEffectParameters(layer.material);

                                int vertexCount = surface.VertexCount;
                                int indexCount = surface.IndexCount;
                                // Same run merging as for the turbo arrow layer above.
                                for (int x = (i = i + 1); x < layer.surfaces.Length; x++)
                                {
                                    if (!i_scene.surfaceVisibility[layer.surfaces[x].id])
                                        break;
                                    vertexCount += layer.surfaces[x].VertexCount;
                                    indexCount += layer.surfaces[x].IndexCount;
                                    i = x + 1;
                                }
                                Globals.graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, surface.FirstVertex, vertexCount, surface.FirstIndex, indexCount / 3);
                            }
                        }
                    }
                }
            }
            
            EndEffect();

            BeginEffect(drawObjectTechnique);

            // Transparent meshes keep the color multiplier of one set by BeginEffect, since
            // nothing in this loop changes it.
            foreach (RenderCache cache in transparentCache)
            {
                foreach (ModelInstance instance in cache.instances)
                {
                    if (!instance.renderData.VisibilityTestFailed)
                    {
                        UpdateBuffer(cache.mesh.buffer);
                        UpdateEffectParameters(cache.mesh.material);
                        DrawMesh(cache.mesh, ref instance.renderData);
                    }
                }
            }

            EndEffect();

            BeginEffect(drawObjectTechnique);

            foreach (RenderCache cache in opaqueCache)
            {
                foreach (ModelInstance instance in cache.instances)
                {
                    // Blends opaque-cache instances whose enabled color multiplier has an alpha
                    // other than 0 and 1. Alpha 1 was drawn solid in DrawOpaqueScene, and an
                    // enabled multiplier with alpha 0 is drawn in neither pass.
                    if (!instance.renderData.VisibilityTestFailed && instance.renderData.ColorMultiplierEnabled && instance.renderData.ColorMultiplier.W != 0 && instance.renderData.ColorMultiplier.W != 1)
                    {
                        UpdateBuffer(cache.mesh.buffer);
                        UpdateEffectParameters(cache.mesh.material);
                        ParameterColorMultiplier.SetValue(instance.renderData.ColorMultiplier);
                        drawModelEffect.CommitChanges();
                        DrawMesh(cache.mesh, ref instance.renderData);
                    }
                }
            }

            EndEffect();
            // Particle systems draw after the effect has ended, while blending is still enabled.
            // Blending is switched off afterwards, but depth writes stay off until DrawOpaqueScene
            // turns them back on.
            foreach (Game.ParticleManagement.ParticleSystem system in i_scene.particleSystems)
            {
                system.Draw(i_camera, i_light);
            }
            device.RenderState.AlphaBlendEnable = false;
        }

        /// <summary>
        /// Draws non-transparent world layers, then opaque-cache meshes, then a depth-only pass for
        /// faded meshes, and finally each scene object's opaque pass.
        /// </summary>
        private void DrawOpaqueScene(SceneContext i_scene, CameraObject i_camera, LightObject i_light)
        {
            device.RenderState.DepthBufferEnable = true;
            device.RenderState.DepthBufferWriteEnable = true;
            device.RenderState.DepthBufferFunction = CompareFunction.LessEqual;
            device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            device.RenderState.AlphaBlendEnable = false;
            device.RenderState.AlphaTestEnable = false;
            // With the GreaterEqual 255 test, color-keyed materials that enable alpha testing keep
            // only their fully opaque pixels here.
            device.RenderState.AlphaFunction = CompareFunction.GreaterEqual;
            device.RenderState.ReferenceAlpha = 255;

            BeginEffect(drawWorldTechnique);

            //Draw static Layer
            foreach (WorldLayer layer in i_scene.model.layers)
            {
                // Every layer not marked transparent is drawn, color-keyed ones included, using
                // the same run merging as in DrawTransparentScene.
                if (!layer.material.transparent && i_camera.renderData.frustum.Intersects(layer.aabb))
                {

                    for (int i = 0; i < (layer.surfaces.Length); i++)
                    {
                        WorldSurface surface = layer.surfaces[i];
                        if (i_scene.surfaceVisibility[surface.id])
                        {
                            UpdateBuffer(surface.layer.buffer);
                            UpdateEffectParameters(layer.material);

                            int vertexCount = surface.VertexCount;
                            int indexCount = surface.IndexCount;
                            for (int x = (i = i + 1); x < layer.surfaces.Length; x++)
                            {
                                if (!i_scene.surfaceVisibility[layer.surfaces[x].id])
                                    break;
                                vertexCount += layer.surfaces[x].VertexCount;
                                indexCount += layer.surfaces[x].IndexCount;
                                i = x + 1;
                            }
                            Globals.graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, surface.FirstVertex, vertexCount, surface.FirstIndex, indexCount / 3);
                        }
                    }
                }
            }

            EndEffect();
            BeginEffect(drawObjectTechnique);

            foreach (RenderCache cache in opaqueCache)
            {
                foreach (ModelInstance instance in cache.instances)
                {
                    if (!instance.renderData.VisibilityTestFailed)
                    {
                        // Instances without a color multiplier are drawn with a multiplier of one,
                        // so a value left by an earlier instance does not carry over. Enabled
                        // multipliers are drawn in this pass only at alpha exactly 1.
                        if (!instance.renderData.ColorMultiplierEnabled)
                        {
                            UpdateBuffer(cache.mesh.buffer);
                            UpdateEffectParameters(cache.mesh.material);
                            ParameterColorMultiplier.SetValue(Vector4.One);
                            drawModelEffect.CommitChanges();
                            DrawMesh(cache.mesh, ref instance.renderData);
                        }
                        else if (instance.renderData.ColorMultiplierEnabled && instance.renderData.ColorMultiplier.W == 1)
                        {
                            UpdateBuffer(cache.mesh.buffer);
                            UpdateEffectParameters(cache.mesh.material);
                            ParameterColorMultiplier.SetValue(instance.renderData.ColorMultiplier);
                            drawModelEffect.CommitChanges();
                            DrawMesh(cache.mesh, ref instance.renderData);
                        }
                    }
                }
            }

            EndEffect();
            BeginEffect(drawObjectTechnique);

            foreach (RenderCache cache in opaqueCache)
            {
                foreach (ModelInstance instance in cache.instances)
                {
                    // Faded instances write depth only, with color writes disabled around the
                    // draw. Their blended draw in DrawTransparentScene then tests depth without
                    // writing it, so only each mesh's nearest surface shows.
                    if (!instance.renderData.VisibilityTestFailed && instance.renderData.ColorMultiplier.W != 0 && instance.renderData.ColorMultiplier.W != 1)
                    {
                        UpdateBuffer(cache.mesh.buffer);
                        UpdateEffectParameters(cache.mesh.material);
                        ParameterColorMultiplier.SetValue(instance.renderData.ColorMultiplier);
                        drawModelEffect.CommitChanges();
                        Globals.graphicsDevice.RenderState.ColorWriteChannels = ColorWriteChannels.None;
                        DrawMesh(cache.mesh, ref instance.renderData);
                        // Color writes are restored right after the draw so that later draws are
                        // unaffected.
                        Globals.graphicsDevice.RenderState.ColorWriteChannels = ColorWriteChannels.All;
                    }
                }
            }

            EndEffect();

            // Scene objects draw themselves after the effect has ended, flagged with the opaque
            // pass.
            foreach (SceneObject o in i_scene.objects)
            {
                o.Draw(SceneObject.DrawPass.OpaquePass, i_camera, i_light);
            }
        }

        /// <summary>
        /// Runs the whole frame. Parameters are set before any pass begins, and the sky dome is
        /// drawn between the opaque and transparent stages so blended surfaces mix with the sky
        /// behind them.
        /// </summary>
        public void DrawScene(SceneContext i_scene, CameraObject i_camera, LightObject i_light)
        {
            if (IsDisposed)
                return;

            UpdateFrameParameters(i_scene);
            UpdateCameraParameters(i_scene, i_camera);
            UpdateLightParameters(i_scene, i_light);

            DrawOpaqueScene(i_scene, i_camera, i_light);
            if (EnableSkyDomeRendering && i_scene.sceneRenderer.skyDomeRenderer != null)
            {
                i_scene.sceneRenderer.skyDomeRenderer.Draw(i_camera, i_scene.sun);
            }
            DrawTransparentScene(i_scene, i_camera, i_light);
        }

        /// <summary>
        /// Turns off only the sky dome draw; the sky textures are still bound for the effect in
        /// UpdateFrameParameters.
        /// </summary>
        public bool EnableSkyDomeRendering = true;

        /// <summary>
        /// Rebuilds both caches from the given instances. Call it whenever the set of instances
        /// changes, since drawing reads only the cached lists.
        /// </summary>
        public void UpdateCache(List<ModelInstance> i_datas)
        {
            opaqueCache.Clear();
            transparentCache.Clear();
            foreach (ModelInstance data in i_datas)
            {
                // Each mesh of an instance's model goes to one cache according to its material's
                // transparent flag, so a model mixing both kinds appears in both caches. Two
                // instances A and B of a model with opaque mesh m1 and transparent mesh m2 give
                // opaqueCache [m1: A, B] and transparentCache [m2: A, B].
                foreach (Model.Mesh mesh in data.model.meshes)
                {
                    List<RenderCache> targetCache;
                    if (mesh.material.transparent)
                    {
                        targetCache = transparentCache;
                    }
                    else
                    {
                        targetCache = opaqueCache;
                    }

                    RenderCache foundCache = null;
                    // Linear search by mesh reference, so the cost grows with the number of
                    // distinct meshes. An instance listed twice in the input is added twice and
                    // drawn twice.
                    foreach (RenderCache cache in targetCache)
                    {
                        if (cache.mesh == mesh)
                        {
                            foundCache = cache;
                            break;
                        }
                    }
                    if (foundCache == null)
                    {
                        foundCache = new RenderCache();
                        foundCache.mesh = mesh;
                        targetCache.Add(foundCache);
                    }
                    foundCache.instances.Add(data);
                }
            }
        }
    }
}
