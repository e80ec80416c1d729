/*
 * Holds the settings of one race (scene, weather, time of day, lap count, and reversed and
 * completed flags), plus an index that is fixed at construction and exposed read-only.
 */
using System;

using Game.SceneManagement;

namespace Game.GameManagement
{
	public class RaceDefinition
    {
        private int Index;
        
        public SceneDefinition SceneDefinition;
        public SceneWeather Weather;
        public SceneTime Time;
        public bool Completed = false;
        public bool Reversed = false;
        public int MaxLaps;
        
        public RaceDefinition(int Index)
        {
            this.Index = Index;
        }
        
        public int RaceIndex
        {
            get { return Index; }
        }
	}
}
