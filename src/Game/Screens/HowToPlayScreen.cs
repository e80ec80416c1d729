/*
 * Draws a static help page: a full-screen background with a centred column of instruction lines
 * over it. Both fade with the screen's transition alpha. Item selection is turned off, so the only
 * action offered is the Back hint.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.MenuManagement;
namespace Game.Screens
{
    class HowToPlayScreen : MenuScreen
    {
        private Texture2D backgroundTexture;

        /// <summary>
        /// Each string is one line of text, and each null entry is a blank line that moves the next
        /// line down by one line spacing without drawing anything.
        /// </summary>
        private string[] messages =
        {
	        "Get the 1st position on every track to win!",
	        null,
	        "Use the turbo boost to improve your speed",
	        "but pay attention to don't overdo it!",null,
	        "Pass over the speed arrows to get a",
	        "temporary speed boost!",null,
	        "Race on the way to get the max speed! If you",
	        "go out your speed will decreased!"
        };
       
        public HowToPlayScreen(PlayerIndex? i_controllingPLayer) :  
            base("How To Play", "music_menuForkSpoon", i_controllingPLayer)
        {
               // With selection disabled, the page has no selectable items and only the Back hint
               // below is offered.
               SelectDisabled =true;
               SetHint2("Back", "textures/menu_back");
        }

        public override void LoadContent()
        {
            backgroundTexture = Globals.contentManager.Load<Texture2D>(
                "textures/menu_background");
        }

        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Always passes false for coveredByOtherScreen, so the base update treats this screen
            // as uncovered whatever the caller reports.
            base.Update(otherScreenHasFocus,false);
        }

        public override void Draw()
        {
            SpriteBatch spriteBatch = Globals.spriteBatch;
            Viewport viewport = Globals.graphicsDevice.Viewport;

            Rectangle fullscreen = new Rectangle(
                0, 0, viewport.Width, viewport.Height);
            byte fade = TransitionAlpha;

            SpriteFont menuFont = Globals.screenManager.MenuItemFont;
            // The same faded white tints the background too, so the picture and the text fade
            // together.
            Color menuTextColor = new Color(255,255,255, fade);

            // The anchor is the horizontal centre of the safe area, 120 pixels below its top; each
            // line is centred on it by subtracting half its measured size.
            Vector2 messagePos = new Vector2(
                            Globals.safeViewport.Center.X, Globals.safeViewport.Top + 120);
            
            spriteBatch.Begin();
            spriteBatch.Draw(backgroundTexture, fullscreen, menuTextColor);

            //draw messages to the screen
            for (int i = 0; i < messages.Length; i++)
            {
                Vector2 stringSize;
                // A blank line has zero width and the font's line spacing as its height, so it
                // only advances the pen.
                if (messages[i] == null)
                {
                    stringSize.X = 0;
                    stringSize.Y = menuFont.LineSpacing;
                }
                else
                {
                    stringSize = menuFont.MeasureString(messages[i]);
                Globals.videoManager.DrawShadowedString(
                    messages[i], menuFont, messagePos - stringSize/2,  
                    1f, menuTextColor);
                }
                // Lines stack by their own measured height, for example a 40 pixel line moves the
                // next one from Top+120 to Top+160.
                messagePos.Y += stringSize.Y;
            }
            spriteBatch.End();
            
            base.Draw();
        }


    }
}
