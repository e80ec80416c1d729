/*
 * Shows a full-screen picture of the game controls over the menu background, with both images
 * faded by the screen's transition alpha. The screen offers only a back action and draws itself in
 * one sprite batch before handing over to the base menu drawing.
 */
using Game.MenuManagement;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Game.Screens
{
    class ControlsScreen : MenuScreen
    {
        // Textures
        private Texture2D backgroundTexture;
        private Texture2D controlsTexture;
        

        public ControlsScreen(PlayerIndex? i_controllingPLayer)
            : base("Controls", "music_menuForkSpoon", i_controllingPLayer)
        {
            // Nothing on this screen can be chosen, so only the back hint is set up.
            SelectDisabled = true;
            SetHint2("Back", "textures/menu_back");
        }

        /// <summary>
        /// Loads graphics content for this screen.
        /// </summary>
        public override void LoadContent()
        {
            backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_background");
            controlsTexture = Globals.contentManager.Load<Texture2D>("textures/menu_controls");
        }

        /// <summary>
        /// Updates the controls screen as if it were never covered by another screen.
        /// </summary>
        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passes false for coveredByOtherScreen, so the base class always treats this screen
            // as uncovered, whatever the manager reports.
            base.Update(otherScreenHasFocus, false);
        }

        public override void Draw()
        {
            SpriteBatch spriteBatch = Globals.spriteBatch;
            Viewport viewport = Globals.graphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
            byte fade = TransitionAlpha;

            spriteBatch.Begin();
            spriteBatch.Draw(backgroundTexture, fullscreen, new Color((byte)255, (byte)255, (byte)255, fade));
            // Centres the picture in the safe viewport using integer maths: an 800x500 texture
            // with a centre of (640,360) gives a top-left corner of (240,110).
            spriteBatch.Draw(controlsTexture, 
                new Vector2(Globals.safeViewport.Center.X - controlsTexture.Width/2, Globals.safeViewport.Center.Y - controlsTexture.Height/2),
                new Color((byte)255, (byte)255, (byte)255, fade));
            spriteBatch.End();
            base.Draw();
        }
    }
}
