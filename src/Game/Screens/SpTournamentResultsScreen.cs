/*
 * Shows the single-player tournament result screen. On load it finds the human player in the
 * tournament ranking and picks a place message, a cup texture for the top three places and a
 * closing line, then draws them centred over the background. Input only raises a flag on accept,
 * and the next Synchronize call consumes that flag to close the screen, so the exit happens in the
 * sync step rather than during input handling. Everything drawn fades with TransitionAlpha.
 */
using System;
using Microsoft.Xna.Framework;
using Game.MenuManagement;
using Game.GameManagement;
using Microsoft.Xna.Framework.Graphics;

namespace Game.Screens
{
    class SpTournamentResultsScreen : MenuScreen
    {
        #region Fields and properties
        GameContext context;

        Texture2D backgroundTexture;
        Texture2D cup;

        String message;
        String congratulationString;

        /// <summary>
        /// Set by HandleInput and cleared by Synchronize, carrying one accept press from the input
        /// step to the sync step.
        /// </summary>
        bool SendExitCommand = false;
        #endregion

        #region Initialization
        public SpTournamentResultsScreen(GameContext context, PlayerIndex? i_controllingPLayer)
            : base("Tournament results", "music_menuMorningWorkout", i_controllingPLayer)
        {
            this.context = context;
            // Back is disabled, so the accept press handled below is the only way to leave this
            // screen.
            this.BackDisabled = true;
            SetHint1("Continue", "textures/menu_accept");
        }
        #endregion

        #region Loading
        public override void LoadContent()
        {
            this.backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_background");

            PlayerDefinition[] ranking;
            this.context.GetTournamentRanking(out ranking);

            // The ranking index is the place, with index 0 as first; only the first human found is
            // used, because the loop returns as soon as the texts are set.
            for (int i = 0; i < ranking.Length; i++)
            {
                if (ranking[i].IsHuman)
                {
                    if (i == 0)
                    {
                        message = "YOU HAVE GOT THE FIRST POSITION";
                        cup = Globals.contentManager.Load<Texture2D>("textures/menu_cup_gold");
                        congratulationString = "Congratulations!";
                    }
                    else if (i == 1)
                    {
                        message = "YOU HAVE GOT THE SECOND POSITION";
                        cup = Globals.contentManager.Load<Texture2D>("textures/menu_cup_silver");
                        congratulationString = "Congratulations!";
                    }
                    else if (i == 2)
                    {
                        message = "YOU HAVE GOT THE THIRD POSITION";
                        cup = Globals.contentManager.Load<Texture2D>("textures/menu_cup_bronze");
                        congratulationString = "Congratulations!";
                    }
                    else
                    {
                        // Every place from index 3 on gets the fourth-place text and no cup, which
                        // leaves cup null for Draw to skip.
                        message = "YOU HAVE GOT THE FOURTH POSITION";
                        congratulationString = "TRY AGAIN!";
                    }

                    return;
                }
            }
        }
        #endregion

        #region Handle Input
        public override void HandleInput(InputState input)
        {
            PlayerIndex controlPlayer;
            if (input.IsMenuSelect(null, out controlPlayer))
            {
                this.SendExitCommand = true;

                Globals.audioManager.PlaySound("menu_buttonA");
            }
        }
        #endregion

        #region Sync
        public override void Synchronize()
        {
            base.Synchronize();

            if (this.SendExitCommand)
            {
                // Cleared before ExitScreen so a later Synchronize does not request the exit a
                // second time.
                this.SendExitCommand = false;
                ExitScreen();
            }
        }
        #endregion

        #region Draw
        public override void Draw()
        {
            // Text anchor 150 pixels below the safe-area centre; the message is centred on it and
            // the second line sits 50 pixels lower.
            Vector2 centerPosition = new Vector2(Globals.safeViewport.Center.X, Globals.safeViewport.Center.Y + 150);
            // The background is stretched to a fixed 1280x720 rectangle, not to the actual
            // viewport size.
            Rectangle screenRectangle = new Rectangle(0, 0, 1280, 720);

            Globals.spriteBatch.Begin();

            Globals.spriteBatch.Draw(
                this.backgroundTexture,
                screenRectangle,
                new Color(255, 255, 255, this.TransitionAlpha));

            // cup stays null when the human placed fourth or lower.
            if (this.cup != null)
            {
                // Centres the cup horizontally on the safe area with its middle 50 pixels above
                // the safe-area centre; e.g. a 200x200 cup with centre (640, 360) is drawn from
                // (540, 210).
                Globals.spriteBatch.Draw(
                    this.cup,
                    new Vector2(
                        Globals.safeViewport.Center.X - this.cup.Width / 2,
                        Globals.safeViewport.Center.Y - 50 - this.cup.Height / 2),
                    new Color(255, 255, 255, this.TransitionAlpha));
            }

            // Subtracting half the measured string size centres the text on centerPosition.
            Globals.spriteBatch.DrawString(
                Globals.screenManager.MenuItemFont,
                message,
                centerPosition - Globals.screenManager.MenuItemFont.MeasureString(message) / 2,
                new Color(255, 255, 255, this.TransitionAlpha));

            // Drawn 50 pixels below the message in orange, with the same fade alpha.
            Globals.spriteBatch.DrawString(
                Globals.screenManager.MenuItemFont,
                congratulationString,
                centerPosition - Globals.screenManager.MenuItemFont.MeasureString(congratulationString) / 2 + new Vector2(0, 50),
                new Color(255, 153, 51, this.TransitionAlpha));

            Globals.spriteBatch.End();

            base.Draw();
        }
        #endregion
    }
}
