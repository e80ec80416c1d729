using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Game.GameManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The cups, the podium, the unlocks and split-screen multiplayer.
    /// </summary>
    public class CupTests
    {
        [Fact]
        public void TournamentCupRetriedRaceCountsOnceAndTheWinUnlocksTheMirroredCup()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                driver.Choose("Single Player");
                driver.Choose("RC Racing CUP");
                driver.PressOn("Car Selection", PlayerIndex.One, Buttons.A);
                HumanPlayer human = driver.StartRace();
                GameDefinition definition = driver.Race.GameContext.Definition;
                Assert.Equal(Globals.gameManager.originalSceneDefinitions.OrderBy(s => s.Name),
                             definition.RaceDefinition.Select(r => r.SceneDefinition).OrderBy(s => s.Name));

                driver.FinishRace();
                driver.ToEndRaceMenu("Retry Race");
                driver.Choose("Retry Race");
                driver.PressOn("Yes", PlayerIndex.One, Buttons.A);
                driver.RunUntil(() => driver.Race != null && driver.Race.state == GameState.Playing, "the retried race");
                driver.FinishRace();
                Assert.Equal(1, definition.PlayerDefinition.Sum(p => p.GoldCups));
                driver.ToEndRaceMenu("Continue Tournament");
                driver.Choose("Continue Tournament");

                driver.PlayCupToThePodium();
                Assert.Equal(7, human.Definition.GoldCups);
                Assert.Contains(driver.Seen, screen => screen.Contains("Track 7/7"));
                Assert.Contains(driver.Seen, screen => screen.Contains("MIRRORED CUP | ALL BLACK"));
                driver.PressOn("Podium", PlayerIndex.One, Buttons.A);
                driver.PressOn("YOU HAVE GOT THE FIRST POSITION", PlayerIndex.One, Buttons.A);
                driver.WaitForText("Main Menu");

                SavedGame saved = Globals.gameManager.SavedGame;
                Assert.Equal("Player1", saved.tournamentSaveData.Single().GamerTag);
                Assert.True(saved.AchievementMirroredCup && saved.AchievementAllBlack);
                Assert.NotNull(driver.SaveFile);
                driver.Choose("Single Player");
                driver.WaitForText("RC Mirrored CUP |");
            }
        }

        [Fact]
        public void MirroredCupIsLockedUntilTheFirstCupIsWonAndItsWinUnlocksTheRoyalCar()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                driver.Choose("Single Player");
                driver.WaitForText("RC Mirrored CUP (LOCKED)");
                driver.Tick(12);
                for (int i = 0; i < 3; i++)
                    driver.Press(PlayerIndex.One, Buttons.DPadDown);
                driver.Press(PlayerIndex.One, Buttons.A);
                driver.Tick(12);
                Assert.Contains("Mode selection", driver.Screen);

                Globals.gameManager.SavedGame.AchievementMirroredCup = true;
                driver.PressOn("Mode selection", PlayerIndex.One, Buttons.B);
                driver.Choose("Single Player");
                driver.Choose("RC Mirrored CUP");
                driver.PressOn("Car Selection", PlayerIndex.One, Buttons.A);
                driver.PlayCupToThePodium();
                Assert.All(driver.Race.GameContext.Definition.RaceDefinition, race => Assert.Contains("_mirrored", race.SceneDefinition.Filename));
                SavedGame saved = Globals.gameManager.SavedGame;
                Assert.True(saved.AchievementRoyalcar && saved.AchievementGoldy);
                Assert.Single(saved.mirroredTournamentSaveData);
                Assert.False(Globals.gameManager.IsLocked(Globals.gameManager.carDefinitions.First(car => car.ModelName == "Royal Car")));
            }
        }

        [Fact]
        public void TwoPlayersJoinRaceInSplitScreenAndTheWinnerIsAnnounced()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                driver.Choose("Multi Player");
                driver.Choose("Quick race");
                driver.PressOn("Car Selection", PlayerIndex.Two, Buttons.A);
                driver.Tick(5);
                driver.Press(PlayerIndex.One, Buttons.A);
                driver.Tick(15);
                Assert.DoesNotContain("Track Selection", driver.Screen);
                driver.Press(PlayerIndex.Two, Buttons.A);
                driver.PressOn("Track Selection", PlayerIndex.One, Buttons.A);
                driver.StartRace();

                RaceContext race = driver.Race;
                Assert.Equal(2, race.humanPlayers.Count);
                Assert.Equal(4, race.players.Count);
                Assert.Equal(2, race.playerViews.Count);
                Assert.Equal(new[] { 0, 1 }, race.humanPlayers.Select(h => h.Definition.PadIndex));

                driver.Press(PlayerIndex.Two, Buttons.Start);
                driver.PressOn("Resume Race", PlayerIndex.Two, Buttons.B);
                driver.RunUntil(() => !race.IsPaused, "the race to resume");

                driver.FinishRace();
                driver.ToEndRaceMenu("Go to results");
                driver.Choose("Go to results");
                driver.PressOn("Podium", PlayerIndex.One, Buttons.A);
                driver.PressOn("WINS!", PlayerIndex.One, Buttons.A);
                driver.WaitForText("Main Menu");
            }
        }
    }
}
