/*
 * Shows a fixed autosave notice over the menu background for a timed interval, then replaces
 * itself with StartScreeen. Update starts the timer on the first frame the screen is active and
 * checks it on later frames. Draw lays out the message lines centred down the safe area. The
 * screen has no title and its select and back input are switched off, so the timer is its way out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Game.MenuManagement;
using Game.VideoManagement;
using System.Threading;

namespace Game.Screens
{
    /// <summary>
    /// The Saving warning screen.
    /// </summary>
    class SavingWarning : MenuScreen
    {
        Texture2D backgroundTexture;

        /// <summary>
        /// The wait is in the units of Globals.time and counts from startTime.
        /// </summary>
        const float kDelay = 2.0f;
        bool started = false; 
        float startTime;

        /// <summary>
        /// Null entries are blank lines: Draw prints nothing for them but still moves down one line
        /// spacing.
        /// </summary>
        string[] messages = new string[]{
            "This game will autosave your progress.",
            null,
            "Do not turn off your XBOX 360",
            "when it is saving",
            null,
            "Thanks for playing!",
            null,
            "Have fun!"
        };

        public SavingWarning(PlayerIndex? i_controllingPLayer)
            : base(null, "music_menuForkSpoon", i_controllingPLayer)
        {
            SelectDisabled = true;
            BackDisabled = true;
        }

        public override void LoadContent()
        {
            backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_background");
        }

        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passes false for coveredByOtherScreen, so the base update treats this screen as
            // uncovered whatever lies over it.
            base.Update(otherScreenHasFocus, false);
            
            if (ScreenState == Game.MenuManagement.ScreenState.Active)
            {
                // On the first active frame the start time is taken before the thread is blocked
                // for 2000 ms, so the timed wait counts from before that sleep.
                if (started == false)
                {
                    startTime = Globals.time;
                    started = true;
                    Thread.Sleep(2000);
                }
                else if (Globals.time > startTime + kDelay)
                {
                    ExitScreen();
                    Globals.screenManager.AddScreen(new StartScreeen(null));
                }
                else
                {
                    // Until the delay has passed, each update blocks the thread for 66 ms.
                    Thread.Sleep(66);
                }
             }         
        }


        #region Draw

        /// <summary>
        /// Draw the message and background
        /// </summary>
        public override void Draw()
        {
            SpriteBatch spriteBatch = Globals.spriteBatch;
            Viewport viewport = Globals.graphicsDevice.Viewport;

            Rectangle fullscreen = new Rectangle(
                0, 0,
                viewport.Width,
                viewport.Height);

            byte fade = TransitionAlpha;

            SpriteFont font = Globals.screenManager.MenuItemFont;

            Color color = new Color(255, 255, 255, fade);

            Vector2 position = new Vector2(
                Globals.safeViewport.Center.X,
                Globals.safeViewport.Top + 120f);

            spriteBatch.Begin();

            spriteBatch.Draw(backgroundTexture, fullscreen, color);

            // describe what the game does
            for (int i = 0; i < messages.Length; i++)
            {
                Vector2 size;

                if (messages[i] == null)
                {
                    size.X = 0;
                    size.Y = (float)Globals.screenManager.MenuItemFont.LineSpacing;
                }
                else
                {
                    size = Globals.screenManager.MenuItemFont.MeasureString(messages[i]);
                    Globals.videoManager.DrawShadowedString(
                        messages[i],
                        Globals.screenManager.MenuItemFont,
                        position - size / 2.0f,
                        1.0f,
                        color);
                }
                position.Y += size.Y;
            }

            spriteBatch.End();

            base.Draw();
        }

        #endregion


    }
}
