/*
 * Cycles through three fixed credit pages without end, showing each for five seconds with
 * one-second fades in and out. Update accumulates time, Synchronize turns it into a page index and
 * a fade factor, and Draw renders that page with the fade multiplied by the screen's own
 * transition alpha. Select is disabled, so only cancel leaves the screen.
 */
using System;
using System.Linq;

using Game.MenuManagement;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game.Screens
{
    /// <summary>
    /// The Credits Screen appears upon pressing the "Credits" button in the main menu
    /// </summary>
    class CreditsScreen : MenuScreen
    {
        Texture2D backgroundTexture;
        
        float time = 0;
        int pageToRender;
        float transparency;

        /// <summary>
        /// Fade length and full page length in seconds; with these values each page is fully opaque
        /// from second 1 to second 4 of its cycle.
        /// </summary>
        float kTransitionTime = 1.0f;
        float kPageTime = 5.0f;

        /// <summary>
        /// Null entries are blank lines; the first entry and every entry after a null are drawn as
        /// red headings.
        /// </summary>
        string[] page1 = new[]{
            "Game Designer",
            "Sam Carter",
            null,
            "Graphics Artist",
            "Leo Rowan",
            null,
            "Game Programmer",
            "Max Hollis"};
        
        string[] page2 = new[]{
            "Special Thanks",
            "Ralph Hollis",
            "Ann Whitby",
            "Fern Dalton",
            "Kit \"Kitty\" Barlow",
            "Dan Price",
            "Owen Stone",
            "Seth Stowe",
            "Sam Rowan",
            "Fred Rowan",
            "Tess Rowan",
            "Eli Archer",
            "Pam Castle"};


        string[] page3 = new[]{
            "Artificial Intelligence",
            "SharpSteer",
            null, 
            "Physics Library",
            "JigLibX",
            null,
            "Sounds and Musics",
            "Soundsnap",
            "www.SoundJay.com",
            "www.pacdv.com/sounds",
            "AFFA"};

        public CreditsScreen(PlayerIndex? i_controllingPLayer)
            : base ("Credits", "music_menuDayDreaming", i_controllingPLayer)
        {
            SelectDisabled = true;
            SetHint2("Back", "textures/menu_back");
        }

        public override void LoadContent()
        {
            backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_background");
        }


        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passing false for covered keeps this screen transitioning on or active even when
            // another screen lies over it.
            base.Update(otherScreenHasFocus, false);

            // Each frame adds at most one second, so a long stall advances the pages by no more
            // than one second.
            time += Math.Min(Globals.elapsedTime, 1);
        }


        public override void Synchronize()
        {
            base.Synchronize();

            // Example: time 12 gives pageId 2, pageTime 2 and page index 2 at full opacity; time
            // 16 gives pageId 3, which wraps to page index 0 at pageTime 1.
            float pageId = (float)Math.Floor(time / kPageTime);
            float pageTime = time - pageId * kPageTime;
            pageToRender = ((int)pageId) % 3;

            if (pageTime < kTransitionTime)
            {
                transparency = pageTime / kTransitionTime;
            }
            else if (pageTime > kPageTime - kTransitionTime)
            {
                // With a five-second page and a one-second fade this equals 5 - pageTime, so
                // pageTime 4.5 gives 0.5, falling toward 0 at the page switch.
                transparency = kPageTime - (pageTime - (1.0f - kTransitionTime)) / kTransitionTime;
            }
            else
            {
                transparency = 1.0f;
            }
        }


        public override void Draw()
        {           
            Viewport viewport = Globals.graphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
            Vector2 pos = new Vector2((float)Globals.safeViewport.Center.X, Globals.safeViewport.Top + 50);
            string[] page = null;

            if (pageToRender == 0)
            {
                page = page1;
            }
            else if (pageToRender == 1)
            {
                page = page2;
            }
            else if (pageToRender == 2)
            {
                page = page3;
            }

            Globals.spriteBatch.Begin();
            {
                Globals.spriteBatch.Draw(backgroundTexture, fullscreen, new Color((byte)255, (byte)255, (byte)255, TransitionAlpha));


                // Both colors scale the transition alpha by the page fade; alpha 255 with fade 0.5
                // gives the byte 127.
                Color titleColor = new Color((byte)255, (byte)0, (byte)0, (byte)(TransitionAlpha * transparency));
                Color normalColor = new Color((byte)255, (byte)255, (byte)255, (byte)(TransitionAlpha * transparency));
                for (int i = 0; i < page.Length; i++)
                {                    
                    Color color = (i == 0 || page[i - 1] == null) ? titleColor : normalColor;
                    Vector2 size;
                    if (page[i] == null)
                    {
                        size.X = 0;
                        size.Y = Globals.screenManager.MenuItemFont.LineSpacing;
                    }
                    else
                    {
                        size = Globals.screenManager.MenuItemFont.MeasureString(page[i]);
                        // Each line is centered on pos and pushed 50 pixels lower, so the first
                        // line is centered about 100 pixels below the safe area top.
                        Globals.videoManager.DrawShadowedString(
                            page[i],
                            Globals.screenManager.MenuItemFont,
                            pos - size / 2 + new Vector2(0, 50),
                            1,
                            color);                            
                    }

                    // Blank rows advance by one line spacing, text rows by their measured height.
                    pos.Y += size.Y;
                }
            }
            Globals.spriteBatch.End();

            base.Draw();
        }        
    }
}
