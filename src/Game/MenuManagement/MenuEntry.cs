/*
 * A menu line whose highlight fades in and out over time, with a pulsing colour and an optional
 * centred preview picture. Update moves selectionFade toward 1 or 0 each frame, and Draw uses that
 * value to blend the text colour, enlarge the text and fade the picture. Left and right choices
 * play a sound and raise their events only when a handler is attached. Call Update before Draw
 * each frame so the fade is current.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.MenuManagement
{

    public class MenuEntry
    {
        #region Fields

        private string text;

        private Texture2D image;

        public bool Disabled;

        public bool Greyed;

        /// <summary>
        /// Update keeps this between 0 (not highlighted) and 1 (fully highlighted). Other code can
        /// also set it directly.
        /// </summary>
        public float selectionFade;
        #endregion

        #region Properties
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        public Texture2D Image
        {
            get { return image; }
            set { image = value; }
        }

        #endregion

        #region Events
        public event EventHandler<PlayerIndexEventArgs> Selected;

        public event EventHandler<PlayerIndexEventArgs> NextChoice;

        public event EventHandler<PlayerIndexEventArgs> PreviousChoice;

        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (Selected != null)
            {
                Selected(this, new PlayerIndexEventArgs(playerIndex));
            }
        }

        protected internal virtual void OnNextChoiceEntry(PlayerIndex playerIndex)
        {
            if (NextChoice != null)
            {
                // The sound plays only when a handler is attached, so entries without choices stay
                // silent.
                Globals.audioManager.PlaySound("menu_selectionHorizontal");
                NextChoice(this, new PlayerIndexEventArgs(playerIndex));
            }
        }


        protected internal virtual void OnPrevChoiceEntry(PlayerIndex playerIndex)
        {
            if (PreviousChoice != null)
            {
                Globals.audioManager.PlaySound("menu_selectionHorizontal");
                PreviousChoice(this, new PlayerIndexEventArgs(playerIndex));
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public MenuEntry(string text)
        {
            this.text = text;
        }
        public MenuEntry(string i_text, string i_image)
        {

            this.text = i_text;
            // A null image leaves Image null, so Draw shows only the text.
            if(i_image != null)
                image = Globals.contentManager.Load<Texture2D>(i_image);
        }


        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the menu entry.
        /// </summary>
        public virtual void Update(MenuScreen screen, bool isSelected)
        {
            const float Speed = 4.0f;
            // With Speed 4, a full fade takes 0.25 units of elapsed time. For example, a delta of
            // 0.1 per call needs ten calls to go from 0 to 1.
            float delta = Globals.elapsedTime * Speed;

            if (isSelected)
            {
                // Clamping keeps the fade within 0..1 however long the entry stays selected.
                selectionFade = Math.Min(selectionFade + delta, 1);
            }
            else
            {
                selectionFade = Math.Max(selectionFade - delta, 0f);
            }        
        }


        public virtual void Draw(MenuScreen screen, Vector2 position, bool isSelected)
        {
            Color borderColor;
            Color selectedColor;
            if (Disabled || Greyed)
            {
                // Sin runs from -1 to 1, so 0.5 + 0.5·sin gives a lerp amount from 0 to 1. The
                // colour pulses with a period of 2π/10 ≈ 0.63 time units.
                borderColor = Color.Lerp(Color.Gray, Color.DarkGray,
                    0.5f + 0.5f * MathUtils.Sin(10f * Globals.time));

                selectedColor = Color.Gray;
            }
            else
            {
                borderColor = Color.Lerp(
                    new Color(255, 153, 51), 
                    new Color(255, 51, 0, 255),
                    0.5f + 0.5f * MathUtils.Sin(10f * Globals.time));

                selectedColor = Color.White;
            }

            // At fade 0 the text is plain white (or grey); at 1 it is the pulsing colour; at 0.5
            // it is halfway between.
            Color color = Color.Lerp(selectedColor, borderColor, selectionFade);

            // The screen's transition alpha replaces the colour's alpha, so the text fades with
            // screen transitions.
            color.A = screen.TransitionAlpha;

            // The text scale grows from 1 to 1.1 as the fade goes from 0 to 1.
            Globals.videoManager.DrawShadowedString(text, Globals.screenManager.MenuItemFont, position,  1 + 0.1f * MathHelper.Clamp(selectionFade, 0, 1), color);

            if (Image != null)
            {
                // The picture is centred horizontally and placed 100 pixels above the vertical
                // centre. For example, with a width of 200 and a centre X of 640, the left edge is
                // 540.
                Rectangle imageRect = new Rectangle((int)(Globals.safeViewport.Center.X - Image.Width / 2f), Globals.safeViewport.Center.Y - Image.Height / 2 - 100, Image.Width, Image.Height);
                // During a transition, or while hidden, only the selected entry's picture is
                // drawn. When the screen is active, every entry with a non-zero fade draws, so
                // neighbouring pictures cross-fade.
                if (screen.ScreenState != ScreenState.Active || screen.RenderState == ScreenState.Hidden)
                {
                    if (isSelected)
                        Globals.spriteBatch.Draw(Image, imageRect, new Color((byte)255, (byte)255, (byte)255, screen.TransitionAlpha));
                }
                else if (selectionFade != 0)
                    Globals.spriteBatch.Draw(Image, imageRect, new Color((byte)255, (byte)255, (byte)255, (byte)(screen.TransitionAlpha * selectionFade)));
            }

        }
        #endregion
    }
}
