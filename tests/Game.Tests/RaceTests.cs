using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Game.GameManagement;
using Xunit;

namespace Game.Tests
{
    public class RaceTests
    {
        [Fact]
        public void QuickRaceAgainstThreeCpuCars()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                driver.ToMainMenu();
                driver.Choose("Single Player");
                driver.Choose("Quick race");
                driver.WaitForText("Car Selection");
                driver.Tick(12);
                driver.Press(PlayerIndex.One, Buttons.A);
                driver.WaitForText("Track Selection");
                Console.Error.WriteLine("TEXT " + driver.Screen);
                driver.Tick(12);
                driver.Press(PlayerIndex.One, Buttons.A);
                for (int i = 0; i < 60; i++) { driver.Tick(); Console.Error.WriteLine("TEXT " + driver.Screen); }
                driver.Press(PlayerIndex.One, Buttons.A);
                driver.RunUntil(() => driver.Race != null && driver.Race.state == GameState.Playing, "race start");
                HumanPlayer human = driver.Race.humanPlayers[0];
                DateTime start = DateTime.Now;
                int ticks = 0;
                while (driver.Race != null && !human.info.HasFinished && ticks < 1500)
                {
                    driver.DriveFrame(human);
                    ticks++;
                    if (ticks % 50 == 0) Console.Error.WriteLine("TEXT " + driver.Screen + " pos " + human.carObject.Transform.Position);
                }
                Console.Error.WriteLine("TICKS " + ticks + " in " + (DateTime.Now - start));
                for (int i = 0; i < 100; i++) { driver.Tick(); if (i % 5 == 0) Console.Error.WriteLine("TEXT " + driver.Screen); }
            }
        }
    }
}
