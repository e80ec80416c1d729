/*
 * A popup that asks the player to confirm something. A or Start accepts: Accepted is raised with
 * the pad that pressed it, and the popup closes. B or Back closes it and nothing else happens.
 * The screen underneath stays visible, darkened.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.MenuManagement
{
    /// <summary>
    /// A confirmation popup whose input is read only while its ScreenState is Active. Update always
    /// tells the base screen that nothing covers it. Draw fades the back buffer, centres the
    /// shadowed message on the safe viewport, and then calls the base menu's Draw.
    /// </summary>
    public class MessageBoxScreen : MenuScreen
    {
        string message;

        public event EventHandler<PlayerIndexEventArgs> Accepted;

        public MessageBoxScreen(string message, PlayerIndex? i_controllingPLayer)
            : base(null, null, i_controllingPLayer)
        {
            this.message = message;

            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2f);
            TransitionOffTime = TimeSpan.FromSeconds(0.2f);

            SetHint1("Yes", "textures/menu_accept");
            SetHint2("No", "textures/menu_back");
        }

        public override void HandleInput(InputState input)
        {
            // Without this check, a press made while the popup is not Active would still accept or
            // cancel it.
            if (ScreenState != ScreenState.Active)
                return;

            PlayerIndex playerIndex;

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                Globals.audioManager.PlaySound("menu_buttonA");

                // The event is null when nothing has subscribed.
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));

                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                Globals.audioManager.PlaySound("menu_buttonB");
                ExitScreen();
            }
        }

        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passing false tells the base screen that the popup is never covered, whatever lies
            // above it.
            base.Update(otherScreenHasFocus, false);
        }

        public override void Draw()
        {
            // Integer math gives two thirds of the transition alpha, so a fully shown popup (255)
            // fades the screen beneath by 170.
            Globals.screenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            SpriteFont font = Globals.screenManager.MenuItemFont;
            Vector2 textSize = font.MeasureString(message);
            // Subtracting half the measured size centres the text on the safe viewport's centre.
            Vector2 textPosition = new Vector2(Globals.safeViewport.Center.X, Globals.safeViewport.Center.Y) - textSize / 2;

            Globals.spriteBatch.Begin();
            Globals.videoManager.DrawShadowedString(message, font, textPosition, 1, new Color(255, 255, 255, TransitionAlpha));
            Globals.spriteBatch.End();

            base.Draw();
        }
    }
}
