/*
 * Pop-up ranking screen shown after a race. It reveals the finishers one by one and then moves on
 * to the tournament rankings. In TimeAttack it draws no icons and closes itself and the gameplay
 * screen on select. Otherwise, Update builds up time, Synchronize raises the number of icons shown
 * as time passes, and Draw stacks those icons from last place upward. Select reveals all icons at
 * once, and a second select opens the tournament ranking screen.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Game.MenuManagement;
using Game.GameManagement;
namespace Game.Screens
{
    class RaceResultsScreen : MenuScreen
    {
        #region Fields
        private Texture2D background;
        private Texture2D cups;
        /// <summary>
        /// The per-player textures are indexed by PlayerDefinition.Index and have four slots.
        /// </summary>
        private Texture2D[] controllerTexture = new Texture2D[4];
        private Texture2D[] carTexture = new Texture2D[4];
        /// <summary>
        /// Seconds since the screen opened. Each frame adds at most one second.
        /// </summary>
        private float time = 0.0f;
        /// <summary>
        /// How many ranking rows are drawn. It only grows, and Draw limits it to the player count.
        /// </summary>
        private int iconsToShow;
        private RaceContext RaceContext;
        #endregion

        #region Initialization
        public RaceResultsScreen(RaceContext i_context, Nullable<PlayerIndex> i_controllingPLayer)
            : base("Race Rankings", "music_menuMorningWorkout", i_controllingPLayer)
        {
            RaceContext = i_context;
            Globals.audioManager.GameVolume = 0.0f;
            Globals.inputManager.RumbleIntensity = 0.0f;
            IsPopup = true;
            if (RaceContext.GameContext.Definition.GameMode != GameMode.TimeAttack)
            {
                cups = Globals.contentManager.Load<Texture2D>("textures/menu_ranking_cup");
                background = Globals.contentManager.Load<Texture2D>("textures/menu_ranking_base");
                for (int i = 0; i < RaceContext.GameContext.Definition.PlayerCount; ++i)
                {
                    if (RaceContext.GameContext.Definition.PlayerDefinition[i].IsHuman == true)
                    {
                        // Human players get a pad icon numbered from 1. For example, PadIndex 0
                        // loads "textures/menu_controller_pad1".
                        controllerTexture[i] = Globals.contentManager.Load<Texture2D>("textures/menu_controller_pad" + (RaceContext.GameContext.Definition.PlayerDefinition[i].PadIndex + 1).ToString());
                    }
                    else
                    {
                        controllerTexture[i] = Globals.contentManager.Load<Texture2D>("textures/menu_controller_ai");
                    }
                    carTexture[i] = Globals.contentManager.Load<Texture2D>(RaceContext.GameContext.Definition.PlayerDefinition[i].CarDefinition.IconName);
                }
            }
            SetHint1("Proceed", "textures/menu_accept");
            BackDisabled = true;
        }
        #endregion

        #region Update and Draw
        public override void Draw()
        {
            if (RaceContext.GameContext.Definition.GameMode != GameMode.TimeAttack)
            {
                iconsToShow = iconsToShow > RaceContext.GameContext.Definition.PlayerDefinition.Length ? RaceContext.GameContext.Definition.PlayerDefinition.Length : iconsToShow;
                // At most four rows are used to size the block. totalHeight is n rows plus
                // 10-pixel gaps. For example, four rows of height h give 4h + 30.
                int iconsToShowVisually = Math.Min(4, RaceContext.GameContext.Definition.PlayerDefinition.Length);
                float totalHeight = iconsToShowVisually * this.background.Height + 10 * (iconsToShowVisually - 1);
                Globals.spriteBatch.Begin();
                for (int i = 0; i < iconsToShow; ++i)
                {
                    float width = this.background.Width;
                    float height = this.background.Height;
                    float x = Globals.safeViewport.Center.X - width / 2.0f;
                    // Row i is drawn 100 pixels above the bottom of the block and moves up by a
                    // row height plus 10 pixels for each step, so the first row drawn sits lowest.
                    float y = Globals.safeViewport.Center.Y + totalHeight / 2.0f - i * height - 10 * i - 100;
                    // Rows run from the last place upward. With four players, i = 0 shows
                    // sortedPlayers[3] and the label "4' position".
                    int index = RaceContext.GameContext.Definition.PlayerCount - 1 - i;
                    PlayerDefinition playerDefinition = RaceContext.sortedPlayers[index].Definition;
                    // The row background is drawn at half the transition alpha, and the car, the
                    // controller and the text at full.
                    Globals.videoManager.DrawSprite(background, (int)x, (int)y, (int)width, (int)height, new Color(255, 255, 255, (byte)(this.TransitionAlpha * 0.5f)));
                    Globals.videoManager.DrawSprite(this.carTexture[playerDefinition.Index], (int)x, (int)(y), this.carTexture[playerDefinition.Index].Width, this.carTexture[playerDefinition.Index].Height, new Color(255, 255, 255, this.TransitionAlpha));
                    Globals.videoManager.DrawSprite(this.controllerTexture[playerDefinition.Index], (int)(x + width - this.controllerTexture[playerDefinition.Index].Width), (int)y, this.controllerTexture[playerDefinition.Index].Width, this.controllerTexture[playerDefinition.Index].Height, new Color(255, 255, 255, this.TransitionAlpha));
                    String text = (index + 1).ToString() + "' position";
                    SpriteFont font = Globals.screenManager.MenuItemFont;
                    Vector2 textSize = font.MeasureString(text);
                    Globals.videoManager.DrawShadowedString(text, font, (int)(x + width / 2 - textSize.X / 2), (int)(y + height / 2 - textSize.Y / 2), 1.0f, new Color(255, 255, 255, TransitionAlpha));
                }
                Globals.spriteBatch.End();
            }
            base.Draw();
        }

        public override void Synchronize()
        {
            base.Synchronize();
            if (RaceContext.GameContext.Definition.GameMode == GameMode.TimeAttack)
            {
                return;
            }
            // One more icon becomes eligible each second: 0 before 1 s, 1 before 2 s, and so on up
            // to 4 before 5 s. Math.Max stops the count from dropping below a value that select
            // already raised, and from 5 s on the count no longer changes.
            if (time < 1.0f)
            {
                iconsToShow = Math.Max(0, iconsToShow);
            }
            else if (time < 2.0f)
            {
                iconsToShow = Math.Max(1, iconsToShow);
            }
            else if (time < 3.0f)
            {
                iconsToShow = Math.Max(2, iconsToShow);
            }
            else if (time < 4.0f)
            {
                iconsToShow = Math.Max(3, iconsToShow);
            }
            else if (time < 5.0f)
            {
                iconsToShow = Math.Max(4, iconsToShow);
            }
        }

        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(otherScreenHasFocus, coveredByOtherScreen);
            // Capping each step at one second keeps a long frame from skipping more than one
            // reveal step.
            time += Math.Min(Globals.elapsedTime, 1.0f);
        }

        public override void HandleInput(InputState input)
        {
            if (ScreenState != ScreenState.Active)
            {
                return;
            }
            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (RaceContext.GameContext.Definition.GameMode == GameMode.TimeAttack)
                {
                    ExitScreen();
                    RaceContext.GameplayScreen.ExitScreen();
                }
                else
                {
                    // The first select while rows are still hidden reveals all of them. A select
                    // after that replaces this screen with the tournament ranking screen.
                    if (iconsToShow >= RaceContext.GameContext.Definition.PlayerDefinition.Length)
                    {
                        ExitScreen();
                        Globals.screenManager.AddScreen(new TournamentRankingScreen(RaceContext, RaceContext.GameplayScreen.ControllingPlayer));
                    }
                    else
                    {
                        iconsToShow = RaceContext.GameContext.Definition.PlayerDefinition.Length;
                    }
                }
                Globals.audioManager.PlaySound("menu_buttonA");
            }
            else
            {
                base.HandleInput(input);
            }
        }
        #endregion
    }
}
