/*
 * Full-screen purchase prompt. It draws a stretched background and turns button presses into
 * actions that Synchronize then carries out. Cancel closes the screen at once, select marks the
 * game to exit, and X marks the marketplace to open. Synchronize performs the marked actions, and
 * Update closes the screen when the trial status changes from the one recorded at creation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Game.MenuManagement;
using Game.GameManagement;
using Microsoft.Xna.Framework.Input;

namespace Game.Screens
{
    class TrialShowScreen : MenuScreen
    {
        #region Fields
        private Texture2D backgroundTexture;
        private bool ShowMarketPlace;
        private bool TrialMode;
        private bool ExitGame;
        #endregion

        #region Initialization
        public TrialShowScreen(Nullable<PlayerIndex> i_controllingPLayer)
            : base(null, null, i_controllingPLayer)
        {
            SetHint1("Exit", "textures/menu_accept");
            SetHint2("Back", "textures/menu_back");
            SetHint3("Buy game", "textures/menu_x_buygame");
            // The trial flag is captured once, so Update can detect a change while the screen is
            // open.
            TrialMode = Globals.IsTrialMode;
        }

        public override void LoadContent()
        {
            backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_buyFullGame");
        }
        #endregion

        #region Update and Draw
        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(otherScreenHasFocus, coveredByOtherScreen);
            // The screen closes only when it opened in trial mode and the global flag no longer
            // matches.
            if (ScreenState == ScreenState.Active && TrialMode == true && TrialMode != Globals.IsTrialMode)
            {
                ExitScreen();
            }
        }

        public override void Draw()
        {
            SpriteBatch spriteBatch = Globals.spriteBatch;
            Viewport viewport = Globals.graphicsDevice.Viewport;
            // The background is stretched over the whole viewport, not only the safe area.
            Rectangle backRectangle = new Rectangle(0, 0, viewport.Width, viewport.Height);
            Color innerColor = new Color(255, 255, 255, this.TransitionAlpha);
            spriteBatch.Begin();
            spriteBatch.Draw(this.backgroundTexture, backRectangle, innerColor);
            spriteBatch.End();
            base.Draw();
        }

        public override void Synchronize()
        {
            base.Synchronize();
            if (ShowMarketPlace == true)
            {
                // The flag is cleared before the call, so the marketplace opens once per press.
                ShowMarketPlace = false;
                Globals.game.ShowMarketPlace(ControllingPlayer);
            }
            if (ExitGame == true)
            {
                Globals.game.StartExitProcess();
            }
        }

        public override void HandleInput(InputState input)
        {
            if (ScreenState != ScreenState.Active)
            {
                return;
            }
            PlayerIndex playerIndex;
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ExitScreen();
                return;
            }
            else if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                ExitGame = true;
                return;
            }
            // X is checked only when neither cancel nor select was pressed this frame.
            if (input.IsNewButtonPress(Buttons.X, ControllingPlayer, out playerIndex))
            {
                ShowMarketPlace = true;
            }
        }
        #endregion
    }
}
