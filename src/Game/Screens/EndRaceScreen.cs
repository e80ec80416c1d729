/*
 * Pop-up menu shown when a race ends. It offers to continue, retry, restart, go back to car or
 * track selection, or quit, and the choices depend on the game mode. The constructor mutes game
 * audio and rumble, and every action path in Synchronize sets both back to 1. Menu and message-box
 * handlers only record the chosen action in one of six flags, each handler setting its own flag
 * and clearing the rest. Synchronize then reads the flags in a fixed order and performs at most
 * one action per call, which includes exiting this screen and the gameplay screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Game.MenuManagement;
using Game.GameManagement;
namespace Game.Screens
{
    class EndRaceScreen : MenuScreen
    {
        #region Fields
        /// <summary>
        /// Six mutually exclusive action flags. Each handler sets one and clears the other five.
        /// Synchronize clears the flag it acts on.
        /// </summary>
        private bool SendRetryCommand;
        private bool SendRestartCommand;
        private bool SendQuitCommand;
        private bool SendContinueCommand;
        private bool SendReturnCarSelectionCommand;
        private bool SendReturnTrackSelectionCommand;
        private RaceContext RaceContext;
        #endregion

        #region Initialization
        public EndRaceScreen(RaceContext i_context, Nullable<PlayerIndex> i_controllingPLayer)
            : base("End Race", "music_menuMorningWorkout", i_controllingPLayer)
        {
            RaceContext = i_context;
            SetHint1("Accept", "textures/menu_accept");
            BackDisabled = true;
            // The race is silenced while the menu is open. Synchronize and OnCancel restore volume
            // and rumble to 1.
            Globals.audioManager.GameVolume = 0.0f;
            Globals.inputManager.RumbleIntensity = 0.0f;
            IsPopup = true;
            // Tournament modes offer results or continue, plus retry and quit. Other modes offer
            // restart, the return options, results except in TimeAttack, and quit.
            if (RaceContext.GameContext.Definition.GameMode == GameMode.Tournament || RaceContext.GameContext.Definition.GameMode == GameMode.MirroredTournament)
            {
                MenuEntry goToResultsMenuEntry = new MenuEntry("Go to results");
                MenuEntry continueTournamentMenuEntry = new MenuEntry("Continue Tournament");
                MenuEntry retryGameMenuEntry = new MenuEntry("Retry Race");
                MenuEntry quitGameMenuEntry = new MenuEntry("Quit Tournament");
                // "Go to results" and "Continue Tournament" share one handler. Synchronize later
                // chooses the podium or the next race from IsCompleted.
                goToResultsMenuEntry.Selected += ContinueTournamentMenuEntryAccepted;
                continueTournamentMenuEntry.Selected += ContinueTournamentMenuEntryAccepted;
                retryGameMenuEntry.Selected += RetryGameMenuEntrySelected;
                quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;
                // Only one of the two entries is added, depending on whether the tournament has
                // finished.
                if (RaceContext.GameContext.IsCompleted)
                {
                    MenuEntries.Add(goToResultsMenuEntry);
                }
                else
                {
                    MenuEntries.Add(continueTournamentMenuEntry);
                }
                MenuEntries.Add(retryGameMenuEntry);
                MenuEntries.Add(quitGameMenuEntry);
            }
            else
            {
                MenuEntry retryGameMenuEntry = new MenuEntry("Restart Race");
                MenuEntry returnCarSelectionMenuEntry = new MenuEntry("Return to car selection");
                MenuEntry returnTrackSelectionMenuEntry = new MenuEntry("Return to track selection");
                MenuEntry goToResultsMenuEntry = new MenuEntry("Go to results");
                MenuEntry quitGameMenuEntry = new MenuEntry("Quit Race");
                // In this branch, restart and the return options call the Confirm handlers
                // directly, so they act without a confirmation box. Quit still asks first.
                retryGameMenuEntry.Selected += ConfirmRestartMessageBoxAccepted;
                returnCarSelectionMenuEntry.Selected += ConfirmReturnCarSelectionMessageBoxAccepted;
                returnTrackSelectionMenuEntry.Selected += ConfirmReturnTrackSelectionMessageBoxAccepted;
                goToResultsMenuEntry.Selected += ContinueTournamentMenuEntryAccepted;
                quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;
                MenuEntries.Add(retryGameMenuEntry);
                MenuEntries.Add(returnCarSelectionMenuEntry);
                MenuEntries.Add(returnTrackSelectionMenuEntry);
                if (RaceContext.GameContext.Definition.GameMode != GameMode.TimeAttack)
                {
                    MenuEntries.Add(goToResultsMenuEntry);
                }
                MenuEntries.Add(quitGameMenuEntry);
            }
        }
        #endregion

        #region Handle Input
        private void RetryGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Retry and quit first push a confirmation message box. Only its Accepted event sets
            // the action flag.
            MessageBoxScreen RetryGameMessageBox = new MessageBoxScreen("Are you sure\nyou want to\nretry this race?", e.PlayerIndex);
            RetryGameMessageBox.Accepted += ConfirmRetryMessageBoxAccepted;
            Globals.screenManager.AddScreen(RetryGameMessageBox);
        }

        private void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            MessageBoxScreen QuitGameMessageBox = new MessageBoxScreen("Are you sure\nyou want to\nquit this game?", e.PlayerIndex);
            QuitGameMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;
            Globals.screenManager.AddScreen(QuitGameMessageBox);
        }

        private void ContinueTournamentMenuEntryAccepted(object sender, PlayerIndexEventArgs e)
        {
            SendContinueCommand = true;
            SendRetryCommand = false;
            SendRestartCommand = false;
            SendQuitCommand = false;
            SendReturnCarSelectionCommand = false;
            SendReturnTrackSelectionCommand = false;
        }

        private void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            SendContinueCommand = false;
            SendRetryCommand = false;
            SendRestartCommand = false;
            SendQuitCommand = true;
            SendReturnCarSelectionCommand = false;
            SendReturnTrackSelectionCommand = false;
        }

        private void ConfirmRetryMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            SendContinueCommand = false;
            SendRetryCommand = true;
            SendRestartCommand = false;
            SendQuitCommand = false;
            SendReturnCarSelectionCommand = false;
            SendReturnTrackSelectionCommand = false;
        }

        private void ConfirmRestartMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            SendContinueCommand = false;
            SendRetryCommand = false;
            SendRestartCommand = true;
            SendQuitCommand = false;
            SendReturnCarSelectionCommand = false;
            SendReturnTrackSelectionCommand = false;
        }

        private void ConfirmReturnCarSelectionMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            SendContinueCommand = false;
            SendRetryCommand = false;
            SendRestartCommand = false;
            SendQuitCommand = false;
            SendReturnCarSelectionCommand = true;
            SendReturnTrackSelectionCommand = false;
        }

        private void ConfirmReturnTrackSelectionMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            SendContinueCommand = false;
            SendRetryCommand = false;
            SendRestartCommand = false;
            SendQuitCommand = false;
            SendReturnCarSelectionCommand = false;
            SendReturnTrackSelectionCommand = true;
        }
        #endregion

        #region Update and Draw
        /// <summary>
        /// The order of checks decides which action wins if more than one flag were set, but the
        /// handlers keep at most one set. Each branch exits this screen and the gameplay screen
        /// before it loads the next screen.
        /// </summary>
        public override void Synchronize()
        {
            base.Synchronize();
            if (SendContinueCommand)
            {
                SendContinueCommand = false;
                ExitScreen();
                RaceContext.GameplayScreen.ExitScreen();
                // The index of the next race. For example, after race 2 the next call is
                // LoadRace(3, …). It is used only when the tournament is not complete.
                int RaceIndex = RaceContext.Definition.RaceIndex + 1;
                Globals.audioManager.GameVolume = 1.0f;
                Globals.inputManager.RumbleIntensity = 1.0f;
                // At the end of a tournament, the data of every human player is written to the
                // saved game for the matching mode and saved once. Then the podium screen is
                // loaded.
                if (RaceContext.GameContext.IsCompleted)
                {
                    if (RaceContext.GameContext.Definition.GameMode == GameMode.Tournament)
                    {
                        foreach (PlayerDefinition playerDefinition in RaceContext.GameContext.Definition.PlayerDefinition)
                        {
                            if (playerDefinition.IsHuman == true)
                            {
                                Globals.gameManager.SavedGame.UpdateTournamentData(playerDefinition);
                            }
                        }
                        // The save goes through the gameplay screen's controlling player, after
                        // all human players have been updated.
                        Globals.gameManager.SaveGameData(RaceContext.GameplayScreen.ControllingPlayer);
                    }
                    else if (RaceContext.GameContext.Definition.GameMode == GameMode.MirroredTournament)
                    {
                        foreach (PlayerDefinition playerDefinition in RaceContext.GameContext.Definition.PlayerDefinition)
                        {
                            if (playerDefinition.IsHuman == true)
                            {
                                Globals.gameManager.SavedGame.UpdateMirroredTournamentData(playerDefinition);
                            }
                        }
                        Globals.gameManager.SaveGameData(RaceContext.GameplayScreen.ControllingPlayer);
                    }
                    LoadingScreen.Load(true, ControllingPlayer, null, new PodiumScreen(RaceContext.GameContext, ControllingPlayer));
                }
                else
                {
                    // The last argument is false here and true for retry and restart.
                    RaceContext.GameContext.LoadRace(RaceIndex, ControllingPlayer, false);
                }
            }
            else if (SendRetryCommand)
            {
                SendRetryCommand = false;
                ExitScreen();
                RaceContext.GameplayScreen.ExitScreen();
                Globals.audioManager.GameVolume = 1.0f;
                Globals.inputManager.RumbleIntensity = 1.0f;
                // Retry clears the race's completion and restores the player definitions before it
                // reloads the same race index.
                RaceContext.Definition.Completed = false;
                RaceContext.RestorePlayersDefinitions();
                int RaceIndex = RaceContext.Definition.RaceIndex;
                RaceContext.GameContext.LoadRace(RaceIndex, ControllingPlayer, true);
            }
            else if (SendRestartCommand)
            {
                SendRestartCommand = false;
                ExitScreen();
                RaceContext.GameplayScreen.ExitScreen();
                Globals.audioManager.GameVolume = 1.0f;
                Globals.inputManager.RumbleIntensity = 1.0f;
                // Restart reloads the same race index like retry but does not call
                // RestorePlayersDefinitions.
                RaceContext.Definition.Completed = false;
                int RaceIndex = RaceContext.Definition.RaceIndex;
                RaceContext.GameContext.LoadRace(RaceIndex, ControllingPlayer, true);
            }
            else if (SendQuitCommand)
            {
                SendQuitCommand = false;
                ExitScreen();
                RaceContext.GameplayScreen.ExitScreen();
                // Quit disposes the whole game context after both screens are told to exit, and
                // loads no new screen.
                RaceContext.GameContext.Dispose();
                Globals.audioManager.GameVolume = 1.0f;
                Globals.inputManager.RumbleIntensity = 1.0f;
            }
            else if (SendReturnCarSelectionCommand)
            {
                SendReturnCarSelectionCommand = false;
                ExitScreen();
                RaceContext.GameplayScreen.ExitScreen();
                Globals.audioManager.GameVolume = 1.0f;
                Globals.inputManager.RumbleIntensity = 1.0f;
                // A single human player goes to the single-player selection screen. Any other
                // count goes to the multiplayer one.
                if (RaceContext.GameContext.Definition.HumanPlayers == 1)
                {
                    Globals.screenManager.AddScreen(new SpCarSelectionScreen(RaceContext.GameContext, RaceContext.GameplayScreen.ControllingPlayer));
                }
                else
                {
                    Globals.screenManager.AddScreen(new MpCarSelectionScreen(RaceContext.GameContext, RaceContext.GameplayScreen.ControllingPlayer));
                }
            }
            else if (SendReturnTrackSelectionCommand)
            {
                SendReturnTrackSelectionCommand = false;
                ExitScreen();
                RaceContext.GameplayScreen.ExitScreen();
                Globals.audioManager.GameVolume = 1.0f;
                Globals.inputManager.RumbleIntensity = 1.0f;
                if (RaceContext.GameContext.Definition.HumanPlayers == 1)
                {
                    Globals.screenManager.AddScreen(new SpTrackSelectionScreen(RaceContext.GameContext, RaceContext.GameplayScreen.ControllingPlayer));
                }
                else
                {
                    Globals.screenManager.AddScreen(new MpTrackSelectionScreen(RaceContext.GameContext, RaceContext.GameplayScreen.ControllingPlayer));
                }
            }
        }

        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(otherScreenHasFocus, coveredByOtherScreen);
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            base.OnCancel(playerIndex);
            Globals.audioManager.GameVolume = 1.0f;
            Globals.inputManager.RumbleIntensity = 1.0f;
        }
        #endregion
    }
}
