#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Game.MenuManagement
{
    /// <summary>
    /// Base class for menu screens.
    /// Manages menu entries, as well as calls HandleInput and Draw on them
    /// </summary>
    public abstract class MenuScreen : MenuPage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="menuTitle">Menu title</param>
        /// <param name="i_music">Music name</param>
        /// <param name="i_index">Controlling player index</param>
        public MenuScreen(string menuTitle, string i_music, PlayerIndex? i_index)
            :
            base(i_index)
        {
            this.menuTitle = menuTitle;
            this.musicName = i_music;

            TransitionOnTime = TimeSpan.FromSeconds(1.0f);
            TransitionOffTime = TimeSpan.FromSeconds(1.0f);
        }

        /// <summary>
        /// Entries of the menu - referenced through the getter "MenuEntries"
        /// </summary>
        private List<MenuEntry> menuEntries = new List<MenuEntry>();

        /// <summary>
        /// Access to elements in the private "menuEntries"
        /// </summary>
        protected IList<MenuEntry> MenuEntries 
        { 
            get { return menuEntries; } 
        }

        /// <summary>
        /// Index of the currently selected enty
        /// </summary>
        public int selectedEntry = 0;

        /// <summary>
        /// Name of the menu
        /// </summary>
        public string menuTitle = null;
        /// <summary>
        /// Name of the background music
        /// </summary>
        public string musicName = null;

        /// <summary>
        /// Hint 1 is currently defined in the location of the Left Menu Button
        /// </summary>
        public bool hint1Enabled = false;
        /// <summary>
        /// Hint 2 is currently defined in the location of the Right Menu Button
        /// </summary>
        public bool hint2Enabled = false;
        public bool hint3Enabled = false;
        public string hint1string;
        public string hint2string;
        public string hint3string;

        public Texture2D hint1Icon;
        public Texture2D hint2Icon;
        public Texture2D hint3Icon;

        /// <summary>
        /// Used by certain screens to disable select functionality
        /// </summary>
        public bool SelectDisabled = false;

        /// <summary>
        /// Used by certain screens to disable back functionality
        /// </summary>
        public bool BackDisabled = false;

        /// <summary>
        /// Clears the menu
        /// </summary>
        public void ClearMenuItems()
        {
            this.selectedEntry = 0;
            this.menuEntries.Clear();
        }

        /// <summary>
        /// Sets the top left (Left-Hand-Side) hint string and icon
        /// </summary>
        /// 
        public void SetHint1(string i_string, string i_icon)
        {
            this.hint1Enabled = true;
            this.hint1string = i_string;

            if (i_icon != null)
            {
                this.hint1Icon = Globals.contentManager.Load<Texture2D>(i_icon);
            }
        }

        /// <summary>
        /// Sets the bottom-right (Right-Hand-Side) hint string and icon
        /// </summary>
        /// 
        public void SetHint2(string i_string, string i_icon)
        {
            this.hint2Enabled = true;
            this.hint2string = i_string;
            this.hint2Icon = Globals.contentManager.Load<Texture2D>(i_icon);
        }

        /// <summary>
        /// 
        /// Sets the bottom-left (Left-Hand-Side) hint string and icon
        /// </summary>
        public void SetHint3(string i_string, string i_icon)
        {
            this.hint3Enabled = true;
            this.hint3string = i_string;
            this.hint3Icon = Globals.contentManager.Load<Texture2D>(i_icon);
        }

        /// <summary>
        /// Responds to user input, changing the selected entry and
        /// accepting or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (ScreenState != ScreenState.Active)
            {
                return;
            }

            PlayerIndex playerIndex;

            if (this.menuEntries.Count != 0)
            {

                // Iterate through the menuEntries with a certain player index
                if (input.IsMenuUp(ControllingPlayer, out playerIndex))
                {
                    this.selectedEntry--;

                    if (this.selectedEntry < 0)
                        this.selectedEntry = this.menuEntries.Count - 1;

                    Globals.audioManager.PlaySound("menu_selectionVertical");
                }

                if (input.IsMenuDown(ControllingPlayer, out playerIndex))
                {
                    this.selectedEntry++;

                    if (this.selectedEntry >= this.menuEntries.Count)
                        this.selectedEntry = 0;

                    Globals.audioManager.PlaySound("menu_selectionVertical");
                }
            } // if

            if (!SelectDisabled && input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (this.menuEntries.Count != 0)
                {
                    if (this.menuEntries[this.selectedEntry].Disabled)
                    {
                        Globals.audioManager.PlaySound("menu_buttonB");
                        return;
                    }
                                            
                    OnSelectEntry(this.selectedEntry, playerIndex);
                    Globals.audioManager.PlaySound("menu_buttonA");
                }
            } // if
            else if (!BackDisabled && input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                Globals.audioManager.PlaySound("menu_buttonB");
                OnCancel(playerIndex);
            } // if
            else if (input.IsMenuLeft(ControllingPlayer, out playerIndex))
            {
                if (this.menuEntries.Count != 0)
                {
                    OnPrevChoiceEntry(this.selectedEntry, playerIndex);
                }
            }
            else if (input.IsMenuRight(ControllingPlayer, out playerIndex))
            {
                if (this.menuEntries.Count != 0)
                {
                    OnNextChoiceEntry(this.selectedEntry, playerIndex);
                }
            }
        }

        /// <summary>
        /// Handler for when the user selects certain entry in the menu by pressing right
        /// to choose the entry
        /// </summary>
        protected virtual void OnNextChoiceEntry(int entryIndex, PlayerIndex playerIndex)
        {
            this.menuEntries[this.selectedEntry].OnNextChoiceEntry(playerIndex);
        }

        /// <summary>
        /// Handler for when the user selects certain entry in the menu by pressing left
        /// to choose the entry
        /// </summary>
        protected virtual void OnPrevChoiceEntry(int entryIndex, PlayerIndex playerIndex)
        {
            this.menuEntries[this.selectedEntry].OnPrevChoiceEntry(playerIndex);
        }

        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            this.menuEntries[this.selectedEntry].OnSelectEntry(playerIndex);
        }

        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>
        /// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }

        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (ScreenState == ScreenState.Active)
            {
                Globals.audioManager.SetMusic(musicName);
            }

            base.Update(otherScreenHasFocus, coveredByOtherScreen);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                bool isSelected = IsActive && i == selectedEntry;

                menuEntries[i].Update(this, isSelected);
            }
        }

        /// <summary>
        /// Do not update the entries here that anyway get updated in Update()
        /// </summary>
        public override void Draw()
        {
            SpriteBatch spriteBatch = Globals.spriteBatch;
            SpriteFont font = Globals.screenManager.MenuItemFont;
            Color white = new Color((byte)255, (byte)255, (byte)255, TransitionAlpha);

            spriteBatch.Begin();

            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                bool isSelected = (i == selectedEntry);

                Vector2 menuEntryPosition = new Vector2((float)(Globals.safeViewport.Left +
                                                        Globals.safeViewport.Width / 2),
                                                        (float)Globals.safeViewport.Top +
                                                        (float)Globals.safeViewport.Height * 5.0f / 8.0f +
                                                        i * font.LineSpacing);

                menuEntry.Draw(this, menuEntryPosition - font.MeasureString(menuEntry.Text) * 
                    (1 + 0.1f * MathHelper.Clamp(menuEntry.selectionFade, 0, 1)) / 2, isSelected);
            }

            if (hint1Enabled)
            {
                Vector2 hint1Position = new Vector2(Globals.safeViewport.Left + Globals.safeViewport.Width * 2f / 8f,
                                                    Globals.safeViewport.Bottom - 10);
                Vector2 hint1Size = font.MeasureString(hint1string);
                Vector2 hint1OriginPosition = hint1Position - hint1Size / 2;

                Globals.videoManager.DrawShadowedString(hint1string,
                                                        font,
                                                        hint1OriginPosition,
                                                        1,
                                                        white);

                if (hint1Icon != null)
                {
                    Rectangle hint1IconPosition = new Rectangle((int)(hint1Position.X + hint1Size.X / 2),
                                                                (int)(hint1Position.Y - hint1Icon.Height/2 - 5),
                                                                hint1Icon.Width,
                                                                hint1Icon.Height);

                    spriteBatch.Draw(hint1Icon, hint1IconPosition, white);
                }
            }

            if (hint2Enabled)
            {
                Vector2 hint2Position = new Vector2(Globals.safeViewport.Left + Globals.safeViewport.Width * 6f / 8f,
                                                    Globals.safeViewport.Bottom - 10);
                Vector2 hint2Size = font.MeasureString(hint2string);
                Vector2 hint2OriginPosition = hint2Position - hint2Size / 2;

                Rectangle hint2IconPosition = new Rectangle((int)(hint2Position.X + hint2Size.X / 2),
                                                            (int)(hint2Position.Y - hint2Icon.Height/2 - 5),
                                                            hint2Icon.Width,
                                                            hint2Icon.Height);

                Globals.videoManager.DrawShadowedString(hint2string,
                                                        font,
                                                        hint2OriginPosition,
                                                        1,
                                                        white);

                spriteBatch.Draw(hint2Icon, hint2IconPosition, white);
            }

            if (hint3Enabled)
            {
                Vector2 hint3Position = new Vector2(Globals.safeViewport.Left + Globals.safeViewport.Width * 2f / 8f,
                                                    Globals.safeViewport.Bottom - 75);
                Vector2 hint3Size = font.MeasureString(hint3string);
                Vector2 hint3OriginPosition = hint3Position - hint3Size / 2;

                Rectangle hint3IconPosition = new Rectangle((int)(hint3Position.X + hint3Size.X / 2),
                                                            (int)(hint3Position.Y - hint3Icon.Height /2 - 5),
                                                            hint3Icon.Width,
                                                            hint3Icon.Height);

                Globals.videoManager.DrawShadowedString(hint3string,
                                                        font,
                                                        hint3OriginPosition,
                                                        1,
                                                        white);

                spriteBatch.Draw(hint3Icon, hint3IconPosition, white);
            }

            if (menuTitle != null)
            {
                Vector2 size = Globals.screenManager.MenuTitleFont.MeasureString(menuTitle);
                Vector2 origin = new Vector2(Globals.safeViewport.Center.X - size.X / 2, Globals.safeViewport.Top + 10);
                Color col = new Color((byte)255, (byte)153, (byte)51, TransitionAlpha);

                Globals.videoManager.DrawShadowedString(menuTitle,
                                                        Globals.screenManager.MenuTitleFont,
                                                        origin,
                                                        1,
                                                        col);
            }

            spriteBatch.End();
        }
    }
}
