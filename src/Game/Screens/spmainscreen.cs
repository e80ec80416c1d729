/*
 * Builds the single-player mode menu and turns the chosen entry into a GameContext that is handed,
 * through the loading screen, to the car selection screen. Each selection handler fills a new
 * GameDefinition with player count, race count, mode and the first player's pad, stores the
 * resulting context in the shared field, exits this screen and queues SpCarSelectionScreen. The
 * two cup handlers first send trial players to the marketplace, and otherwise draw every scene of
 * a global list once in random order. Synchronize sets the cup entries' greyed, disabled and label
 * state from trial status and the saved mirrored cup achievement. Draw paints the background,
 * faded with the screen transition, beneath the base menu.
 */
using System.Collections.Generic;
using Game.GameManagement;
using Game.MenuManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.Screens
{
    #region Using Directives

    #endregion

    /// <summary>
    /// The mode selection / program mode screen contains entries to choose between:
    /// - quick race
    /// - time attack
    /// - RC Racing cup
    /// - RC Mirrored cup
    /// </summary>
    internal class SpMainScreen : MenuScreen
    {
        /// <summary>
        /// Kept as constants so Synchronize can restore the plain labels after a locked suffix was
        /// shown.
        /// </summary>
        private const string textRcRacingCup = "RC Racing CUP";
        private const string textRcMirroredCup = "RC Mirrored CUP";
        /// <summary>
        /// Overwritten by every selection handler, so only the context of the latest selection is
        /// ever passed on.
        /// </summary>
        private GameContext GameContext;
        /// <summary>
        /// Assigned only in LoadContent, so Draw depends on LoadContent having run first.
        /// </summary>
        private Texture2D backgroundTexture;
        private MenuEntry SingleRaceMenuEntry;
        private MenuEntry TimeAttackMenuEntry;
        private MenuEntry TournamentMenuEntry;
        private MenuEntry MirroredTournamentMenuEntry;

        #region Constructor
        public SpMainScreen( PlayerIndex? i_controllingPLayer )
            : base("Mode selection", "music_menuForkSpoon", i_controllingPLayer )
        {
            SetHint1("Accept", "textures/menu_accept");
            SetHint2("Back", "textures/menu_back");

            // The entries are kept in fields so Synchronize can later change their Text, Greyed
            // and Disabled state.
            SingleRaceMenuEntry = new MenuEntry("Quick race", "textures/Menu_ico_SinglePlayer_QuickRace");
            TimeAttackMenuEntry = new MenuEntry("Time Attack", "textures/Menu_ico_TimeAttack");
            TournamentMenuEntry = new MenuEntry(textRcRacingCup, "textures/Menu_ico_SinglePlayer_Tournament");
            MirroredTournamentMenuEntry = new MenuEntry(textRcMirroredCup, "textures/Menu_ico_SinglePlayer_MTournament");

            // Hook up menu event handlers.
            SingleRaceMenuEntry.Selected += SingleRaceMenuEntrySelected;
            TimeAttackMenuEntry.Selected += TimeAttackMenuEntrySelected;
            TournamentMenuEntry.Selected += TournamentMenuEntrySelected;
            MirroredTournamentMenuEntry.Selected += MirroredTournamentMenuEntrySelected;
            // Add entries to the menu.
            MenuEntries.Add(SingleRaceMenuEntry);
            // The order of these adds is the order on screen, with quick race first and the
            // mirrored cup last.
            MenuEntries.Add(TimeAttackMenuEntry);
            MenuEntries.Add(TournamentMenuEntry);
            MenuEntries.Add(MirroredTournamentMenuEntry);
        }
        #endregion

        #region Load content
        public override void LoadContent()
        {
            backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_background");
        }

        #endregion

        #region Event Handlers
        void SingleRaceMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {

            // generate a game context for quick race
            GameDefinition gameDefinition = new GameDefinition();
            // Four slots are requested, but only slot 0 gets a pad here; the other slots keep
            // whatever GameDefinition sets by default.
            gameDefinition.PlayerCount = 4;
            gameDefinition.RaceCount = 1;
            gameDefinition.GameMode = GameMode.QuickRace;
            // With no controlling player, pad 0 is used; otherwise the enum maps directly, e.g.
            // PlayerIndex.Two gives PadIndex 1.
            if (ControllingPlayer == null)
            {
                gameDefinition.PlayerDefinition[0].PadIndex = 0;
            }
            else
            {
                gameDefinition.PlayerDefinition[0].PadIndex = 
                    (int)ControllingPlayer;
            }
            GameContext = new GameContext(gameDefinition);
            // The menu leaves the stack before the loading screen queues car selection with the
            // player who pressed the entry.
            ExitScreen();
            LoadingScreen.Load(true, e.PlayerIndex, null,
                               new SpCarSelectionScreen(GameContext, e.PlayerIndex));
        }

        void TournamentMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Offer the purchase in trial.
            if (Globals.IsTrialMode)
            {
                // In trial, the marketplace opens for the pressing player and the method returns
                // without building a context, so this menu stays open.
                Globals.game.ShowMarketPlace(e.PlayerIndex);
                return;
            }
            GameDefinition gameDefinition = new GameDefinition();
            gameDefinition.PlayerCount = 4;
            // One race for each scene in the original list, so every track is raced once.
            gameDefinition.RaceCount = Globals.gameManager.originalSceneDefinitions.Count;
            // The cups take the pad from the player who pressed the entry, not from
            // ControllingPlayer as quick race and time attack do.
            gameDefinition.GameMode = GameMode.Tournament;
            // Tournament mode allows only one player
            gameDefinition.PlayerDefinition[0].PadIndex =
                (int)e.PlayerIndex;
            // randomize all the scenarios
            List<SceneDefinition> sceneSelection = new List<SceneDefinition>(
               Globals.gameManager.originalSceneDefinitions.Count);

            // Works on a copy because the draw below removes scenes, which must not shrink the
            // global list.
            for (int i = 0; i < Globals.gameManager.originalSceneDefinitions.Count; i++)
            {
                sceneSelection.Add(Globals.gameManager.originalSceneDefinitions[i]);
            }

            // Removing each drawn scene yields a random order without repeats: with 5 scenes,
            // picks come from 5, then 4, and so on down to 1; an empty list gives no races and
            // skips the loop.
            for (int i = 0; i < gameDefinition.RaceCount; i++)
            {
                // randomize a scene
                int selIndex = RandomGenerator.RandomInt(0, sceneSelection.Count - 1);
                gameDefinition.RaceDefinition[i].SceneDefinition = sceneSelection[selIndex];
                sceneSelection.RemoveAt(selIndex);
            }

            GameContext = new GameContext(gameDefinition);
            ExitScreen();
            LoadingScreen.Load(true, e.PlayerIndex, null,
                               new SpCarSelectionScreen(GameContext, e.PlayerIndex));
        }

        void MirroredTournamentMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Offer the purchase in trial.
            if (Globals.IsTrialMode)
            {
                Globals.game.ShowMarketPlace(e.PlayerIndex);
                return;
            }
            GameDefinition gameDefinition = new GameDefinition();
            gameDefinition.PlayerCount = 4;
            // Same shuffle as the regular cup, but over the mirrored scene list and in mirrored
            // tournament mode.
            gameDefinition.RaceCount = Globals.gameManager.mirroredSceneDefinitions.Count;
            gameDefinition.GameMode = GameMode.MirroredTournament;
            // Tournament mode allows only one player
            gameDefinition.PlayerDefinition[0].PadIndex =
                (int)e.PlayerIndex;
            // randomize all the scenarios
            List<SceneDefinition> sceneSelection = new List<SceneDefinition>(
               Globals.gameManager.mirroredSceneDefinitions.Count);

            for (int i = 0; i < Globals.gameManager.mirroredSceneDefinitions.Count; i++)
            {
                sceneSelection.Add(Globals.gameManager.mirroredSceneDefinitions[i]);
            }

            for (int i = 0; i < gameDefinition.RaceCount; i++)
            {
                // randomize a scene
                int selIndex = RandomGenerator.RandomInt(0, sceneSelection.Count - 1);
                gameDefinition.RaceDefinition[i].SceneDefinition = sceneSelection[selIndex];
                sceneSelection.RemoveAt(selIndex);
            }

            GameContext = new GameContext(gameDefinition);
            ExitScreen();
            LoadingScreen.Load(true, e.PlayerIndex, null,
                               new SpCarSelectionScreen(GameContext, e.PlayerIndex));
        }

        void TimeAttackMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // generate a game context for time attack
            GameDefinition gameDefinition = new GameDefinition();
            // Time attack uses two slots and a single race; slot 0 gets the pad by the same rule
            // as quick race.
            gameDefinition.PlayerCount = 2;
            gameDefinition.RaceCount = 1;
            gameDefinition.GameMode = GameMode.TimeAttack;
            if (ControllingPlayer == null)
            {
                gameDefinition.PlayerDefinition[0].PadIndex = 0;
            }
            else
            {
                gameDefinition.PlayerDefinition[0].PadIndex =
                    (int)ControllingPlayer;
            }
            GameContext = new GameContext(gameDefinition);
            ExitScreen();
            LoadingScreen.Load(true, e.PlayerIndex, null,
                               new SpCarSelectionScreen(GameContext, e.PlayerIndex));
        }

        #endregion

        #region Draw
        public override void Draw()
        {
            SpriteBatch spriteBatch = Globals.spriteBatch;
            Viewport viewport = Globals.graphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
            // TransitionAlpha fades the background in and out together with the screen transition.
            Color drawColor = new Color(255, 255, 255, TransitionAlpha);

            spriteBatch.Begin();
            spriteBatch.Draw(backgroundTexture, fullscreen, drawColor);
            spriteBatch.End();
 
            // Drawn after the background so the menu entries appear on top of it.
            base.Draw();
        }
        #endregion
        #region Synchronize
        public override void Synchronize()
        {
            // The base state is updated first, then the cup entries are adjusted for trial and
            // unlock status.
            base.Synchronize();
            // In trial, both cups are greyed and relabelled, but Disabled is left untouched, so
            // selecting one still reaches the marketplace branch of its handler.
            if (Globals.IsTrialMode)
            {
                // Lock select entries
                TournamentMenuEntry.Greyed = true;
                MirroredTournamentMenuEntry.Greyed = true;
                TournamentMenuEntry.Text = "RC Racing CUP (LOCKED IN TRIAL)";
                MirroredTournamentMenuEntry.Text = "RC Mirrored CUP (LOCKED IN TRIAL)";
            }
            else
            {
                TournamentMenuEntry.Greyed = false;
                MirroredTournamentMenuEntry.Greyed = false;
                // Without the saved achievement, the mirrored cup is disabled and labelled locked;
                // the regular cup label is restored in both cases.
                if (Globals.gameManager.SavedGame.AchievementMirroredCup)
                {
                    MirroredTournamentMenuEntry.Disabled = false;
                    TournamentMenuEntry.Text = textRcRacingCup;
                    MirroredTournamentMenuEntry.Text = textRcMirroredCup;
                }
                else
                {
                    MirroredTournamentMenuEntry.Disabled = true;
                    TournamentMenuEntry.Text = textRcRacingCup;
                    MirroredTournamentMenuEntry.Text = "RC Mirrored CUP (LOCKED)";
                }
            }
        }
        #endregion
    }
}
