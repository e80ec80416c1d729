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
        public void TournamentCupRetriedRaceCountsOnceAndAWinUnlocksTheMirroredCup()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                driver.Choose("Single Player");
                driver.Choose("RC Racing CUP");
                driver.PressOn("Car Selection", PlayerIndex.One, Buttons.A);
                HumanPlayer human = driver.StartRace();
                GameDefinition definition = driver.Race.GameContext.Definition;
                // The cup's races use the same scenes as the game's original scene definitions.
                // Ordering both lists by name makes the comparison ignore race order.
                Assert.Equal(Globals.gameManager.originalSceneDefinitions.OrderBy(s => s.Name),
                             definition.RaceDefinition.Select(r => r.SceneDefinition).OrderBy(s => s.Name));

                driver.FinishRace();
                driver.ToEndRaceMenu("Retry Race");
                driver.Choose("Retry Race");
                driver.PressOn("Yes", PlayerIndex.One, Buttons.A);
                // The retried race is awaited only until it plays again; no overview press is
                // made, unlike StartRace.
                driver.RunUntil(() => driver.Race != null && driver.Race.state == GameState.Playing, "the retried race");
                driver.FinishRace();
                // Two finishes of the first race yield one gold cup in total, so the retry
                // replaced the first result instead of adding to it.
                Assert.Equal(1, definition.PlayerDefinition.Sum(p => p.GoldCups));
                driver.ToEndRaceMenu("Continue Tournament");
                driver.Choose("Continue Tournament");

                // The six remaining races follow, so seven gold cups in all means one per track of
                // this 7-track cup.
                driver.PlayCupToThePodium();
                // One gold cup a race: the retried race was counted once.
                Assert.Equal(7, definition.PlayerDefinition.Sum(p => p.GoldCups));
                // A tournament ranking of 0 means first place, and only then should the unlock
                // screen have appeared.
                bool won = driver.Race.GameContext.GetTournamentRanking(human.Definition) == 0;
                Assert.Contains(driver.Seen, screen => screen.Contains("Track 7/7"));
                Assert.Equal(won, driver.Seen.Any(screen => screen.Contains("New Item Unlocked")));
                driver.PressOn("Podium", PlayerIndex.One, Buttons.A);
                // The podium text depends on the result: the first-place line for a win, the
                // general position line otherwise.
                driver.PressOn(won ? "YOU HAVE GOT THE FIRST POSITION" : "YOU HAVE GOT THE", PlayerIndex.One, Buttons.A);
                driver.WaitForText("Main Menu");

                SavedGame saved = Globals.gameManager.SavedGame;
                Assert.Equal("Player1", saved.tournamentSaveData.Single().GamerTag);
                Assert.Equal(won, saved.AchievementMirroredCup);
                // All Black is earned only when the human won all seven races.
                Assert.Equal(human.Definition.GoldCups == 7, saved.AchievementAllBlack);
                Assert.NotNull(driver.SaveFile);
                driver.Choose("Single Player");
                // Once the cup is won, the mirrored cup entry loses its (LOCKED) mark.
                driver.WaitForText(won ? "RC Mirrored CUP |" : "RC Mirrored CUP (LOCKED)");
            }
        }

        [Fact]
        public void MirroredCupIsLockedUntilTheFirstCupIsWonAndAWinUnlocksTheRoyalCar()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                driver.Choose("Single Player");
                driver.WaitForText("RC Mirrored CUP (LOCKED)");
                // Three presses down reach the locked mirrored cup. Selecting it must leave the
                // game on Mode selection rather than opening car selection.
                driver.Tick(12);
                for (int i = 0; i < 3; i++)
                    driver.Press(PlayerIndex.One, Buttons.DPadDown);
                driver.Press(PlayerIndex.One, Buttons.A);
                driver.Tick(12);
                Assert.Contains("Mode selection", driver.Screen);

                // The achievement is set directly in the save to unlock the cup without playing
                // the first one. Backing out with B rebuilds the menu with the unlock.
                Globals.gameManager.SavedGame.AchievementMirroredCup = true;
                driver.PressOn("Mode selection", PlayerIndex.One, Buttons.B);
                driver.Choose("Single Player");
                driver.Choose("RC Mirrored CUP");
                driver.PressOn("Car Selection", PlayerIndex.One, Buttons.A);
                driver.PlayCupToThePodium();
                // Every race of this cup loads a mirrored scene file.
                Assert.All(driver.Race.GameContext.Definition.RaceDefinition, race => Assert.Contains("_mirrored", race.SceneDefinition.Filename));
                SavedGame saved = Globals.gameManager.SavedGame;
                PlayerDefinition human = driver.Race.GameContext.Definition.PlayerDefinition[0];
                bool won = driver.Race.GameContext.GetTournamentRanking(human) == 0;
                Assert.Equal(won, saved.AchievementRoyalcar);
                Assert.Equal(human.GoldCups == 7, saved.AchievementGoldy);
                Assert.Single(saved.mirroredTournamentSaveData);
                // The Royal Car stays locked exactly when the mirrored cup was not won.
                Assert.Equal(!won, Globals.gameManager.IsLocked(Globals.gameManager.carDefinitions.First(car => car.ModelName == "Royal Car")));
            }
        }

        [Fact]
        public void TwoPlayersJoinRaceInSplitScreenAndTheBestHumanPlaceIsAnnounced()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                driver.Choose("Multi Player");
                driver.Choose("Quick race");
                // Pad Two joins first. Track Selection must not appear until both joined pads have
                // confirmed a car.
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
                // Humans are ordered by pad index, 0 then 1, even though pad Two joined first.
                Assert.Equal(new[] { 0, 1 }, race.humanPlayers.Select(h => h.Definition.PadIndex));

                // Pad Two pauses the race, and B on its pause menu resumes it.
                driver.Press(PlayerIndex.Two, Buttons.Start);
                driver.PressOn("Resume Race", PlayerIndex.Two, Buttons.B);
                driver.RunUntil(() => !race.IsPaused, "the race to resume");

                driver.FinishRace();
                // A computer player ahead of both humans: the best human is announced second.
                race.players.OfType<CpuPlayer>().First().Definition.GoldCups += 2;
                driver.ToEndRaceMenu("Go to results");
                driver.Choose("Go to results");
                driver.PressOn("Podium", PlayerIndex.One, Buttons.A);
                driver.PressOn("FINISHES IN POSITION 2", PlayerIndex.One, Buttons.A);
                // No screen ever announced a human winner.
                Assert.DoesNotContain(driver.Seen, screen => screen.Contains("WINS!"));
                driver.WaitForText("Main Menu");
            }
        }
    }
}
