/*
 * Checks the rules the games rest on: tournament ranking, what FinalizeDefinition fills in,
 * storage prompts, time-attack records and their save round trip, ghost keyframe thinning, career
 * unlocks, and race rules such as cuts, wrong way, turbo, lap times and the finish. Some tests
 * build GameContext, SaveDevice or GhostRecorder directly. The others start a GameDriver and let
 * it run a few frames before Globals.gameManager is used. Unlocked clears the achievement flags
 * and feeds a made-up finished game into UpdateAchievements, while SavedGame records added between
 * calls stay. The race rule tests start a quick race, move the human car with Place or
 * SetTransform or write its info directly, then tick to see how the race reacts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Game.GameManagement;
using Game.SceneManagement;
using Game.StorageManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The rules the games rest on: rankings, what a game fills in, storage, records and unlocks.
    /// </summary>
    public class GameRulesTests
    {
        [Fact]
        public void TournamentRankingOrdersByGoldThenSilverThenBronzeThenTime()
        {
            // No races are needed for ranking, only the four player definitions.
            GameDefinition definition = new GameDefinition { RaceDefinition = new RaceDefinition[0] };
            PlayerDefinition bronzes = new PlayerDefinition(0) { GoldCups = 1, BronzeCups = 5, TotalTime = 10 };
            PlayerDefinition silver = new PlayerDefinition(1) { GoldCups = 1, SilverCups = 1, TotalTime = 90 };
            PlayerDefinition slow = new PlayerDefinition(2) { GoldCups = 2, TotalTime = 80 };
            PlayerDefinition fast = new PlayerDefinition(3) { GoldCups = 2, TotalTime = 70 };
            definition.PlayerDefinition = new[] { bronzes, silver, slow, fast };
            GameContext context = new GameContext(definition);

            PlayerDefinition[] ranking;
            context.GetTournamentRanking(out ranking);
            // Gold is compared first and time last. Fast beats slow, 70 against 80, and silver
            // beats bronzes even though bronzes has five bronzes and a 10 s time.
            Assert.Equal(new[] { fast, slow, silver, bronzes }, ranking);
            // The position counts from 0, so second-placed slow is 1.
            Assert.Equal(1, context.GetTournamentRanking(slow));
        }

        [Fact]
        public void FinalizeDefinitionFillsCpuCarsScenesAndTheWeatherAndTimeTheSceneAllows()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                // Two frames run before Globals.gameManager's definitions are read.
                driver.Tick(2);
                // Every weather but rain and every time of day but night is switched off, leaving
                // one choice of each.
                SceneDefinition rainyNights = new SceneDefinition
                {
                    enableSunnyWeather = false, enableCloudyWeather = false, enableFoggyWeather = false, enableSnowyWeather = false,
                    enableMorningTime = false, enableAfternoonTime = false, enableEveningTime = false
                };
                // Only the human's pad and car and the first race's scene are set; everything else
                // is left for FinalizeDefinition.
                GameDefinition definition = new GameDefinition { PlayerCount = 4, RaceCount = 2 };
                CarDefinition humanCar = Globals.gameManager.carDefinitions[6];
                definition.PlayerDefinition[0].PadIndex = 0;
                definition.PlayerDefinition[0].CarDefinition = humanCar;
                definition.RaceDefinition[0].SceneDefinition = rainyNights;

                new GameContext(definition).FinalizeDefinition();

                // The human's car is kept, every CPU gets a car the manager does not lock, and the
                // first race can only be rainy at night.
                Assert.Same(humanCar, definition.PlayerDefinition[0].CarDefinition);
                Assert.All(definition.PlayerDefinition.Skip(1), cpu => Assert.False(Globals.gameManager.IsLocked(cpu.CarDefinition)));
                Assert.Equal(SceneWeather.Rainy, definition.RaceDefinition[0].Weather);
                Assert.Equal(SceneTime.Night, definition.RaceDefinition[0].Time);
                // The second race, which had no scene, gets one from the manager's list, along
                // with a defined weather and time.
                Assert.Contains(definition.RaceDefinition[1].SceneDefinition, Globals.gameManager.sceneDefinitions);
                Assert.NotEqual(SceneWeather.Undefined, definition.RaceDefinition[1].Weather);
                Assert.NotEqual(SceneTime.Undefined, definition.RaceDefinition[1].Time);
            }
        }

        /// <summary>
        /// A device whose first selector is cancelled.
        /// </summary>
        class CancelledOnceDevice : SaveDevice
        {
            /// <summary>
            /// Counts how many times the device has asked for a selector.
            /// </summary>
            public int Prompts;

            public CancelledOnceDevice() : base("Game") { }

            protected override void GetStorageDevice(AsyncCallback callback)
            {
                // The first request completes with a task that never finishes, in place of the
                // real selector; later requests show the Guide selector.
                if (++Prompts == 1)
                    callback(new System.Threading.Tasks.TaskCompletionSource<object>().Task);
                else
                    Guide.BeginShowStorageDeviceSelector(callback, null);
            }
        }

        [Fact]
        public void CancelledStoragePromptIsAskedAgainOnlyWhenForced()
        {
            // Each response runs on a fresh device: Force must prompt again and end with a device,
            // and Prompt must stop after the cancel.
            foreach (SaveDeviceEventResponse response in new[] { SaveDeviceEventResponse.Force, SaveDeviceEventResponse.Prompt })
            {
                CancelledOnceDevice device = new CancelledOnceDevice();
                int cancels = 0;
                // The handler counts cancels and answers with the response under test.
                device.DeviceSelectorCanceled += (s, e) => { cancels++; e.Response = response; };
                device.PromptForDevice();
                device.Update();
                device.Update();

                Assert.Equal(1, cancels);
                Assert.Equal(response == SaveDeviceEventResponse.Force ? 2 : 1, device.Prompts);
                Assert.Equal(response == SaveDeviceEventResponse.Force, device.Device != null);
            }
        }

        [Fact]
        public void TimeAttackKeepsTheReplayOfTheBestRunOnlyAndRecordsSurviveSaveAndLoad()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.Tick(2);
                SavedGame saved = Globals.gameManager.SavedGame;
                SceneDefinition scene = Globals.gameManager.sceneDefinitions[2];
                PlayerDefinition player = new PlayerDefinition(0) { CarDefinition = Globals.gameManager.carDefinitions[7] };
                // A two-keyframe run: the origin at time 0 and (1, 1, 1) at time 1.
                List<GhostRecorder.GhostData> run = new List<GhostRecorder.GhostData> { new GhostRecorder.GhostData(0, new Transform(Vector3.Zero)), new GhostRecorder.GhostData(1, new Transform(Vector3.One)) };

                // The return value is the place of the new time among the scene's records: 60
                // comes first (0), 50 then beats it (0), and 70 lands behind both (2).
                Assert.Equal(0, saved.ProcessTimeAttackData(scene, player, 60, 20, run));
                Assert.Equal(0, saved.ProcessTimeAttackData(scene, player, 50, 15, run));
                Assert.Equal(2, saved.ProcessTimeAttackData(scene, player, 70, 22, run));
                List<GhostSaveItem> ghosts = saved.timeAttackSaveData[2].ghosts;
                // Records are kept fastest first.
                Assert.Equal(new[] { 50f, 60f, 70f }, ghosts.Select(g => g.TotalTime));
                // Only the best record keeps its replay; the others have a null Time.
                Assert.NotNull(ghosts[0].Time);
                Assert.Null(ghosts[1].Time);

                player.GoldCups = 3;
                saved.UpdateTournamentData(player);
                saved.AchievementGoldy = true;
                // The save and the load run inside the selector's callback, against the device it
                // returns.
                Guide.BeginShowStorageDeviceSelector(result =>
                {
                    Microsoft.Xna.Framework.Storage.StorageDevice device = Guide.EndShowStorageDeviceSelector(result);
                    Assert.True(saved.Save(device));
                    SavedGame loaded = new SavedGame();
                    int error;
                    Assert.True(loaded.Load(device, out error));
                    // The reloaded game keeps the three times, the position of the best replay's
                    // second keyframe, the three gold cups and the achievement.
                    Assert.Equal(new[] { 50f, 60f, 70f }, loaded.timeAttackSaveData[2].ghosts.Select(g => g.TotalTime));
                    Assert.Equal(Vector3.One, loaded.timeAttackSaveData[2].ghosts[0].Transforms[1].Position);
                    Assert.Equal(3, loaded.tournamentSaveData.Single().GoldCups);
                    Assert.True(loaded.AchievementGoldy);
                }, null);
            }
        }

        [Fact]
        public void GhostRecorderDropsTheKeyframesItsNeighboursPredictAndKeepsTheTurns()
        {
            GhostRecorder recorder = new GhostRecorder();
            // One second apart: straight on, then back at the fourth keyframe.
            float[] x = { 0, 1, 2, 1 };
            for (int second = 0; second < x.Length; second++)
                recorder.ProcessData(second, new Transform(new Vector3(x[second], 0, 0)));
            recorder.StopRecording();
            // At time 1, x = 1 lies between x = 0 and x = 2, so it is dropped. Time 2 is kept
            // because the car turns back there, and time 3 is the last keyframe.
            Assert.Equal(new[] { 0f, 2f, 3f }, recorder.ghostKeyframes.Select(k => k.time));
        }

        [Fact]
        public void EachCareerTrialIsUnlockedByItsRule()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.Tick(2);
                GameManager manager = Globals.gameManager;

                // Six golds and a silver unlock only MirroredCup; a seventh gold adds AllBlack.
                Assert.Equal(new[] { "MirroredCup" }, Unlocked(GameMode.Tournament, gold: 6, silver: 1));
                Assert.Equal(new[] { "MirroredCup", "AllBlack" }, Unlocked(GameMode.Tournament, gold: 7, silver: 0));
                // The mirrored tournament with seven golds unlocks Royalcar and Goldy.
                Assert.Equal(new[] { "Royalcar", "Goldy" }, Unlocked(GameMode.MirroredTournament, gold: 7, silver: 0));
                Assert.Empty(Unlocked(GameMode.Tournament, gold: 0, silver: 0));

                // Records added to the saved game are not cleared by Unlocked, so each later call
                // sees all the earlier ones; a Player1 record on every original scene unlocks
                // Battlecar.
                foreach (SceneDefinition scene in manager.originalSceneDefinitions)
                    manager.SavedGame.timeAttackSaveData[manager.sceneDefinitions.IndexOf(scene)].ghosts.Add(new GhostSaveItem { GamerTag = "Player1" });
                Assert.Equal(new[] { "Battlecar" }, Unlocked(GameMode.TimeAttack, gold: 0, silver: 0));
                // Records on every mirrored scene but the first are not enough for Shoppingcar;
                // adding the missing one next unlocks it.
                foreach (SceneDefinition scene in manager.mirroredSceneDefinitions.Skip(1))
                    manager.SavedGame.timeAttackSaveData[manager.sceneDefinitions.IndexOf(scene)].ghosts.Add(new GhostSaveItem { GamerTag = "Player1" });
                Assert.Equal(new[] { "Battlecar" }, Unlocked(GameMode.TimeAttack, gold: 0, silver: 0));
                manager.SavedGame.timeAttackSaveData[manager.sceneDefinitions.IndexOf(manager.mirroredSceneDefinitions[0])].ghosts.Add(new GhostSaveItem { GamerTag = "Player1" });
                Assert.Equal(new[] { "Battlecar", "Shoppingcar" }, Unlocked(GameMode.TimeAttack, gold: 0, silver: 0));
            }
        }

        /// <summary>
        /// The trials a finished game of the mode unlocks from a fresh saved game, when the human
        /// won that many gold and silver cups against three CPUs.
        /// </summary>
        static string[] Unlocked(GameMode mode, int gold, int silver)
        {
            GameManager manager = Globals.gameManager;
            SavedGame saved = manager.SavedGame;
            // All six flags are cleared so the result shows only what this game unlocks.
            saved.AchievementRoyalcar = saved.AchievementBattlecar = saved.AchievementShoppingcar = false;
            saved.AchievementMirroredCup = saved.AchievementAllBlack = saved.AchievementGoldy = false;

            // A time attack game has one race and the other modes have seven, all marked
            // completed.
            GameDefinition definition = new GameDefinition { GameMode = mode, PlayerCount = 4, RaceCount = mode == GameMode.TimeAttack ? 1 : 7 };
            foreach (RaceDefinition race in definition.RaceDefinition)
                race.Completed = true;
            PlayerDefinition human = definition.PlayerDefinition[0];
            human.GoldCups = gold;
            human.SilverCups = silver;
            // The second player takes whatever is left of seven cups after the human's gold and
            // silver: 6 gold and 1 silver leave 0, and no cups leave 7.
            definition.PlayerDefinition[1].GoldCups = 7 - gold - silver;
            GameContext context = new GameContext(definition);
            // Achievements are worked out for the human with a race context built on the first
            // race.
            manager.UpdateAchievements(context, new RaceContext(context, definition.RaceDefinition[0]), human);

            var flags = new[] { Tuple.Create("Royalcar", saved.AchievementRoyalcar), Tuple.Create("Battlecar", saved.AchievementBattlecar),
                                Tuple.Create("Shoppingcar", saved.AchievementShoppingcar), Tuple.Create("MirroredCup", saved.AchievementMirroredCup),
                                Tuple.Create("AllBlack", saved.AchievementAllBlack), Tuple.Create("Goldy", saved.AchievementGoldy) };
            // Names come out in the fixed order of flags, which is the order the expected arrays
            // use.
            return flags.Where(flag => flag.Item2).Select(flag => flag.Item1).ToArray();
        }
    }

    /// <summary>
    /// The rules a race rests on: positions, cuts, leaving the track, wrong way, turbo and the
    /// end of the race.
    /// </summary>
    public class RaceRulesTests
    {
        /// <summary>
        /// Puts the car 0.5 m above the spline point, turned like that segment, or turned half a
        /// turn about Up when backwards is set.
        /// </summary>
        static void Place(HumanPlayer human, Spline spline, int point, bool backwards = false)
        {
            Quaternion rotation = spline.Segments[point].rotation;
            if (backwards)
                rotation = Quaternion.Multiply(rotation, Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.Pi));
            human.carObject.SetTransform(new Transform(spline.Points[point].coord + 0.5f * Vector3.Up, rotation));
        }

        [Fact]
        public void CuttingThroughTheInfieldOrLeavingTheTrackRespawnsTheCarOnThePath()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                HumanPlayer human = driver.StartSinglePlayerRace("Quick race");
                Spline spline = driver.Race.sceneContext.spline;
                // Twenty frames of plain driving stay in lap 0.
                for (int i = 0; i < 20; i++)
                    driver.DriveFrame(human);
                Assert.Equal(0, human.info.ActualLap);

                // A jump to the origin, 0.5 m up, takes the car off the path.
                human.carObject.SetTransform(new Transform(0.5f * Vector3.Up));
                driver.Tick();
                Assert.False(human.info.IsOnPath);
                // Coming back on at point 17 after that jump counts as a cut and starts a respawn.
                Place(human, spline, 17);
                driver.Tick(2);
                Assert.True(human.info.IsRespawning, "cut: segment " + human.info.NearestPointOnPathSegment + " lap " + human.info.ActualLap + " on path " + human.info.IsOnPath);
                driver.RunUntil(() => !human.info.IsRespawning, "the respawn");
                // The respawn puts the car back early on the path, before segment 10 and within 2
                // m of it.
                Assert.True(human.info.NearestPointOnPathSegment < 10, "back at " + human.info.NearestPointOnPathSegment);
                Assert.True(human.info.NearestPointOnPathDistance < 2, "off the path by " + human.info.NearestPointOnPathDistance);

                // X = 200 is beyond the track, and a respawn must start within 20 frames.
                human.carObject.SetTransform(new Transform(new Vector3(200, 0.5f, 0)));
                for (int i = 0; i < 20 && !human.info.IsRespawning; i++)
                    driver.Tick();
                Assert.True(human.info.IsRespawning, "left the track: " + human.carObject.modelInstance.aabb.Min + " " + human.carObject.Transform.Position);
                driver.RunUntil(() => !human.info.IsRespawning, "the respawn");
                Assert.True(human.info.NearestPointOnPathDistance < 2, "off the path by " + human.info.NearestPointOnPathDistance);
            }
        }

        [Fact]
        public void DrivingBackwardsIsWrongWayAndTurboRechargesFasterFurtherBack()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                HumanPlayer human = driver.StartSinglePlayerRace("Quick race");
                Spline spline = driver.Race.sceneContext.spline;
                // Facing back along the path at point 10, up to 15 frames of throttle must set the
                // wrong-way flag.
                Place(human, spline, 10, backwards: true);
                for (int i = 0; i < 15 && !human.info.IsWrongWay; i++)
                {
                    driver.Drive(PlayerIndex.One, 1, 0);
                    driver.Tick();
                }
                Assert.True(human.info.IsWrongWay);
                // Turned round at the same point, the car must clear the flag within 15 frames.
                Place(human, spline, 10);
                for (int i = 0; i < 15 && human.info.IsWrongWay; i++)
                    driver.DriveFrame(human);
                Assert.False(human.info.IsWrongWay);

                // From empty, with input released, ten frames must recharge the turbo to the base
                // rate plus rank times the rank multiplier, within 0.02. Ranks count from 0 at the
                // front, so a car further back gets more.
                human.info.AvailableTurbo = 0;
                driver.Release(PlayerIndex.One);
                driver.Tick(10);
                int rank = human.info.Rank;
                float rate = Globals.gameManager.kTurboRechargeRate + rank * Globals.gameManager.kTurboRechargeRankMultiplier;
                Assert.InRange(human.info.AvailableTurbo, rate - 0.02f, rate + 0.02f);
            }
        }

        [Fact]
        public void EachLapIsTimedFromTheEndOfThePreviousLap()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                HumanPlayer human = driver.StartSinglePlayerRace("Quick race");
                // Laps of 50, 40 and 20 seconds: the car crosses the line at each end time.
                foreach (float end in new[] { 50f, 90f, 110f })
                {
                    // Each pass sets the lap to two past the completed count, copies info into
                    // lastInfo and moves the clock to the crossing time before UpdateRacePosition
                    // runs.
                    human.info.ActualLap = human.info.CompletedLapsCounter + 2;
                    human.lastInfo = human.info;
                    human.info.time = end;
                    human.UpdateRacePosition();
                }
                // Crossings at 50, 90 and 110 s give laps of 50, 40 and 20 s, so the best lap is
                // the 20 s one.
                Assert.Equal(2, human.info.CompletedLapsCounter);
                Assert.Equal(20f, human.info.BestLapTime);
            }
        }

        [Fact]
        public void PlayersAreRankedByDistanceAndTheLastHumanIsHurriedWhenThreeCarsHaveFinished()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                HumanPlayer human = driver.StartSinglePlayerRace("Quick race");
                RaceContext race = driver.Race;
                // After 100 frames, sortedPlayers must be in order of distance along the spline,
                // compared as indices into players.
                driver.Tick(100);
                List<Player> byDistance = race.players.OrderByDescending(p => p.info.ActualAccumulatedSplinePosition).ToList();
                Assert.Equal(byDistance.Select(p => race.players.IndexOf(p)), byDistance.Select((p, i) => race.players.IndexOf(race.sortedPlayers[i])));
                // Ranks run from 0 to 3 in sortedPlayers order.
                Assert.Equal(Enumerable.Range(0, 4), race.sortedPlayers.Select(p => p.info.Rank));

                // The race moves to waiting on the last humans once three cars have finished; this
                // wait is given a larger limit of 120.
                driver.RunUntil(() => race.state == GameState.WaitingLastHumans, "three cars to finish", 120);
                Assert.Equal(3, race.finishedPlayers.Count);
                driver.WaitForText("Hurry Up!");
                driver.RunUntil(() => race.state == GameState.Finished, "the end of the race");
                // After the hurry-up, the race ends kFinishingDuration later, within 0.2, and the
                // human, still racing, has not finished.
                Assert.InRange(race.time - race.hurryUpTime, Globals.gameManager.kFinishingDuration, Globals.gameManager.kFinishingDuration + 0.2f);
                Assert.False(human.info.HasFinished);
            }
        }
    }
}
