/*
 * Title splash that waits for a START press and otherwise launches an attract-mode race once the
 * screen has stayed active long enough. Input counts only while the screen is fully active, and
 * the controller that pressed START becomes the storage owner before the main menu is loaded.
 * Update keeps an idle timer that resets whenever the screen is not active. Draw picks the full or
 * trial splash and pulses the prompt text.
 */
using Game.MenuManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Game.GameManagement;

namespace Game.Screens
{
    class StartScreeen : MenuScreen
    {
        // Text prompting the player to press start
        const string message = "Press START";
        Texture2D backgroundTexture;
        Texture2D trialBackgroundTexture;

        float timer;


        public StartScreeen(PlayerIndex? i_controllingPLayer)
            : base (null, "music_menuForkSpoon", i_controllingPLayer)

        {
        }


        public override void LoadContent()
        {
            backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_splash2");
            trialBackgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_splash");
        }

        public override void HandleInput(InputState input)
        {
            if (ScreenState != ScreenState.Active) return;

            PlayerIndex playerIndex;
            // The controller that actually pressed START is passed on, so the storage prompt and
            // the main menu belong to that pad rather than to ControllingPlayer, which may be
            // null.
            if (input.IsMenuStart(ControllingPlayer, out playerIndex))
            {
                Globals.audioManager.PlaySound("menu_buttonA");

                Globals.storageManager.Reset();
                Globals.storageManager.ControllingPlayer = playerIndex;
                Globals.storageManager.PromptForDevice();
                LoadingScreen.Load(true,
                                   playerIndex,
                                   null,
                                   new MainMenuScreen(playerIndex));
            }
        }

        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(otherScreenHasFocus, coveredByOtherScreen);

            // Any frame spent transitioning or hidden zeroes the idle timer, so the delay counts
            // only unbroken active time.
            if (ScreenState != ScreenState.Active)
            {
                timer = 0;
            }
            else
            {
                timer += Globals.elapsedTime;
                if (timer > Globals.gameManager.kAttractModeDelay)
                {
                    StartAttractMode();
                }
            }
        }

        void StartAttractMode()
        {
            // A one-race, four-player attract game is built and finalized, and then race 0 is
            // loaded for player one.
            GameDefinition gameDef = new GameDefinition { GameMode = GameMode.Attract, PlayerCount = 4, RaceCount = 1 };
            GameContext gameContext = new GameContext(gameDef);
            gameContext.FinalizeDefinition();
            gameContext.LoadRace(0, PlayerIndex.One, true);
        
        }

        public override void Draw()
        {
            SpriteBatch spriteBatch = Globals.spriteBatch;
            Viewport viewport = Globals.graphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
            byte alpha = TransitionAlpha;
            Color white = new Color((byte)255, (byte)255, (byte)255, TransitionAlpha);
            Vector2 size = Globals.screenManager.MenuTitleFont.MeasureString(message);
            // Centers the prompt horizontally, with its middle two text heights above the safe
            // area bottom.
            Vector2 origin = new Vector2((float)Globals.safeViewport.Center.X, (Globals.safeViewport.Bottom - (2 * size.Y))) - size / 2;
            // The blend factor 0.5 + 0.5 * Sin(10 * time) pulses the prompt: at -1 it is white, at
            // 1 the orange-red color, whose zero alpha the next line replaces with the transition
            // alpha.
            Color messageColor = Color.Lerp(Color.White, new Color((byte)255, (byte)51, (byte)0, (byte)0), 0.5f + (0.5f * MathUtils.Sin(10.0f * Globals.time)));
            messageColor.A = alpha;

            spriteBatch.Begin();
            // Trial mode shows a different splash texture.
            if (Globals.IsTrialMode == false)
            {
                spriteBatch.Draw(backgroundTexture, fullscreen, white);
            }
            else
            {
                spriteBatch.Draw(trialBackgroundTexture, fullscreen, white);

            }
        
            Globals.videoManager.DrawShadowedString(
                message,
                Globals.screenManager.MenuTitleFont,
                origin,
                1,
                messageColor);

            spriteBatch.End();

            base.Draw();                        
        }
    }
}
