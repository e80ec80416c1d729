/*
 * One game being played, from the mode menu to the last race: it owns the GameDefinition the menus
 * fill in, completes what they leave open, and loads each race of it. LoadRace builds the race
 * context with its gameplay screen and brings them in through the loading screen, after the
 * track overview unless told to skip it. The tournament ranking orders the players by gold, then
 * silver, then bronze cups, then by the least total time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Game.SceneManagement;
using Game.Screens;

namespace Game.GameManagement
{
    public class GameContext : IDisposable
    {
        public GameDefinition Definition;

        /// <summary>
        /// The race loaded last, disposed with the game.
        /// </summary>
        RaceContext raceContext;

        public GameContext(GameDefinition i_definition)
        {
            Definition = i_definition;
        }

        /// <summary>
        /// True once every race of the game has been completed.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                foreach (RaceDefinition race in Definition.RaceDefinition)
                {
                    if (!race.Completed)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Fills what the menus left open: the cars of the CPU players, the scene of any race
        /// that has none, and the weather and time of day of any race where they are undefined.
        /// </summary>
        public void FinalizeDefinition()
        {
            GameManager manager = Globals.gameManager;

            List<CarDefinition> cars = manager.carDefinitions.FindAll(car => !manager.IsLocked(car));
            foreach (PlayerDefinition player in Definition.PlayerDefinition)
            {
                if (!player.IsHuman && player.CarDefinition == null)
                {
                    player.CarDefinition = cars[RandomGenerator.RandomInt(0, cars.Count - 1)];
                }
            }

            List<SceneDefinition> scenes = manager.sceneDefinitions.FindAll(scene => !manager.IsLocked(scene));
            foreach (RaceDefinition race in Definition.RaceDefinition)
            {
                if (race.SceneDefinition == null)
                {
                    race.SceneDefinition = scenes[RandomGenerator.RandomInt(0, scenes.Count - 1)];
                }

                if (race.Weather == SceneWeather.Undefined)
                {
                    race.Weather = DrawWeather(race.SceneDefinition);
                }

                if (race.Time == SceneTime.Undefined)
                {
                    List<SceneTime> times = new List<SceneTime>();
                    foreach (SceneTime time in new SceneTime[] { SceneTime.Morning, SceneTime.Afternoon, SceneTime.Evening, SceneTime.Night })
                    {
                        if (race.SceneDefinition.IsTimeAvailable(time))
                            times.Add(time);
                    }
                    race.Time = times.Count > 0 ? times[RandomGenerator.RandomInt(0, times.Count - 1)] : SceneTime.Afternoon;
                }
            }
        }

        /// <summary>
        /// Draws a weather the scene allows, each with its probability from the game manager.
        /// </summary>
        SceneWeather DrawWeather(SceneDefinition scene)
        {
            GameManager manager = Globals.gameManager;
            SceneWeather[] weathers = { SceneWeather.Sunny, SceneWeather.Cloudy, SceneWeather.Foggy, SceneWeather.Rainy, SceneWeather.Snowy };
            float[] probabilities = { manager.kSunnyProbability, manager.kCloudyProbability, manager.kFoggyProbability, manager.kRainyProbability, manager.kSnowyProbability };

            float total = 0;
            for (int i = 0; i < weathers.Length; i++)
            {
                if (!scene.IsWeatherAvailable(weathers[i]))
                    probabilities[i] = 0;
                total += probabilities[i];
            }

            float draw = RandomGenerator.RandomFloat() * total;
            for (int i = 0; i < weathers.Length; i++)
            {
                if (probabilities[i] > 0 && draw < probabilities[i])
                    return weathers[i];
                draw -= probabilities[i];
            }
            return SceneWeather.Sunny;
        }

        /// <summary>
        /// Loads the race at raceIndex: the track overview comes first unless skipOverview (a
        /// retry, a restart or the attract race), then the race itself.
        /// </summary>
        public void LoadRace(int raceIndex, PlayerIndex? controllingPlayer, bool skipOverview)
        {
            raceContext = new RaceContext(this, Definition.RaceDefinition[raceIndex]);
            GameplayScreen gameplayScreen = new GameplayScreen(raceContext, controllingPlayer);
            raceContext.GameplayScreen = gameplayScreen;

            if (skipOverview)
            {
                LoadingScreen.Load(true, controllingPlayer, null, gameplayScreen);
            }
            else
            {
                LoadingScreen.Load(true, controllingPlayer, null, gameplayScreen, new TrackOverviewScreen(raceContext, controllingPlayer));
            }
        }

        /// <summary>
        /// The players from the first to the last of the tournament.
        /// </summary>
        public void GetTournamentRanking(out PlayerDefinition[] ranking)
        {
            ranking = Definition.PlayerDefinition
                .OrderBy(player => player, Comparer<PlayerDefinition>.Create(PlayerDefinition.ComparePlayerByTournament))
                .ThenBy(player => player.TotalTime)
                .ToArray();
        }

        /// <summary>
        /// The player's place in the tournament, 0 for the winner.
        /// </summary>
        public int GetTournamentRanking(PlayerDefinition player)
        {
            PlayerDefinition[] ranking;
            GetTournamentRanking(out ranking);
            return Array.IndexOf(ranking, player);
        }

        public void Dispose()
        {
            if (raceContext != null)
            {
                raceContext.Dispose();
                raceContext = null;
            }
        }
    }
}
