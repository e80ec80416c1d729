using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

// The game keeps its managers in static fields: one game runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Runs the real Main frame by frame, each frame a tenth of a second of game time, and
    /// presses the stand-in pads the way a player would.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        public readonly Main Game;
        public readonly string StorageFolder;

        public GameDriver(bool fullGame, string storageFolder = null)
        {
            StorageFolder = storageFolder ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XNA_STORAGE_PATH", StorageFolder);
            Guide.SimulateTrialMode = !fullGame;
            for (PlayerIndex pad = PlayerIndex.One; pad <= PlayerIndex.Four; pad++)
                GamePad.SetState(pad, new GamePadState());

            Game = new Main();
            Game.IsFixedTimeStep = true;
            Game.TargetElapsedTime = TimeSpan.FromSeconds(0.1);
            // The first frame replaces what an earlier game left on the screen.
            Game.Tick();
        }

        public string Screen
        {
            get { return GraphicsDevice.ScreenText ?? ""; }
        }

        /// <summary>
        /// The saved game in the storage folder, or null while there is none.
        /// </summary>
        public string SaveFile
        {
            get
            {
                string[] files = Directory.Exists(StorageFolder) ? Directory.GetFiles(StorageFolder, "gamedata.bin", SearchOption.AllDirectories) : new string[0];
                return files.Length > 0 ? files[0] : null;
            }
        }

        public void Tick(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
                Game.Tick();
        }

        /// <summary>
        /// Runs frames until the condition holds; fails after the given seconds of real time.
        /// </summary>
        public void RunUntil(Func<bool> condition, string what, double seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what + "; screen: " + Screen);
                Game.Tick();
            }
        }

        public void WaitForText(string text, double seconds = 60)
        {
            RunUntil(() => Screen.Contains(text), "'" + text + "'", seconds);
        }

        /// <summary>
        /// Holds the pad's state for a frame, then releases everything for a frame.
        /// </summary>
        public void Press(PlayerIndex pad, params Buttons[] buttons)
        {
            Hold(pad, buttons);
            Tick();
            Release(pad);
            Tick();
        }

        public void Hold(PlayerIndex pad, params Buttons[] buttons)
        {
            GamePad.SetState(pad, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons));
        }

        public void Drive(PlayerIndex pad, float accelerate, float steer, params Buttons[] buttons)
        {
            GamePad.SetState(pad, new GamePadState(new Vector2(steer, 0), Vector2.Zero, 0, accelerate, buttons));
        }

        public void Release(PlayerIndex pad)
        {
            GamePad.SetState(pad, new GamePadState());
        }

        /// <summary>
        /// From the start to the main menu: title, Start, storage, loading.
        /// </summary>
        public void ToMainMenu(PlayerIndex pad = PlayerIndex.One)
        {
            WaitForText("Press START");
            Tick(12);
            Press(pad, Buttons.Start);
            WaitForText("Single Player");
            Tick(12);
        }

        /// <summary>
        /// Moves the menu selection down to the entry and selects it.
        /// </summary>
        public void Choose(string entry, PlayerIndex pad = PlayerIndex.One)
        {
            WaitForText(entry);
            Tick(12);
            for (int i = 0; i < 12 && !IsSelected(entry); i++)
                Press(pad, Buttons.DPadDown);
            Assert.True(IsSelected(entry), "could not select " + entry + "; screen: " + Screen);
            Press(pad, Buttons.A);
        }

        bool IsSelected(string entry)
        {
            return Screen.Contains(entry) && Globals.screenManager != null && SelectedEntry() == entry;
        }

        /// <summary>
        /// The text of the selected entry of the top menu.
        /// </summary>
        public string SelectedEntry()
        {
            var screens = (System.Collections.Generic.List<MenuManagement.MenuPage>)typeof(MenuManagement.MenuManager)
                .GetField("screens", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(Globals.screenManager);
            var menu = screens[screens.Count - 1] as MenuManagement.MenuScreen;
            var entries = (System.Collections.Generic.IList<MenuManagement.MenuEntry>)typeof(MenuManagement.MenuScreen)
                .GetProperty("MenuEntries", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(menu);
            return entries.Count > menu.selectedEntry ? entries[menu.selectedEntry].Text : null;
        }

        public void Dispose()
        {
            Game.Exit();
            Game.Dispose();
            try
            {
                Directory.Delete(StorageFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
