/*
 * Drives the whole game through GameDriver end to end. It feeds pad presses and stick input,
 * advances frames, and reads the on-screen text and the live RaceContext to check menus and races.
 * Each test builds its own driver in a using block and moves through menus with Choose, PressOn
 * and WaitForText. It waits on conditions with RunUntil, whose second argument names what is
 * awaited. RaceContext objects are compared by reference to tell a restarted or retried race from
 * the one before. Only the car selection test uses fullGame false, and it is the one that meets
 * the trial lock.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Game.GameManagement;
using Game.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The attract race, single-player races, car and track selection, pause, results and time
    /// attack.
    /// </summary>
    public class RaceTests
    {
        [Fact]
        public void AttractRaceStartsWhenTheTitleIsLeftIdleAndAButtonEndsIt()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.WaitForText("Press START");
                // The title is left alone, with no input sent, until a race exists and reaches
                // Playing.
                driver.RunUntil(() => driver.Race != null && driver.Race.state == GameState.Playing, "the attract race");
                RaceContext race = driver.Race;
                Assert.Equal(GameMode.Attract, race.GameContext.Definition.GameMode);
                Assert.Empty(race.humanPlayers);
                // An attract race is all CPUs: four of them and no human.
                Assert.Equal(4, race.players.OfType<CpuPlayer>().Count());
                Vector3 start = race.players[0].carObject.Transform.Position;
                driver.Tick(50);
                // After 50 frames the first car has moved more than 10 m, which shows the CPUs
                // really drive.
                Assert.True((race.players[0].carObject.Transform.Position - start).Length() > 10);

                // A press from pad Three, not pad One, is enough to end the attract race and bring
                // back the title.
                driver.Press(PlayerIndex.Three, Buttons.A);
                driver.RunUntil(() => driver.Race == null && driver.Screen.Contains("Press START"), "the title");
            }
        }

        [Fact]
        public void QuickRaceFinishesAndRestartsOnTheReversedGrid()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                HumanPlayer human = driver.StartSinglePlayerRace("Quick race");
                RaceContext race = driver.Race;
                // A quick race puts three CPUs against the one human.
                Assert.Equal(3, race.players.OfType<CpuPlayer>().Count());
                driver.FinishRace();
                Assert.True(race.Definition.Completed);
                int lastRank = human.Definition.LastRank;
                // The LastRank kept in the player definition matches the rank the human finished
                // on.
                Assert.Equal(human.info.Rank, lastRank);

                driver.ToEndRaceMenu("Restart Race");
                driver.Choose("Restart Race");
                // The wait needs a different RaceContext, since the old one is still held in race.
                driver.RunUntil(() => driver.Race != null && driver.Race != race && driver.Race.state == GameState.Playing, "the restarted race");
                // The old race is disposed once the new one is playing.
                Assert.True(race.IsDisposed);
                // The grid is the reverse of the last finishing order.
                Assert.Equal(3 - lastRank, driver.Race.humanPlayers[0].info.Rank);
            }
        }

        [Fact]
        public void TimeAttackSavesTheRecordAndReplaysItsGhost()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                driver.StartSinglePlayerRace("Time Attack");
                // The first run has no ghost to race against.
                Assert.DoesNotContain(driver.Race.players, player => player is GhostPlayer);
                driver.FinishRace();
                driver.ToEndRaceMenu("Restart Race");
                // The record is saved once the end-race menu is reached; SaveFile becoming
                // non-null marks that.
                driver.RunUntil(() => driver.SaveFile != null, "the saved record");

                GhostSaveItem record = Globals.gameManager.SavedGame.timeAttackSaveData[0].ghosts[0];
                Assert.Equal("Player1", record.GamerTag);
                Assert.False(record.IsStaff);
                // Time holds one entry per replay keyframe, so more than 10 entries shows a real
                // recording.
                Assert.True(record.Time.Length > 10);

                driver.Choose("Restart Race");
                driver.RunUntil(() => driver.Race != null && driver.Race.state == GameState.Playing, "the race against the ghost");
                // Restarting now brings in exactly one ghost.
                GhostPlayer ghost = driver.Race.players.OfType<GhostPlayer>().Single();
                driver.Tick(50);
                float time = driver.Race.time;
                // Finds the index of the last keyframe recorded at or before the current race
                // time; with times 0, 0.5 and 1.2 and a race time of 1.0, it is 1.
                int keyframe = record.Time.ToList().FindLastIndex(t => t <= time);
                // The ghost lies within 3 m of that keyframe and more than 10 m from the first
                // one, so it is replaying the run rather than waiting at the start.
                Assert.True((ghost.carObject.Transform.Position - record.Transforms[keyframe].Position).Length() < 3);
                Assert.True((ghost.carObject.Transform.Position - record.Transforms[0].Position).Length() > 10);
            }
        }

        [Fact]
        public void CarSelectionChangesColourAndRefusesLockedCars()
        {
            using (GameDriver driver = new GameDriver(fullGame: false))
            {
                driver.ToMainMenu();
                driver.Choose("Single Player");
                driver.Choose("Quick race");
                // DPadUp changes only the colour of the shown car, from RED to BLUE.
                driver.PressOn("Goldie GT 1969 - RED", PlayerIndex.One, Buttons.DPadUp);
                driver.WaitForText("Goldie GT 1969 - BLUE");
                driver.Tick(10);
                // Two presses of DPadRight move on two cars, to a model that the trial marks as
                // locked.
                driver.Press(PlayerIndex.One, Buttons.DPadRight);
                driver.Tick(10);
                driver.Press(PlayerIndex.One, Buttons.DPadRight);
                driver.WaitForText("Beamer X8 - RED");
                Assert.Contains("(LOCKED IN TRIAL)", driver.Screen);

                // With pad One signed out, choosing the locked car shows the sign-in message,
                // which is dismissed with its first button.
                SignedInGamer.SignOut(PlayerIndex.One);
                driver.PressOn("Beamer X8 - RED", PlayerIndex.One, Buttons.A);
                driver.AnswerBox("You must be signed in to purchase content", 0);
                SignedInGamer.SignIn(PlayerIndex.One, "Player1");
                driver.Tick(20);
                // Signing back in does not carry the choice through: the locked car still does not
                // lead to track selection.
                Assert.DoesNotContain("Track Selection", driver.Screen);

                driver.Press(PlayerIndex.One, Buttons.B);
                driver.WaitForText("Mode selection");
            }
        }

        [Fact]
        public void TrackSelectionShowsTracksAndLockedMirroredTwins()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                driver.Choose("Single Player");
                driver.Choose("Quick race");
                driver.PressOn("Car Selection", PlayerIndex.One, Buttons.A);
                // DPadRight moves from the first track to the next one.
                driver.PressOn("Hot Park", PlayerIndex.One, Buttons.DPadRight);
                driver.WaitForText("The Racetrack");
                driver.Tick(10);
                // DPadUp on a track shows its mirrored twin, which is locked here.
                driver.Press(PlayerIndex.One, Buttons.DPadUp);
                driver.WaitForText("(LOCKED)");
                driver.Tick(10);
                // Confirming a locked track starts no race.
                driver.Press(PlayerIndex.One, Buttons.A);
                driver.Tick(20);
                Assert.Null(driver.Race);

                driver.Press(PlayerIndex.One, Buttons.B);
                driver.WaitForText("Car Selection");
            }
        }

        [Fact]
        public void RaceCountsDownThenTheDriverUsesTurboCameraRespawnAndFinishes()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                // The menu cue is kept so it can be checked as stopped once the race begins.
                Cue menuMusic = Globals.audioManager.Music;
                driver.Choose("Single Player");
                driver.Choose("Quick race");
                driver.PressOn("Car Selection", PlayerIndex.One, Buttons.A);
                driver.PressOn("Track Selection", PlayerIndex.One, Buttons.A);
                // The track overview is skipped with A.
                driver.WaitForOverview();
                driver.Press(PlayerIndex.One, Buttons.A);
                HumanPlayer human = driver.Race.humanPlayers[0];
                Vector3 grid = human.carObject.Transform.Position;
                // Full throttle is held from the countdown on, yet the car must stay within 0.5 m
                // of its grid spot until the green light.
                driver.Drive(PlayerIndex.One, 1, 0);
                driver.RunUntil(() => driver.Race.state == GameState.Playing, "the green light");
                Assert.True((human.carObject.Transform.Position - grid).Length() < 0.5f, "moved on the grid");
                Assert.True(menuMusic.IsStopped, "the menu music plays on under " + Globals.audioManager.Music.Name);

                // Ten frames holding A must use up more than half a unit of turbo and reach a
                // speed over 3 m/s.
                float turbo = human.info.AvailableTurbo;
                for (int i = 0; i < 10; i++)
                    driver.DriveFrame(human, Buttons.A);
                Assert.True(human.info.AvailableTurbo < turbo - 0.5f, "turbo " + turbo + " -> " + human.info.AvailableTurbo);
                Assert.True(human.carObject.vehicle.Velocity.Length() > 3, "speed " + human.carObject.vehicle.Velocity.Length());

                int camera = human.activeCameraIndex;
                // Y switches the camera, and the choice is stored in the player definition as
                // LastUsedCamera.
                driver.DriveFrame(human, Buttons.Y);
                Assert.NotEqual(camera, human.activeCameraIndex);
                Assert.Equal(human.activeCameraIndex, human.Definition.LastUsedCamera);

                // X followed by one plain frame puts the car into a respawn.
                driver.DriveFrame(human, Buttons.X);
                driver.DriveFrame(human);
                Assert.True(human.info.IsRespawning, "respawning");

                driver.FinishRace();
                Assert.Equal(2, human.info.CompletedLapsCounter);
                Assert.Contains("LAP 3/3", driver.Screen);
            }
        }

        [Fact]
        public void PauseResumesShowsControlsRetriesAndQuits()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                driver.StartSinglePlayerRace("Quick race");
                RaceContext race = driver.Race;

                // Start pauses the race; B on the pause menu then resumes it rather than choosing
                // Quit Race.
                driver.Press(PlayerIndex.One, Buttons.Start);
                driver.WaitForText("Resume Race");
                Assert.True(race.IsPaused);
                driver.PressOn("Quit Race", PlayerIndex.One, Buttons.B);
                driver.RunUntil(() => !race.IsPaused, "the race to resume");

                // Back opens a menu offering Controls and Retry Race, and B leaves the Controls
                // screen.
                driver.Press(PlayerIndex.One, Buttons.Back);
                driver.Choose("Controls");
                driver.PressOn("Back | Controls", PlayerIndex.One, Buttons.B);
                driver.Choose("Retry Race");
                // Retry needs a Yes, and the retried race is a new RaceContext.
                driver.PressOn("Yes", PlayerIndex.One, Buttons.A);
                driver.RunUntil(() => driver.Race != race && driver.Race != null && driver.Race.state == GameState.Playing, "the retried race");

                // Quitting from the pause menu also asks for a Yes before the main menu returns.
                driver.Press(PlayerIndex.One, Buttons.Start);
                driver.Choose("Quit Race");
                driver.PressOn("Yes", PlayerIndex.One, Buttons.A);
                driver.RunUntil(() => driver.Race == null && driver.Screen.Contains("Main Menu"), "the main menu");
            }
        }

        [Fact]
        public void ResultsShowPositionsAndRankingsThenTheEndRaceMenuQuits()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                driver.StartSinglePlayerRace("Quick race");
                driver.FinishRace();
                // The results show positions first, then the race rankings.
                driver.WaitForText("1' position");
                Assert.Contains("Race Rankings", driver.Screen);
                driver.ToEndRaceMenu("Quit Race");
                // The end-race menu lists these five choices in this order, joined by " | " on
                // screen.
                Assert.Contains("Restart Race | Return to car selection | Return to track selection | Go to results | Quit Race", driver.Screen);
                driver.Choose("Quit Race");
                driver.PressOn("Yes", PlayerIndex.One, Buttons.A);
                driver.RunUntil(() => driver.Race == null && driver.Screen.Contains("Main Menu"), "the main menu");
            }
        }
    }
}
