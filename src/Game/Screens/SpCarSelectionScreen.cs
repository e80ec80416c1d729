/*
 * Runs the single-player car picker. Car definitions are grouped into models with colour variants,
 * and each variant becomes a 3D object in a private scene. The player steps between models with
 * left/right and between colours with up/down. HandleInput only records the choice and starts an
 * animation. Update advances the shared transition value and moves the camera, and Synchronize
 * turns that value into scale, alpha and spin on the cars' world matrices. Once a choice or an
 * exit is final, Synchronize also swaps to the next screen. DrawOverlays then draws description
 * pictures, names, lock labels and arrows scaled to the render target.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game;
using Game.GameManagement;
using Game.SceneManagement;
using Game.SceneManagement.Objects;
using Model = Game.SceneManagement.Model;
using Game.MenuManagement;
using Game.VideoManagement;

namespace Game.Screens
{
    /// <summary>
    /// Most screen state is index pairs. selectedCarModel/selectedCarColor name the car shown now,
    /// and prevSelectedCarModel/prevSelectedCarColor name the one being faded or scaled away. Both
    /// pairs must stay valid indexes into carInstances and carDefinitions.
    /// </summary>
    class SpCarSelectionScreen : MenuScreen
    {
        #region Members

        /// <summary>
        /// On continue the chosen car is stored in this context and the context goes on to the next
        /// step; on exit it is disposed and cleared.
        /// </summary>
        GameContext GameContext;

        Texture2D backgroundTexture = null;
        SceneContext scene = null;
        CameraObject camera = null;

        /// <summary>
        /// Indexed [model][colour] and filled in step with carDefinitions, so the same two indexes
        /// reach a definition and its 3D object.
        /// </summary>
        List<List<DynamicObject>> carInstances = new List<List<DynamicObject>>();

        /// <summary>
        /// Each inner list holds consecutive global car definitions that share a ModelName; its
        /// entries are the colour variants of that model.
        /// </summary>
        List<List<CarDefinition>> carDefinitions = new List<List<CarDefinition>>();

        Texture2D rightArrow = null;
        Texture2D colorArrow = null;
        Texture2D colorButton = null;

        bool IsChangingModel = false;
        /// <summary>
        /// -1 for left, +1 for right. Update uses it to turn the camera one slot that way, and
        /// DrawOverlays uses it to pick which arrow is tinted.
        /// </summary>
        int ChangingModelDirection = 0;
        bool IsChangingColor = false;
        int ChangingColorDirection = 0;
        bool IsSpinning = false;
        /// <summary>
        /// Set when the spin finishes in Synchronize and acted on in the following Synchronize
        /// call.
        /// </summary>
        bool continueToTrackSelection = false;

        /// <summary>
        /// Set by cancel or by accepting the abort message box; the exit itself happens in
        /// Synchronize.
        /// </summary>
        bool SendExitCommand = false;

        /// <summary>
        /// Progress from 0 to 1 shared by the model change, colour change and spin animations. Only
        /// one of them runs at a time because HandleInput ignores input while any is active.
        /// </summary>
        float transition = 0;

        int selectedCarModel = 0;
        /// <summary>
        /// One entry per model, so each model remembers its own colour when the player moves away
        /// and comes back.
        /// </summary>
        List<int> selectedCarColor = new List<int>();
        int prevSelectedCarModel = 0;
        List<int> prevSelectedCarColor = new List<int>();

        List<float> angles = new List<float>();

        /// <summary>
        /// One description picture per model, at the same index as carDefinitions.
        /// </summary>
        List<Texture2D> descriptionTexture = new List<Texture2D>();

        /// <summary>
        /// True places the models on a ring around the origin and lets left/right wrap around.
        /// False lines them up along -X and stops at the ends.
        /// </summary>
        bool CircularDisposition = true;
        float CircularDispositionRadius = 3;
        /// <summary>
        /// Only used in the line layout, as the camera's position relative to the car it looks at.
        /// </summary>
        Vector3 cameraOffset = new Vector3(0, 2, -4);

        #endregion

        #region Initialization

        public SpCarSelectionScreen(GameContext GameContext, PlayerIndex? i_controllingPLayer = null)
            : base("Car Selection", "music_menuWelcomeShow", i_controllingPLayer)
        {
            this.GameContext = GameContext;

            SetHint1("Accept", "textures/menu_accept");
            SetHint2("Back", "textures/menu_back");
        }

        public override void LoadContent()
        {
            backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_background");

            scene = new SceneContext(null, false, false, false, false, false);
            camera = new CameraObject(scene);
            camera.SetPerspective(45.0f, 16.0f / 9.0f, 0.1f, 500);
            scene.sun.Immovable = true;
            scene.SetTime(43200);
            scene.SetWeather(SceneWeather.Sunny);
            scene.sceneRenderer.Initialize(1, false, true, true, true, true);
            scene.PrepareForDraw();

            scene.sceneRenderer.EnableSkyDomeRendering = false;
            scene.sceneRenderer.MotionBlurActive = false;
            scene.sceneRenderer.LensFlareActive = false;
            scene.sceneRenderer.ShadowActive = false;

            // Must run before the selection lookup below, because it creates the per-model colour
            // lists indexed there.
            InitializeModelSelection();

            // With no car chosen yet, start on model 0, colour 0. This needs at least one car
            // definition, or the list indexing fails.
            if (GameContext.Definition.PlayerDefinition[0].CarDefinition == null)
            {
                selectedCarModel = 0;
                prevSelectedCarModel = selectedCarModel;

                selectedCarColor[selectedCarModel] = 0;
                prevSelectedCarColor[selectedCarModel] = 0;
            }
            else
            {
                // Otherwise scan every model and colour for the stored definition, compared with
                // ==. If several match, the last one wins; if none match, the selection stays at
                // model 0, colour 0.
                for (int m = 0; m < carInstances.Count; m++)
                {
                    for (int c = 0; c < carInstances[m].Count; c++)
                    {
                        if (carDefinitions[m][c] == GameContext.Definition.PlayerDefinition[0].CarDefinition)
                        {
                            selectedCarModel = m;
                            prevSelectedCarModel = m;

                            selectedCarColor[selectedCarModel] = c;
                            prevSelectedCarColor[selectedCarModel] = c;
                        }
                    }
                }
            }

            DynamicObject activeCar = GetActiveCar();
            // Ring layout: the camera sits at twice the radius along the selected model's
            // direction, 1.5 up, and looks at the car on the ring, so the view points inward past
            // it. For example, with 4 models and model 1 selected, angle = π/2, look ≈ (0, 0, -3)
            // and position ≈ (0, 1.5, -6).
            if (CircularDisposition)
            {
                float angle = MathHelper.TwoPi * selectedCarModel / carDefinitions.Count;
                Vector3 look = new Vector3(CircularDispositionRadius * MathUtils.Cos(angle), 0.0f, -CircularDispositionRadius * MathUtils.Sin(angle));
                Vector3 position = new Vector3(2 * CircularDispositionRadius * MathUtils.Cos(angle), 1.5f, -2 * CircularDispositionRadius * MathUtils.Sin(angle));
                camera.SetLookAt(position, look, Vector3.Up);
            }
            else
            {
                // Line layout: the camera keeps cameraOffset from the selected car.
                Vector3 look = activeCar.Transform.Position;
                Vector3 position = look + cameraOffset;
                camera.SetLookAt(position, look, Vector3.Up);
            }

            // Runs one update and one synchronize pass at once, so rotation, scale and colour
            // multipliers are set before the first draw.
            Update(true, true);
            Synchronize();
        }

        /// <summary>
        /// Groups the definitions into models, then creates one scene object per definition.
        /// Grouping only compares each definition with the first entry of the last group, so
        /// variants of a model must be adjacent. ModelNames A, A, B, A give three groups: [A, A],
        /// [B] and [A].
        /// </summary>
        void InitializeModelSelection()
        {
            foreach (CarDefinition c in Globals.gameManager.carDefinitions)
            {
                if (carDefinitions.Count == 0 || carDefinitions[carDefinitions.Count - 1][0].ModelName != c.ModelName)
                {
                    carInstances.Add(new List<DynamicObject>());
                    carDefinitions.Add(new List<CarDefinition>());
                    selectedCarColor.Add(0);
                    prevSelectedCarColor.Add(0);
                    // The description picture comes only from the first definition of each group.
                    descriptionTexture.Add(Globals.contentManager.Load<Texture2D>(c.SpecificationFilename));
                }
                carDefinitions[carDefinitions.Count - 1].Add(c);
            }

            for (int m = 0; m < carDefinitions.Count; m++)
            {
                for (int c = 0; c < carDefinitions[m].Count; c++)
                {
                    Vector3 modelPosition;
                    // All colour variants of a model share one position, so the alpha set in
                    // Synchronize decides which of them is seen.
                    if (CircularDisposition)
                    {
                        // Models are spread evenly over the circle, and z is negated so that
                        // rising angle moves toward -Z. For example, with 4 models, m = 2 gives
                        // angle π and position (-3, 0, 0).
                        float angle = MathHelper.TwoPi * m / carDefinitions.Count;
                        modelPosition = new Vector3(CircularDispositionRadius * MathUtils.Cos(angle), 0.0f, -CircularDispositionRadius * MathUtils.Sin(angle));
                    }
                    else
                    {
                        // Line layout: model m sits 2m units along -X, so m = 3 is at x = -6.
                        modelPosition = -Vector3.UnitX * m * 2;
                    }

                    Model instanceModel = Globals.contentManager.Load<Model>(carDefinitions[m][c].Filename);
                    DynamicObject instanceDynamicObject = new DynamicObject(scene, new Transform(modelPosition, Quaternion.Identity), instanceModel);
                    // Turned on for every car, because Synchronize drives both visibility and
                    // locked dimming through ColorMultiplier.
                    instanceDynamicObject.modelInstance.renderData.ColorMultiplierEnabled = true;
                    carInstances[m].Add(instanceDynamicObject);
                }
            }

            // Reset here; LoadContent sets the real selection afterwards.
            selectedCarModel = 0;

            rightArrow = Globals.contentManager.Load<Texture2D>("textures/menu_arrow");
            colorButton = Globals.contentManager.Load<Texture2D>("textures/menu_carcolorbutton");
            colorArrow = Globals.contentManager.Load<Texture2D>("textures/menu_carcolorbutton_arrow");

            // Called once all car objects have been added to the scene.
            scene.sceneRenderer.UpdateCache();
        }
        #endregion

        #region Handle Input

        /// <summary>
        /// Input is ignored unless the screen is active and no model change, colour change or spin
        /// is running, so the prev/selected indexes cannot change mid-animation.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (this.ScreenState != ScreenState.Active || IsChangingModel || IsChangingColor || IsSpinning)
                return;

            PlayerIndex playerIndex;

            if (input.IsMenuLeft(ControllingPlayer, out playerIndex))
            {
                // In the line layout, left stops at model 0; on the ring it always wraps.
                if (selectedCarModel > 0 || CircularDisposition)
                {
                    IsChangingModel = true;

                    transition = 0;

                    // Keeps the outgoing car reachable through GetPrevCar while the animation
                    // runs.
                    prevSelectedCarColor[selectedCarModel] = selectedCarColor[selectedCarModel];
                    prevSelectedCarModel = selectedCarModel;

                    // Adding Count keeps the operand non-negative before %; with 5 models, 0
                    // becomes (0 - 1 + 5) % 5 = 4.
                    selectedCarModel = (selectedCarModel - 1 + carDefinitions.Count) % carDefinitions.Count;

                    ChangingModelDirection = -1;

                    Globals.audioManager.PlaySound("menu_selectionHorizontal");
                }
            }
            else
            if (input.IsMenuRight(ControllingPlayer, out playerIndex))
            {
                if (selectedCarModel < carDefinitions.Count - 1 || CircularDisposition)
                {
                    IsChangingModel = true;

                    transition = 0;

                    prevSelectedCarColor[selectedCarModel] = selectedCarColor[selectedCarModel];
                    prevSelectedCarModel = selectedCarModel;

                    // Wraps the last model to 0; in the line layout the guard above prevents that.
                    selectedCarModel = (selectedCarModel + 1 + carDefinitions.Count) % carDefinitions.Count;

                    ChangingModelDirection = 1;

                    Globals.audioManager.PlaySound("menu_selectionHorizontal");
                }
            }
            else
            if (input.IsMenuUp(ControllingPlayer, out playerIndex))
            {
                // Colour changes stay inside the current model. Prev and selected model end up the
                // same, and Synchronize cross-fades two variants at one position.
                IsChangingColor = true;

                transition = 0;

                ChangingColorDirection = 1;

                prevSelectedCarColor[selectedCarModel] = selectedCarColor[selectedCarModel];
                // Next variant with wrap-around; with 3 variants, 2 goes to 0.
                selectedCarColor[selectedCarModel] = (selectedCarColor[selectedCarModel] + 1) % carInstances[selectedCarModel].Count;
                prevSelectedCarModel = selectedCarModel;

                Globals.audioManager.PlaySound("sfx_airbrushColorSel");
            }
            else
            if (input.IsMenuDown(ControllingPlayer, out playerIndex))
            {
                IsChangingColor = true;

                transition = 0;

                ChangingColorDirection = -1;

                prevSelectedCarColor[selectedCarModel] = selectedCarColor[selectedCarModel];
                // Previous variant; adding Count avoids a negative operand, so with 3 variants (0
                // + 3 - 1) % 3 = 2.
                selectedCarColor[selectedCarModel] = (selectedCarColor[selectedCarModel] + carInstances[selectedCarModel].Count - 1) % carInstances[selectedCarModel].Count;
                prevSelectedCarModel = selectedCarModel;

                Globals.audioManager.PlaySound("sfx_airbrushColorSel");
            }
            else
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Trial-locked cars open the marketplace. Other unlocked cars start the spin that
                // leads to the next screen, and any other locked car only plays the refusal sound.
                if (Globals.IsTrialMode && GetActiveDefinition().LockedInTrial)
                {
                    Globals.game.ShowMarketPlace(playerIndex);
                    Globals.audioManager.PlaySound("menu_buttonA");
                }
                else
                if (Globals.gameManager.IsLocked(GetActiveDefinition()) == false)
                {
                    IsSpinning = true;
                    transition = 0;
                    Globals.audioManager.PlaySound("menu_buttonA");
                }
                else
                {
                    Globals.audioManager.PlaySound("menu_buttonB");
                }
            }
            else
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                Globals.audioManager.PlaySound("menu_buttonB");
                // With progress in the game, a message box asks first, and only accepting it sets
                // the exit flag.
                if (GameContext.Definition.HasSomeProgress)
                {
                    MessageBoxScreen messageBox = new MessageBoxScreen("There is a game running.\nAre you sure\nyou want to\nabort it?", playerIndex);
                    messageBox.Accepted += new EventHandler<PlayerIndexEventArgs>(AbortGameMessageBoxAccepted);
                    Globals.screenManager.AddScreen(messageBox);
                }
                else
                {
                    SendExitCommand = true;
                }
            }
        }

        /// <summary>
        /// The screen change itself waits for the next Synchronize.
        /// </summary>
        void AbortGameMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            SendExitCommand = true;
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Advances animation timing and the camera. The matching changes to car matrices and
        /// colours are made in Synchronize, which also ends each animation once transition reaches
        /// 1.
        /// </summary>
        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(otherScreenHasFocus, coveredByOtherScreen);

            float elapsedTime = Globals.elapsedTime;

            if (IsChangingModel)
            {
                // Rises 2.5 per unit of elapsed time, so a model change lasts 0.4 units. The clamp
                // makes Synchronize see exactly 1 at the end.
                transition += elapsedTime * 2.5f;
                if (transition >= 1.0f)
                {
                    transition = 1.0f;
                }

                DynamicObject activeObject = GetActiveCar();
                DynamicObject prevObject = GetPrevCar();

                if (CircularDisposition)
                {
                    // Lerps from the previous slot's angle by one step in the chosen direction
                    // rather than toward the new slot's own angle, so a wrap never sweeps the long
                    // way round. With 4 models, going right from 3 to 0 runs from 3π/2 to 2π,
                    // which matches model 0's angle of 0.
                    float prevAngle = MathHelper.TwoPi * prevSelectedCarModel / carDefinitions.Count;
                    float newAngle = prevAngle + ChangingModelDirection * MathHelper.TwoPi / carDefinitions.Count;

                    float angle = MathHelper.Lerp(prevAngle, newAngle, transition);

                    Vector3 look = new Vector3(CircularDispositionRadius * MathUtils.Cos(angle), 0.0f, -CircularDispositionRadius * MathUtils.Sin(angle));
                    Vector3 position = new Vector3(2 * CircularDispositionRadius * MathUtils.Cos(angle), 1.5f, -2 * CircularDispositionRadius * MathUtils.Sin(angle));
                    camera.SetLookAt(position, look, Vector3.Up);
                }
                else
                {
                    // Line layout: the look point slides from the old car to the new one, and the
                    // camera keeps a fixed offset from it.
                    Vector3 targetLook = activeObject.Transform.Position;
                    Vector3 currentLook = prevObject.Transform.Position;

                    Vector3 look = Vector3.Lerp(currentLook, targetLook, transition);
                    Vector3 position = look + cameraOffset;
                    camera.SetLookAt(position, look, Vector3.Up);
                }
            }
            else
            if (IsChangingColor)
            {
                // Colour changes and the spin both last 0.5 units of elapsed time.
                transition += elapsedTime * 2.0f;
                if (transition >= 1.0f)
                {
                    transition = 1.0f;
                }
            }
            else
            if (IsSpinning)
            {
                transition += elapsedTime * 2.0f;
                if (transition >= 1.0f)
                {
                    transition = 1.0f;
                }
            }

            // Every car, selected or not, turns slowly about the up axis in step with global time.
            // Only the rotation is replaced; the position is kept.
            for (int m = 0; m < carInstances.Count; m++)
            {
                for (int c = 0; c < carInstances[m].Count; c++)
                {
                    DynamicObject car = carInstances[m][c];
                    car.SetTransform(new Transform(car.Transform.Position, Quaternion.CreateFromAxisAngle(Vector3.Up, Globals.time * 0.1f)));
                }
            }

            scene.Update(elapsedTime);
        }

        public override void Dispose()
        {
            // Sets scene to null, so a second call does nothing.
            if (scene != null)
            {
                scene.Dispose();
                scene = null;
            }
        }

        /// <summary>
        /// Handles a pending exit or continue first, then applies the current animation to the
        /// cars. The scale and rotation matrices go in front of the existing world matrix. With
        /// XNA's row-vector order, each car is therefore scaled and spun about its own origin
        /// before its world placement.
        /// </summary>
        public override void Synchronize()
        {
            base.Synchronize();

            scene.Synchronize();

            // Exit takes priority over continue. It disposes the GameContext and returns to
            // SpMainScreen.
            if (SendExitCommand)
            {
                SendExitCommand = false;
                ExitScreen();

                if (GameContext != null)
                {
                    GameContext.Dispose();
                    GameContext = null;
                }

                Globals.screenManager.AddScreen(new SpMainScreen(this.ControllingPlayer));
            }
            else
            if (continueToTrackSelection)
            {
                continueToTrackSelection = false;
                // Stores the chosen variant in player 0's definition. QuickRace and TimeAttack
                // then go to track selection, while other modes finalize the definition and load
                // race 0 at once.
                GameContext.Definition.PlayerDefinition[0].CarDefinition = GetActiveDefinition();
                ExitScreen();

                if (GameContext.Definition.GameMode == GameMode.QuickRace ||
                    GameContext.Definition.GameMode == GameMode.TimeAttack)
                {
                    Globals.screenManager.AddScreen(new SpTrackSelectionScreen(GameContext, ControllingPlayer));
                }
                else
                {
                    GameContext.FinalizeDefinition();
                    GameContext.LoadRace(0, ControllingPlayer, false);
                }
            }

            // The selected model grows from scale 1 to 2 while the previous one shrinks from 2 to
            // 1; at transition 0.25 they are 1.25 and 1.75. Every colour variant of both models is
            // scaled, visible or not.
            if (IsChangingModel)
            {
                if (transition >= 1.0f)
                {
                    transition = 1.0f;
                    IsChangingModel = false;
                }

                for (int c = 0; c < carInstances[selectedCarModel].Count; c++)
                {
                    carInstances[selectedCarModel][c].modelInstance.renderData.worldMatrix =
                        Matrix.CreateScale(1 + transition) * carInstances[selectedCarModel][c].modelInstance.renderData.worldMatrix;
                }

                for (int c = 0; c < carInstances[prevSelectedCarModel].Count; c++)
                {
                    carInstances[prevSelectedCarModel][c].modelInstance.renderData.worldMatrix =
                        Matrix.CreateScale(2 - transition) * carInstances[prevSelectedCarModel][c].modelInstance.renderData.worldMatrix;
                }
            }
            else
            if (IsChangingColor)
            {
                // Cross-fade within one model: the new variant's alpha follows transition and the
                // old one's follows 1 - transition. Locked variants keep their alpha but have RGB
                // cut to a quarter.
                if (transition >= 1.0f)
                {
                    transition = 1.0f;
                    IsChangingColor = false;
                }

                DynamicObject activeCar = GetActiveCar();
                DynamicObject prevCar = GetPrevCar();

                activeCar.modelInstance.renderData.ColorMultiplier = new Vector4(1, 1, 1, transition);
                if (Globals.gameManager.IsLocked(GetActiveDefinition()))
                {
                    activeCar.modelInstance.renderData.ColorMultiplier *= new Vector4(0.25f, 0.25f, 0.25f, 1);
                }

                prevCar.modelInstance.renderData.ColorMultiplier = new Vector4(1, 1, 1, 1 - transition);
                if (Globals.gameManager.IsLocked(GetPrevDefinition()))
                {
                    prevCar.modelInstance.renderData.ColorMultiplier *= new Vector4(0.25f, 0.25f, 0.25f, 1);
                }

                // The selected model stays at double size during the colour change.
                for (int c = 0; c < carInstances[selectedCarModel].Count; c++)
                {
                    carInstances[selectedCarModel][c].modelInstance.renderData.worldMatrix = Matrix.CreateScale(2) * carInstances[selectedCarModel][c].modelInstance.renderData.worldMatrix;
                }
            }
            else
            if (IsSpinning)
            {
                // When the spin ends, the move to the next screen is flagged. It runs in the next
                // Synchronize, because this call is already past that check.
                if (transition >= 1.0f)
                {
                    transition = 1.0f;
                    IsSpinning = false;
                    continueToTrackSelection = true;
                }

                DynamicObject activeCar = GetActiveCar();

                // One full turn about Y over the animation (transition × 2π), on top of double
                // size.
                activeCar.modelInstance.renderData.worldMatrix = Matrix.CreateRotationY(transition * MathHelper.Pi * 2) * Matrix.CreateScale(2) * activeCar.modelInstance.renderData.worldMatrix;
            }
            else
            {
                // Idle state: the selected model is drawn at double size.
                for (int m = 0; m < carInstances.Count; m++)
                {
                    for (int c = 0; c < carInstances[m].Count; c++)
                    {
                        if (m == selectedCarModel)
                        {
                            carInstances[m][c].modelInstance.renderData.worldMatrix = Matrix.CreateScale(2) * carInstances[m][c].modelInstance.renderData.worldMatrix;
                        }
                    }
                }

                // Only each model's remembered colour is opaque; the other variants at the same
                // spot get alpha 0. Locked definitions are darkened to 25% RGB.
                for (int m = 0; m < carInstances.Count; m++)
                {
                    for (int c = 0; c < carInstances[m].Count; c++)
                    {
                        if (c == selectedCarColor[m])
                        {
                            carInstances[m][c].modelInstance.renderData.ColorMultiplier = Vector4.One;
                        }
                        else
                        {
                            carInstances[m][c].modelInstance.renderData.ColorMultiplier = new Vector4(1, 1, 1, 0);
                        }

                        if (Globals.gameManager.IsLocked(carDefinitions[m][c]))
                        {
                            carInstances[m][c].modelInstance.renderData.ColorMultiplier *= new Vector4(0.25f, 0.25f, 0.25f, 1);
                        }
                    }
                }
            }
        }

        public override void PrepareForDraw()
        {
            // Renders view 0 from the menu camera twice, passing the background texture on the
            // second call.
            scene.sceneRenderer.DrawView(0, camera, null);
            scene.sceneRenderer.DrawView(0, camera, backgroundTexture);
        }

        public override void Draw()
        {
            SpriteBatch spriteBatch = Globals.spriteBatch;
            Viewport viewport = Globals.graphicsDevice.Viewport;
            Rectangle fullScreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
            byte fade = TransitionAlpha;

            // The 3D view is composed with the screen fade, mapping TransitionAlpha from 0..255 to
            // 0..1. The 2D overlays are drawn over it, and the base menu draw comes last.
            scene.sceneRenderer.ComposeFinalView(TransitionAlpha / 255.0f);

            DrawOverlays();

            base.Draw();
        }

        /// <summary>
        /// These lookups index each model's remembered colour, so they rely on HandleInput keeping
        /// selectedCarColor and prevSelectedCarColor in range.
        /// </summary>
        CarDefinition GetActiveDefinition() { return carDefinitions[selectedCarModel][selectedCarColor[selectedCarModel]]; }
        CarDefinition GetPrevDefinition() { return carDefinitions[prevSelectedCarModel][prevSelectedCarColor[prevSelectedCarModel]]; }

        DynamicObject GetActiveCar() { return carInstances[selectedCarModel][selectedCarColor[selectedCarModel]]; }
        DynamicObject GetPrevCar() { return carInstances[prevSelectedCarModel][prevSelectedCarColor[prevSelectedCarModel]]; }

        void DrawOverlays()
        {
            Texture2D descr1Tex = descriptionTexture[selectedCarModel];

            RenderTarget2D renderTarget = scene.sceneRenderer.GetRenderTarget(0);
            // Overlay sizes follow the render target relative to 1280×720, using the smaller axis
            // scale so pictures keep their aspect and fit. For example, 1920×1080 gives 1.5, and
            // 1280×1024 gives min(1.0, 1.42) = 1.0.
            Vector2 renderTargetScale = new Vector2(renderTarget.Width / 1280.0f, renderTarget.Height / 720.0f);
            
            float maxScale = System.Math.Max(renderTargetScale.X, renderTargetScale.Y);
            float minScale = System.Math.Min(renderTargetScale.X, renderTargetScale.Y);

            if (true) // Descr Pictures
            {
                // During a model change, the old and new description pictures are drawn at the
                // same spot, centred at 50% width and 75% height, and cross-faded by transition.
                if (IsChangingModel)
                {
                    Texture2D descr2Tex = descriptionTexture[prevSelectedCarModel];

                    float scaledW = descr1Tex.Width * minScale;
                    float scaledH = descr1Tex.Height * minScale;
                    float px = renderTarget.Width * 0.5f - scaledW / 2;
                    float py = renderTarget.Height * 0.75f - scaledH / 2;

                    Globals.spriteBatch.Begin();
                    Globals.videoManager.DrawSprite(descr2Tex, (int)px, (int)py, (int)scaledW, (int)scaledH, new Color(255, 255, 255, (byte)(TransitionAlpha * (1 - transition))));
                    Globals.videoManager.DrawSprite(descr1Tex, (int)px, (int)py, (int)scaledW, (int)scaledH, new Color(255, 255, 255, (byte)(TransitionAlpha * transition)));
                    Globals.spriteBatch.End();
                }
                else
                {
                    float scaledW = descr1Tex.Width * minScale;
                    float scaledH = descr1Tex.Height * minScale;
                    float px = renderTarget.Width * 0.5f - scaledW / 2;
                    float py = renderTarget.Height * 0.75f - scaledH / 2;

                    Globals.spriteBatch.Begin();
                    // When idle, only the current picture is drawn, faded by the screen transition
                    // alone.
                    Globals.videoManager.DrawSprite(descr1Tex, (int)px, (int)py, (int)scaledW, (int)scaledH, new Color(255, 255, 255, TransitionAlpha));
                    Globals.spriteBatch.End();
                }
            }


            if (true)
            {
                // The old name fades out over the first half of a change (alpha 1 - 2t), and the
                // new name fades in over the second half (2t - 1). So t = 0.25 gives 0.5 and 0,
                // and t = 0.75 gives 0 and 0.5.
                if (IsChangingModel)
                {
                    string text;

                    bool active = Globals.gameManager.IsLocked(GetPrevDefinition());

                    text = GetPrevDefinition().FullName;
                    Vector2 dims = Globals.screenManager.MenuItemFont.MeasureString(text);

                    float alpha = this.IsChangingModel ? MathHelper.Clamp(1f - transition * 2.0f, 0.0f, 1.0f) : 1.0f;

                    Color color = new Color(255, 255, 255, (byte)(TransitionAlpha * alpha));
                    // Locked names are shown in mid grey and keep the fade alpha.
                    if (active)
                    {
                        byte grayScale = (byte)128;
                        color.R = color.G = color.B = grayScale;
                    }

                    Globals.spriteBatch.Begin();
                    Globals.videoManager.DrawShadowedString(text, Globals.screenManager.MenuItemFont,
                        new Vector2(renderTarget.Width * 0.5f, renderTarget.Height * 0.6f) - dims / 2,
                        1, color);

                    // A lock note goes one font line below the name. The trial wording is used
                    // only while trial mode is on and the car is trial-locked.
                    if (active)
                    {
                        if (GetPrevDefinition().LockedInTrial && Globals.IsTrialMode)
                        {
                            text = "(LOCKED IN TRIAL)";
                        }
                        else
                        {
                            text = "(LOCKED)";
                        }
                        dims = Globals.screenManager.MenuItemFont.MeasureString(text);
                        Globals.videoManager.DrawShadowedString(text, Globals.screenManager.MenuItemFont,
                            new Vector2(renderTarget.Width * 0.5f, renderTarget.Height * 0.6f + Globals.screenManager.MenuItemFont.LineSpacing) - dims / 2,
                            1, color);
                    }
                    Globals.spriteBatch.End();
                }

                {
                    bool active = Globals.gameManager.IsLocked(GetActiveDefinition());

                    string text = GetActiveDefinition().FullName;
                    Vector2 dims = Globals.screenManager.MenuItemFont.MeasureString(text);

                    // The name is centred at 60% height, and its position is truncated to whole
                    // pixels before drawing.
                    float px = renderTarget.Width * 0.5f - dims.X / 2;
                    float py = renderTarget.Height * 0.6f - dims.Y / 2;
                    float alpha = this.IsChangingModel ? MathHelper.Clamp(transition * 2.0f - 1.0f, 0.0f, 1.0f) : 1.0f;

                    Color color = new Color(255, 255, 255, (byte)(TransitionAlpha * alpha));
                    if (active)
                    {
                        byte grayScale = (byte)128;
                        color.R = color.G = color.B = grayScale;
                    }

                    Globals.spriteBatch.Begin();
                    Globals.videoManager.DrawShadowedString(text, Globals.screenManager.MenuItemFont, (float)(int)px, (float)(int)py, 1, color);

                    if (active)
                    {
                        if (GetActiveDefinition().LockedInTrial && Globals.IsTrialMode)
                        {
                            text = "(LOCKED IN TRIAL)";
                        }
                        else
                        {
                            text = "(LOCKED)";
                        }

                        dims = Globals.screenManager.MenuItemFont.MeasureString(text);
                        Globals.videoManager.DrawShadowedString(text, Globals.screenManager.MenuItemFont,
                            new Vector2(renderTarget.Width * 0.5f,
                                        renderTarget.Height * 0.6f + Globals.screenManager.MenuItemFont.LineSpacing) - dims / 2,
                            1, color);
                    }
                    Globals.spriteBatch.End();
                }
            }

            bool showAuxiliarItems = true;
            if (showAuxiliarItems)
            {
                // The model arrows sit at 10% and 90% of the width, centred vertically; the one at
                // 10% is the same texture flipped horizontally.
                float scaledW = rightArrow.Width * minScale;
                float scaledH = rightArrow.Height * minScale;

                Color colorLeft;
                // An arrow turns red while a model change with its direction value runs; the up
                // and down arrows do the same for colour changes.
                if (IsChangingModel && ChangingModelDirection == 1)
                {
                    colorLeft = new Color(255, 0, 0, TransitionAlpha);
                }
                else
                {
                    colorLeft = new Color(255, 255, 255, TransitionAlpha);
                }

                Color colorRight;
                if (IsChangingModel && ChangingModelDirection == -1)
                {
                    colorRight = new Color(255, 0, 0, TransitionAlpha);
                }
                else
                {
                    colorRight = new Color(255, 255, 255, TransitionAlpha);
                }

                Color colorUp;
                if (IsChangingColor && ChangingColorDirection == 1)
                {
                    colorUp = new Color(255, 0, 0, TransitionAlpha);
                }
                else
                {
                    colorUp = new Color(255, 255, 255, TransitionAlpha);
                }

                Color colorDown;
                if (IsChangingColor && ChangingColorDirection == -1)
                {
                    colorDown = new Color(255, 0, 0, TransitionAlpha);
                }
                else
                {
                    colorDown = new Color(255, 255, 255, TransitionAlpha);
                }

                Globals.spriteBatch.Begin();

                Globals.spriteBatch.Draw(rightArrow, new Rectangle((int)(renderTarget.Width * 0.9f - scaledW / 2),
                    (int)(renderTarget.Height * 0.5f - scaledH / 2), (int)scaledW, (int)scaledH), colorLeft);
                Globals.spriteBatch.Draw(rightArrow, new Rectangle((int)(renderTarget.Width * 0.1f - scaledW / 2),
                    (int)(renderTarget.Height * 0.5f - scaledH / 2), (int)scaledW, (int)scaledH), null, colorRight,
                    0.0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);

                // Color
                int arrowUpX = Globals.safeViewport.Left + 100;
                // The colour control is a stack placed from the safe viewport, starting at 75% of
                // its height: the up arrow, the button, then the same arrow flipped vertically.
                // The COLOR label sits 100 px to its left and 10 px below the top arrow.
                int arrowUpY = (int)(Globals.safeViewport.Top + Globals.safeViewport.Height * 0.75f);

                Globals.spriteBatch.Draw(colorArrow, new Rectangle(arrowUpX,
                    arrowUpY, colorArrow.Width, colorArrow.Height), null, colorUp);

                Globals.spriteBatch.Draw(colorButton, new Rectangle(arrowUpX,
                    arrowUpY + colorArrow.Height,
                    colorButton.Width,
                    colorButton.Height), null, new Color(255, 255, 255, TransitionAlpha));
                
                Globals.spriteBatch.Draw(colorArrow, new Rectangle(arrowUpX,
                    arrowUpY + colorArrow.Height + colorButton.Height, colorArrow.Width, colorArrow.Height), null, colorDown, 
                    0.0f, Vector2.Zero, SpriteEffects.FlipVertically, 0);

                Globals.videoManager.DrawShadowedString("COLOR", Globals.screenManager.MenuItemFont,
                    arrowUpX - 100,
                    (int)(arrowUpY + colorArrow.Height + 10), 1, new Color(255, 255, 255, TransitionAlpha));

                Globals.spriteBatch.End();
            }
        }

        #endregion
    }
}
