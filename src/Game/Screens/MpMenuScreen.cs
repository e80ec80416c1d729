/*
 * Offers the multiplayer mode choice: a quick race, a racing cup and a mirrored cup, each built as
 * a four-player GameDefinition. Each entry's Selected event leads to a handler that fills the
 * definition, wraps it in a GameContext, exits this screen and loads MpCarSelectionScreen with
 * that context. The cup handlers shuffle their scene list so each race of a cup gets a different
 * scene, in random order. Synchronize sets the cup entries' greyed, disabled and text state from
 * the trial flag and the saved mirrored-cup achievement. In trial mode, picking a cup opens the
 * marketplace instead.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.MenuManagement;
using Game.GameManagement;

namespace Game.Screens
{
    class MpMenuScreen: MenuScreen
    {
        /// <summary>
        /// Holds the context built by the most recently selected handler, which is passed to the
        /// car selection screen.
        /// </summary>
        GameContext GameContext;
        
        /// <summary>
        /// Base labels for the cups. Synchronize rebuilds the entry texts from these each time,
        /// adding any lock suffix, so suffixes never pile up.
        /// </summary>
        const string textRcRacingCup = "RC Racing CUP";
        const string textRcMirroredCup = "RC Mirrored CUP";

        Texture2D backgroundTexture;

        MenuEntry SingleRaceMenuEntry;
        MenuEntry TournamentMenuEntry;
        MenuEntry MirroredTournamentMenuEntry;

        /// <summary>
        /// Creates the three entries with their icons and wires each Selected event to its handler.
        /// The entries are added in display order: quick race, racing cup, mirrored cup.
        /// </summary>
        public MpMenuScreen(
            PlayerIndex? i_controllingPLayer)
            : base("Mode selection",
            "music_menuForkSpoon",
            i_controllingPLayer)
        {
            SingleRaceMenuEntry = new MenuEntry("Quick race", "textures/Menu_ico_MultiPlayer_QuickRace");
            TournamentMenuEntry = new MenuEntry(textRcRacingCup, "textures/Menu_ico_MultiPlayer_Tournament");
            MirroredTournamentMenuEntry = new MenuEntry(textRcMirroredCup, "textures/Menu_ico_MultiPlayer_MTournament");

            // Hook up menu events.
            SingleRaceMenuEntry.Selected += SingleRaceMenuEntrySelected;
            TournamentMenuEntry.Selected += TournamentMenuEntrySelected;
            MirroredTournamentMenuEntry.Selected += MirroredTournamentMenuEntrySelected;

            MenuEntries.Add(SingleRaceMenuEntry);
            MenuEntries.Add(TournamentMenuEntry);
            MenuEntries.Add(MirroredTournamentMenuEntry);

            SetHint1("Accept", "textures/menu_accept");
            SetHint2("Back", "textures/menu_back");
        }

        public override void LoadContent()
        {
            backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_background");
        }

        /// <summary>
        /// A quick race is one race for four players. No scene is picked here, so the race
        /// definitions stay as the new GameDefinition made them.
        /// </summary>
        void SingleRaceMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            GameDefinition gameDefinition = new GameDefinition();

            gameDefinition.PlayerCount = 4;
            gameDefinition.RaceCount = 1;
            gameDefinition.GameMode = GameManagement.GameMode.QuickRace;
            GameContext = new GameManagement.GameContext(gameDefinition);

            ExitScreen();
            LoadingScreen.Load(true, e.PlayerIndex, null, new MpCarSelectionScreen( GameContext, e.PlayerIndex ));
        }

        void TournamentMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // In trial mode the cup is not started: the player is sent to the marketplace and this
            // screen stays open.
            if (Globals.IsTrialMode)
            {
                Globals.game.ShowMarketPlace( e.PlayerIndex );
            }
            else
            {
                GameDefinition gameDefinition = new GameDefinition();

                gameDefinition.PlayerCount = 4;
                // There is one race per original scene, so the cup visits each scene once.
                gameDefinition.RaceCount = Globals.gameManager.originalSceneDefinitions.Count;
                gameDefinition.GameMode = GameManagement.GameMode.Tournament;

                // make a copy of all the elements in the original struct for random gen purposes
                List<SceneDefinition> sceneDefinitionsCopy = new List<SceneDefinition>(Globals.gameManager.originalSceneDefinitions.Count);
                for (int i = 0; i < Globals.gameManager.originalSceneDefinitions.Count; i++)
                {
                    sceneDefinitionsCopy.Add(Globals.gameManager.originalSceneDefinitions[i]);
                }
                for (int i = 0; i < Globals.gameManager.originalSceneDefinitions.Count; i++)
                {
                    // Scenes are drawn without replacement: pick an index among the remaining
                    // copies, take that scene, then remove it. For scenes A, B, C, a first pick of
                    // 1 gives race 0 scene B and leaves A, C. The next pick chooses between those
                    // two, and the last race gets whatever is left.
                    int newElement = RandomGenerator.RandomInt(0, sceneDefinitionsCopy.Count - 1);
                    gameDefinition.RaceDefinition[i].SceneDefinition = sceneDefinitionsCopy[newElement];
                    sceneDefinitionsCopy.RemoveAt(newElement);
                }

                GameContext = new GameManagement.GameContext(gameDefinition);

                // The screen exits before the loading screen is given the car selection screen
                // that carries the new context.
                ExitScreen();
                LoadingScreen.Load(true, e.PlayerIndex, null, new MpCarSelectionScreen(GameContext, e.PlayerIndex));
            }
        }

        void MirroredTournamentMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            if (Globals.IsTrialMode)
            {
                Globals.game.ShowMarketPlace( e.PlayerIndex );
            }
            else
            {
                GameDefinition gameDefinition = new GameDefinition();

                gameDefinition.PlayerCount = 4;
                // Works like the racing cup but uses the mirrored scene list, so the race count
                // follows that list's length.
                gameDefinition.RaceCount = Globals.gameManager.mirroredSceneDefinitions.Count;
                gameDefinition.GameMode = GameManagement.GameMode.MirroredTournament;

                // make a copy of all the elements in the original struct for random gen purposes
                List<SceneDefinition> sceneDefinitionsCopy = new List<SceneDefinition>(Globals.gameManager.mirroredSceneDefinitions.Count);
                for (int i = 0; i < Globals.gameManager.mirroredSceneDefinitions.Count; i++)
                {
                    sceneDefinitionsCopy.Add(Globals.gameManager.mirroredSceneDefinitions[i]);
                }
                for (int i = 0; i < Globals.gameManager.mirroredSceneDefinitions.Count; i++)
                {
                    int newElement = RandomGenerator.RandomInt(0, sceneDefinitionsCopy.Count - 1);
                    gameDefinition.RaceDefinition[i].SceneDefinition = sceneDefinitionsCopy[newElement];
                    sceneDefinitionsCopy.RemoveAt(newElement);
                }

                GameContext = new GameManagement.GameContext(gameDefinition);

                ExitScreen();
                LoadingScreen.Load(true, e.PlayerIndex, null, new MpCarSelectionScreen(GameContext, e.PlayerIndex));
            }
        }

        #region Draw

        /// <summary>
        /// Draws the main menu background
        /// </summary>
        public override void Draw()
        {
            SpriteBatch spriteBatch = Globals.spriteBatch;
            Viewport viewport = Globals.graphicsDevice.Viewport;

            Rectangle fullscreen = new Rectangle(
                0, 0,
                viewport.Width,
                viewport.Height);

            // The background takes the screen's transition alpha, so it fades with the screen.
            byte fade = TransitionAlpha;

            Color color = new Color(255, 255, 255, fade);

            spriteBatch.Begin();

            spriteBatch.Draw(backgroundTexture, fullscreen, color);

            spriteBatch.End();

            // Called after End, so the base drawing is layered over the finished background.
            base.Draw();
        }

        #endregion

        /// <summary>
        /// In trial mode both cups are greyed and marked as locked in trial, and Disabled is left
        /// as it was. Otherwise both are ungreyed, and the mirrored cup is enabled only once the
        /// saved game holds the mirrored-cup achievement; until then it is labelled LOCKED.
        /// </summary>
        public override void Synchronize()
        {
            base.Synchronize();

            if( Globals.IsTrialMode)
            {
                TournamentMenuEntry.Greyed = true;
                MirroredTournamentMenuEntry.Greyed = true;

                TournamentMenuEntry.Text = textRcRacingCup + " (LOCKED IN TRIAL)";
                MirroredTournamentMenuEntry.Text = textRcMirroredCup + " (LOCKED IN TRIAL)";
            }
            else
            {
                TournamentMenuEntry.Greyed = false;
                MirroredTournamentMenuEntry.Greyed = false;

                if(Globals.gameManager.SavedGame.AchievementMirroredCup)
                {
                    MirroredTournamentMenuEntry.Disabled = false;

                    TournamentMenuEntry.Text = textRcRacingCup;
                    MirroredTournamentMenuEntry.Text = textRcMirroredCup;
                } 
                else 
                {
                    MirroredTournamentMenuEntry.Disabled = true;

                    TournamentMenuEntry.Text = textRcRacingCup;
                    MirroredTournamentMenuEntry.Text = textRcMirroredCup + " (LOCKED)";
                }
            }
        }
    }
}
