/*
 * Data classes for tracks and games. SceneDefinition holds per-track settings, with weather and
 * time-of-day switches read through two lookups that return false for any enum value they don't
 * list. GameDefinition holds the player and race arrays; setting PlayerCount or RaceCount replaces
 * an array with fresh entries numbered by slot, and the human and AI queries scan PlayerDefinition
 * in array order. Every GameDefinition property dereferences its array, so the counts must be set
 * before anything is read.
 */
using System;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Game.GameManagement;
using Microsoft.Xna.Framework;
using Game.SceneManagement;

namespace Game.GameManagement
{
    public class SceneDefinition
    {

        public string Name;

        public string Filename;
        public string MenuImageFilename;
        public float splineRespawnDistance;
        public float maxCutDistance;
        public bool disableSunShadow;
        public bool enableDebrisEmission;
        public string debrisParticleSystem;
        public string offPathDebris;
        public bool LockedInTrial;
        public bool Mirrored; // can this track be played in mirrored mode?
        public bool Reversed; // can this track be played in reverse mode?
        public bool enableSunnyWeather = true;
        public bool enableRainyWeather = true;
        public bool enableFoggyWeather = true;
        public bool enableCloudyWeather = true;
        public bool enableSnowyWeather = true;

        public bool enableSlowDownOutsideSpline = true;
        public float kOutsideSplineHandicapIntensity = 3.0f; // the bigger that number, the bigger the handicap

        public bool enableMorningTime = true;
        public bool enableAfternoonTime = true;
        public bool enableEveningTime = true;
        public bool enableNightTime = true;
        public float timeMultiplier = 10;

        /// <summary>
        /// A single lap unless the track sets more.
        /// </summary>
        public int maxLaps = 1;
        public string music = "";
        public string ambience = "";

        /// <summary>
        /// Each branch tests a distinct value, so their order doesn't matter; any value not listed,
        /// such as one cast from an unknown integer, reports unavailable.
        /// </summary>
        public bool IsWeatherAvailable(SceneWeather i_weather)
        {
            if (i_weather == SceneWeather.Sunny) return enableSunnyWeather;
            if (i_weather == SceneWeather.Snowy) return enableSnowyWeather;
            if (i_weather == SceneWeather.Rainy) return enableRainyWeather;
            if (i_weather == SceneWeather.Foggy) return enableFoggyWeather;
            if (i_weather == SceneWeather.Cloudy) return enableCloudyWeather;
            return false;
        }

        /// <summary>
        /// Same pattern as weather: an unlisted value reports unavailable.
        /// </summary>
        public bool IsTimeAvailable(SceneTime i_time)
        {
            if (i_time == SceneTime.Morning) return enableMorningTime;
            if (i_time == SceneTime.Afternoon) return enableAfternoonTime;
            if (i_time == SceneTime.Evening) return enableEveningTime;
            if (i_time == SceneTime.Night) return enableNightTime;
            return false;

        }
    }

    [Serializable]
    class PlayerSavedData
    {
        public void Load()
        {
        }

        public void Save()
        {
        }

    }

    public class GameDefinition
    {
        public GameMode GameMode;
        public int StartedRaces;
        public RaceDefinition[] RaceDefinition;
        public PlayerDefinition[] PlayerDefinition;

        /// <summary>
        /// First human in array order, or null when every player is an AI.
        /// </summary>
        public PlayerDefinition FirstHumanPlayer
        {
            get
            {
                for (int i = 0; i < PlayerDefinition.Length; i++)
                {
                    if (PlayerDefinition[i].IsHuman)
                    {
                        return PlayerDefinition[i];
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Together with AiPlayers this always sums to PlayerCount, since every entry is counted by
        /// exactly one of the two.
        /// </summary>
        public int HumanPlayers
        {
            get
            {
                int res = 0;
                for (int i = 0; i < PlayerDefinition.Length; i++)
                {
                    if (PlayerDefinition[i].IsHuman)
                    {
                        res++;
                    }
                }
                return res;
            }
        }
        public int AiPlayers
        {
            get
            {
                int res = 0;
                for (int i = 0; i < PlayerDefinition.Length; i++)
                {
                    if (!PlayerDefinition[i].IsHuman)
                    {
                        res++;
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// index counts humans only: with players [AI, human, human], index 1 returns the entry in
        /// slot 2; a negative or too large index returns null.
        /// </summary>
        public PlayerDefinition GetHumanPlayer(int index)
        {
            int res = 0;
            for (int i = 0; i < PlayerDefinition.Length; i++)
            {
                if (PlayerDefinition[i].IsHuman)
                {
                    if (res == index)
                    {
                        return PlayerDefinition[i];
                    }
                    res++;
                }
            }
            return null;
        }

        /// <summary>
        /// Mirrors GetHumanPlayer but counts only AI entries, so index 0 is the first AI in array
        /// order.
        /// </summary>
        public PlayerDefinition GetAiPlayer(int index)
        {
            int res = 0;
            for (int i = 0; i < PlayerDefinition.Length; i++)
            {
                if (!PlayerDefinition[i].IsHuman)
                {
                    if (res == index)
                    {
                        return PlayerDefinition[i];
                    }
                    res++;
                }
            }
            return null;
        }

        public int PlayerCount
        {
            get { return PlayerDefinition.Length; }
            set 
            { 
                // Discards every existing definition and whatever was set on it; a negative value
                // throws an OverflowException when the array is created.
                PlayerDefinition = new PlayerDefinition[value];
                for (int i = 0; i < PlayerDefinition.Length; i++)
                {
                    PlayerDefinition[i] = new PlayerDefinition(i);
                }
            
            }
        }

        public int RaceCount
        {
            get { return RaceDefinition.Length; }
            set
            {
                // Like PlayerCount, replaces all races, losing any completion state.
                RaceDefinition = new RaceDefinition[value];
                for (int i = 0; i < RaceDefinition.Length; i++)
                {
                    RaceDefinition[i] = new RaceDefinition(i);
                }
            }
        }


        public bool HasSomeProgress
        {
            get
            {
                // Null entries are skipped; they only occur if the array is assigned directly,
                // since RaceCount fills every slot.
                foreach (RaceDefinition race in RaceDefinition)
                {
                    if (race != null)
                        if (race.Completed)
                            return true;
                }
                return false;
            }
        }
    }
}
