/*
 * A popup menu screen that draws the controls image centred in the safe viewport over a darkened
 * copy of the screen beneath it. Selection is turned off, and only a Back hint is shown. The
 * texture is loaded in LoadContent, which must run before Draw.
 */
using Game.MenuManagement;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.Screens
{
    class InGameControlsScreen : MenuScreen
    {
        Texture2D controlsTexture;

        public InGameControlsScreen(PlayerIndex? i_controllingPLayer)
            : base("Controls", "music_menuForkSpoon", i_controllingPLayer)
        {
            // IsPopup keeps the screen underneath visible, and Draw darkens it.
            SelectDisabled = true;

            //Display a kinda translucent background
            IsPopup = true;
            SetHint2("Back", "textures/menu_back");
        }

        public override void LoadContent()
        {
            controlsTexture = Globals.contentManager.Load<Texture2D>(@"textures/menu_controls");
        }

        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The base update is always told that this screen is uncovered, whatever the real
            // coveredByOtherScreen value is.
            base.Update(otherScreenHasFocus, false);
        }

        public override void Draw()
        {
            SpriteBatch spriteBatch = Globals.spriteBatch;

            // The backdrop darkens to four fifths of the transition alpha. For example, a fully
            // shown screen (255) gives 204.
            Globals.screenManager.FadeBackBufferToBlack(TransitionAlpha * 4 / 5);

            Color color = new Color(255, 255, 255, TransitionAlpha);
            spriteBatch.Begin();

            // Half the texture's width and height is taken from the viewport centre, so the image
            // sits centred. Its alpha follows the transition.
            spriteBatch.Draw(controlsTexture, new Vector2(Globals.safeViewport.Center.X - controlsTexture.Width / 2, Globals.safeViewport.Center.Y - controlsTexture.Height/2), color);

            spriteBatch.End();

            base.Draw();
        }
    }
}
