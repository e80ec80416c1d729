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
        readonly bool ownStorage;

        public static string NewStorageFolder()
        {
            return Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        }

        public GameDriver(bool fullGame, string storageFolder = null)
        {
            ownStorage = storageFolder == null;
            StorageFolder = storageFolder ?? NewStorageFolder();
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

        /// <summary>
        /// Every screen line shown so far, in order.
        /// </summary>
        public readonly List<string> Seen = new List<string>();

        /// <summary>
        /// True once the game has called Exit.
        /// </summary>
        public bool Exited
        {
            get { return (bool)typeof(Microsoft.Xna.Framework.Game).GetField("exitRequested", Private).GetValue(Game); }
        }

        public void Tick(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Game.Tick(FrameTime);
                if (Seen.Count == 0 || Seen[Seen.Count - 1] != Screen)
                    Seen.Add(Screen);
            }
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

        /// <summary>
        /// Waits for an open message box with this text and answers it (null: closed with no button).
        /// </summary>
        public void AnswerBox(string text, int? button)
        {
            RunUntil(() => Guide.IsVisible && Guide.LastMessageBox.Contains(text), "the box '" + text + "'");
            Guide.AnswerMessageBox(button);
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
        /// Waits until the text shows and the screen has finished coming in, then presses.
        /// </summary>
        public void PressOn(string text, PlayerIndex pad, params Buttons[] buttons)
        {
            WaitForText(text);
            Tick(12);
            Press(pad, buttons);
        }

        /// <summary>
        /// From the main menu through the single-player mode, car and (where there is one)
        /// track selection and the track overview, to the green light of the first race.
        /// </summary>
        public HumanPlayer StartSinglePlayerRace(string mode, PlayerIndex pad = PlayerIndex.One)
        {
            Choose("Single Player", pad);
            Choose(mode, pad);
            PressOn("Car Selection", pad, Buttons.A);
            if (mode == "Quick race" || mode == "Time Attack")
                PressOn("Track Selection", pad, Buttons.A);
            return StartRace(pad);
        }

        /// <summary>
        /// Continues from the track overview to the green light.
        /// </summary>
        public HumanPlayer StartRace(PlayerIndex pad = PlayerIndex.One)
        {
            WaitForOverview();
            Press(pad, Buttons.A);
            RunUntil(() => Race != null && Race.state == GameState.Playing, "the green light");
            return Race.humanPlayers[0];
        }

        public void WaitForOverview()
        {
            RunUntil(() => TopScreen.GetType().Name == "TrackOverviewScreen" && TopScreen.ScreenState == ScreenState.Active, "the track overview");
        }

        /// <summary>
        /// Drives each human to the finish.
        /// </summary>
        public void FinishRace()
        {
            RaceContext race = Race;
            DateTime end = DateTime.Now.AddSeconds(60);
            while (race.humanPlayers.Any(human => !human.info.HasFinished))
            {
                Assert.True(DateTime.Now < end, "the race did not finish; screen: " + Screen);
                foreach (HumanPlayer human in race.humanPlayers)
                    SteerToward(human);
                Tick();
            }
            for (PlayerIndex pad = PlayerIndex.One; pad <= PlayerIndex.Four; pad++)
                Release(pad);
            RunUntil(() => race.state >= GameState.Finished, "the end of the race");
        }

        /// <summary>
        /// Plays every race of a cup from its first track overview to the podium.
        /// </summary>
        public void PlayCupToThePodium()
        {
            while (true)
            {
                StartRace();
                FinishRace();
                if (Race.Definition.RaceIndex == Race.GameContext.Definition.RaceCount - 1)
                    break;
                ToEndRaceMenu("Continue Tournament");
                Choose("Continue Tournament");
            }
            ToEndRaceMenu("Go to results");
            Choose("Go to results");
            WaitForText("Podium");
        }

        /// <summary>
        /// Presses A through the results screens up to the end-race menu with this entry.
        /// </summary>
        public void ToEndRaceMenu(string entry)
        {
            for (int i = 0; i < 20 && !Screen.Contains(entry); i++)
            {
                Tick(15);
                Press(PlayerIndex.One, Buttons.A);
            }
            WaitForText(entry);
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
            SteerToward(human, buttons);
            Tick();
        }

        void SteerToward(HumanPlayer human, params Buttons[] buttons)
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
        }

        public void Dispose()
        {
            if (Guide.IsVisible)
                Guide.AnswerMessageBox(null);
            Game.Exit();
            Game.Dispose();
            if (ownStorage && Directory.Exists(StorageFolder))
                Directory.Delete(StorageFolder, true);
        }
    }
}
