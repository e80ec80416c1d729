using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Game.Tests
{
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
        public void StartOnTitleLoadsDefaultsAndShowsMainMenu()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu(PlayerIndex.Two);
                Assert.Contains("Career trials", driver.Screen);
                Assert.Contains("Exit", driver.Screen);
                Assert.DoesNotContain("Buy the full game", driver.Screen);
                Assert.NotNull(Globals.storageManager.Device);
                Assert.Equal(PlayerIndex.Two, Globals.storageManager.ControllingPlayer);
                Assert.Equal(100, Globals.gameManager.SavedGame.SoundVolume);
            }
        }
    }
}
