/*
 * Keeps the ordered list of menu pages, bottom first, and queues additions and removals so that
 * the list only changes inside Synchronize. Each frame, Synchronize applies the queues, Update
 * walks the pages from the top down to share out focus and coverage, and Draw renders them bottom
 * to top after a preparation pass. The class also loads the shared menu fonts and a texture used
 * to darken the screen.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Game.MenuManagement
{
    public class MenuManager
    {
        private SpriteFont font;
        private SpriteFont titlefont;
        private Texture2D blankTexture;

        /// <summary>
        /// The live page stack; the other three lists are work buffers, so pages can be queued or
        /// removed without changing this list while it is being enumerated.
        /// </summary>
        private List<MenuPage> screens = new List<MenuPage>();
        private List<MenuPage> screensToUpdate = new List<MenuPage>();
        private List<MenuPage> screensToAdd = new List<MenuPage>();
        private List<MenuPage> screensToRemove = new List<MenuPage>();

        /// <summary>
        /// Handed to at most one page per Update: the topmost page that is transitioning on or
        /// active.
        /// </summary>
        private InputState input = new InputState();

        private bool isInitialized;
        private bool traceEnabled;
        public SpriteFont MenuItemFont { get {return font;} }
        public SpriteFont MenuTitleFont { get { return titlefont; } }

        public bool TraceEnabled
        {
            get { return traceEnabled; }
            set { traceEnabled = value; }
        }

        public MenuManager()
        {
            isInitialized = true;
        }

        public void LoadContent()
        {
            font = Globals.contentManager.Load<SpriteFont>("fonts/MenuItem");
            titlefont = Globals.contentManager.Load<SpriteFont>("fonts/MenuTitle");
            blankTexture = Globals.contentManager.Load<Texture2D>("textures/black");

            // Pages already in the list when content loads are loaded here; pages added later are
            // loaded in Synchronize.
            foreach (MenuPage screen in screens)
            {
                if (!screen.IsLoaded)
                {
                    screen.LoadContent();
                }
            }
        }

        protected void UnloadContent()
        {
            foreach (MenuPage screen in screens)
            {
                screen.UnloadContent();
            }
        }

        public void Synchronize()
        {
            foreach (MenuPage screen in screens)
            {
                if (screen.CanBeRemoved && !screensToRemove.Contains(screen))
                {
                    screensToRemove.Add(screen);
                }
            }

            // A page queued for both adding and removing is dropped from the add queue first, so
            // it never joins the list; each removed page gets a last Synchronize before it is
            // unloaded and disposed.
            foreach (MenuPage screen in screensToRemove)
            {
                screensToAdd.Remove(screen);
                screens.Remove(screen);

                screen.Synchronize();
                screen.UnloadContent();
                screen.IsLoaded = false;
                screen.Dispose();
            }

            // Add pending screens
            foreach (MenuPage screen in screensToAdd)
            {
                if (!screen.IsLoaded)
                {
                    screen.LoadContent();
                    screen.IsLoaded = true;
                }
                screens.Add(screen);
            }

            // The queues are cleared only after both loops, since a list cannot change while a
            // foreach walks it.
            screensToRemove.Clear();
            screensToAdd.Clear();

            // Update screens
            foreach (MenuPage screen in screens)
            {
                screen.Synchronize();
            }
        }

        public void Update()
        {
            screensToUpdate.Clear();

            foreach (MenuPage screen in screens)
            {
                screensToUpdate.Add(screen);
            }

            bool otherScreenHasFocus = false;
            bool coveredByOtherScreen = false;

            // Pops from the end, so the topmost page goes first. With pages [background, menu,
            // popup] all active, popup gets (false,false) and the input; menu gets (true,false)
            // and, not being a popup, sets covered; background gets (true,true).
            while (screensToUpdate.Count > 0)
            {
                MenuPage screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Update(otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);

                        otherScreenHasFocus = true;
                    }

                    if (!screen.IsPopup)
                    {
                        coveredByOtherScreen = true;
                    }
                }
            }
        }

        public void Draw()
        {
            foreach (MenuPage screen in screens)
            {
                if (screen.RenderState == ScreenState.Hidden)
                    continue;

                // All visible pages prepare before any of them draws; the next two lines then
                // point rendering back at the back buffer and the default depth buffer.
                screen.PrepareForDraw();
            }

            Globals.graphicsDevice.SetRenderTarget(0, (RenderTarget2D)null);
            Globals.graphicsDevice.DepthStencilBuffer = Globals.defaultDepthStencilBuffer;

            bool anyScreenBlocksGame = false;
            // The screen is cleared to black only when there are no pages or some page is
            // transitioning on or off; otherwise no clear is issued before the pages draw.
            if (screens.Count == 0)
                anyScreenBlocksGame = true;
            else
                foreach ( MenuPage screen in screens )
                    if ( screen.RenderState==ScreenState.TransitionOff || screen.RenderState==ScreenState.TransitionOn )
                    {
                        anyScreenBlocksGame = true;
                        break;
                    }
            if ( anyScreenBlocksGame )
                Globals.graphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);

            // Then draw them in their logical order.
            foreach (MenuPage screen in screens)
            {
                if (screen.RenderState == ScreenState.Hidden)
                    continue;

                screen.Draw();
            }
        }

        public void AddScreen(MenuPage screen)
        {
            // Resets IsExiting and CanBeRemoved so that a page which exited before can be pushed
            // again; the page joins the list at the next Synchronize.
            screen.IsExiting = false;
            screen.CanBeRemoved = false;

            screensToAdd.Add(screen);
        }

        public void ExitScreens()
        {
            // Each entry is cast to MenuScreen, so every page in the list must be one when this
            // runs.
            foreach (MenuScreen screen in screens)
            {
                screen.ExitScreen();
            }            
        }

        public void RemoveScreen(MenuPage screen)
        {
            // The page stays in the list, and keeps its content, until the next Synchronize
            // unloads it.
            screensToRemove.Add(screen);     
        }

        public void FadeBackBufferToBlack(int alpha)
        {
            // An alpha of 0 draws nothing; other values are cast to a byte, so 128 gives a
            // half-black overlay, and only 0 to 255 keep their meaning.
            if (alpha == 0)
                return;

            Viewport viewport = Globals.graphicsDevice.Viewport;

            Globals.spriteBatch.Begin();

            Globals.spriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), 
                new Color(0, 0, 0, (byte)alpha));
            Globals.spriteBatch.End();
        }
    }
}
