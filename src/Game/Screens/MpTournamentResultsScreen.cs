/*
 * Shows the tournament result for a human player. LoadContent takes the ranking from the
 * GameContext, finds the highest-placed human, builds a line naming them by gamertag or pad number
 * and picks a gold, silver or bronze cup for the top three places. Draw fades the background, cup
 * and text in with TransitionAlpha. Input only sets a flag, and Synchronize reads it to call
 * ExitScreen, so the screen leaves during the sync pass.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Game.GameManagement;
using Game.MenuManagement;
using Game.AvatarManagement;
using Game.Utils;

namespace Game.Screens
{
    class MpTournamentResultsScreen : MenuScreen
    {
        const string congratulationString = "Congratulations!";

        Texture2D backgroundTexture;
        Texture2D cup;
        String message;
        bool SendExitCommand;
        GameContext context;

        public MpTournamentResultsScreen(GameContext context, PlayerIndex? i_controllingPLayer)
            : base("Tournament results", "music_menuMorningWorkout", i_controllingPLayer)
        {
            this.context = context;
            // With back disabled, the accept button is the only way to leave this screen.
            this.BackDisabled = true;
            SetHint1("Continue", "textures/menu_accept");
        }

        public override void LoadContent()
        {
            backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_background");

            PlayerDefinition[] players;
            context.GetTournamentRanking(out players);

            // Only the first human in ranking order is reported, and the loop stops once one is
            // found. A place below third leaves cup null, so Draw skips the cup.
            for (int i = 0; i < players.Length; i++)
            {
                PlayerDefinition p = players[i];
                if (p.IsHuman)
                {
                    // For example, index 2 gives " FINISHES IN POSITION 3".
                    string place = i == 0 ? " WINS!" : " FINISHES IN POSITION " + (i + 1);
                    // Without a profile the player is named by their zero-based pad index plus
                    // one, so pad 0 reads "PLAYER 1".
                    if (p.Profile != null)
                        message = p.Profile.gamer.Gamertag + place;
                    else
                        message = "PLAYER " + (p.PadIndex + 1) + place;

                    if (i == 0)
                        cup = Globals.contentManager.Load<Texture2D>("textures/menu_cup_gold");
                    else if (i == 1)
                        cup = Globals.contentManager.Load<Texture2D>("textures/menu_cup_silver");
                    else if (i == 2)
                        cup = Globals.contentManager.Load<Texture2D>("textures/menu_cup_bronze");

                    break;
                }
            }
        }

        public override void Draw()
        {
            Vector2 pos = new Vector2(Globals.safeViewport.Center.X, Globals.safeViewport.Center.Y + 150f);
            // The background is stretched over a fixed 1280 by 720 rectangle, while the other
            // items are placed relative to the safe viewport.
            Rectangle screenRect = new Rectangle(0, 0, 1280, 720);

            Globals.spriteBatch.Begin();

            Globals.spriteBatch.Draw(backgroundTexture, screenRect, new Color(255, 255, 255, TransitionAlpha));

            if (cup != null)
                Globals.spriteBatch.Draw(cup,
                    new Vector2(Globals.safeViewport.Center.X - cup.Width / 2,
                            Globals.safeViewport.Center.Y - cup.Height / 2 - 50),
                        new Color(255, 255, 255, TransitionAlpha));

            Globals.spriteBatch.DrawString(Globals.screenManager.MenuItemFont,
                message,
                pos - Globals.screenManager.MenuItemFont.MeasureString(message) / 2f,
                new Color(255, 255, 255, TransitionAlpha));

            Globals.spriteBatch.DrawString(Globals.screenManager.MenuItemFont,
                congratulationString,
                pos - Globals.screenManager.MenuItemFont.MeasureString(congratulationString) / 2f + new Vector2(0, 50),
                new Color(255, 153, 51, TransitionAlpha));

            Globals.spriteBatch.End();

            base.Draw();
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // A null player index accepts the select button from any controller.
            if (input.IsMenuSelect(null, out playerIndex))
            {
                SendExitCommand = true;
                Globals.audioManager.PlaySound("menu_buttonA");
            }
        }

        public override void Synchronize()
        {
            base.Synchronize();

            // Clearing the flag makes sure ExitScreen is called only once per press.
            if (SendExitCommand)
            {
                SendExitCommand = false;
                ExitScreen();
            }
        }
    }
}
