/*
 * Drives the whole game through a GameDriver by pressing pad buttons, waiting for on-screen text
 * and reading the global managers. The tests cover the title, the menus, preferences, saving and
 * loading, gamer profiles, trial mode and exit. Every driver test disposes its GameDriver in a
 * using block. ToMainMenu, Choose, PressOn and AnswerBox move through the interface, while
 * WaitForText and RunUntil wait for text or a condition. Two tests exercise MenuManager directly
 * with a CountingPage that records the content calls made on it. One test checks Settings under a
 * comma-decimal culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Game.GameManagement;
using Game.MenuManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The title, the menus, storage, preferences, help, profiles, trial and exit.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartShowsLogoAutosaveNoticeAndTitle()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.WaitForText("This game will autosave your progress.");
                driver.WaitForText("Press START");
            }
        }

        [Fact]
        public void StartOnTitleChoosesStorageLoadsDefaultsAndShowsMainMenu()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                // START is pressed on pad two, so the controlling player kept by storage must be
                // Two and not the first pad.
                driver.ToMainMenu(PlayerIndex.Two);
                Assert.Contains("Single Player | Multi Player | Career trials | Help & Options | Exit", driver.Screen);
                Assert.NotNull(Globals.storageManager.Device);
                Assert.Equal(PlayerIndex.Two, Globals.storageManager.ControllingPlayer);
                // The defaults loaded here give a sound volume of 100.
                Assert.Equal(100, Globals.gameManager.SavedGame.SoundVolume);

                // B on the main menu goes back to the title screen.
                driver.Press(PlayerIndex.Two, Buttons.B);
                driver.WaitForText("Press START");
            }
        }

        [Fact]
        public void CareerTrialsListsTheSixTrials()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                driver.Choose("Career trials");
                driver.WaitForText("Win the 'RC RACING CUP'");
                // All six trial names must appear on the same screen as the RC RACING CUP entry
                // waited for above.
                foreach (string trial in new[] { "ROYALCAR", "BATTLECAR GALACTICA", "SHOPPING KART", "ALL BLACK", "GOLDY", "RC MIRRORED CUP" })
                    Assert.Contains(trial, driver.Screen);
                // B is pressed while the Career trials screen shows, which leads back to the main
                // menu.
                driver.PressOn("Career trials", PlayerIndex.One, Buttons.B);
                driver.WaitForText("Main Menu");
            }
        }

        [Fact]
        public void PreferencesApplyAtOnceRevertOnBackAndSaveOnAccept()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                driver.Choose("Help & Options");
                driver.Choose("Preferences");
                // Left lowers the volume by one step of 10, from 100% to 90%.
                driver.PressOn("Sound volume: 100%", PlayerIndex.One, Buttons.DPadLeft);
                driver.WaitForText("Sound volume: 90%");
                // The change reaches the audio manager at once, as 0.9 of full volume, before
                // anything is accepted.
                Assert.Equal(0.9f, Globals.audioManager.MasterSoundVolume, 3);
                // B leaves without accepting, so the volume returns to 1.0 and no saved game is
                // written.
                driver.Press(PlayerIndex.One, Buttons.B);
                driver.WaitForText("How to play");
                Assert.Equal(1.0f, Globals.audioManager.MasterSoundVolume, 3);
                Assert.Null(driver.SaveFile);

                driver.Choose("Preferences");
                // Down, left, down, left: the second entry, music volume, drops to 90, then the
                // third, vibration, is turned off.
                driver.PressOn("Sound volume: 100%", PlayerIndex.One, Buttons.DPadDown);
                driver.Press(PlayerIndex.One, Buttons.DPadLeft);
                driver.Press(PlayerIndex.One, Buttons.DPadDown);
                driver.Press(PlayerIndex.One, Buttons.DPadLeft);
                driver.WaitForText("Vibration: off");
                // A accepts and writes the saved game. After the file appears, both the saved game
                // and the input manager must show rumble off.
                driver.Press(PlayerIndex.One, Buttons.A);
                driver.RunUntil(() => driver.SaveFile != null, "the saved game");
                Assert.Equal(90, Globals.gameManager.SavedGame.MusicVolume);
                Assert.False(Globals.gameManager.SavedGame.RumbleEnabled);
                Assert.False(Globals.inputManager.RumbleEnabled);
            }
        }

        [Fact]
        public void FractionalSettingsReadBackUnderACommaDecimalCulture()
        {
            // The current culture is kept and put back in finally, so the German culture cannot
            // leak into later tests.
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE writes one half as 0,5, so storing and parsing under different cultures
                // would not give the same value back.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Settings settings = new Settings();
                settings.SetFloat("a_soundvolume", 0.5f);
                Assert.Equal(0.5f, settings.GetFloat("a_soundvolume"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void HelpShowsHowToPlayControlsAndCredits()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                driver.Choose("Help & Options");
                // Each pair is the menu entry to choose and the page title shown beside Back. For
                // example, How to play opens a page titled How To Play.
                foreach (string[] page in new[] { new[] { "How to play", "How To Play" }, new[] { "Controls", "Controls" }, new[] { "Credits", "Credits" } })
                {
                    driver.Choose(page[0]);
                    driver.WaitForText("Back | " + page[1]);
                    driver.Tick(12);
                    driver.Press(PlayerIndex.One, Buttons.B);
                    driver.WaitForText("Help & Options");
                }
            }
        }

        /// <summary>
        /// A page that counts its loads, unloads and disposals; it may exit and ask for its own
        /// removal when it gets the input.
        /// </summary>
        class CountingPage : MenuPage
        {
            /// <summary>
            /// Counts of the content calls the manager makes, read by the menu tests below.
            /// </summary>
            public int Loads, Unloads, Disposals;
            /// <summary>
            /// When set, the page removes itself from this manager during its own input handling.
            /// When null, HandleInput does nothing.
            /// </summary>
            public MenuManager RemoveOnInput;

            public CountingPage() : base(null) { }
            public override void LoadContent() { Loads++; }
            public override void UnloadContent() { Unloads++; }
            public override void Dispose() { Disposals++; }

            public override void HandleInput(InputState input)
            {
                if (RemoveOnInput == null)
                    return;
                // The page is marked as exiting and then removed while the manager is still
                // handling input. The content is released only at the next Synchronize, as the
                // test below asserts.
                ExitScreen();
                RemoveOnInput.RemoveScreen(this);
            }
        }

        [Fact]
        public void PageThatExitedIsLoadedAndKeptWhenPushedAgain()
        {
            MenuManager manager = new MenuManager();
            CountingPage page = new CountingPage();
            manager.AddScreen(page);
            // Adding the page and synchronizing loads it once. After ExitScreen, the next
            // Synchronize unloads it once.
            manager.Synchronize();
            page.ExitScreen();
            manager.Synchronize();
            Assert.Equal(1, page.Unloads);

            // Pushing the same exited page again loads it a second time. The extra Synchronize
            // checks that its earlier exit does not unload it again.
            manager.AddScreen(page);
            manager.Synchronize();
            manager.Synchronize();
            Assert.Equal(2, page.Loads);
            Assert.Equal(1, page.Unloads);
        }

        [Fact]
        public void PageRemovedFromItsInputKeepsItsContentUntilSynchronizeThenGoesOnce()
        {
            MenuManager manager = new MenuManager();
            CountingPage page = new CountingPage { RemoveOnInput = manager };
            manager.AddScreen(page);
            manager.Synchronize();
            // Update passes input to the page, which removes itself, yet its content stays loaded.
            manager.Update();
            Assert.Equal(0, page.Unloads);

            // The following Synchronize unloads and disposes the page exactly once each.
            manager.Synchronize();
            Assert.Equal(1, page.Unloads);
            Assert.Equal(1, page.Disposals);
        }

        [Fact]
        public void SavingFailureShowsTheRetryBoxAndYesSavesAgain()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                // A folder where the saved game should be written makes the write fail.
                string fault = Path.Combine(Globals.storageManager.Device.OpenContainer(Globals.GameName).Path, "gamedata.bin");
                Directory.CreateDirectory(fault);
                // The first save fails on the folder. The box is answered with null rather than
                // Yes, so the game returns to the main menu with no file written.
                Globals.gameManager.SaveGameData(PlayerIndex.One);
                driver.AnswerBox("saving process", null);
                driver.WaitForText("Main Menu");
                Assert.False(Guide.IsVisible);
                Assert.Null(driver.SaveFile);

                // The changed volume gives the retried save a value that can be checked.
                Globals.gameManager.SavedGame.SoundVolume = 30;
                Globals.gameManager.SaveGameData(PlayerIndex.One);
                driver.RunUntil(() => Guide.IsVisible, "the retry box");
                // The blocking folder is removed while the retry box is open, so Yes (answer 0)
                // lets the retried save succeed.
                Directory.Delete(fault);
                Guide.AnswerMessageBox(0);
                driver.RunUntil(() => driver.SaveFile != null, "the saved game");
                // The file is read back into a fresh SavedGame, separate from the game's own copy,
                // to confirm that 30 was written.
                SavedGame saved = new SavedGame();
                int error;
                Assert.True(saved.Load(Globals.storageManager.Device, out error));
                Assert.Equal(30, saved.SoundVolume);
            }
        }

        [Fact]
        public void SavedGameIsLoadedWhenTheMainMenuOpens()
        {
            // Both drivers share this folder, so the second starts from what the first saved. The
            // folder is deleted once both drivers are disposed.
            string folder = GameDriver.NewStorageFolder();
            using (GameDriver driver = new GameDriver(fullGame: true, storageFolder: folder))
            {
                driver.ToMainMenu();
                Globals.gameManager.SavedGame.SoundVolume = 30;
                Globals.gameManager.SavedGame.AchievementAllBlack = true;
                Globals.gameManager.SaveGameData(PlayerIndex.One);
                driver.RunUntil(() => driver.SaveFile != null, "the saved game");
                driver.Tick(30);
            }
            using (GameDriver driver = new GameDriver(fullGame: true, storageFolder: folder))
            {
                driver.ToMainMenu();
                Assert.Equal(30, Globals.gameManager.SavedGame.SoundVolume);
                // The loaded volume of 30 is applied as a master volume of 30 / 100 = 0.3.
                Assert.Equal(0.3f, Globals.audioManager.MasterSoundVolume, 3);
                Assert.True(Globals.gameManager.SavedGame.AchievementAllBlack);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DamagedSavedGameShowsTheRetryBoxAndKeepsTheDefaults()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.WaitForText("Press START");
                // The file is written under the driver's storage folder at the path the game loads
                // its saved game from, before START begins the load.
                string container = Path.Combine(driver.StorageFolder, "Game", Globals.GameName);
                Directory.CreateDirectory(container);
                File.WriteAllBytes(Path.Combine(container, "gamedata.bin"), new byte[] { 7, 0, 0, 0, 3 });
                driver.PressOn("Press START", PlayerIndex.One, Buttons.Start);
                // Yes tries again: the file is still damaged, so the box comes back.
                driver.AnswerBox("loading process", 0);
                // The second box is dismissed without Yes, and the game goes on with default
                // values, such as sound volume 100.
                driver.AnswerBox("loading process", null);
                driver.WaitForText("Single Player");
                Assert.Equal(100, Globals.gameManager.SavedGame.SoundVolume);
            }
        }

        [Fact]
        public void GamerSignedInOnStartSignsOutAndInAgain()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                // Pad one starts signed in as Player1, whose profile sits at index 0.
                SignedInGamer player1 = Globals.profileManager.profile[0].gamer;
                Assert.Equal("Player1", player1.Gamertag);

                SignedInGamer.SignOut(PlayerIndex.One);
                driver.Tick();
                // Signing out clears the profile slot after one frame.
                Assert.Null(Globals.profileManager.profile[0]);
                // The disposed profile no longer follows the gamer's avatar.
                var avatarChanged = (EventHandler<EventArgs>)typeof(SignedInGamer).GetField("AvatarChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(player1);
                avatarChanged?.Invoke(player1, EventArgs.Empty);

                SignedInGamer.SignIn(PlayerIndex.Two, "Racer2");
                driver.Tick();
                // Racer2 on pad two fills slot 1, and a player definition with pad index 1
                // resolves to that same profile.
                Assert.Equal("Racer2", Globals.profileManager.profile[1].gamer.Gamertag);
                Assert.Equal("Racer2", new PlayerDefinition(0) { PadIndex = 1 }.Profile.gamer.Gamertag);
                // The sign-ins are set back to Player1 on pad one, as at the start.
                SignedInGamer.SignOut(PlayerIndex.Two);
                SignedInGamer.SignIn(PlayerIndex.One, "Player1");
            }
        }

        [Fact]
        public void TrialShowsLockedEntriesOffersTheFullGameAndExitsThroughTheTrialScreen()
        {
            using (GameDriver driver = new GameDriver(fullGame: false))
            {
                driver.ToMainMenu();
                Assert.Contains("Buy the full game", driver.Screen);

                // While signed out, choosing the purchase brings up a sign-in box. Answering that
                // box leaves the game in trial mode.
                SignedInGamer.SignOut(PlayerIndex.One);
                driver.Choose("Buy the full game");
                driver.AnswerBox("You must be signed in to purchase content", 0);
                SignedInGamer.SignIn(PlayerIndex.One, "Player1");
                Assert.True(Globals.IsTrialMode);

                driver.Choose("Single Player");
                driver.WaitForText("RC Racing CUP (LOCKED IN TRIAL)");
                driver.PressOn("Mode selection", PlayerIndex.One, Buttons.B);

                // In trial mode, Exit passes through a screen offering Buy game, and pressing A
                // there ends with the game exiting.
                driver.Choose("Exit");
                driver.PressOn("Buy game", PlayerIndex.One, Buttons.A);
                driver.RunUntil(() => driver.Exited, "the exit");
            }
        }

        [Fact]
        public void ExitAsksForConfirmation()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                driver.Choose("Exit");
                // B on the confirmation cancels the exit, so ten frames later the game must still
                // be running.
                driver.PressOn("Are you sure you want to exit?", PlayerIndex.One, Buttons.B);
                driver.Tick(10);
                Assert.False(driver.Exited);
                driver.Choose("Exit");
                // A confirms, and the game exits.
                driver.PressOn("Are you sure you want to exit?", PlayerIndex.One, Buttons.A);
                driver.RunUntil(() => driver.Exited, "the exit");
            }
        }
    }
}
