/*
 * Shows a single-player track picker that crossfades between the previous and the newly chosen
 * scene definition, then sets up the first race of the shared GameContext and loads it.
 * HandleInput only records one pending command flag or the start request. Synchronize consumes
 * that flag to change SelectedTrack and restart the transition, and Update captures the frame time
 * the transition advances by. Draw renders the outgoing track, the incoming track, the arrows and
 * the mode control. Scene definitions are handled as pairs: left and right move two entries, while
 * up and down swap between an even entry and the odd one after it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Game.SceneManagement;
using Game.GameManagement;
using Game.MenuManagement;

namespace Game.Screens
{
    class SpTrackSelectionScreen : MenuScreen
    {
        /// <summary>
        /// Shared game setup; its first race definition seeds the initial selection and receives
        /// the chosen scene when play starts.
        /// </summary>
        GameContext GameContext;
        Texture2D backgroundTexture;
        /// <summary>
        /// One texture per scene definition at the same index, null where the definition has no
        /// menu image; for such a track Draw skips the image and both corner icons.
        /// </summary>
        Texture2D[] trackTextures;
        Texture2D colorArrow;
        Texture2D colorButton;
        Texture2D mirroredModeIcon;
        Texture2D beatenGhostIcon;
        List<MenuEntry> trackMenuItems = new List<MenuEntry>();

        /// <summary>
        /// Set by a track or mode command and cleared when transition reaches 1; mode commands set
        /// both flags, so IsChangingMode alone marks a mode change for arrow highlighting.
        /// </summary>
        bool IsChangingTrack;
        bool IsChangingMode;

        /// <summary>
        /// Index into Globals.gameManager.sceneDefinitions; stays 0 when the first race definition
        /// has no scene.
        /// </summary>
        int SelectedTrack;
        /// <summary>
        /// Track being faded out; only read while IsChangingTrack or IsChangingMode is set.
        /// </summary>
        int PreviouslySelectedTrack;
        /// <summary>
        /// Picks which arrow turns red during the transition: +1 for the right or up arrow, -1 for
        /// the left or down arrow.
        /// </summary>
        int SelectDirection;
        /// <summary>
        /// Crossfade progress from 0 to 1: the outgoing track fades out over the first half and the
        /// incoming one fades in over the second half.
        /// </summary>
        float transition = 0.0f;
        /// <summary>
        /// Frame time last captured by Update while a change was in progress; Synchronize advances
        /// transition by it.
        /// </summary>
        float dt = 0.0f;
        /// <summary>
        /// Pending flags set by HandleInput and consumed by Synchronize, which handles at most one
        /// per call, in the order start, next track, previous track, next mode, previous mode.
        /// </summary>
        bool StartGamePlay = false;
        bool SendNextTrackCommand = false;
        bool SendPrevTrackCommand = false;
        bool SendNextModeCommand = false;
        bool SendPrevModeCommand = false;

        Texture2D rightArrow;

        public SpTrackSelectionScreen(GameContext GameContext, PlayerIndex? i_controllingPLayer)
            : base("Track Selection", "music_menuWelcomeShow", i_controllingPLayer)
        {
            this.GameContext = GameContext;

            // Built in the same order as sceneDefinitions so that SelectedTrack indexes both
            // lists.
            trackTextures = new Texture2D[Globals.gameManager.sceneDefinitions.Count];
            for (int i = 0; i < Globals.gameManager.sceneDefinitions.Count; i++)
            {
                if (Globals.gameManager.sceneDefinitions[i].MenuImageFilename != null)
                {
                    trackTextures[i] = Globals.contentManager.Load<Texture2D>(Globals.gameManager.sceneDefinitions[i].MenuImageFilename);
                }
                else
                {
                    trackTextures[i] = null;

                }
            }

            // Starts on the track already stored in the first race definition, if there is one.
            if (GameContext.Definition.RaceDefinition[0].SceneDefinition != null)
            {
                SelectedTrack = Globals.gameManager.sceneDefinitions.IndexOf(GameContext.Definition.RaceDefinition[0].SceneDefinition);
            }

            rightArrow = Globals.contentManager.Load<Texture2D>("textures/menu_arrow");

            colorButton = Globals.contentManager.Load<Texture2D>("textures/menu_carcolorbutton");
            colorArrow = Globals.contentManager.Load<Texture2D>("textures/menu_carcolorbutton_arrow");
            mirroredModeIcon = Globals.contentManager.Load<Texture2D>("textures/menu_ico_mirrored");
            beatenGhostIcon = Globals.contentManager.Load<Texture2D>("textures/menu_record");
            SetHint1("Accept", "textures/menu_accept");
            SetHint2("Back", "textures/menu_back");
        }

        public override void LoadContent()
        {
            backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_background");
        }

        public override void HandleInput(InputState input)
        {
            // Input is ignored while the screen is transitioning on or off.
            if (ScreenState != Game.MenuManagement.ScreenState.Active)
                return;

            // No new command is taken while one is still waiting for Synchronize, so each
            // Synchronize sees a single track or mode change.
            if (SendNextTrackCommand || SendPrevTrackCommand || SendNextModeCommand || SendPrevModeCommand)
                return;

            PlayerIndex validPlayer;
            // Left and right step by two entries (see Synchronize); the sounds play here at input
            // time, not when the change is applied.
            if (input.IsMenuLeft(this.ControllingPlayer, out validPlayer))
            {
                SendNextTrackCommand = true;
                Globals.audioManager.PlaySound("menu_selectionHorizontal");
            }
            else if (input.IsMenuRight(this.ControllingPlayer, out validPlayer))
            {
                SendPrevTrackCommand = true;
                Globals.audioManager.PlaySound("menu_selectionHorizontal");
            }
            else if (input.IsMenuUp(this.ControllingPlayer, out validPlayer))
            {
                SendNextModeCommand = true;
                Globals.audioManager.PlaySound("menu_selectionVertical");
            }
            else if (input.IsMenuDown(this.ControllingPlayer, out validPlayer))
            {
                SendPrevModeCommand = true;
                Globals.audioManager.PlaySound("menu_selectionVertical");
            }
            else if (input.IsMenuSelect(this.ControllingPlayer, out validPlayer))
            {
                // In trial mode a trial-locked track opens the marketplace for the pressing player
                // instead of starting a race.
                if (Globals.IsTrialMode && Globals.gameManager.sceneDefinitions[SelectedTrack].LockedInTrial)
                {
                    Globals.game.ShowMarketPlace(validPlayer);
                    Globals.audioManager.PlaySound("menu_buttonA");
                }
                else if (!Globals.gameManager.IsLocked(Globals.gameManager.sceneDefinitions[SelectedTrack]))
                {
                    // The race itself is set up in Synchronize once it sees StartGamePlay, not
                    // here.
                    ExitScreen();
                    StartGamePlay = true;
                    Globals.audioManager.PlaySound("menu_buttonA");
                }
                else
                {
                    // Locked track: only the rejection sound plays and the screen stays open.
                    Globals.audioManager.PlaySound("menu_buttonB");
                }
            }
            else if (input.IsMenuCancel(this.ControllingPlayer, out validPlayer))
            {
                // Back reopens the car selection screen with the same GameContext, so it works on
                // the same game setup.
                Globals.audioManager.PlaySound("menu_buttonB");
                ExitScreen();
                Globals.screenManager.AddScreen(new SpCarSelectionScreen(GameContext, validPlayer));
            }
        }

        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(otherScreenHasFocus, coveredByOtherScreen);
            
            // dt is refreshed only during a change, so the first Synchronize after a new command
            // advances by whatever dt holds from the last change, or by 0 before any change.
            if (IsChangingTrack)
            {
                dt = Globals.elapsedTime;
            }
        }

        public override void Draw()
        {
            SpriteBatch spriteBatch = Globals.spriteBatch;
            Viewport viewport = Globals.graphicsDevice.Viewport;
            Rectangle screenRectangle = new Rectangle(0, 0, viewport.Width, viewport.Height);
            spriteBatch.Begin();
            // The background follows the screen's own fade through TransitionAlpha.
            spriteBatch.Draw(backgroundTexture, screenRectangle, new Color(255, 255, 255, TransitionAlpha));

            string s;

            Vector2 dim;
            float x;
            float y;
            float alpha;
            Color color;
            bool locked;

            // During a change the previous track is drawn first with a fading alpha, and the
            // selected track is then drawn over it at the same position.
            if (IsChangingTrack || IsChangingMode)
            {
                locked = Globals.gameManager.IsLocked(Globals.gameManager.sceneDefinitions[PreviouslySelectedTrack]);
                s = Globals.gameManager.sceneDefinitions[PreviouslySelectedTrack].Name;
                dim = Globals.screenManager.MenuItemFont.MeasureString(s);
                // The name is centered horizontally at 90% of the safe viewport's height.
                x = Globals.safeViewport.X + Globals.safeViewport.Width * 0.5f - dim.X / 2;
                y = Globals.safeViewport.Y + Globals.safeViewport.Height * 0.9f - dim.Y / 2;
                // Outgoing alpha: a transition of 0.25 gives 1 - 0.5 = 0.5, and from 0.5 onward it
                // is 0.
                alpha = MathHelper.Clamp(1.0f - transition * 2.0f, 0.0f, 1.0f);
                // Alpha is scaled by TransitionAlpha, so the crossfade also follows the screen
                // fading in or out.
                color = new Color(255, 255, 255, (byte)(TransitionAlpha * alpha));
                if (locked)
                {
                    // Locked tracks are drawn in grey at the same alpha.
                    color = new Color(128, 128, 128, (byte)(TransitionAlpha * alpha));
                }
                // Mirrored tracks show their menu image flipped horizontally, centered in the safe
                // viewport.
                if (trackTextures[PreviouslySelectedTrack] != null && Globals.gameManager.sceneDefinitions[PreviouslySelectedTrack].Mirrored)
                {
                    spriteBatch.Draw(trackTextures[PreviouslySelectedTrack],
                        new Vector2(Globals.safeViewport.Center.X - trackTextures[PreviouslySelectedTrack].Width / 2,
                        Globals.safeViewport.Center.Y - trackTextures[PreviouslySelectedTrack].Height / 2), null, color, 0, Vector2.Zero, 1.0f,
                        SpriteEffects.FlipHorizontally, 0);
                }
                else if (trackTextures[PreviouslySelectedTrack] != null)
                {
                    spriteBatch.Draw(trackTextures[PreviouslySelectedTrack],
                        new Vector2(Globals.safeViewport.Center.X - trackTextures[PreviouslySelectedTrack].Width / 2,
                        Globals.safeViewport.Center.Y - trackTextures[PreviouslySelectedTrack].Height / 2), color);
                }
                Globals.videoManager.DrawShadowedString(s, Globals.screenManager.MenuItemFont,
                    x, y, 1.0f, color);
                if (locked)
                {
                    s = "(LOCKED)";
                    dim = Globals.screenManager.MenuItemFont.MeasureString(s);
                    // "(LOCKED)" goes one font line below the name, centered on the same
                    // horizontal point.
                    Globals.videoManager.DrawShadowedString(s, Globals.screenManager.MenuItemFont,
                        new Vector2(Globals.safeViewport.X + Globals.safeViewport.Width * 0.5f, Globals.safeViewport.Y + Globals.safeViewport.Height * 0.9f + Globals.screenManager.MenuItemFont.LineSpacing) - dim / 2,
                        1.0f, color);
                }
                if (Globals.gameManager.sceneDefinitions[PreviouslySelectedTrack].Mirrored && trackTextures[PreviouslySelectedTrack] != null)
                {
                    // The mirrored icon sits inside the image's top-right corner, inset 20 pixels.
                    spriteBatch.Draw(mirroredModeIcon,
                        new Vector2(Globals.safeViewport.Center.X + trackTextures[PreviouslySelectedTrack].Width / 2 - mirroredModeIcon.Width - 20,
                        Globals.safeViewport.Center.Y - trackTextures[PreviouslySelectedTrack].Height / 2 + 20), null, color, 0, Vector2.Zero, 1.0f,
                        SpriteEffects.None, 0);
                }

                // In time attack the record icon is drawn at the image's top-left corner, inset 20
                // pixels, only when the track's save data holds at least one ghost and the first
                // ghost is not a staff ghost; each null check guards the access after it.
                if (GameContext.Definition.GameMode == GameMode.TimeAttack
                    && Globals.gameManager.SavedGame.timeAttackSaveData[PreviouslySelectedTrack] != null
                    && Globals.gameManager.SavedGame.timeAttackSaveData[PreviouslySelectedTrack].ghosts != null
                    && Globals.gameManager.SavedGame.timeAttackSaveData[PreviouslySelectedTrack].ghosts.Count > 0
                    && !Globals.gameManager.SavedGame.timeAttackSaveData[PreviouslySelectedTrack].ghosts[0].IsStaff
                    && trackTextures[PreviouslySelectedTrack] != null)
                {
                    spriteBatch.Draw(beatenGhostIcon,
                        new Vector2(Globals.safeViewport.Center.X - trackTextures[PreviouslySelectedTrack].Width / 2 + 20,
                        Globals.safeViewport.Center.Y - trackTextures[PreviouslySelectedTrack].Height / 2 + 20), null, color, 0, Vector2.Zero, 1.0f,
                        SpriteEffects.None, 0);
                }
            }

            locked = Globals.gameManager.IsLocked(Globals.gameManager.sceneDefinitions[SelectedTrack]);
            s = Globals.gameManager.sceneDefinitions[SelectedTrack].Name;
            dim = Globals.screenManager.MenuItemFont.MeasureString(s);
            x = Globals.safeViewport.X + Globals.safeViewport.Width * 0.5f - dim.X / 2;
            y = Globals.safeViewport.Y + Globals.safeViewport.Height * 0.9f - dim.Y / 2;
            // Incoming alpha: a transition of 0.75 gives 1.5 - 1 = 0.5, and at or below 0.5 it is
            // 0, so the two tracks are never both visible; outside a change it is fully opaque.
            alpha = (IsChangingTrack || IsChangingMode) ? MathHelper.Clamp(transition * 2.0f - 1.0f, 0.0f, 1.0f) : 1.0f;
            color = new Color(255, 255, 255, (byte)(TransitionAlpha * alpha));
            if (locked)
            {
                color = new Color(128, 128, 128, (byte)(TransitionAlpha * alpha));
            }
            if (trackTextures[SelectedTrack] != null && Globals.gameManager.sceneDefinitions[SelectedTrack].Mirrored)
            {
                spriteBatch.Draw(trackTextures[SelectedTrack],
                    new Vector2(Globals.safeViewport.Center.X - trackTextures[SelectedTrack].Width / 2,
                        Globals.safeViewport.Center.Y - trackTextures[SelectedTrack].Height / 2), null, color, 0, Vector2.Zero, 1.0f,
                        SpriteEffects.FlipHorizontally, 0);
            }
            else if (trackTextures[SelectedTrack] != null)
            {
                spriteBatch.Draw(trackTextures[SelectedTrack],
                    new Vector2(Globals.safeViewport.Center.X - trackTextures[SelectedTrack].Width / 2,
                    Globals.safeViewport.Center.Y - trackTextures[SelectedTrack].Height / 2), color);
            }
            Globals.videoManager.DrawShadowedString(s, Globals.screenManager.MenuItemFont,
                x, y,
                1.0f, color);
            if (locked)
            {
                s = "(LOCKED)";
                dim = Globals.screenManager.MenuItemFont.MeasureString(s);
                Globals.videoManager.DrawShadowedString(s, Globals.screenManager.MenuItemFont,
                    new Vector2(Globals.safeViewport.X + Globals.safeViewport.Width * 0.5f, Globals.safeViewport.Y + Globals.safeViewport.Height * 0.9f + Globals.screenManager.MenuItemFont.LineSpacing) - dim / 2,
                    1.0f, color);
            }
            if (Globals.gameManager.sceneDefinitions[SelectedTrack].Mirrored && trackTextures[SelectedTrack] != null)
            {
                spriteBatch.Draw(mirroredModeIcon,
                    new Vector2(Globals.safeViewport.Center.X + trackTextures[SelectedTrack].Width / 2 - mirroredModeIcon.Width - 20,
                    Globals.safeViewport.Center.Y - trackTextures[SelectedTrack].Height / 2 + 20), null, color, 0, Vector2.Zero, 1.0f,
                    SpriteEffects.None, 0);
            }
            

            if (GameContext.Definition.GameMode == GameMode.TimeAttack
                && Globals.gameManager.SavedGame.timeAttackSaveData[SelectedTrack] != null
                && Globals.gameManager.SavedGame.timeAttackSaveData[SelectedTrack].ghosts != null
                && Globals.gameManager.SavedGame.timeAttackSaveData[SelectedTrack].ghosts.Count > 0
                && !Globals.gameManager.SavedGame.timeAttackSaveData[SelectedTrack].ghosts[0].IsStaff
                && trackTextures[SelectedTrack] != null)
            {
                spriteBatch.Draw(beatenGhostIcon,
                    new Vector2(Globals.safeViewport.Center.X - trackTextures[SelectedTrack].Width / 2 + 20,
                    Globals.safeViewport.Center.Y - trackTextures[SelectedTrack].Height / 2 + 20), null, color, 0, Vector2.Zero, 1.0f,
                    SpriteEffects.None, 0);
            }



            bool drawArrow = true;

            if (drawArrow == true)
            {
                float arrowWidth = rightArrow.Width;
                float arrowHeight = rightArrow.Height;
                Color leftArrowColor, rightArrowColor;
                // The arrow matching the last move stays red until the transition ends; left and
                // right are tinted only for a track change, not for a mode change.
                if (IsChangingTrack && !IsChangingMode && SelectDirection == 1)
                    rightArrowColor = new Color(255, 0, 0, TransitionAlpha);
                else
                    rightArrowColor = new Color(255, 255, 255, TransitionAlpha);

                if (IsChangingTrack && !IsChangingMode && SelectDirection == -1)
                    leftArrowColor = new Color(255, 0, 0, TransitionAlpha);
                else
                    leftArrowColor = new Color(255, 255, 255, TransitionAlpha);

                Color upArrowColor;
                if (IsChangingMode && SelectDirection == 1)
                    upArrowColor = new Color(255, 0, 0, TransitionAlpha);
                else
                    upArrowColor = new Color(255, 255, 255, TransitionAlpha);

                Color downArrowColor;
                if (IsChangingMode && SelectDirection == -1)
                    downArrowColor = new Color(255, 0, 0, TransitionAlpha);
                else
                    downArrowColor = new Color(255, 255, 255, TransitionAlpha);

                // Right Arrow
                Globals.spriteBatch.Draw(rightArrow, new Rectangle(Globals.safeViewport.Left + (int)(Globals.safeViewport.Width * 0.95f - arrowWidth / 2),
                    Globals.safeViewport.Top + (int)(Globals.safeViewport.Height * 0.5f - arrowHeight / 2), (int)arrowWidth, (int)arrowHeight), rightArrowColor);
                // Left Arrow
                Globals.spriteBatch.Draw(rightArrow, new Rectangle(Globals.safeViewport.Left + (int)(Globals.safeViewport.Width * 0.05f - arrowWidth / 2),
                    Globals.safeViewport.Top + (int)(Globals.safeViewport.Height * 0.5f - arrowHeight / 2), (int)arrowWidth, (int)arrowHeight), null, leftArrowColor,
                    0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);

                // The mode control stacks an up arrow, the button and a vertically flipped down
                // arrow, starting 100 pixels right of the safe viewport's left edge at 75% of its
                // height.
                int modeX = Globals.safeViewport.Left + 100;
                int modeY = (int)(Globals.safeViewport.Top + Globals.safeViewport.Height * 0.75f);

                spriteBatch.Draw(colorArrow, new Rectangle(modeX, modeY,
                    colorArrow.Width, colorArrow.Height), null, upArrowColor);

                spriteBatch.Draw(colorButton, new Rectangle(modeX, modeY + colorArrow.Height,
                    colorButton.Width, colorButton.Height), null, new Color(255, 255, 255, TransitionAlpha));

                spriteBatch.Draw(colorArrow, new Rectangle(modeX, modeY + colorArrow.Height + colorButton.Height,
                    colorArrow.Width, colorArrow.Height), null, downArrowColor,
                    0, Vector2.Zero, SpriteEffects.FlipVertically, 0);

                // The label sits 85 pixels left of the stack, level with the button.
                Globals.videoManager.DrawShadowedString("MODE", Globals.screenManager.MenuItemFont,
                    modeX - 85, modeY + colorArrow.Height + 10, 1.0f, new Color(255, 255, 255, TransitionAlpha));
            }
            
            spriteBatch.End();

            base.Draw();
        }

        public override void Synchronize()
        {
            base.Synchronize();
            // Starting play takes priority over any move flag pending in the same call.
            if (StartGamePlay)
            {
                StartGamePlay = false;
                // Weather and time are reset to Undefined before FinalizeDefinition, and Reversed
                // is assigned after it returns, so the track's own Reversed value is what the race
                // definition holds when LoadRace runs.
                GameContext.Definition.RaceDefinition[0].SceneDefinition = Globals.gameManager.sceneDefinitions[SelectedTrack];
                GameContext.Definition.RaceDefinition[0].Weather = SceneWeather.Undefined;
                GameContext.Definition.RaceDefinition[0].Time = SceneTime.Undefined;
                GameContext.FinalizeDefinition();
                GameContext.Definition.RaceDefinition[0].Reversed = Globals.gameManager.sceneDefinitions[SelectedTrack].Reversed;
                GameContext.LoadRace(0, ControllingPlayer, false);
            }
            else if (SendNextTrackCommand)
            {
                SendNextTrackCommand = false;
                IsChangingTrack = true;
                transition = 0.0f;
                PreviouslySelectedTrack = SelectedTrack;
                // Moves two entries back with wrap-around; adding Count keeps the left operand
                // non-negative, so % never yields a negative index. With 6 definitions, index 1
                // becomes (1 - 2 + 6) % 6 = 5.
                SelectedTrack = (SelectedTrack - 2 + Globals.gameManager.sceneDefinitions.Count) % Globals.gameManager.sceneDefinitions.Count;
                SelectDirection = -1;
            }
            else if (SendPrevTrackCommand)
            {
                SendPrevTrackCommand = false;
                IsChangingTrack = true;
                transition = 0.0f;
                PreviouslySelectedTrack = SelectedTrack;
                // Moves two entries forward; with 6 definitions, index 5 becomes (5 + 2 + 6) % 6 =
                // 1. With an odd count the wrap changes parity: with 5 definitions, index 4
                // becomes 1.
                SelectedTrack = (SelectedTrack + 2 + Globals.gameManager.sceneDefinitions.Count) % Globals.gameManager.sceneDefinitions.Count;
                SelectDirection = 1;
            }
            else if (SendNextModeCommand)
            {
                SendNextModeCommand = false;
                IsChangingTrack = true;
                IsChangingMode = true;
                transition = 0.0f;
                PreviouslySelectedTrack = SelectedTrack;
                SelectDirection = 1;
                // Both mode commands flip to the other entry of the pair, from even to the
                // following odd index and from odd to the preceding even one, and only
                // SelectDirection differs; with 6 definitions, 4 becomes 5 and 5 becomes 4.
                if (SelectedTrack % 2 == 0)
                    SelectedTrack = (SelectedTrack + 1 + Globals.gameManager.sceneDefinitions.Count) % Globals.gameManager.sceneDefinitions.Count;
                else
                    SelectedTrack = (SelectedTrack - 1 + Globals.gameManager.sceneDefinitions.Count) % Globals.gameManager.sceneDefinitions.Count;
            }
            else if (SendPrevModeCommand)
            {
                SendPrevModeCommand = false;
                IsChangingTrack = true;
                IsChangingMode = true;
                transition = 0.0f;
                PreviouslySelectedTrack = SelectedTrack;
                SelectDirection = -1;
                // Same pair swap as the next-mode command; only the highlighted arrow differs.
                if (SelectedTrack % 2 == 0)
                    SelectedTrack = (SelectedTrack + 1 + Globals.gameManager.sceneDefinitions.Count) % Globals.gameManager.sceneDefinitions.Count;
                else
                    SelectedTrack = (SelectedTrack - 1 + Globals.gameManager.sceneDefinitions.Count) % Globals.gameManager.sceneDefinitions.Count;
            }

            if (IsChangingTrack)
            {
                // Advancing by twice the frame time completes the crossfade once 0.5 units of
                // elapsed time have accumulated; both change flags then clear and only the
                // selected track is drawn.
                transition += dt * 2.0f;
                if (transition >= 1.0f)
                {
                    transition = 1.0f;
                    IsChangingTrack = false;
                    IsChangingMode = false;
                }
            }
        }
    }
}
