using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Game.GameManagement;
using Game.MenuManagement;
using Game.SceneManagement;
using Game.Screens;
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
        static readonly TimeSpan FrameTime = TimeSpan.FromSeconds(0.1);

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
            // The first frame replaces what an earlier game left on the screen.
            Tick();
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
                Game.Tick(FrameTime);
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
                Tick();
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
            var menu = TopScreen as MenuScreen;
            var entries = (IList<MenuEntry>)typeof(MenuScreen).GetProperty("MenuEntries", Private).GetValue(menu);
            return entries.Count > menu.selectedEntry ? entries[menu.selectedEntry].Text : null;
        }

        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// The menu manager's screens, bottom first.
        /// </summary>
        public List<MenuPage> Screens
        {
            get { return new List<MenuPage>((List<MenuPage>)typeof(MenuManager).GetField("screens", Private).GetValue(Globals.screenManager)); }
        }

        public MenuPage TopScreen
        {
            get { List<MenuPage> screens = Screens; return screens[screens.Count - 1]; }
        }

        /// <summary>
        /// The race of the gameplay screen on the stack, or null.
        /// </summary>
        public RaceContext Race
        {
            get
            {
                GameplayScreen gameplay = Screens.OfType<GameplayScreen>().LastOrDefault();
                return gameplay == null ? null : (RaceContext)typeof(GameplayScreen).GetField("RaceContext", Private).GetValue(gameplay);
            }
        }

        /// <summary>
        /// Plays one frame of a race as the human on the pad: full throttle, the stick toward a
        /// point of the track spline a little ahead of the car.
        /// </summary>
        public void DriveFrame(HumanPlayer human, params Buttons[] buttons)
        {
            Spline spline = human.context.sceneContext.spline;
            Matrix world = human.carObject.Transform.WorldMatrix;
            Vector3 onPath; float distance, radius, fraction; int segment;
            spline.NearestPointOnPath(world.Translation, out onPath, out distance, out radius, out segment, out fraction);
            Vector3 target = spline.Points[(segment + 2) % (spline.Points.Length - 1)].coord;
            Vector3 toTarget = Vector3.Normalize(target - world.Translation);
            float stick = MathHelper.Clamp(3 * Vector3.Dot(toTarget, world.Right), -1, 1);
            if (Vector3.Dot(toTarget, world.Forward) < 0)
                stick = stick < 0 ? -1 : 1;
            Drive((PlayerIndex)human.Definition.PadIndex, 1, stick, buttons);
            Tick();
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
