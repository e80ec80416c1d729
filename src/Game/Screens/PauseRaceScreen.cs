/*
 * Pauses a running race and shows a popup menu whose choices take effect one frame later. The
 * constructor marks the race context paused, silences game audio and rumble, and builds the menu.
 * The entries depend on trial mode and on whether the game is a tournament. Controls sets a
 * request flag at once, while retry, quit and the two return options first open a confirmation box
 * whose Accepted handler sets exactly one flag. Synchronize then carries out at most one pending
 * command per call, exiting this screen and the gameplay screen where the command needs it, while
 * resume goes through the cancel path, which unpauses and restores volume and rumble.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using Game.GameManagement;
using Game.InputManagement;
using Game.MenuManagement;
using Game.AvatarManagement;
using Game.ProfileManagement;
using Game.VideoManagement;
using Game.AudioManagement;

//
// PauseRaceScreen.

namespace Game.Screens
{
    /// <summary>
    /// The pause menu comes up over the top of the game,
    /// giving the player options to resume or quit.
    /// </summary>
    class PauseRaceScreen : MenuScreen
    {

        //
        // fields.

        bool SendControlsCommand;
        /// <summary>
        /// Request flags, set by the menu handlers and consumed by Synchronize. The confirmation
        /// handlers clear every other flag, so only the last accepted choice is pending, and
        /// Synchronize's else-if chain acts on at most one flag per call.
        /// </summary>
        bool SendRetryCommand;
        bool SendQuitCommand;
        bool SendReturnCarSelectionCommand;
        bool SendReturnTrackSelectionCommand;

        /// <summary>
        /// Trial state captured when the menu was last built; Synchronize compares it with
        /// Globals.IsTrialMode and rebuilds the entries when the two differ, so the buy entry
        /// appears and disappears with the trial state.
        /// </summary>
        bool trialModeMenus;

        /// <summary>
        /// Race being paused; its IsPaused flag, gameplay screen and game context are what every
        /// command acts on. The constructor and InitializeMenuItems dereference it, so it must be
        /// non-null there.
        /// </summary>
        RaceContext RaceContext;


        //
        // constructors.

        /// <summary>
        /// Constructor.
        /// </summary>
        public PauseRaceScreen(RaceContext i_context, PlayerIndex? i_controllingPLayer)
           : base("Paused", null, i_controllingPLayer)
        {
            // Recorded before the menu is built so the first Synchronize sees matching values and
            // does not rebuild the entries needlessly.
            trialModeMenus = Globals.IsTrialMode;

            // Short transitions when the pause menu opens and closes.
            this.TransitionOnTime = TimeSpan.FromSeconds(0.25);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.25);

            this.RaceContext = i_context;
            // Marks the race paused; within this class only OnCancel sets it back to false.
            this.RaceContext.IsPaused = true;

            // Set correct hints at top
            SetHint1("Accept", "textures/menu_accept");
            SetHint2("Back", "textures/menu_back");

            // Stop engine sound & rumble while game paused
            Globals.audioManager.GameVolume = 0f;
            Globals.inputManager.RumbleIntensity = 0f;

            // Show the pause screen as a popup over the race
            this.IsPopup = true;

            // Called last, after RaceContext is assigned, because building the entries reads the
            // game mode through it.
            InitializeMenuItems();
        }


        //
        // InitializeMenuItems.

        public void InitializeMenuItems()
        {
            // Cleared first so a rebuild triggered from Synchronize replaces the list instead of
            // appending duplicate entries.
            this.ClearMenuItems();

            // In trial mode the purchase entry goes at the top, ahead of the race options.
            if (Globals.IsTrialMode)
            {
                MenuEntry upsellEntry = new MenuEntry("Buy the full game");
                upsellEntry.Selected += BuyMenuEntrySelected;
                this.MenuEntries.Add(upsellEntry);
            }

            // Both tournament modes get four entries with no return to car or track selection;
            // every other mode gets all six race entries.
            if (RaceContext.GameContext.Definition.GameMode == GameMode.Tournament || RaceContext.GameContext.Definition.GameMode == GameMode.MirroredTournament) 
            {
                MenuEntry resumeGameMenuEntry = new MenuEntry("Resume Race");
                MenuEntry retryGameMenuEntry = new MenuEntry("Retry Race");
                MenuEntry controlsMenuEntry = new MenuEntry("Controls");
                MenuEntry quitGameMenuEntry = new MenuEntry("Quit Tournament");

                controlsMenuEntry.Selected += ControlsMenuEntrySelected;
                resumeGameMenuEntry.Selected += ResumeGameMenuEntrySelected;
                retryGameMenuEntry.Selected += RetryGameMenuEntrySelected;
                quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;

                this.MenuEntries.Add(resumeGameMenuEntry);
                this.MenuEntries.Add(retryGameMenuEntry);
                this.MenuEntries.Add(controlsMenuEntry);
                this.MenuEntries.Add(quitGameMenuEntry);
            }
            else
            {
                MenuEntry resumeGameMenuEntry = new MenuEntry("Resume Race");
                MenuEntry retryGameMenuEntry = new MenuEntry("Retry Race");
                MenuEntry returnCarSelectionMenuEntry = new MenuEntry("Return to car selection");
                MenuEntry returnTrackSelectionMenuEntry = new MenuEntry("Return to track selection");
                MenuEntry controlsMenuEntry = new MenuEntry("Controls");
                MenuEntry quitGameMenuEntry = new MenuEntry("Quit Race");

                controlsMenuEntry.Selected += ControlsMenuEntrySelected;
                resumeGameMenuEntry.Selected += ResumeGameMenuEntrySelected;
                retryGameMenuEntry.Selected += RetryGameMenuEntrySelected;
                returnCarSelectionMenuEntry.Selected += ReturnCarSelectionMenuEntrySelected;
                returnTrackSelectionMenuEntry.Selected += ReturnTrackSelectionMenuEntrySelected;
                quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;

                this.MenuEntries.Add(resumeGameMenuEntry);
                this.MenuEntries.Add(retryGameMenuEntry);
                this.MenuEntries.Add(returnCarSelectionMenuEntry);
                this.MenuEntries.Add(returnTrackSelectionMenuEntry);
                this.MenuEntries.Add(controlsMenuEntry);
                this.MenuEntries.Add(quitGameMenuEntry);
            }
        }


        // BuyMenuEntrySelected

        void BuyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Opens the marketplace for the player who chose the entry; any later change in
            // Globals.IsTrialMode is picked up by the check in Synchronize.
            Globals.game.ShowMarketPlace(e.PlayerIndex);
        }


        //
        // ResumeGameMenuEntrySelected

        void ResumeGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Resume reuses the base cancel handler instead of unpausing here.
            OnCancel(sender, e);
        }


        //
        // RetryGameMenuEntrySelected

        void RetryGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The confirmation box is stacked over this menu; nothing happens unless it is
            // accepted, and acceptance only sets a flag for Synchronize to act on.
            MessageBoxScreen confirmMessageBox = new MessageBoxScreen("Are you sure\nyou want to\nretry this race?", e.PlayerIndex);
            confirmMessageBox.Accepted += ConfirmRetryMessageBoxAccepted;

            Globals.screenManager.AddScreen(confirmMessageBox);
        }


        //
        // QuitGameMenuEntrySelected

        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Quit is confirmed the same way; the game context is disposed only later, in
            // Synchronize.
            MessageBoxScreen confirmMessageBox = new MessageBoxScreen("Are you sure\nyou want to\nquit this race?", e.PlayerIndex);
            confirmMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;

            Globals.screenManager.AddScreen(confirmMessageBox);
        }


        //
        // ReturnCarSelectionGameMenuEntrySelected

        void ReturnCarSelectionMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Confirmation for leaving to car selection; Synchronize chooses the single- or
            // multiplayer selection screen from the human player count.
            MessageBoxScreen confirmMessageBox = new MessageBoxScreen("Are you sure\nyou want to\nreturn to car selection?", e.PlayerIndex);
            confirmMessageBox.Accepted += ConfirmReturnCarSelectionMessageBoxAccepted;

            Globals.screenManager.AddScreen(confirmMessageBox);
        }


        //
        // ReturnTrackSelectionMenuEntrySelected

        void ReturnTrackSelectionMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            MessageBoxScreen confirmMessageBox = new MessageBoxScreen("Are you sure\nyou want to\nreturn to track selection?", e.PlayerIndex);
            confirmMessageBox.Accepted += ConfirmReturnTrackSelectionMessageBoxAccepted;

            Globals.screenManager.AddScreen(confirmMessageBox);
        }


        //
        // ControlsMenuEntrySelected

        void ControlsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // No confirmation here: the controls screen is pushed on the next Synchronize, and
            // this flag is dropped if a confirmation is accepted before then.
            SendControlsCommand = true;
        }


        //
        // PreferencesMenuEntrySelected

        void PreferencesMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
        }


        //
        // ConfirmRetryMessageBoxAccepted
        // ConfirmQuitMessageBoxAccepted
        // ConfimReturnCarSelectionMessageBoxAccepted
        // ConfimReturnTrackSelectionMessageBoxAccepted

        void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Each accept handler sets its own flag and clears all the others, so the most
            // recently accepted choice wins.
            this.SendControlsCommand = false;
            this.SendRetryCommand = false;
            this.SendQuitCommand = true;
            this.SendReturnCarSelectionCommand = false;
            this.SendReturnTrackSelectionCommand = false;
        }

        void ConfirmRetryMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            this.SendControlsCommand = false;
            this.SendRetryCommand = true;
            this.SendQuitCommand = false;
            this.SendReturnCarSelectionCommand = false;
            this.SendReturnTrackSelectionCommand = false;
        }

        void ConfirmReturnCarSelectionMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            this.SendControlsCommand = false;
            this.SendRetryCommand = false;
            this.SendQuitCommand = false;
            this.SendReturnCarSelectionCommand = true;
            this.SendReturnTrackSelectionCommand = false;
        }

        void ConfirmReturnTrackSelectionMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            this.SendControlsCommand = false;
            this.SendRetryCommand = false;
            this.SendQuitCommand = false;
            this.SendReturnCarSelectionCommand = false;
            this.SendReturnTrackSelectionCommand = true;
        }


        //
        // Synchronize
        public override void Synchronize()
        {
            // Base menu synchronization runs before the menu is rebuilt or any command is carried
            // out.
            base.Synchronize();

            // Rebuilds the entries when trial mode has changed since they were built; for example,
            // a change from true to false removes the buy entry.
            if ( trialModeMenus != Globals.IsTrialMode )
            {
                trialModeMenus = Globals.IsTrialMode;
                InitializeMenuItems();
            }

            // Controls pushes its screen on top and leaves the pause menu and the race in place
            // underneath.
            if (this.SendControlsCommand)
            {
                this.SendControlsCommand = false;
                Globals.screenManager.AddScreen(new InGameControlsScreen(this.ControllingPlayer));
            }
            else if (this.SendRetryCommand)
            {
                this.SendRetryCommand = false;

                // Both this popup and the race's gameplay screen are exited before the race is
                // loaded again.
                this.ExitScreen();
                this.RaceContext.GameplayScreen.ExitScreen();

                Globals.audioManager.GameVolume = 1;

                // return rumble control to the race again
                Globals.inputManager.RumbleIntensity = 1;

                // Reloads the race at its current index for the same controlling player.
                int raceIndex = RaceContext.Definition.RaceIndex;
                RaceContext.GameContext.LoadRace(raceIndex, this.ControllingPlayer, true);
            }
            else if (this.SendQuitCommand)
            {
                this.SendQuitCommand = false;

                this.ExitScreen();
                this.RaceContext.GameplayScreen.ExitScreen();

                // Quitting disposes the whole game context and adds no new screen.
                RaceContext.GameContext.Dispose();

                Globals.audioManager.GameVolume = 1;

                // return rumble control to the race again
                Globals.inputManager.RumbleIntensity = 1;
            }
            else if (this.SendReturnCarSelectionCommand)
            {
                // The gameplay screen's controlling player is read before that screen exits and is
                // handed to the selection screen in place of this popup's ControllingPlayer.
                PlayerIndex? gameplayPlayer = this.RaceContext.GameplayScreen.ControllingPlayer;

                this.SendReturnCarSelectionCommand = false;

                this.ExitScreen();
                this.RaceContext.GameplayScreen.ExitScreen();

                Globals.audioManager.GameVolume = 1;

                // return rumble control to the race again
                Globals.inputManager.RumbleIntensity = 1;

                // Exactly one human player picks the single-player car selection screen; any other
                // count picks the multiplayer one, and both reuse the existing game context.
                if (RaceContext.GameContext.Definition.HumanPlayers == 1)
                {
                    Globals.screenManager.AddScreen(
                        new SpCarSelectionScreen(this.RaceContext.GameContext, gameplayPlayer));

                }
                else
                {
                    Globals.screenManager.AddScreen(
                        new MpCarSelectionScreen(this.RaceContext.GameContext, gameplayPlayer));
                }
            }
            else if (this.SendReturnTrackSelectionCommand)
            {
                PlayerIndex? gameplayPlayer = this.RaceContext.GameplayScreen.ControllingPlayer;

                this.SendReturnTrackSelectionCommand = false;

                this.ExitScreen();
                this.RaceContext.GameplayScreen.ExitScreen();

                Globals.audioManager.GameVolume = 1;

                // return rumble control to the race again
                Globals.inputManager.RumbleIntensity = 1;

                // Same single- and multiplayer split as for car selection, again reusing the game
                // context.
                if (RaceContext.GameContext.Definition.HumanPlayers == 1)
                {
                    Globals.screenManager.AddScreen(
                        new SpTrackSelectionScreen(this.RaceContext.GameContext, gameplayPlayer));
                }
                else
                {
                    Globals.screenManager.AddScreen(
                        new MpTrackSelectionScreen(this.RaceContext.GameContext, gameplayPlayer));
                }
            }
        }


        //
        // OnCancel

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // The unpause is skipped when RaceContext is null; the volume and rumble restore below
            // runs either way.
            if (this.RaceContext != null)
            {
                this.RaceContext.IsPaused = false;
            }

            base.OnCancel(playerIndex);

            // Volume and rumble go back to 1, undoing the zeroing done in the constructor.
            Globals.audioManager.GameVolume = 1;

            // return rumble control to the race again
            Globals.inputManager.RumbleIntensity = 1;
        }
    }
}
