/*
 * Runs the multiplayer track picker: it shows the selected track's menu picture and name, and lets
 * left/right step between tracks and up/down switch mode. Tracks are read as pairs in
 * Globals.gameManager.sceneDefinitions, so a mode switch moves to the partner entry. HandleInput
 * only raises one-shot request flags. Synchronize consumes one flag per call, changes
 * SelectedTrack and starts a cross-fade that Draw renders from PreviouslySelectedTrack to
 * SelectedTrack. Confirming writes the chosen scene into race 0 of the shared GameContext and
 * loads the race. Cancelling returns to the car selection screen.
 */
using System;
using System.Collections.Generic;
using Game.MenuManagement;
using Game.GameManagement;
using Game.SceneManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Game.Screens
{
    internal class MpTrackSelectionScreen : MenuScreen
    {
        private readonly List<MenuEntry> trackMenuItems = new List<MenuEntry>();
        /// <summary>
        /// Match setup shared with the car selection screen. The constructor reads race 0 of its
        /// Definition, and Synchronize writes the chosen track back to it when play starts.
        /// </summary>
        private readonly GameContext GameContext;

        private Texture2D backgroundTexture;
        /// <summary>
        /// Indexed in step with sceneDefinitions. An entry is null when its scene has no menu
        /// image, and Draw then skips the picture but still draws the name.
        /// </summary>
        private Texture2D[] trackTextures;

        private Texture2D colorArrow;
        private Texture2D colorButton;
        private Texture2D mirroredMode;
        private Texture2D rightArrow;

        /// <summary>
        /// True during any cross-fade, including a mode switch. IsChangingMode is set only for a
        /// mode switch; it stops the left/right arrows from turning red and turns both mode arrows
        /// red instead.
        /// </summary>
        private bool IsChangingTrack = false;
        private bool IsChangingMode = false;
        private int SelectedTrack;
        /// <summary>
        /// The outgoing track that Draw fades out while SelectedTrack fades in.
        /// </summary>
        private int PreviouslySelectedTrack;
        /// <summary>
        /// -1 after a left press and +1 after a right press. Mode switches also set it, but Draw
        /// ignores it while IsChangingMode is true.
        /// </summary>
        private int SelectDirection = 0;
        /// <summary>
        /// Cross-fade progress from 0 to 1. Draw fades out the old track over 0 to 0.5 and fades in
        /// the new one over 0.5 to 1.
        /// </summary>
        private float transition;

        /// <summary>
        /// Only refreshed by Update while a change is running, and it keeps its last value
        /// otherwise. The first Synchronize step after a new command therefore uses the value
        /// stored during the previous change, or 0 if there was none.
        /// </summary>
        private float dt = 0;

        /// <summary>
        /// One-shot requests set by HandleInput and cleared by Synchronize, which acts on at most
        /// one of them per call.
        /// </summary>
        private bool StartGamePlay;
        private bool SendNextTrackCommand;
        private bool SendPrevTrackCommand;
        private bool SendNextModeCommand;
        private bool SendPrevModeCommand;

        public MpTrackSelectionScreen(GameContext GameContext, PlayerIndex? i_controllingPLayer)
            : base("Track Selection", "music_menuWelcomeShow", i_controllingPLayer)
        {
            this.GameContext = GameContext;
            trackTextures = new Texture2D[Globals.gameManager.sceneDefinitions.Count];
            for (int i = 0; i < Globals.gameManager.sceneDefinitions.Count; i++)
            {
                if (Globals.gameManager.sceneDefinitions[i].MenuImageFilename == null)
                    trackTextures[i] = null;
                else
                    trackTextures[i] = Globals.contentManager.Load<Texture2D>(Globals.gameManager.sceneDefinitions[i].MenuImageFilename);
            }

            // When race 0 has no scene yet, SelectedTrack keeps its default of 0.
            if (GameContext.Definition.RaceDefinition[0].SceneDefinition != null)
            {
                SelectedTrack = Globals.gameManager.sceneDefinitions.IndexOf(GameContext.Definition.RaceDefinition[0].SceneDefinition);
            }

            rightArrow = Globals.contentManager.Load<Texture2D>("textures/menu_arrow");

            colorButton = Globals.contentManager.Load<Texture2D>("textures/menu_carcolorbutton");
            colorArrow = Globals.contentManager.Load<Texture2D>("textures/menu_carcolorbutton_arrow");
            mirroredMode = Globals.contentManager.Load<Texture2D>("textures/menu_ico_mirrored");
            SetHint1("Accept", "textures/menu_accept");
            SetHint2("Back", "textures/menu_back");
        }

        public override void LoadContent()
        {
            backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_background");
        }

        public override void HandleInput(InputState input)
        {
            // Input is ignored while any track or mode request is still waiting, so each request
            // is consumed before the next one. A fade already in progress does not block input; a
            // new command restarts it from the current target.
            if (ScreenState != ScreenState.Active || SendNextTrackCommand || SendPrevTrackCommand || SendNextModeCommand || SendPrevModeCommand)
                return;

            PlayerIndex playerIndex;

            // Left raises SendNextTrackCommand, which Synchronize turns into a step of -2. Right
            // does the opposite, a step of +2.
            if (input.IsMenuLeft(ControllingPlayer, out playerIndex))
            {
                SendNextTrackCommand = true;
                Globals.audioManager.PlaySound("menu_selectionHorizontal");
            }
            else if (input.IsMenuRight(ControllingPlayer, out playerIndex))
            {
                SendPrevTrackCommand = true;
                Globals.audioManager.PlaySound("menu_selectionHorizontal");
            }
            else if (input.IsMenuUp(ControllingPlayer, out playerIndex))
            {
                SendNextModeCommand = true;
                Globals.audioManager.PlaySound("menu_selectionVertical");
            }
            else if (input.IsMenuDown(ControllingPlayer, out playerIndex))
            {
                SendPrevModeCommand = true;
                Globals.audioManager.PlaySound("menu_selectionVertical");
            }
            else if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // The trial check comes first, so a track locked in trial opens the marketplace
                // instead of starting play, whatever IsLocked reports.
                if (Globals.IsTrialMode && Globals.gameManager.sceneDefinitions[SelectedTrack].LockedInTrial)
                {
                    Globals.game.ShowMarketPlace(playerIndex);
                    Globals.audioManager.PlaySound("menu_buttonA");
                }
                else if (!Globals.gameManager.IsLocked(Globals.gameManager.sceneDefinitions[SelectedTrack]))
                {
                    // The race is not built here; StartGamePlay leaves that work to the next
                    // Synchronize call.
                    ExitScreen();
                    StartGamePlay = true;
                    Globals.audioManager.PlaySound("menu_buttonA");
                }
                else
                {
                    Globals.audioManager.PlaySound("menu_buttonB");
                }
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                Globals.audioManager.PlaySound("menu_buttonB");
                // Passes on the same GameContext and the player who pressed cancel, so the car
                // selection screen resumes with the same setup.
                ExitScreen();
                Globals.screenManager.AddScreen(new MpCarSelectionScreen(GameContext, playerIndex));
            }
        }

        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(otherScreenHasFocus, coveredByOtherScreen);

            // elapsedTime is captured only while a fade runs; Synchronize reads it to advance
            // transition.
            if (IsChangingTrack)
                dt = Globals.elapsedTime;
        }

        public override void Draw()
        {
            SpriteBatch sb = Globals.spriteBatch;
            Viewport vp = Globals.graphicsDevice.Viewport;
            Rectangle bgRect = new Rectangle(0, 0, vp.Width, vp.Height);

            sb.Begin();
            sb.Draw(backgroundTexture, bgRect, new Color(255, 255, 255, TransitionAlpha));

            // The outgoing track is drawn only during a change, underneath the incoming one.
            if (IsChangingTrack || IsChangingMode)
            {
                bool isLocked = Globals.gameManager.IsLocked(Globals.gameManager.sceneDefinitions[PreviouslySelectedTrack]);

                string text = Globals.gameManager.sceneDefinitions[PreviouslySelectedTrack].Name;
                Vector2 textSize = Globals.screenManager.MenuItemFont.MeasureString(text);
                float x = Globals.safeViewport.X + (Globals.safeViewport.Width * 0.5f) - textSize.X / 2;
                float y = Globals.safeViewport.Y + (Globals.safeViewport.Height * 0.9f) - textSize.Y / 2;

                // Example: at transition 0.25, fx is 0.5, so the old track is drawn at half of
                // TransitionAlpha. From 0.5 onward it is 0 and fully hidden.
                float fx = MathHelper.Clamp(1 - (transition * 2), 0.0f, 1.0f);
                Color color = new Color(255, 255, 255, (byte)(TransitionAlpha * fx));

                // Locked tracks keep the same fade but are tinted grey.
                if (isLocked)
                    color = new Color(128, 128, 128, (byte)(TransitionAlpha * fx));

                // Mirrored scenes reuse the same picture, flipped horizontally and centred in the
                // safe area.
                if (trackTextures[PreviouslySelectedTrack] != null && Globals.gameManager.sceneDefinitions[PreviouslySelectedTrack].Mirrored)
                    sb.Draw(trackTextures[PreviouslySelectedTrack], new Vector2(Globals.safeViewport.Center.X - trackTextures[PreviouslySelectedTrack].Width / 2, Globals.safeViewport.Center.Y - trackTextures[PreviouslySelectedTrack].Height / 2), null, color, 0, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 0);
                else if (trackTextures[PreviouslySelectedTrack] != null)
                    sb.Draw(trackTextures[PreviouslySelectedTrack], new Vector2(Globals.safeViewport.Center.X - trackTextures[PreviouslySelectedTrack].Width / 2, Globals.safeViewport.Center.Y - trackTextures[PreviouslySelectedTrack].Height / 2), color);

                Globals.videoManager.DrawShadowedString(text, Globals.screenManager.MenuItemFont, x, y, 1, color);

                if (isLocked)
                {
                    text = "(LOCKED)";
                    textSize = Globals.screenManager.MenuItemFont.MeasureString(text);
                    // Centred one font line below the track name.
                    Globals.videoManager.DrawShadowedString(text, Globals.screenManager.MenuItemFont, new Vector2((float)Globals.safeViewport.X + (float)Globals.safeViewport.Width * 0.5f, (float)Globals.safeViewport.Y + (float)Globals.safeViewport.Height * 0.9f + Globals.screenManager.MenuItemFont.LineSpacing) - textSize / 2.0f, 1, color);
                }

                // The mirrored icon sits inside the picture's top-right corner, inset by 10 pixels
                // on each side.
                if (Globals.gameManager.sceneDefinitions[PreviouslySelectedTrack].Mirrored && trackTextures[PreviouslySelectedTrack] != null)
                    sb.Draw(mirroredMode, new Vector2(Globals.safeViewport.Center.X + trackTextures[PreviouslySelectedTrack].Width / 2 - mirroredMode.Width - 10, Globals.safeViewport.Center.Y - trackTextures[PreviouslySelectedTrack].Height / 2 + 10), null, color, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);
            }

            bool isLocked2 = Globals.gameManager.IsLocked(Globals.gameManager.sceneDefinitions[SelectedTrack]);

            string text2 = Globals.gameManager.sceneDefinitions[SelectedTrack].Name;
            Vector2 textSize2 = Globals.screenManager.MenuItemFont.MeasureString(text2);
            float x2 = Globals.safeViewport.X + (Globals.safeViewport.Width * 0.5f) - textSize2.X / 2;
            float y2 = Globals.safeViewport.Y + (Globals.safeViewport.Height * 0.9f) - textSize2.Y / 2;

            // The mirror image of fx. At transition 0.75, fx2 is 0.5; at 0.5 or below it is 0.
            // With no change running, the track is fully opaque.
            float fx2 = (IsChangingTrack || IsChangingMode) ? MathHelper.Clamp((transition *2) - 1, 0.0f, 1.0f) : 1;
            Color color2 = new Color(255, 255, 255, (byte)(TransitionAlpha * fx2));

            if (isLocked2)
                color2 = new Color(128, 128, 128, (byte)(TransitionAlpha * fx2));

            if (trackTextures[SelectedTrack] != null && Globals.gameManager.sceneDefinitions[SelectedTrack].Mirrored)
                sb.Draw(trackTextures[SelectedTrack], new Vector2(Globals.safeViewport.Center.X - trackTextures[SelectedTrack].Width / 2, Globals.safeViewport.Center.Y - trackTextures[SelectedTrack].Height / 2), null, color2, 0, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 0);
            else if (trackTextures[SelectedTrack] != null)
                sb.Draw(trackTextures[SelectedTrack], new Vector2(Globals.safeViewport.Center.X - trackTextures[SelectedTrack].Width / 2, Globals.safeViewport.Center.Y - trackTextures[SelectedTrack].Height / 2), color2);

            Globals.videoManager.DrawShadowedString(text2, Globals.screenManager.MenuItemFont, x2, y2, 1, color2);

            if (isLocked2)
            {
                text2 = "(LOCKED)";
                textSize2 = Globals.screenManager.MenuItemFont.MeasureString(text2);
                Globals.videoManager.DrawShadowedString(text2, Globals.screenManager.MenuItemFont, new Vector2((float)Globals.safeViewport.X + (float)Globals.safeViewport.Width * 0.5f, (float)Globals.safeViewport.Y + (float)Globals.safeViewport.Height * 0.9f + Globals.screenManager.MenuItemFont.LineSpacing) - textSize2 / 2.0f, 1, color2);
            }

            if (Globals.gameManager.sceneDefinitions[SelectedTrack].Mirrored && trackTextures[SelectedTrack] != null)
                sb.Draw(mirroredMode, new Vector2(Globals.safeViewport.Center.X + trackTextures[SelectedTrack].Width / 2 - mirroredMode.Width - 10, Globals.safeViewport.Center.Y - trackTextures[SelectedTrack].Height / 2 + 10), null, color2, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);

            {
                // Both side arrows are drawn at the arrow texture's own size.
                float x = rightArrow.Width;
                float y = rightArrow.Height;

                Color rightArrowColor;
                // Only the arrow matching the direction of the current track step turns red. Mode
                // switches leave both side arrows white.
                if (IsChangingTrack && !IsChangingMode && SelectDirection == 1)
                    rightArrowColor = new Color(255, 0, 0, TransitionAlpha);
                else
                    rightArrowColor = new Color(255, 255, 255, TransitionAlpha);

                Color leftArrowColor;
                if (IsChangingTrack && !IsChangingMode && SelectDirection == -1)
                    leftArrowColor = new Color(255, 0, 0, TransitionAlpha);
                else
                    leftArrowColor = new Color(255, 255, 255, TransitionAlpha);

                Color upArrowColor;
                Color downArrowColor;
                if (IsChangingMode)
                {
                    upArrowColor = new Color(255, 0, 0, TransitionAlpha);
                    downArrowColor = new Color(255, 0, 0, TransitionAlpha);
                }
                else
                {
                    upArrowColor = new Color(255, 255, 255, TransitionAlpha);
                    downArrowColor = new Color(255, 255, 255, TransitionAlpha);
                }

                Globals.spriteBatch.Draw(rightArrow, new Rectangle(Globals.safeViewport.Left + (int)(Globals.safeViewport.Width * 0.95f - x / 2), Globals.safeViewport.Top + (int)(Globals.safeViewport.Height * 0.50f - y / 2), (int)x, (int)y), rightArrowColor);
                // The left arrow is the right-arrow texture flipped horizontally. It is placed at
                // 5% of the safe width, mirroring the right arrow at 95%.
                Globals.spriteBatch.Draw(rightArrow, new Rectangle(Globals.safeViewport.Left + (int)(Globals.safeViewport.Width * 0.05f - x / 2), Globals.safeViewport.Top + (int)(Globals.safeViewport.Height * 0.50f - y / 2), (int)x, (int)y), null, leftArrowColor, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);

                // The mode control is stacked top to bottom: up arrow, button, then the same arrow
                // flipped vertically. The "MODE" label sits 85 pixels to the left of it.
                int modeX = Globals.safeViewport.Left + 100;
                int modeY = (int)(Globals.safeViewport.Top + Globals.safeViewport.Height * 0.75f);

                Globals.spriteBatch.Draw(colorArrow, new Rectangle(modeX, modeY, colorArrow.Width, colorArrow.Height), null, upArrowColor);
                Globals.spriteBatch.Draw(colorButton, new Rectangle(modeX, modeY + colorArrow.Height, colorButton.Width, colorButton.Height), null, new Color(255, 255, 255, TransitionAlpha));
                Globals.spriteBatch.Draw(colorArrow, new Rectangle(modeX, modeY + colorArrow.Height + colorButton.Height, colorArrow.Width, colorArrow.Height), null, downArrowColor, 0, Vector2.Zero, SpriteEffects.FlipVertically, 0);
                Globals.videoManager.DrawShadowedString("MODE", Globals.screenManager.MenuItemFont, modeX - 85, modeY + colorArrow.Height + 10, 1, new Color(255, 255, 255, TransitionAlpha));
            }
            sb.End();

            base.Draw();
        }

        public override void Synchronize()
        {
            base.Synchronize();

            if (StartGamePlay)
            {
                StartGamePlay = false;

                // Weather and time are reset to Undefined before FinalizeDefinition, so they are
                // not carried over from an earlier race.
                GameContext.Definition.RaceDefinition[0].SceneDefinition = Globals.gameManager.sceneDefinitions[SelectedTrack];
                GameContext.Definition.RaceDefinition[0].Weather = SceneWeather.Undefined;
                GameContext.Definition.RaceDefinition[0].Time = SceneTime.Undefined;
                GameContext.FinalizeDefinition();

                // Reversed is assigned after FinalizeDefinition, so LoadRace sees the value copied
                // from the chosen scene.
                GameContext.Definition.RaceDefinition[0].Reversed = Globals.gameManager.sceneDefinitions[SelectedTrack].Reversed;

                GameContext.LoadRace(0, ControllingPlayer, false);
            }
            else if (SendNextTrackCommand)
            {
                SendNextTrackCommand = false;

                IsChangingTrack = true;
                transition = 0;
                PreviouslySelectedTrack = SelectedTrack;
                // Stepping by 2 skips the partner entry of the current pair, and the modulo wraps
                // around. Example with 6 scenes: from 0, (0 - 2 + 6) % 6 = 4; from 4, a right
                // press gives (4 + 2 + 6) % 6 = 0.
                SelectedTrack = (SelectedTrack - 2 + Globals.gameManager.sceneDefinitions.Count) % Globals.gameManager.sceneDefinitions.Count;
                SelectDirection = -1;
            }
            else if (SendPrevTrackCommand)
            {
                SendPrevTrackCommand = false;

                IsChangingTrack = true;
                transition = 0;
                PreviouslySelectedTrack = SelectedTrack;
                SelectedTrack = (SelectedTrack + 2 + Globals.gameManager.sceneDefinitions.Count) % Globals.gameManager.sceneDefinitions.Count;
                SelectDirection = 1;
            }
            else if (SendNextModeCommand)
            {
                SendNextModeCommand = false;

                IsChangingTrack = true;
                IsChangingMode = true;
                transition = 0;
                PreviouslySelectedTrack = SelectedTrack;
                SelectDirection = 1;

                // Both mode directions toggle within the pair in the same way: even goes to odd
                // and odd goes to even. Example with 6 scenes: 4 becomes 5, and 5 becomes 4. Only
                // SelectDirection differs between the two.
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
                transition = 0;
                PreviouslySelectedTrack = SelectedTrack;
                SelectDirection = -1;

                if (SelectedTrack % 2 == 0)
                    SelectedTrack = (SelectedTrack + 1 + Globals.gameManager.sceneDefinitions.Count) % Globals.gameManager.sceneDefinitions.Count;
                else
                    SelectedTrack = (SelectedTrack - 1 + Globals.gameManager.sceneDefinitions.Count) % Globals.gameManager.sceneDefinitions.Count;
            }

            // Runs on every call, including the one that started the change. transition grows by
            // twice dt, so the fade ends once the dt values add up to 0.5. For example, four steps
            // with dt 0.125 give 1, which clears both change flags.
            if (IsChangingTrack)
            {
                transition += dt * 2.0f;
                if (transition >= 1)
                {
                    transition = 1;
                    IsChangingTrack = false;
                    IsChangingMode = false;
                }
            }
        }
    }
}
