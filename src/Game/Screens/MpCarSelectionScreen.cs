/*
 * Runs a split-screen car picker for up to four local players, each with their own camera and
 * private copy of every car in one shared scene. Per-player SelectionData holds the state.
 * HandleInput starts model, color or confirm animations. Update advances their progress and moves
 * cameras. Synchronize clamps finished animations, scales and fades the car meshes, and acts on
 * the exit or continue flags. PrepareForDraw then renders each player's view with DrawOverlays
 * text on top, and Draw composes the four views. Once more than one player has joined and all
 * joined players are ready, the choices are written into GameContext and the next screen opens.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Game.MenuManagement;
using Game.GameManagement;
using Game.SceneManagement;
using Game.SceneManagement.Objects;

namespace Game.Screens
{
    internal class MpCarSelectionScreen : MenuScreen
    {
        /// <summary>
        /// Shared match setup. Car choices are written into its PlayerDefinition entries, and it is
        /// disposed and nulled when the player backs out to MpMenuScreen.
        /// </summary>
        GameContext GameContext;

        private Texture2D backgroundTexture;
        /// <summary>
        /// Filled once with one card per model group and shared by all four players, since every
        /// player gets the same grouping from the same definition list.
        /// </summary>
        private List<Texture2D> descriptionTexture = new List<Texture2D>();
        private Texture2D rightArrow;

        private SceneContext scene;
        /// <summary>
        /// One entry per player slot, indexed by the PlayerIndex cast to int. Each holds its own
        /// cameras and car instances inside the shared scene.
        /// </summary>
        private SelectionData[] selections = new SelectionData[4];

        /// <summary>
        /// Selects the ring layout, where browsing wraps around. The other choice is a straight row
        /// along negative X, where browsing stops at both ends.
        /// </summary>
        bool CircularDisposition = true;
        float CircularDispositionRadius = 3;

        /// <summary>
        /// Set in Update when everyone is ready and consumed in Synchronize. The screen change
        /// therefore happens in Synchronize, outside input handling.
        /// </summary>
        private bool continueToTrackSelection;
        /// <summary>
        /// Raised by a cancel from the controlling player or by accepting the abort message box.
        /// Synchronize reads and clears it before continueToTrackSelection, so exiting wins if both
        /// are set.
        /// </summary>
        private bool SendExitCommand;
        #region Constants

        /// <summary>
        /// Per-player picker state. carInstances and carDefinitions are parallel lists of model
        /// groups, and each inner list holds that model's color variants. selectedCarColor keeps
        /// one remembered color per model, so leaving a model and returning restores its last
        /// color.
        /// </summary>
        private class SelectionData
        {
            public bool enabled;
            public bool ready;
            public CameraObject camera;
            /// <summary>
            /// At most one of IsChangingModel, IsChangingColor and IsSpinning is set at a time,
            /// because HandleInput ignores a player while any of them is true. transition runs from
            /// 0 up to 1 for whichever one is active.
            /// </summary>
            public bool IsChangingModel;
            public bool IsChangingColor;
            public bool IsSpinning;
            public float transition;
            public int selectedCarModel;
            public int prevSelectedCarModel;
            /// <summary>
            /// Either -1 or +1. The ring camera uses it to step one slot from the previous angle,
            /// so a wrap from the last model to the first still moves a single step instead of
            /// sweeping back around the ring.
            /// </summary>
            public int ChangingModelDirection;
            public List<List<DynamicObject>> carInstances = new List<List<DynamicObject>>();
            public List<List<CarDefinition>> carDefinitions = new List<List<CarDefinition>>();
            public List<int> selectedCarColor = new List<int>();
            public List<int> prevSelectedCarColor = new List<int>();
        }
        /// <summary>
        /// Used only by the straight-row layout: the camera sits 2 units above and 4 units behind
        /// the focused car.
        /// </summary>
        Vector3 cameraOffset = new Vector3(0.0f, 2.0f, -4.0f);

        #endregion

        public MpCarSelectionScreen(GameContext GameContext, PlayerIndex? i_controllingPLayer)
            : base("Car Selection", "music_menuWelcomeShow", i_controllingPLayer)
        {
            this.GameContext = GameContext;
        }

        #region Initialization

        /// <summary>
        /// Builds the scene, creates every player's cars and cameras, and decides which slots start
        /// as joined. It then runs one Update and one Synchronize so the first drawn frame already
        /// shows scaled and faded cars.
        /// </summary>
        public override void LoadContent()
        {
            backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_background");

            // The scene's sun, time and weather are fixed, and sky, motion blur, lens flare and
            // shadows are turned off for this menu scene.
            scene = new SceneContext(null, false, false, false, false, false);
            scene.sun.Immovable = true;
            scene.SetTime(43200.0f);
            scene.SetWeather(SceneWeather.Sunny);
            scene.sceneRenderer.Initialize(
                4, 
                false,
                true,
                true,
                true, 
                true);
            scene.PrepareForDraw();
            scene.sceneRenderer.EnableSkyDomeRendering = false;
            scene.sceneRenderer.MotionBlurActive = false;
            scene.sceneRenderer.LensFlareActive = false;
            scene.sceneRenderer.ShadowActive = false;

            InitializeSelections();

            // A slot starts joined when its player is human and already has a car, for example
            // when returning to this screen. The controlling player is always joined, so at least
            // one view is active when someone controls the screen.
            for (int i = 0; i < 4; i++)
                if (GameContext.Definition.PlayerDefinition[i].IsHuman && GameContext.Definition.PlayerDefinition[i].CarDefinition != null)
                    selections[i].enabled = true;

            if (ControllingPlayer != null)
                selections[(int)ControllingPlayer].enabled = true;
            Update(true, true);
            Synchronize();
            // Locks the game loop to a 60 Hz fixed step.
            Globals.game.TargetElapsedTime = TimeSpan.FromSeconds(1.0 / 60.0);
        }

        public override void Dispose()
        {
            // The scene is nulled after disposal so a second Dispose call does nothing.
            if (scene != null)
            {
                scene.Dispose();
                scene = null;
            }
        }

        /// <summary>
        /// For each of the four slots, builds a camera sized to that slot's render target, groups
        /// the global car definitions into models, creates one scene object per definition, and
        /// points the camera at the player's current model.
        /// </summary>
        private void InitializeSelections()
        {
            for (int i = 0; i < 4; i++)
            {
                SelectionData s = selections[i] = new SelectionData();
                RenderTarget rt = scene.sceneRenderer.GetRenderTarget(i);
                s.camera = new CameraObject(scene);
                s.camera.SetPerspective(45.0f, (float)rt.Width / (float)rt.Height, 0.1f, 500.0f);

                // Grouping only compares each definition with the last group, so definitions with
                // the same ModelName must be adjacent. The order A, A, B, A gives three groups:
                // [A, A], [B] and [A].
                foreach (CarDefinition cd in Globals.gameManager.carDefinitions)
                {
                    if (s.carDefinitions.Count == 0 || s.carDefinitions[s.carDefinitions.Count - 1][0].ModelName != cd.ModelName)
                    {
                        s.carInstances.Add(new List<DynamicObject>());
                        s.carDefinitions.Add(new List<CarDefinition>());
                        s.selectedCarColor.Add(0);
                        s.prevSelectedCarColor.Add(0);
                    }

                    s.carDefinitions[s.carDefinitions.Count - 1].Add(cd);
                }

                for (int j = 0; j < s.carDefinitions.Count; j++)
                {
                    for (int k = 0; k < s.carDefinitions[j].Count; k++)
                    {
                        Vector3 position;
                        // Ring layout: model j out of N sits at angle 2πj/N on a circle of radius
                        // 3. With 5 models, model 2 is at 0.8π. Every color variant of a model
                        // shares one spot, and only the alpha of its color multiplier decides
                        // which one shows.
                        if (CircularDisposition)
                        {
                            float theta = MathHelper.TwoPi * j / s.carDefinitions.Count;
                            position = new Vector3(CircularDispositionRadius * MathUtils.Cos(theta), 0, -CircularDispositionRadius * MathUtils.Sin(theta));
                        }
                        else
                        {
                            // Row layout: model 3 sits at x = -6.
                            position = -Vector3.UnitX * j * 2.0f;
                        }
                        // Each player's set of cars is lifted by 1000 units per slot. Player 2's
                        // cars sit at Y = 2000, so each camera sees only its own player's cars
                        // even though the scene is shared.
                        position.Y += 1000 * i;
                        Game.SceneManagement.Model carModel = Globals.contentManager.Load<Game.SceneManagement.Model>(s.carDefinitions[j][k].Filename);
                        DynamicObject obj = new DynamicObject(scene, new Transform(position, Quaternion.Identity), carModel);
                        obj.modelInstance.renderData.ColorMultiplierEnabled = true;

                        s.carInstances[j].Add(obj);
                    }
                }

                s.selectedCarModel = 0;

                // One description card per model, in model order, as selectedCarModel indexes them.
                if (descriptionTexture.Count == 0)
                    foreach (List<CarDefinition> model in s.carDefinitions)
                        descriptionTexture.Add(Globals.contentManager.Load<Texture2D>(model[0].SpecificationFilename));

                rightArrow = Globals.contentManager.Load<Texture2D>("textures/menu_arrow");
                scene.sceneRenderer.UpdateCache();

                SelectionData selection = selections[i];

                // Restores an existing choice by searching every model and color for the player's
                // CarDefinition. If several entries match, the last one wins. With no choice set,
                // the player starts on model 0 with its stored color of 0.
                if (GameContext.Definition.PlayerDefinition[i].CarDefinition == null)
                    selection.selectedCarModel = 0;
                else
                    for (int j = 0; j < selection.carInstances.Count; j++)
                        for (int k = 0; k < selection.carInstances[j].Count; k++)
                            if (selection.carDefinitions[j][k] == GameContext.Definition.PlayerDefinition[i].CarDefinition)
                            {
                                selection.selectedCarModel = j;
                                selection.selectedCarColor[selection.selectedCarModel] = k;
                            }

                Vector3 cameraPosition;
                // Both points lie on the ray at the model's angle: one on the ring of cars at
                // radius 3 and 0.35 up, the other at radius 6 and one unit higher. Update uses the
                // same formula while it interpolates the angle.
                if (CircularDisposition)
                {
                    float theta = MathHelper.TwoPi * selection.selectedCarModel / selection.carDefinitions.Count;
                    cameraPosition = new Vector3(CircularDispositionRadius * MathUtils.Cos(theta), .35f + 1000 * i, -CircularDispositionRadius * MathUtils.Sin(theta));
                    Vector3 AimPosition = new Vector3(2 * CircularDispositionRadius * MathUtils.Cos(theta), .35f + 1000 * i + 1, -2 * CircularDispositionRadius * MathUtils.Sin(theta));
                    selection.camera.SetLookAt(AimPosition, cameraPosition, Vector3.Up);
                }
                else
                {
                    Vector3 eye = selection.carInstances[selection.selectedCarModel][selection.selectedCarColor[selection.selectedCarModel]].Transform.Position + Vector3.Up * 1000.0f * i;
                    cameraPosition = eye + cameraOffset;
                    selection.camera.SetLookAt(cameraPosition, eye, Vector3.Up);
                }
            }
        }

        #endregion

        #region Input

        /// <summary>
        /// Processes at most one action per player per call, in this order of priority: left,
        /// right, up, down, select, join, cancel. Players in the middle of an animation are skipped
        /// until Synchronize clears their flag.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (ScreenState != ScreenState.Active)
                return;

            for (int i = 0; i < 4; i++)
            {
                SelectionData selection = selections[i];

                // The block after the continue runs only for players who are not currently
                // animating.
                if (selection.IsChangingModel || selection.IsChangingColor || selection.IsSpinning)
                    continue;
                {
                    PlayerIndex player;

                    if (selection.enabled && !selection.ready && input.IsMenuLeft((PlayerIndex)i, out player))
                    {
                        // Going left wraps on the ring. With 5 models, (0 - 1 + 5) % 5 gives 4. In
                        // the row layout, going left is blocked at model 0.
                        if (selection.selectedCarModel > 0 || CircularDisposition)
                        {
                            selection.IsChangingModel = true;
                            selection.transition = 0.0f;
                            // The outgoing model and its color are saved before the index changes.
                            // Update and Synchronize need both the old and the new car to
                            // crossfade and rescale them.
                            selection.prevSelectedCarColor[selection.selectedCarModel] = selection.selectedCarColor[selection.selectedCarModel];
                            selection.prevSelectedCarModel = selection.selectedCarModel;
                            selection.selectedCarModel = (selection.selectedCarModel - 1 + selection.carDefinitions.Count) % selection.carDefinitions.Count;
                            selection.ChangingModelDirection = -1;

                            Globals.audioManager.PlaySound("menu_selectionHorizontal");
                        }
                    }
                    else if (selection.enabled && !selection.ready && input.IsMenuRight((PlayerIndex)i, out player))
                    {
                        // Going right wraps with (4 + 1 + 5) % 5 = 0 for 5 models. The extra +
                        // Count has no effect here and only mirrors the left case.
                        if (selection.selectedCarModel < selection.carDefinitions.Count - 1 || CircularDisposition)
                        {
                            selection.IsChangingModel = true;
                            selection.transition = 0.0f;
                            selection.prevSelectedCarColor[selection.selectedCarModel] = selection.selectedCarColor[selection.selectedCarModel];
                            selection.prevSelectedCarModel = selection.selectedCarModel;
                            selection.selectedCarModel = (selection.selectedCarModel + 1 + selection.carDefinitions.Count) % selection.carDefinitions.Count;
                            selection.ChangingModelDirection = 1;

                            Globals.audioManager.PlaySound("menu_selectionHorizontal");
                        }
                    }
                    else if (selection.enabled && !selection.ready && input.IsMenuUp((PlayerIndex)i, out player))
                    {
                        // Up and down cycle through the color variants of the current model only.
                        // With 3 colors, going down from 0 gives (0 + 3 - 1) % 3 = 2. The saved
                        // previous color drives the crossfade.
                        selection.IsChangingColor = true;
                        selection.transition = 0.0f;
                        selection.prevSelectedCarColor[selection.selectedCarModel] = selection.selectedCarColor[selection.selectedCarModel];
                        selection.selectedCarColor[selection.selectedCarModel] = (selection.selectedCarColor[selection.selectedCarModel] + 1) % selection.carInstances[selection.selectedCarModel].Count;
                        selection.prevSelectedCarModel = selection.selectedCarModel;

                        Globals.audioManager.PlaySound("sfx_airbrushColorSel");
                    }
                    else if (selection.enabled && !selection.ready && input.IsMenuDown((PlayerIndex)i, out player))
                    {
                        selection.IsChangingColor = true;
                        selection.transition = 0.0f;
                        selection.prevSelectedCarColor[selection.selectedCarModel] = selection.selectedCarColor[selection.selectedCarModel];
                        selection.selectedCarColor[selection.selectedCarModel] = (selection.selectedCarColor[selection.selectedCarModel] + selection.carInstances[selection.selectedCarModel].Count - 1) % selection.carInstances[selection.selectedCarModel].Count;
                        selection.prevSelectedCarModel = selection.selectedCarModel;

                        Globals.audioManager.PlaySound("sfx_airbrushColorSel");
                    }
                    else if (selection.enabled && !selection.ready && input.IsMenuSelect((PlayerIndex)i, out player))
                    {
                        // In trial mode, a car marked LockedInTrial opens the marketplace instead
                        // of confirming. Another locked car only plays the rejecting sound. An
                        // unlocked car starts the confirm spin, and Synchronize turns that into
                        // ready.
                        if (Globals.IsTrialMode && this.GetActiveDefinition(i).LockedInTrial)
                        {
                            Globals.game.ShowMarketPlace(player);
                            Globals.audioManager.PlaySound("menu_buttonA");
                        }
                        else if (!Globals.gameManager.IsLocked(this.GetActiveDefinition(i)))
                        {
                            selection.IsSpinning = true;
                            selection.transition = 0.0f;

                            Globals.audioManager.PlaySound("menu_buttonA");
                        }
                        else
                            Globals.audioManager.PlaySound("menu_buttonB");
                    }
                    else if (!selection.enabled && !selection.ready && input.IsMenuSelect((PlayerIndex)i, out player))
                    {
                        selection.enabled = true;
                        Globals.audioManager.PlaySound("menu_buttonA");
                    }
                    else if (selection.enabled && input.IsMenuCancel((PlayerIndex)i, out player))
                    {
                        // Cancel steps back one level. A ready player becomes unready. A joined
                        // player leaves, except the controlling player, whose cancel leaves the
                        // whole screen after a confirmation if the game has progress.
                        if (selection.ready)
                            selection.ready = false;
                        else
                        {
                            if (ControllingPlayer != null && i == (int)ControllingPlayer)
                            {
                                if (GameContext.Definition.HasSomeProgress)
                                {
                                    MessageBoxScreen screen = new MessageBoxScreen("There is a game running.\nAre you sure\nyou want to\nabort it?", ControllingPlayer);
                                    screen.Accepted += AbortGameMessageBoxAccepted;
                                    Globals.screenManager.AddScreen(screen);
                                }
                                else
                                {
                                    SendExitCommand = true;
                                }
                            }
                            else
                            {
                                selection.enabled = false;
                            }
                        }

                        Globals.audioManager.PlaySound("menu_buttonB");
                    }
                }
            }
        }
        /// <summary>
        /// Only raises the flag, so the actual exit still happens in the next Synchronize.
        /// </summary>
        private void AbortGameMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            SendExitCommand = true;
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Advances each player's animation progress, moves the cameras during a model change,
        /// turns every car slowly, and checks whether all joined players are ready. Clamping at 1
        /// and clearing the flags happen later in Synchronize.
        /// </summary>
        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(otherScreenHasFocus, coveredByOtherScreen);

            float elapsedTime = Globals.elapsedTime;

            for (int i = 0; i < 4; i++)
            {
                SelectionData selection = selections[i];

                if (selection.IsChangingModel)
                {
                    // A model change takes 1 / 2.5 = 0.4 s. Color changes and the confirm spin use
                    // a rate of 2, so they take 0.5 s.
                    selection.transition += elapsedTime * 2.5f;
                    DynamicObject obj = selection.carInstances[selection.selectedCarModel][selection.selectedCarColor[selection.selectedCarModel]];
                    DynamicObject prevObj = selection.carInstances[selection.prevSelectedCarModel][selection.prevSelectedCarColor[selection.prevSelectedCarModel]];

                    if (CircularDisposition)
                    {
                        // Interpolates from the previous angle by one step in
                        // ChangingModelDirection. With 5 models going right from model 4, the
                        // angle goes from 1.6π to 2π, the same place as model 0, so the camera
                        // keeps moving forward past the wrap.
                        float prevtheta = MathHelper.TwoPi * selection.prevSelectedCarModel / selection.carDefinitions.Count;
                        float theta = prevtheta + selection.ChangingModelDirection * MathHelper.TwoPi / selection.carDefinitions.Count;
                        float theta2 = MathHelper.Lerp(prevtheta, theta, selection.transition);
                        Vector3 cameraPosition = new Vector3(CircularDispositionRadius * MathUtils.Cos(theta2), .35f + 1000 * i, -CircularDispositionRadius * MathUtils.Sin(theta2));
                        Vector3 AimPosition = new Vector3(2 * CircularDispositionRadius * MathUtils.Cos(theta2), .35f + 1000 * i + 1, -2 * CircularDispositionRadius * MathUtils.Sin(theta2));
                        selection.camera.SetLookAt(AimPosition, cameraPosition, Vector3.Up);
                    }
                    else
                    {
                        // Row layout: the camera follows a point moving in a straight line from
                        // the old car's position to the new one, lifted to this player's height.
                        Vector3 eye = Vector3.Lerp(prevObj.Transform.Position, obj.Transform.Position, selection.transition) + Vector3.Up * 1000.0f * i;
                        Vector3 cameraPosition = eye + cameraOffset;
                        selection.camera.SetLookAt(cameraPosition, eye, Vector3.Up);
                    }
                }
                else if (selection.IsChangingColor)
                {
                    selection.transition += elapsedTime * 2.0f;
                }
                else if (selection.IsSpinning)
                {
                    selection.transition += elapsedTime * 2.0f;
                }

                // Every car, selected or not, gets the same yaw, which grows with global time at
                // 0.1 rad per second. Its position stays unchanged.
                for (int j = 0; j < selection.carInstances.Count; j++)
                {
                    for (int k = 0; k < selection.carInstances[j].Count; k++)
                    {
                        DynamicObject obj = selection.carInstances[j][k];
                        obj.SetTransform(new Transform(obj.Transform.Position,
                            Quaternion.CreateFromAxisAngle(Vector3.Up, Globals.time * 0.1f)));
                    }
                }
            }

            if (ScreenState == ScreenState.Active)
            {
                int PlayerEnabled = 0;
                int PlayerReady = 0;
                for (int i = 0; i < 4; i++)
                {
                    SelectionData selection = selections[i];
                    if (selection.enabled) PlayerEnabled++;
                    if (selection.enabled && selection.ready) PlayerReady++;
                }
                // Continuing needs at least two joined players, all of them ready. A single player
                // alone can never continue from this screen.
                if (PlayerEnabled > 1 && PlayerEnabled == PlayerReady) continueToTrackSelection = true;
            }


            scene.Update(elapsedTime);
        }

        /// <summary>
        /// Applies the results of Update. It first handles a pending exit or continue, then writes
        /// per-player scale, rotation and color-multiplier changes into the render data of the car
        /// meshes. Scales are multiplied in front of each world matrix, so they act about the car's
        /// own origin.
        /// </summary>
        public override void Synchronize()
        {
            base.Synchronize();

            scene.Synchronize();

            if (SendExitCommand)
            {
                SendExitCommand = false;
                // Leaving disposes the shared GameContext before returning to MpMenuScreen, so
                // nothing else may keep using it after this.
                this.ExitScreen();
                if (GameContext != null)
                {
                    GameContext.Dispose();
                    GameContext = null;
                }
                Globals.screenManager.AddScreen(new MpMenuScreen(ControllingPlayer));
            }
            else if (continueToTrackSelection)
            {
                continueToTrackSelection = false;
                for (int i = 0; i < 4; i++)
                {
                    SelectionData selection = selections[i];

                    if (selection.ready)
                    {
                        // A ready slot is tied to its own pad index and gets the car it has
                        // chosen. All other slots get PadIndex -1.
                        GameContext.Definition.PlayerDefinition[i].PadIndex = i;
                        GameContext.Definition.PlayerDefinition[i].CarDefinition = this.GetActiveDefinition(i);
                    }
                    else
                    {
                        GameContext.Definition.PlayerDefinition[i].PadIndex = -1;
                    }
                }
                this.ExitScreen();
                // QuickRace and TimeAttack go on to track selection. Every other mode finalizes
                // the definition and loads race 0 directly.
                if (GameContext.Definition.GameMode == GameMode.QuickRace ||
                    GameContext.Definition.GameMode == GameMode.TimeAttack)
                {
                    Globals.screenManager.AddScreen(new MpTrackSelectionScreen(GameContext, ControllingPlayer));
                }
                else
                {
                    GameContext.FinalizeDefinition();
                    GameContext.LoadRace(0, ControllingPlayer, false);
                }
            }

            for (int i = 0; i < 4; i++)
            {
                SelectionData selection = selections[i];

                if (selection.IsChangingModel)
                {
                    // The flag stays set during the Synchronize in which transition reaches 1, so
                    // the final frame is drawn at exactly the end values before the idle branch
                    // takes over.
                    if (selection.transition >= 1.0f)
                    {
                        selection.transition = 1.0f;
                        selection.IsChangingModel = false;
                    }
                    // The new model grows from scale 1 to 2 while the previous one shrinks from 2
                    // to 1. At t = 0.25 they are at 1.25 and 1.75. Every color variant is scaled,
                    // including those hidden by alpha.
                    for (int j = 0; j < selection.carInstances[selection.selectedCarModel].Count; j++)
                        selection.carInstances[selection.selectedCarModel][j].modelInstance.renderData.worldMatrix =
                            Matrix.CreateScale(1.0f + selection.transition) * selection.carInstances[selection.selectedCarModel][j].modelInstance.renderData.worldMatrix;
                    for (int j = 0; j < selection.carInstances[selection.prevSelectedCarModel].Count; j++)
                        selection.carInstances[selection.prevSelectedCarModel][j].modelInstance.renderData.worldMatrix =
                            Matrix.CreateScale(2.0f - selection.transition) * selection.carInstances[selection.prevSelectedCarModel][j].modelInstance.renderData.worldMatrix;
                }
                else if (selection.IsChangingColor)
                {
                    if (selection.transition >= 1.0f)
                    {
                        selection.transition = 1.0f;
                        selection.IsChangingColor = false;
                    }
                    DynamicObject obj = selection.carInstances[selection.selectedCarModel][selection.selectedCarColor[selection.selectedCarModel]];
                    DynamicObject prevObj = selection.carInstances[selection.selectedCarModel][selection.prevSelectedCarColor[selection.selectedCarModel]];

                    // Crossfade: the new color's alpha rises to t while the old one's falls to 1 -
                    // t. A locked car has its RGB cut to a quarter, and alpha is left as it is.
                    obj.modelInstance.renderData.ColorMultiplier = new Vector4(1, 1, 1, selection.transition);
                    if (Globals.gameManager.IsLocked(this.GetActiveDefinition(i)))
                        obj.modelInstance.renderData.ColorMultiplier *= new Vector4(.25f, .25f, .25f, 1);
                    prevObj.modelInstance.renderData.ColorMultiplier = new Vector4(1, 1, 1, 1 - selection.transition);
                    if (Globals.gameManager.IsLocked(this.GetPrevDefinition(i)))
                        prevObj.modelInstance.renderData.ColorMultiplier *= new Vector4(.25f, .25f, .25f, 1);

                    for (int j = 0; j < selection.carInstances[selection.selectedCarModel].Count; j++)
                        selection.carInstances[selection.selectedCarModel][j].modelInstance.renderData.worldMatrix =
                            Matrix.CreateScale(2.0f) * selection.carInstances[selection.selectedCarModel][j].modelInstance.renderData.worldMatrix;
                }
                else if (selection.IsSpinning)
                {
                    // At the end of the spin, transition is reset to 0, so the last frame is drawn
                    // with no rotation. The player is then marked ready, which blocks further
                    // browsing until cancel.
                    if (selection.transition >= 1.0f)
                    {
                        selection.IsSpinning = false;
                        selection.transition = 0f;
                        selection.ready = true;
                    }
                    DynamicObject obj = selection.carInstances[selection.selectedCarModel][selection.selectedCarColor[selection.selectedCarModel]];
                    // One full turn about Y, applied before the doubled scale, on top of the slow
                    // idle yaw.
                    obj.modelInstance.renderData.worldMatrix =
                            Matrix.CreateRotationY(selection.transition * MathHelper.Pi * 2.0f) *
                            Matrix.CreateScale(2.0f) * obj.modelInstance.renderData.worldMatrix;
                }
                else
                {
                    // Idle state: only the selected model is shown at double size. Each model
                    // shows only its remembered color at alpha 1, and the others are hidden with
                    // alpha 0. A locked definition keeps that alpha but has RGB set to 0.25.
                    for (int j = 0; j < selection.carInstances.Count; j++)
                        for (int k = 0; k < selection.carInstances[j].Count; k++)
                            if (j == selection.selectedCarModel)
                                selection.carInstances[j][k].modelInstance.renderData.worldMatrix =
                                    Matrix.CreateScale(2.0f) * selection.carInstances[j][k].modelInstance.renderData.worldMatrix;

                    for (int j = 0; j < selection.carInstances.Count; j++)
                        for (int k = 0; k < selection.carInstances[j].Count; k++)
                            if (k == selection.selectedCarColor[j])
                            {
                                selection.carInstances[j][k].modelInstance.renderData.ColorMultiplier = Vector4.One;
                            }
                            else
                            {
                                selection.carInstances[j][k].modelInstance.renderData.ColorMultiplier = Vector4.Zero;
                            }
                    for (int j = 0; j < selection.carInstances.Count; j++)
                        for (int k = 0; k < selection.carInstances[j].Count; k++)
                            if (Globals.gameManager.IsLocked(selection.carDefinitions[j][k]))
                                selection.carInstances[j][k].modelInstance.renderData.ColorMultiplier = new Vector4(.25f, .25f, .25f, selection.carInstances[j][k].modelInstance.renderData.ColorMultiplier.W);
                }
            }
        }

        /// <summary>
        /// Renders each player's slot into its own render target. A joined slot gets its camera's
        /// view of the scene. A slot that has not joined is cleared to black and filled with the
        /// background tinted gray. DrawOverlays then draws that slot's text and arrows.
        /// </summary>
        public override void PrepareForDraw()
        {
            for (int i = 0; i < 4; i++)
            {
                SelectionData s = selections[i];

                if (s.enabled)
                {
                    scene.sceneRenderer.DrawView(i, s.camera, null);
                    scene.sceneRenderer.DrawView(i, s.camera, backgroundTexture);
                }
                else
                {
                    RenderTarget2D rt = scene.sceneRenderer.GetRenderTarget(i);
                    Viewport vp = Globals.graphicsDevice.Viewport;
                    Rectangle target = new Rectangle(0, 0, rt.Width, rt.Height);

                    // The depth-stencil buffer is detached because this slot only needs a 2D
                    // sprite fill.
                    Globals.graphicsDevice.SetRenderTarget(0, rt);
                    Globals.graphicsDevice.DepthStencilBuffer = null;
                    Globals.graphicsDevice.Clear(Color.Black);

                    Globals.spriteBatch.Begin();
                    Globals.spriteBatch.Draw(backgroundTexture, target, Color.Gray);
                    Globals.spriteBatch.End();
                }

                DrawOverlays(i);
            }
        }

        public override void Draw()
        {
            // TransitionAlpha runs from 0 to 255, so dividing by 255 gives the 0 to 1 opacity used
            // when the four views are combined.
            scene.sceneRenderer.ComposeFinalView(TransitionAlpha / 255.0f);
            base.Draw();
        }

        #endregion

        #region Navigation

        /// <summary>
        /// These four helpers look up the definition or scene object of the current or previous
        /// model, using the color each of those models remembers.
        /// </summary>
        private CarDefinition GetActiveDefinition(int s)
        {
            SelectionData selection = selections[s];
            return selection.carDefinitions[selection.selectedCarModel][selection.selectedCarColor[selection.selectedCarModel]];
        }
        private CarDefinition GetPrevDefinition(int s)
        {
            SelectionData selection = selections[s];
            return selection.carDefinitions[selection.prevSelectedCarModel][selection.prevSelectedCarColor[selection.prevSelectedCarModel]];
        }
        private DynamicObject GetActiveCar(int s)
        {
            SelectionData selection = selections[s];
            return selection.carInstances[selection.selectedCarModel][selection.selectedCarColor[selection.selectedCarModel]];
        }
        private DynamicObject GetPrevCar(int s)
        {
            SelectionData selection = selections[s];
            return selection.carInstances[selection.prevSelectedCarModel][selection.prevSelectedCarColor[selection.prevSelectedCarModel]];
        }

        /// <summary>
        /// Draws the car name with a locked note, the two browsing arrows and a pulsing Ready label
        /// for a joined slot. For an open slot it draws a pulsing Press A prompt, except while the
        /// screen is fading out.
        /// </summary>
        private void DrawOverlays(int s)
        {
            SelectionData selection = selections[s];

            if (selection.enabled)
            {
                Texture2D description = descriptionTexture[selection.selectedCarModel];
                RenderTarget2D rt = scene.sceneRenderer.GetRenderTarget(s);

                // Scale of this render target compared with a 1280 by 720 layout. A 640 by 360
                // target gives 0.5 on both axes, and the arrow size uses the smaller of the two.
                Vector2 fullScale = new Vector2(((float)rt.Width / 1280.0f), ((float)rt.Height / 720.0f));
                float maxScale = Math.Max(fullScale.X, fullScale.Y);
                float minScale = Math.Min(fullScale.X, fullScale.Y);

                if (true) //the car name
                {
                    if (selection.IsChangingModel)
                    {
                        bool PrevIsLocked = Globals.gameManager.IsLocked(this.GetPrevDefinition(s));
                        string text = this.GetPrevDefinition(s).FullName;
                        Vector2 size = Globals.screenManager.MenuItemFont.MeasureString(text);
                        float posx = (float)rt.Width * 0.5f - size.X * 0.5f;
                        float posy = (float)rt.Height * 0.755f - size.Y * 0.5f;
                        // During a model change, the old name fades out over the first half and
                        // the new name fades in over the second. At t = 0.25 the old alpha is 0.5
                        // and the new alpha is 0. At t = 0.75 they are 0 and 0.5.
                        float alpha = selection.IsChangingModel ? MathHelper.Clamp(1.0f - selection.transition * 2.0f, 0.0f, 1.0f) : 1.0f;
                        Color color = new Color(255, 255, 255, (byte)(TransitionAlpha * alpha));
                        // The name of a locked car is drawn in mid gray, with a note below it one
                        // font line lower, reading LOCKED IN TRIAL in trial mode or LOCKED
                        // otherwise.
                        if (PrevIsLocked)
                        {
                            int c = 128;
                            color.R = color.G = (byte)c;
                            color.B = (byte)c;
                        }

                        Globals.spriteBatch.Begin();
                        Globals.videoManager.DrawShadowedString(text, Globals.screenManager.MenuItemFont, (int)posx, (int)posy, 1.0f, color);
                        if (PrevIsLocked)
                        {
                            if (this.GetPrevDefinition(s).LockedInTrial && Globals.IsTrialMode)
                            {
                                text = "(LOCKED IN TRIAL)";
                            }
                            else
                            {
                                text = "(LOCKED)";
                            }
                            size = Globals.screenManager.MenuItemFont.MeasureString(text);
                            posx = (float)rt.Width * 0.5f;
                            posy = (float)rt.Height * 0.755f + Globals.screenManager.MenuItemFont.LineSpacing;
                            Globals.videoManager.DrawShadowedString(text, Globals.screenManager.MenuItemFont, new Vector2((float)rt.Width * 0.5f, (float)rt.Height * 0.755f + Globals.screenManager.MenuItemFont.LineSpacing) - size / 2.0f, 1.0f, color);
                        }
                        Globals.spriteBatch.End();
                    }
                    {
                        // The current car's name is always drawn. Outside a model change its alpha
                        // is 1.
                        bool PrevIsLocked = Globals.gameManager.IsLocked(this.GetActiveDefinition(s));
                        string text = this.GetActiveDefinition(s).FullName;
                        Vector2 size = Globals.screenManager.MenuItemFont.MeasureString(text);
                        float posx = (float)rt.Width * 0.5f - size.X * 0.5f;
                        float posy = (float)rt.Height * 0.755f - size.Y * 0.5f;
                        float alpha = selection.IsChangingModel ? MathHelper.Clamp(selection.transition * 2.0f - 1.0f, 0.0f, 1.0f) : 1.0f;
                        Color color = new Color(255, 255, 255, (byte)(TransitionAlpha * alpha));
                        if (PrevIsLocked)
                        {
                            int c = 128;
                            color.R = color.G = (byte)c;
                            color.B = (byte)c;
                        }

                        Globals.spriteBatch.Begin();
                        Globals.videoManager.DrawShadowedString(text, Globals.screenManager.MenuItemFont, (int)posx, (int)posy, 1.0f, color);
                        if (PrevIsLocked)
                        {
                            if (this.GetActiveDefinition(s).LockedInTrial && Globals.IsTrialMode)
                            {
                                text = "(LOCKED IN TRIAL)";
                            }
                            else
                            {
                                text = "(LOCKED)";
                            }
                            size = Globals.screenManager.MenuItemFont.MeasureString(text);
                            posx = (float)rt.Width * 0.5f;
                            posy = (float)rt.Height * 0.755f + Globals.screenManager.MenuItemFont.LineSpacing;
                            Globals.videoManager.DrawShadowedString(text, Globals.screenManager.MenuItemFont, new Vector2((float)rt.Width * 0.5f, (float)rt.Height * 0.755f + Globals.screenManager.MenuItemFont.LineSpacing) - size / 2.0f, 1.0f, color);
                        }
                        Globals.spriteBatch.End();
                    }
                }
                if (true)
                {
                    float sizew = rightArrow.Width * 1.0f * minScale;
                    float sizeh = rightArrow.Height * 1.0f * minScale;
                    Color colorLeft;
                    // The unflipped arrow at 90% of the width turns red when the index went up.
                    // The flipped arrow at 10% turns red when it went down. A wrap from the last
                    // model to the first therefore lights the arrow on the 10% side.
                    if (selection.IsChangingModel && selection.prevSelectedCarModel < selection.selectedCarModel)
                        colorLeft = new Color(255, 0, 0, TransitionAlpha);
                    else
                        colorLeft = new Color(255, 255, 255, TransitionAlpha);
                    Color colorRight;
                    if (selection.IsChangingModel && selection.prevSelectedCarModel > selection.selectedCarModel)
                        colorRight = new Color(255, 0, 0, TransitionAlpha);
                    else
                        colorRight = new Color(255, 255, 255, TransitionAlpha);

                    Globals.spriteBatch.Begin();
                    Globals.spriteBatch.Draw(rightArrow, new Rectangle((int)((float)rt.Width * 0.9f - sizew * 0.5f), (int)((float)rt.Height * 0.5f - sizeh * 0.5f), (int)sizew, (int)sizeh), colorLeft);
                    Globals.spriteBatch.Draw(rightArrow, new Rectangle((int)((float)rt.Width * 0.1f - sizew * 0.5f), (int)((float)rt.Height * 0.5f - sizeh * 0.5f), (int)sizew, (int)sizeh), null, colorRight, 0.0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0.0f);
                    Globals.spriteBatch.End();
                }
                if (selection.ready)
                {
                    string text = "Ready";
                    Vector2 size = Globals.screenManager.MenuItemFont.MeasureString(text);
                    float posx = (float)rt.Width * 0.5f - size.X * 0.5f;
                    float posy = (float)rt.Height * 0.5f - size.Y * 0.5f;

                    Globals.spriteBatch.Begin();
                    // The color swings between white and orange-red following 0.5 +
                    // 0.5·sin(10·time), with one full cycle about every 0.63 s.
                    Globals.videoManager.DrawShadowedString(text, Globals.screenManager.MenuItemFont, (int)posx, (int)posy, 1.0f, Color.Lerp(new Color(255, 255, 255, TransitionAlpha), new Color(255, 51, 0, TransitionAlpha), 0.5f + 0.5f * MathUtils.Sin(10.0f * Globals.time)));
                    Globals.spriteBatch.End();
                }
            }
            else
            {
                // The Press A prompt is hidden while the screen transitions off.
                if (ScreenState != ScreenState.TransitionOff)
                {
                    RenderTarget2D rt = scene.sceneRenderer.GetRenderTarget(s);

                    Vector2 fullScale = new Vector2(((float)rt.Width / 1280.0f), ((float)rt.Height / 720.0f));
                    float maxScale = Math.Max(fullScale.X, fullScale.Y);
                    float minScale = Math.Min(fullScale.X, fullScale.Y);

                    string text = "Press A";
                    Vector2 size = Globals.screenManager.MenuItemFont.MeasureString(text);
                    float posx = (float)rt.Width * 0.5f - size.X * 0.5f;
                    float posy = (float)rt.Height * 0.5f - size.Y * 0.5f;

                    Globals.spriteBatch.Begin();
                    Globals.videoManager.DrawShadowedString(text, Globals.screenManager.MenuItemFont, (int)posx, (int)posy, 1.0f, Color.Lerp(new Color(255, 255, 255, TransitionAlpha), new Color(255, 51, 0, TransitionAlpha), 0.5f + 0.5f * MathUtils.Sin(10.0f * Globals.time)));
                    Globals.spriteBatch.End();
                }
            }
        }

        #endregion
    }
}
