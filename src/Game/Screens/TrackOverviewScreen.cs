/*
 * Builds a scene from the race definition (weather, time of day, ambient sound, music, renderer
 * settings) and then moves a camera along the track spline until the player confirms. LoadContent
 * must run before Update, Synchronize, PrepareForDraw or Draw, since they all use sceneContext and
 * camera. HandleInput only sets SendExitCommand, and Synchronize acts on it after the scene has
 * synchronized. Update moves the camera from the time it has accumulated. Draw composes the
 * rendered view faded by the transition, then draws the menu and, in tournaments, the track number
 * on top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Game.AudioManagement;
using Game.SceneManagement;
using Game.SceneManagement.Objects;
using Game.MenuManagement;
using Game.GameManagement;


namespace Game.Screens
{
    /// <summary>
    /// The track overview screen flies the camera along the track before a race starts.
    /// </summary>
    class TrackOverviewScreen : MenuScreen
    {
        #region Fields

        RaceContext RaceContext;

        CameraObject camera;

        SceneContext sceneContext;
        /// <summary>
        /// Seconds accumulated in Update; it alone sets how far along the spline the camera is.
        /// </summary>
        float time;

        Vector3 cameraStart = new Vector3(-1.679f, 1.585f, 1.159f);
        Vector3 cameraEnd = new Vector3(-5.679f, 7.585f, -1.159f);
        Vector3 targetStart = new Vector3(0.035f, 1.151f, -0.042f);
        Vector3 targetEnd = new Vector3(0.035f, 1.151f, -0.042f);

        /// <summary>
        /// Set by HandleInput and consumed in Synchronize, so the screen exits at a sync point and
        /// not in the middle of input handling.
        /// </summary>
        bool SendExitCommand;

        SoundEmitter ambientSound; //used for looping sounds, non dsp or 3d
        Microsoft.Xna.Framework.Audio.Cue music;
        
        
        /// <summary>
        /// Stays null outside tournament modes, and Draw then skips the text.
        /// </summary>
        string message;

        #endregion

        #region Initialization

        public TrackOverviewScreen(RaceContext i_context, PlayerIndex? i_controllingPLayer)
            : base(i_context.Definition.SceneDefinition.Name, null, i_controllingPLayer)
        {
            RaceContext = i_context;

            SetHint1("Continue", "textures/menu_accept");

            if ((RaceContext.GameContext.Definition.GameMode == GameMode.Tournament) ||
                (RaceContext.GameContext.Definition.GameMode == GameMode.MirroredTournament))
            {
                // RaceIndex is zero-based, so race index 2 of 5 shows "Track 3/5".
                message = string.Format("Track {0}/{1}", RaceContext.Definition.RaceIndex + 1,
                                         RaceContext.GameContext.Definition.RaceCount);
            }
        }

        public override void LoadContent()
        {
            RaceDefinition definition = RaceContext.Definition;

            //---------------------------------
            //initialize the objects
            sceneContext = new SceneContext(Globals.contentManager.Load<SceneModel>(definition.SceneDefinition.Filename),
                                            true, true, true,
                                            false, definition.Reversed);

            //set the time of day
            sceneContext.SetWeather(definition.Weather);

            // The hour constants are multiplied by 3600 to give seconds, so an hour of 9 gives
            // 32400. A Time value outside these four cases leaves SetTime uncalled.
            if (definition.Time == SceneTime.Morning)
            {
                sceneContext.SetTime(Globals.gameManager.kMorningHour * 3600.0f);
            }
            else if (definition.Time == SceneTime.Afternoon)
            {
                sceneContext.SetTime(Globals.gameManager.kAfternoonHour * 3600.0f);
            }
            else if (definition.Time == SceneTime.Evening)
            {
                sceneContext.SetTime(Globals.gameManager.kEveningHour * 3600.0f);
            }
            else if (definition.Time == SceneTime.Night)
            {
                sceneContext.SetTime(Globals.gameManager.kNightHour * 3600.0f);
            }

            //play ambient sound
            if (Globals.audioManager.Enabled && definition.SceneDefinition.ambience != null && definition.SceneDefinition.ambience != "")
            {
                // Created only when audio is enabled and the ambience name is non-empty; otherwise
                // ambientSound stays null.
                ambientSound = new SoundEmitter(sceneContext.soundContext, definition.SceneDefinition.ambience);
                ambientSound.Play();
            } 


            //---------------------------------
            //configure the camera.
            camera = new CameraObject(sceneContext);
            // The aspect ratio is fixed at 16:9 whatever the actual viewport size is.
            camera.SetPerspective(75.0f, 16.0f / 9.0f, 0.1f, 5000.0f);

            //--------------------------------
            //configure the renderer

            sceneContext.sceneRenderer.TimeMultiplier = definition.SceneDefinition.timeMultiplier;
            bool drawHDR = false;
            bool disableShadows = false;
            //foggy scenes should not cast shadows. They look gross.
            //scenes with disabled shadows should not cast shadow.
            if (definition.SceneDefinition.disableSunShadow)
            {
                disableShadows = true;
            }

            // Foggy, rainy and snowy weather turn shadows off even when the scene itself allows
            // sun shadows.
            if (definition.Weather == SceneWeather.Foggy ||
                definition.Weather == SceneWeather.Rainy ||
                definition.Weather == SceneWeather.Snowy)
            {
                disableShadows = true;
            }
            bool disableDOF = false;
            bool disableMotionBlur = false;
            bool disableBloom = false;
            // Shadows are the only setting that varies here; HDR, depth of field, motion blur and
            // bloom always get the fixed values above.
            sceneContext.sceneRenderer.Initialize(1, drawHDR, disableShadows, disableDOF, disableMotionBlur, disableBloom);

            //-------------------------------
            //prepare the objects for drawing.
            sceneContext.PrepareForDraw();

            //-------------------------------------
            //enable all of the systems for the overview

            if (sceneContext.physicsContext != null)
            {
                sceneContext.physicsContext.Enabled = true;
            }

            if (sceneContext.soundContext != null)
            {
                sceneContext.soundContext.Enabled = true;
            
                //start menu music
                if (definition.SceneDefinition.music != null &&
                    definition.SceneDefinition.music != "")
                {
                    // Music is started only when the scene has a sound context and a non-empty
                    // music name; the returned cue is kept in music.
                    music = Globals.audioManager.SetMusic(definition.SceneDefinition.music);
                }
            }

            // Synchronizes once so scene and sound state are consistent before the first Update.
            Synchronize();

            if (sceneContext.aiContext != null)
            {
                sceneContext.aiContext.Enabled = true;
            }
            sceneContext.sceneRenderer.Enabled = true;
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Respond to user input, changing selection.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // We pass in our ControllingPlayer, which may either be null (to
            // accept input from any player) or a specific index. If we pass a null
            // controlling player, the InputState helper returns to us which player
            // actually provided the input.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Only flags the exit; the screen closes on the next Synchronize.
                SendExitCommand = true;
                Globals.audioManager.PlaySound("menu_buttonA");
            }
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the background screen.
        /// </summary>
        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(otherScreenHasFocus, coveredByOtherScreen);

            float elapsedTime = Globals.elapsedTime;

            time += elapsedTime;

            //traverse the spline
            if (sceneContext.spline == null)//rarely happens, except on tracks that don't have splines.
            {
                // Without a spline the camera sits at the origin looking along +X.
                camera.SetLookAt(Vector3.Zero, Vector3.UnitX, Vector3.Up);
            }
            else
            {
                float frontDistance = 10.0f;
                // The camera advances 5 path units per second and looks 10 units ahead. After 4
                // seconds it sits at distance 20, raised 2 units, and looks at distance 30, raised
                // 1 unit, so it tilts slightly down the track.
                float locationValue = time * 5.0f;
                Vector3 lookAt = sceneContext.spline.EvaluateSplineFromPath(locationValue + frontDistance) + Vector3.Up;
                Vector3 traversalPoint = sceneContext.spline.EvaluateSplineFromPath(locationValue) + 2.0f * Vector3.Up;
                camera.SetLookAt(traversalPoint, lookAt, Vector3.Up);
            }
            // The scene updates after the camera is placed, so this frame uses the new view.
            sceneContext.Update(elapsedTime);
        }


        /// <summary>
        /// override the dispose so we can get rid of the world context.
        /// </summary>
        public override void Dispose()
        {
            if (sceneContext != null)
            {
                sceneContext.Dispose();
                // Clearing the reference makes a second Dispose call do nothing.
                sceneContext = null;
            }            
        }

        public override void Synchronize()
        {
            base.Synchronize();
            sceneContext.Synchronize();

            if (SendExitCommand)
            {
                // The flag is cleared before ExitScreen so the exit is requested only once.
                SendExitCommand = false;
                ExitScreen();
            }

            sceneContext.soundContext.Synchronize();
        }

        public override void PrepareForDraw()
        {
            // Renders view 0 from the camera positioned in Update.
            sceneContext.sceneRenderer.DrawView(0, camera, null);
        }

        public override void Draw()
        {
            SpriteBatch spriteBatch = Globals.spriteBatch;

            Viewport viewport = Globals.graphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

            byte fade = TransitionAlpha;

            // TransitionAlpha runs from 0 to 255, so 128 gives a fade of about 0.5.
            sceneContext.sceneRenderer.ComposeFinalView(fade/255.0f);
            
            //kind of gross. We get our views without text, then add the text at the end
            base.Draw();

            if (message != null)
            {
                SpriteFont font = Globals.screenManager.MenuTitleFont;
                Vector2 textSize = font.MeasureString(message);
                // Centers the text horizontally in the safe viewport and places it one line
                // spacing plus 10 pixels below its top.
                Vector2 baseTitlePosition = new Vector2(Globals.safeViewport.Center.X - textSize.X / 2, Globals.safeViewport.Top + 10 + (font.LineSpacing));
                spriteBatch.Begin();

                Globals.videoManager.DrawShadowedString(
                    message,
                    font,
                    baseTitlePosition,
                    1.0f,
                    new Color(255, 153, 51, TransitionAlpha));

                spriteBatch.End();
            }
        }


        #endregion
    }
}
