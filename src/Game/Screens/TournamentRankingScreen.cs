/*
 * Shows a popup ranking of tournament cup counts and reveals one row per elapsed second, up to
 * four rows. The constructor mutes game audio and rumble, loads car and controller icons indexed
 * by player slot, and fetches the ranking array from the GameContext. Update accumulates time,
 * Synchronize turns it into iconsToShow, and Draw caps that count and draws the rows stacking
 * upward. Select either reveals all rows at once or, once all are shown, moves on to the
 * EndRaceScreen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.MenuManagement;
using Game.GameManagement;
using Game.SceneManagement;

namespace Game.Screens
{
    class TournamentRankingScreen : MenuScreen
    {
        Texture2D background;
        Texture2D cups;
        /// <summary>
        /// Indexed by player slot, not by rank, so Draw looks icons up through definition.Index.
        /// </summary>
        Texture2D[] controllerTexture = new Texture2D[4];
        Texture2D[] carTexture = new Texture2D[4];
        float time;
        /// <summary>
        /// Number of ranking rows drawn; raised by Synchronize and by Select, and capped at the
        /// player count in Draw.
        /// </summary>
        int iconsToShow;

        private RaceContext RaceContext;
        private PlayerDefinition[] PlayerRankings;

        public TournamentRankingScreen(RaceContext i_context, PlayerIndex? i_controllingPLayer)
            : base("Tournament Rankings", "music_menuMorningWorkout", i_controllingPLayer)
        {
            RaceContext = i_context;
            // Game audio and rumble are silenced while the rankings are shown.
            Globals.audioManager.GameVolume = 0.0f;
            Globals.inputManager.RumbleIntensity = 0.0f;
            IsPopup = true;
            cups = Globals.contentManager.Load<Texture2D>("textures/menu_ranking_cup");
            background = Globals.contentManager.Load<Texture2D>("textures/menu_ranking_base");

            for (int i = 0; i < RaceContext.GameContext.Definition.PlayerCount; i++)
            {
                // Human players get the icon for their pad number (PadIndex + 1), and the other
                // players get the AI icon.
                if (RaceContext.GameContext.Definition.PlayerDefinition[i].IsHuman)
                    controllerTexture[i] = Globals.contentManager.Load<Texture2D>("textures/menu_controller_pad" + (RaceContext.GameContext.Definition.PlayerDefinition[i].PadIndex + 1));
                else
                    controllerTexture[i] = Globals.contentManager.Load<Texture2D>("textures/menu_controller_ai");

                carTexture[i] = Globals.contentManager.Load<Texture2D>(RaceContext.GameContext.Definition.PlayerDefinition[i].CarDefinition.IconName);
            }
            RaceContext.GameContext.GetTournamentRanking(out PlayerRankings);
            SetHint1("Proceed", "textures/menu_accept");
            // Back is disabled and OnCancel does nothing, so Select is the only way to leave this
            // popup.
            BackDisabled = true;
        }

        public override void Draw()
        {
            iconsToShow = (iconsToShow > RaceContext.GameContext.Definition.PlayerDefinition.Length) ?
            RaceContext.GameContext.Definition.PlayerDefinition.Length : iconsToShow;

            SpriteFont font = Globals.screenManager.MenuItemFont;
            int count = Math.Min(4, RaceContext.GameContext.Definition.PlayerDefinition.Length);
            // Height of the stacked rows with 10-pixel gaps: four 100-pixel rows give 4*100 + 10*3
            // = 430.
            float totalHeight = count * background.Height + (10) * (count - 1);
            Globals.spriteBatch.Begin();
            for (int i = 0; i < iconsToShow; i++)
            {
                float width = background.Width;
                float height = background.Height;

                float x = Globals.safeViewport.Center.X - width / 2;
                // Row 0 sits lowest, and each following row moves up by one row height plus 10
                // pixels; with a total of 430 and 100-pixel rows, row 0 is at center+115 and row 1
                // at center+5.
                float y = Globals.safeViewport.Center.Y + totalHeight / 2 - i * height - 10 * i - 100;
                // Cup counts are centered 303 pixels from the row's left edge and 73 pixels down,
                // and silver and bronze follow at 155-pixel steps (458 and 613).
                float dx1 = 303;
                float dy = 73;
                float dx2 = 458 - dx1;

                // Row 0 shows the last entry of PlayerRankings, so the array is revealed from its
                // end back toward its start.
                int index = RaceContext.GameContext.Definition.PlayerCount - 1 - i;
                PlayerDefinition definition = PlayerRankings[index];


                Globals.videoManager.DrawSprite(background, (int)x, (int)y, (int)width, (int)height, new Color(255, 255, 255, (byte)(TransitionAlpha * 0.5f)));
                Globals.videoManager.DrawSprite(cups, (int)x, (int)y, (int)width, (int)height, new Color(255, 255, 255, TransitionAlpha));

                Globals.videoManager.DrawSprite(carTexture[definition.Index], (int)x, (int)y, carTexture[definition.Index].Width, carTexture[definition.Index].Height, new Color(255, 255, 255, TransitionAlpha));
                Globals.videoManager.DrawSprite(controllerTexture[definition.Index], (int)(x + width - controllerTexture[definition.Index].Width), (int)y, controllerTexture[definition.Index].Width, controllerTexture[definition.Index].Height, new Color(255, 255, 255, TransitionAlpha));

                int goldCups = definition.GoldCups;
                int silverCups = definition.SilverCups;
                int bronzeCups = definition.BronzeCups;

                string s = goldCups.ToString();
                Vector2 dim = font.MeasureString(s);
                Globals.videoManager.DrawShadowedString(s, font, x + dx1 - dim.X / 2, y + dy - dim.Y / 2, 1.0f, new Color(255, 255, 255, TransitionAlpha));

                s = silverCups.ToString();
                dim = font.MeasureString(s);
                Globals.videoManager.DrawShadowedString(s, font, x + dx1 - dim.X / 2 + dx2, y + dy - dim.Y / 2, 1.0f, new Color(255, 255, 255, TransitionAlpha));

                s = bronzeCups.ToString();
                dim = font.MeasureString(s);
                Globals.videoManager.DrawShadowedString(s, font, x + dx1 - dim.X / 2 + dx2 * 2, y + dy - dim.Y / 2, 1.0f, new Color(255, 255, 255, TransitionAlpha));

            }
            Globals.spriteBatch.End();
            base.Draw();
        }

        public override void Synchronize()
        {
            base.Synchronize();
            
            // Each full second of time raises iconsToShow to at least that many rows, reaching 4
            // after four seconds; Max keeps a count already raised by Select from dropping, and
            // from five seconds on nothing changes here.
            if (time < 1f)
            {
                iconsToShow = Math.Max(0, iconsToShow);
            }
            else if (time < 2f)
            {
                iconsToShow = Math.Max(1, iconsToShow);
            }
            else if (time < 3f)
            {
                iconsToShow = Math.Max(2, iconsToShow);
            }
            else if (time < 4f)
            {
                iconsToShow = Math.Max(3, iconsToShow);
            }
            else if (time < 5f)
            {
                iconsToShow = Math.Max(4, iconsToShow);
            }
        }

        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(otherScreenHasFocus, coveredByOtherScreen);

            // Each frame adds at most 1 to time, so a long stall reveals at most one extra row.
            time += System.Math.Min(Globals.elapsedTime, 1.0f);
        }

        public override void HandleInput(InputState input)
        {
            if (ScreenState != Game.MenuManagement.ScreenState.Active)
                return;

            PlayerIndex validPlayer;
            if (input.IsMenuSelect(this.ControllingPlayer, out validPlayer))
            {
                // The first Select shows every row at once; a later Select, once all rows are
                // shown, closes this popup and opens the EndRaceScreen.
                if (iconsToShow >= RaceContext.GameContext.Definition.PlayerDefinition.Length)
                {
                    this.ExitScreen();
                    Globals.screenManager.AddScreen(new EndRaceScreen(RaceContext, validPlayer));
                }
                else
                {
                    iconsToShow = RaceContext.GameContext.Definition.PlayerDefinition.Length;
                }
                Globals.audioManager.PlaySound("menu_buttonA");
            }
            else
            {
                base.HandleInput(input);
            }
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
        }

    }
}
