/*
 * Shows a read-only list of six career trials and highlights those the saved game marks as
 * achieved. The constructor copies the six flags from the saved game once, so the list reflects
 * the save as it was when the screen was built. LoadContent must run before Draw, which needs both
 * textures. Draw walks a flat table of title, description and blank triples, paints the background
 * and text in its own batch, then lets the base menu draw the title and the Back hint on top.
 */
using Game.MenuManagement;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game.Screens
{
    /// <summary>
    /// The achievements screen lists the career trials and marks the achieved ones
    /// </summary>
    class AchievementScreen : MenuScreen
    {
        Texture2D backgroundTexture;

        Texture2D starTexture;

        /// <summary>
        /// Triples of title, description and null: each null closes a trial and advances the
        /// achievement index, so the Nth title reads achieved[N]. A new trial needs both a triple
        /// here and a matching slot in achieved.
        /// </summary>
        string[] messages = new[] {
            "ROYALCAR", "Win the 'RC MIRRORED CUP'", null,
            "BATTLECAR GALACTICA", "Beat all staff ghosts on normal tracks", null,
            "SHOPPING KART", "Beat all staff ghosts on mirrored tracks", null,
            "ALL BLACK", "Win the gold cup in each race of the 'RC RACING CUP'", null,
            "GOLDY", "Win the gold cup in each race of the 'RC MIRRORED CUP'", null,
            "RC MIRRORED CUP", "Win the 'RC RACING CUP'", null};
            
        bool[] achieved = new bool[6];

        public AchievementScreen(PlayerIndex? i_controllingPLayer)
            : base ("Career trials", "music_menuForkSpoon", i_controllingPLayer)
        {
            // Select input is ignored here, but cancel still reaches OnCancel and exits the
            // screen.
            SelectDisabled = true;
            SetHint2("Back", "textures/menu_back");

            achieved[0] = Globals.gameManager.SavedGame.AchievementRoyalcar;
            achieved[1] = Globals.gameManager.SavedGame.AchievementBattlecar;
            achieved[2] = Globals.gameManager.SavedGame.AchievementShoppingcar;
            achieved[3] = Globals.gameManager.SavedGame.AchievementAllBlack;
            achieved[4] = Globals.gameManager.SavedGame.AchievementGoldy;
            achieved[5] = Globals.gameManager.SavedGame.AchievementMirroredCup;
        }

        public override void LoadContent()
        {
            backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_background");
            starTexture = Globals.contentManager.Load<Texture2D>("textures/menu_littlestar");
        }

        public override void Draw()
        {
            int achievementCounter = 0;
            Viewport viewport = Globals.graphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
            // Starts centered horizontally, 100 pixels below the safe area top; every row moves it
            // down.
            Vector2 pos = new Vector2((float)Globals.safeViewport.Center.X, Globals.safeViewport.Top + 100);

            Globals.spriteBatch.Begin();

            {
                Globals.spriteBatch.Draw(backgroundTexture, fullscreen, new Color(255, 255, 255, TransitionAlpha));

                for (int i = 0; i < messages.Length; i++)
                {
                    Vector2 size;
                    // A null row is a one-line gap and ends a trial, so the counter moves on to
                    // the next achieved flag.
                    if (messages[i] == null)
                    {
                        size.X = 0;
                        size.Y = Globals.screenManager.MenuItemFont.LineSpacing;
                        achievementCounter++;

                        pos.Y += size.Y;

                    } 
                    else
                    {
                        Color color;
                        float scale;
                        bool isAchieved = false;

                        // A row is a title when it is first or follows a null. Titles draw at full
                        // size and turn yellow when achieved; descriptions draw in white at half
                        // size. Example: i = 3 follows the null at 2, so it is the second title
                        // and reads achieved[1].
                        if (i == 0 || messages[i - 1] == null)
                        {
                            scale = 1f;

                            if (achieved[achievementCounter])
                            {
                                color = Color.Yellow;
                                isAchieved = true;
                            }
                            else
                            {
                                color = Color.White;
                            }
                        }
                        else
                        {
                            color = Color.White;
                            scale = 0.5f;
                        }
                        // Alpha tracks the screen transition so the text fades with the screen.
                        color.A = TransitionAlpha;

                        size = Globals.screenManager.MenuItemFont.MeasureString(messages[i]) * scale;
                        Globals.videoManager.DrawShadowedString(
                            messages[i],
                            Globals.screenManager.MenuItemFont,
                            pos-size/2,
                            scale,
                            color);

                        if (isAchieved)
                        {
                            float scale2 = 0.35f;

                            // The two stars sit 50 pixels beyond each end of the title, drawn at
                            // 35% of the texture size and centered on those points.
                            Globals.videoManager.DrawSprite(starTexture, pos - new Vector2(size.X / 2 + 50, 0)
                                - new Vector2(starTexture.Width * scale2 / 2, starTexture.Height * scale2 / 2),
                                new Vector2(starTexture.Width * scale2, starTexture.Height * scale2),
                                new Color(255, 255, 255, TransitionAlpha));

                            Globals.videoManager.DrawSprite(starTexture, pos + new Vector2(size.X / 2 + 50, 0)
                                - new Vector2(starTexture.Width * scale2 / 2, starTexture.Height * scale2 / 2),
                                new Vector2(starTexture.Width * scale2, starTexture.Height * scale2),
                                    new Color((byte)255, (byte)255, (byte)255, TransitionAlpha));
                        }

                        // Rows advance by 80% of their scaled height, so a half-size description
                        // moves pos down by 0.4 of a full line height.
                        pos.Y += size.Y * 0.8f;
                    }
                }              
            }
            Globals.spriteBatch.End();

            // Runs after this batch has ended, so the base menu's title and hint are drawn over
            // the background.
            base.Draw();
        }        
    }
}
