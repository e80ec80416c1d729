/*
 * Stages the end-of-tournament podium. LoadContent builds the scene, places one car per ranked
 * player with the first three on fixed podium spots, gives avatars rank-based animations aimed at
 * the winner's car, and starts applause. Each Update moves the camera from cameraStart toward
 * cameraEnd while the scene advances. Pressing select only raises SendExitCommand; the next
 * Synchronize exits, disposes the game context and pushes the single- or multi-player results
 * screen. PrepareForDraw renders the view and Draw composes it with the screen fade.
 */
using System.Collections.Generic;
using Game.AudioManagement;
using Game.GameManagement;
using Game.MenuManagement;
using Game.SceneManagement;
using Game.SceneManagement.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.Screens
{
    class PodiumScreen : MenuScreen
    {
        #region Private Fields (7) 

        GameContext GameContext;
        /// <summary>
        /// Raised by input or the message-box handler and consumed once in Synchronize, so exiting
        /// and the screen change happen in the synchronize step rather than during input handling.
        /// </summary>
        bool SendExitCommand;

        /// <summary>
        /// Camera path endpoints blended by transition; the two targets are equal, so only the
        /// position moves while the look-at point stays fixed.
        /// </summary>
        private Vector3 cameraEnd = new Vector3(-1.679f, 1.585f, 1.159f);
        private Vector3 cameraStart = new Vector3(-5.679f, 7.585f, -1.159f);
        private Vector3 targetStart = new Vector3(0.035f, 1.151f, -0.042f);
        private Vector3 targetEnd = new Vector3(0.035f, 1.151f, -0.042f);
        /// <summary>
        /// Blend factor kept in the range 0 to 1; transition_direction scales each step and is
        /// reset to 1 whenever the factor would drop below 0.
        /// </summary>
        private float transition = 0.0f;
        private float transition_direction = 1.0f;

        private SceneContext sceneContext;
        /// <summary>
        /// Filled in ranking order, so index 0 is the winner's car, which the avatars face.
        /// </summary>
        private List<DynamicObject> carInstances = new List<DynamicObject>();

        private CameraObject camera;

        /// <summary>
        /// Created only when audio is enabled, so it stays null otherwise.
        /// </summary>
        public SoundEmitter ambientSound;

        #endregion

        #region Constructor (1) 

        public PodiumScreen(GameContext GameContext, PlayerIndex? i_controllingPLayer)
            : base("Podium", "music_menuMorningWorkout", i_controllingPLayer)
        {
            this.GameContext = GameContext;
            SetHint1("Continue", "textures/menu_accept");
        }

        #endregion

        #region Drawing and Updating (10) 

        public override void LoadContent()
        {
            sceneContext = new SceneContext(Globals.contentManager.Load<SceneModel>("tracks/podium"),
                false, false, true, true, false);

            camera = new CameraObject(sceneContext);
            camera.SetPerspective(75,
                16f / 9f,
                0.1f,
                500f);

            sceneContext.sun.Immovable = true;
            // 10 * 60 * 60 = 36000, ten hours written in seconds.
            sceneContext.SetTime(10f * 60 * 60);
            sceneContext.SetWeather(SceneWeather.Sunny);
            sceneContext.sceneRenderer.Initialize(1, false, false, true, true, true);
            sceneContext.PrepareForDraw();

            sceneContext.sceneRenderer.EnableSkyDomeRendering = false;
            sceneContext.sceneRenderer.MotionBlurActive = false;
            sceneContext.sceneRenderer.LensFlareActive = false;
            sceneContext.sceneRenderer.ShadowActive = true;

            PlayerDefinition[] players;
            GameContext.GetTournamentRanking(out players);
            for (int i = 0; i < players.Length; i++)
            {
                var player = players[i];
                Transform t;
                // The first three ranks get fixed podium transforms; every later rank shares one
                // transform, so those cars occupy the same spot.
                if (i == 0)
                {
                    t = new Transform(
                    new Vector3(0.05f, 0.782f, 0.2f), Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(102.9f)));
                }
                else if (i == 1)
                {
                    t = new Transform(
                    new Vector3(0f, 0.562f, -1.066f), Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(96.95f)));
                }
                else if (i == 2)
                {
                    t = new Transform(
                    new Vector3(0.02f, 0.463f, 1.119f), Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(101.53f)));
                }
                else
                {
                    t = new Transform(
                    new Vector3(0.88f, 0.084f, 3.2f), Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(139f)));
                }

                var carModel = Globals.contentManager.Load<Game.SceneManagement.Model>(player.CarDefinition.Filename);
                carInstances.Add(new DynamicObject(sceneContext, t, carModel));
            }

            // Bounded by both counts so that a scene with fewer avatar slots than players is never
            // indexed past its end; players beyond the slots get no avatar.
            for (int i = 0; i < players.Length && i < sceneContext.AvatarObjects.Count; i++)
            {
                var player = players[i];
                // Only humans with a profile model replace the scene's avatar model; all others
                // keep the scene's own.
                if (player.IsHuman && player.Profile != null && player.Profile.model != null)
                {
                    sceneContext.AvatarObjects[i].model = player.Profile.model;
                }

                // Each rank takes the first entry of its animation list, so each list must be
                // non-empty; ranks from the fifth on keep the scene's animation.
                if (i == 0)
                {
                    sceneContext.AvatarObjects[i].animation = Globals.avatarModelManager.CelebrateAnimations[0];
                }
                else if (i == 1)
                {
                    sceneContext.AvatarObjects[i].animation = Globals.avatarModelManager.WaveAnimations[0];
                }
                else if (i == 2)
                {
                    sceneContext.AvatarObjects[i].animation = Globals.avatarModelManager.ClapAnimations[0];
                }
                else if (i == 3)
                {
                    sceneContext.AvatarObjects[i].animation = Globals.avatarModelManager.StandAnimations[0];
                }
            }

            // Requires at least one ranked player, since carInstances[0] is read.
            sceneContext.SetAvatarsTarget(carInstances[0]);

            sceneContext.sceneRenderer.UpdateCache();

            // One Update and Synchronize here place the camera at cameraStart and sync the scene
            // before the first draw; transition also advances by one step.
            Update(true, true);
            Synchronize();

            if (Globals.audioManager.Enabled)
            {
                ambientSound = new SoundEmitter(sceneContext.soundContext, "sfx_podiumApplause");

                ambientSound.Play();
            }

            // The sound context is enabled even when the audio manager is off.
            sceneContext.soundContext.Enabled = true;
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;
            // Select only sets the flag and plays a click; the exit itself waits for Synchronize.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                SendExitCommand = true;

                if (Globals.audioManager.Enabled)
                {
                    Globals.audioManager.soundsSoundBank.GetCue("menu_buttonA").Play();
                }
            }
        }

        void AbortGameMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            SendExitCommand = true;
        }

        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(otherScreenHasFocus, coveredByOtherScreen);

            float elapsedTime = Globals.elapsedTime;

            // The camera is placed from the current transition before it advances, so each frame
            // shows the previous step's blend.
            Vector3 camTarget = Vector3.Lerp(this.targetStart, this.targetEnd, this.transition);
            Vector3 camPos = Vector3.Lerp(this.cameraStart, this.cameraEnd, this.transition);
            camera.SetLookAt(camPos, camTarget, Vector3.Up);

            // At 0.05 per unit of elapsed time the camera needs 20 units to reach the end; if
            // elapsedTime is in seconds, that is 20 seconds. Once clamped at 1 the camera holds
            // still.
            transition += elapsedTime * transition_direction * 0.05f;
            if (transition > 1.0f)
            {
                transition = 1.0f;
            }
            else if (transition < 0.0f)
            {
                transition = 0.0f;
                transition_direction = 1.0f;
            }

            sceneContext.Update(elapsedTime);
        }

        public override void Dispose()
        {
            DisposeScene();
        }

        /// <summary>
        /// The null check and reset make repeat calls harmless. Update, Synchronize and drawing
        /// dereference sceneContext, so they must not run afterwards.
        /// </summary>
        public void DisposeScene()
        {
            if (sceneContext != null)
            {
                sceneContext.Dispose();
                sceneContext = null;
            }
        }

        public override void Synchronize()
        {
            base.Synchronize();

            sceneContext.Synchronize();

            if (SendExitCommand)
            {
                // Clearing the flag first makes the exit and the results-screen push happen only
                // once.
                SendExitCommand = false;
                ExitScreen();

                GameContext.Dispose();

                // Exactly one human player selects the single-player results; any other count,
                // including zero, selects the multi-player screen. Both receive this GameContext
                // after its Dispose call.
                if (GameContext.Definition.HumanPlayers == 1)
                {
                    Globals.screenManager.AddScreen(
                        new SpTournamentResultsScreen(
                            GameContext,
                            ControllingPlayer));
                }
                else
                {
                    Globals.screenManager.AddScreen(
                        new MpTournamentResultsScreen(
                            GameContext,
                            ControllingPlayer));
                }
            }

            sceneContext.soundContext.Synchronize();
        }

        public override void PrepareForDraw()
        {
            // Renders view 0 from the podium camera; Draw then composes that view.
            sceneContext.sceneRenderer.DrawView(0, this.camera, null);
        }

        public override void Draw()
        {
            // TransitionAlpha is mapped from 0–255 to 0–1, so 255 gives 1.0 and 128 about 0.5, and
            // the scene fades with the screen transition.
            sceneContext.sceneRenderer.ComposeFinalView(((float)TransitionAlpha) / 255.0f);

            base.Draw();
        }

        #endregion
    }
}
