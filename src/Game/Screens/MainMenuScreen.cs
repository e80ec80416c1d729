/*
 * Builds the main menu, whose entries push other screens onto the screen manager, and when content
 * loads it blocks until a storage device exists, then loads saved data. LoadGameData is a polling
 * state machine over status: it tries a load, shows a retry message box when the load fails, and
 * then spins until RetryLoadingProcessCallback sets the decision flags. The entry list depends on
 * trial mode, so Synchronize rebuilds it whenever Globals.IsTrialMode differs from the value the
 * list was built with. Cancel on this screen exits it, and choosing Exit in the full game asks for
 * confirmation first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using Game.GameManagement;
using Game.MenuManagement;

namespace Game.Screens
{
    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    class MainMenuScreen : MenuScreen
    {
        Texture2D backgroundTexture;

        /// <summary>
        /// Trial-mode value that the current entries were built for; Synchronize compares it with
        /// Globals.IsTrialMode to decide when to rebuild.
        /// </summary>
        bool trialModeMenus = false;

        /// <summary>
        /// States of the LoadGameData loop; the loop returns only from TryToLoad (success or error
        /// code 2) or from Cancel.
        /// </summary>
        enum LoadingStatus
        {
            TryToLoad,
            Cancel,
            ShowErrorMessage,
            WaitForUserDecision,
        }

        LoadingStatus status = LoadingStatus.TryToLoad;
        System.Threading.Mutex mutex = new System.Threading.Mutex();

        /// <summary>
        /// Written by RetryLoadingProcessCallback and read by the WaitForUserDecision branch;
        /// PlayerDecisionArrived is cleared before each message box so an earlier answer is not
        /// taken for the new one.
        /// </summary>
        bool PlayerDecisionArrived = false;
        bool PlayerDecisionRetry = false;

        #region Initialization

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public MainMenuScreen(PlayerIndex? i_controllingPLayer)
            : base("Main Menu", "music_menuForkSpoon", i_controllingPLayer)
        {
            trialModeMenus = Globals.IsTrialMode;

            InitializeMenuItems();

            SetHint1("Accept", "textures/menu_accept");
            SetHint2("Back", "textures/menu_back");
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Runs from the constructor and again from Synchronize, so it clears the list before
        /// adding. The order is single player, multiplayer, career trials and help, then buy only
        /// in trial mode, with exit always last.
        /// </summary>
        private void InitializeMenuItems()
        {
            // Create our menu entries.
            MenuEntry singlePlayerMenuEntry = new MenuEntry("Single Player", "textures/Menu_ico_SinglePlayer");
            MenuEntry multiPlayerMenuEntry = new MenuEntry("Multi Player", "textures/Menu_ico_MultiPlayer");
            MenuEntry helpMenuEntry = new MenuEntry("Help & Options", "textures/Menu_ico_HELP&OPTION");
            MenuEntry achievementMenuEntry = new MenuEntry("Career trials", "textures/menu_ico_careertrials");
            MenuEntry buyMenuEntry = new MenuEntry("Buy the full game", "textures/menu_ico_buyGame");
            MenuEntry exitMenuEntry = new MenuEntry("Exit", "textures/Menu_ico_exit");

            // Hook up menu event handlers.
            singlePlayerMenuEntry.Selected += SinglePlayerMenuEntrySelected;
            multiPlayerMenuEntry.Selected += MultiPlayerMenuEntrySelected;
            helpMenuEntry.Selected += HelpMenuEntrySelected;
            achievementMenuEntry.Selected += AchievementMenuEntrySelected;
            buyMenuEntry.Selected += BuyMenuEntrySelected;

            // Exit's handler is fixed when the entries are built: in trial mode it opens the trial
            // features screen instead of asking to quit.
            if (Globals.IsTrialMode)
            {
                exitMenuEntry.Selected += ShowTrialFeatures;
            }
            else
            {
                exitMenuEntry.Selected += OnExitGame;
            }

            // Without this, a rebuild would append a second copy of every entry.
            ClearMenuItems();

            // Add entries to the menu.
            MenuEntries.Add(singlePlayerMenuEntry);
            MenuEntries.Add(multiPlayerMenuEntry);
            MenuEntries.Add(achievementMenuEntry);
            MenuEntries.Add(helpMenuEntry);

            if (Globals.IsTrialMode)
            {
                MenuEntries.Add(buyMenuEntry);
            }

            MenuEntries.Add(exitMenuEntry);
        }

        #endregion

        /// <summary>
        /// The wait loop blocks the calling thread until the storage manager has a device. Saved
        /// data is loaded only if that device is connected; otherwise LoadGameData is not called at
        /// all.
        /// </summary>
        public override void LoadContent()
        {
            backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_background");

            while (Globals.storageManager.Device == null)
                System.Threading.Thread.Sleep(1);

            if (Globals.storageManager.Device.IsConnected)
            {
                LoadGameData();
            }
        }

        /// <summary>
        /// Button 0 is "Yes", so only that answer requests a retry, and any other result, including
        /// a dismissed box, counts as No. Both flags are written under the mutex the waiting loop
        /// holds while it reads them, so it never sees the arrival before the retry choice.
        /// </summary>
        private void RetryLoadingProcessCallback(IAsyncResult ar)
        {
            int? result = Guide.EndShowMessageBox(ar);
            mutex.WaitOne();
            if (result == 0)
                PlayerDecisionRetry = true;
            else
                PlayerDecisionRetry = false;

            PlayerDecisionArrived = true;
            mutex.ReleaseMutex();
        }

        /// <summary>
        /// Applies the default saved game first, so the defaults stay in place if loading is
        /// cancelled or ends with error code 2. Each pass of the loop acts on status and sleeps a
        /// millisecond while it waits. It returns only after a successful load, error code 2, or a
        /// No answer.
        /// </summary>
        public void LoadGameData()
        {
            Globals.gameManager.LoadDefaultSavedGame();

            while (true)
            {
                if (status == LoadingStatus.TryToLoad)
                {
                    StorageDevice storageDevice = Globals.storageManager.Device;
                    // A missing or disconnected device is waited on rather than treated as a load
                    // error.
                    if (storageDevice == null)
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                    else if (!storageDevice.IsConnected)
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                    else
                    {
                        int errorCode;
                        SavedGame savedGame = new SavedGame();
                        bool loadingIsGood = savedGame.Load(Globals.storageManager.Device, out errorCode);

                        if (loadingIsGood)
                        {
                            Globals.gameManager.SetSavedGame(savedGame);
                            return;
                        }
                        else
                        {
                            // Error code 2 ends loading without a prompt and keeps the defaults;
                            // any other failure leads to the retry prompt.
                            if (errorCode == 2)
                                return;

                            status = LoadingStatus.ShowErrorMessage;
                        }
                    }
                }
                else if (status == LoadingStatus.Cancel)
                {
                    return;
                }
                else if (status == LoadingStatus.ShowErrorMessage)
                {
                    try
                    {
                        // While the guide is already visible the loop waits and tries again. An
                        // exception from BeginShowMessageBox is handled the same way, and status
                        // stays at ShowErrorMessage.
                        if (!Guide.IsVisible)
                        {
                            PlayerDecisionArrived = false;
                            Guide.BeginShowMessageBox(
                            ControllingPlayer != null ? ControllingPlayer.Value : PlayerIndex.One,
                            "Error",
                            "An error occurred during the loading process of user data. Do you want to retry?",
                            new[] { "Yes", "No" },
                            0,
                            MessageBoxIcon.Error,
                            RetryLoadingProcessCallback,
                            null);

                            // Status changes only after the box has been started, so a failed
                            // start is attempted again on the next pass.
                            status = LoadingStatus.WaitForUserDecision;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(1);
                        }
                    }
                    catch (Exception)
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                }
                else if (status == LoadingStatus.WaitForUserDecision)
                {
                    // Yes goes back to TryToLoad for a fresh attempt, and No moves to Cancel,
                    // which returns on the next pass. The mutex is released on both paths before
                    // any sleep.
                    mutex.WaitOne();
                    System.Threading.Thread.MemoryBarrier();
                    if (PlayerDecisionArrived)
                    {
                        if (PlayerDecisionRetry)
                        {
                            status = LoadingStatus.TryToLoad;
                        }
                        else
                        {
                            status = LoadingStatus.Cancel;
                        }
                        mutex.ReleaseMutex();
                    }
                    else
                    {
                        mutex.ReleaseMutex();
                        System.Threading.Thread.Sleep(1);
                    }
                }
            }
        }

        /// <summary>
        /// Input is ignored unless this screen is the active one, so a screen on top, such as the
        /// exit confirmation, gets the input instead.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (ScreenState != ScreenState.Active)
                return;

            PlayerIndex playerIndex;

            // We cancel the Main Menu screen if the user presses the back button
            // or cancel on the keyboard or gamepad.
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ExitScreen();

                Globals.audioManager.PlaySound("menu_buttonB");
            }
            else
            {
                base.HandleInput(input);
            }
        }

        void SinglePlayerMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Globals.screenManager.AddScreen(new SpMainScreen(ControllingPlayer));
        }

        void MultiPlayerMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Globals.screenManager.AddScreen(new MpMenuScreen(ControllingPlayer));
        }

        void HelpMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Globals.screenManager.AddScreen(new HelpMenuScreen(ControllingPlayer));
        }

        void AchievementMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Globals.screenManager.AddScreen(new AchievementScreen(ControllingPlayer));
        }

        void BuyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Opens the marketplace for the player who pressed the entry, which may differ from
            // the controlling player.
            Globals.game.ShowMarketPlace(e.PlayerIndex);
        }

        void OnExitGame(object sender, PlayerIndexEventArgs e)
        {
            // Only the box's Accepted event is handled here, so declining leads to no action from
            // this screen.
            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen("Are you sure you want to exit?", ControllingPlayer);

            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            Globals.screenManager.AddScreen(confirmExitMessageBox);
        }

        void ShowTrialFeatures(object sender, PlayerIndexEventArgs e)
        {
            Globals.screenManager.AddScreen(new TrialShowScreen(ControllingPlayer));
        }

        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Trial mode is checked again when the player accepts: in trial mode the trial
            // features screen opens instead of the game exiting.
            if (Globals.IsTrialMode)
                Globals.screenManager.AddScreen(new TrialShowScreen(e.PlayerIndex));
            else
                Globals.game.StartExitProcess();
        }

        #region Draw

        /// <summary>
        /// Draws the main menu screen.
        /// </summary>
        public override void Draw()
        {
            SpriteBatch spriteBatch = Globals.spriteBatch;
            Viewport viewport = Globals.graphicsDevice.Viewport;

            Rectangle backgroundRectangle = new Rectangle(0, 0, viewport.Width, viewport.Height);

            // Fade the popup alpha during transitions.
            Color color = new Color(255, 255, 255, TransitionAlpha);

            // The background is drawn in its own batch before base.Draw, so the menu entries
            // appear on top of it.
            spriteBatch.Begin();
            spriteBatch.Draw(backgroundTexture, backgroundRectangle, color);
            spriteBatch.End();

            base.Draw();
        }

        /// <summary>
        /// After the base synchronization, rebuilds the entries if trial mode has changed since
        /// they were built. For example, when trial mode turns on, the Buy entry is added and Exit
        /// is switched to the trial features screen.
        /// </summary>
        public override void Synchronize()
        {
            base.Synchronize();

            if (trialModeMenus != Globals.IsTrialMode)
            {
                trialModeMenus = Globals.IsTrialMode;
                InitializeMenuItems();
            }
        }

        #endregion
    }
}
