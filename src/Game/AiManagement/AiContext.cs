/*
 * Collects AI paths, obstacles and characters in two stages. The Register methods only append to
 * pending lists, except that an obstacle registered again swaps its live shape in place.
 * Synchronize moves the pending items into the live lists and mirrors the steering-library
 * objects into internal_obstacles and internal_vehicles. Update does nothing.
 */
using System.Collections.Generic;
using Solletix.AI.Steering;
using Game.SceneManagement;
using Microsoft.Xna.Framework;

namespace Game.AiManagement
{
    public class AiContext
    {
        public bool Enabled;
        public List<AiPath> paths = new List<AiPath>();
        public List<AiObstacle> obstacles = new List<AiObstacle>();
        public List<Ai> ais = new List<Ai>();

        /// <summary>
        /// These lists run in step with obstacles and ais. Synchronize appends to both sides
        /// together.
        /// </summary>
        public List<IObstacle> internal_obstacles = new List<IObstacle>();
        public List<SimpleVehicle> internal_vehicles = new List<SimpleVehicle>();

        /// <summary>
        /// New items wait here until Synchronize, so the live lists change only at that point.
        /// </summary>
        public List<Ai> aisToAdd = new List<Ai>();
        public List<AiPath> pathsToAdd = new List<AiPath>();
        public List<AiObstacle> obstaclesToAdd = new List<AiObstacle>();

        public AiContext()
        {

        }

        /// <summary>
        /// Register a new waypoints list
        /// </summary>
        /// <param name="path"></param>
        public void RegisterPath(AiPath path)
        {
            pathsToAdd.Add(path);
        }
        /// <summary>
        /// Register a new AI character
        /// </summary>
        /// <param name="ai"></param>
        public void RegisterAi(Ai ai)
        {
            aisToAdd.Add(ai);
        }

        /// <summary>
        /// Register an obstacle
        /// </summary>
        /// <param name="obstacle"></param>
        /// <param name="handle"></param>
        public void RegisterObstacle(AiObstacle obstacle, IObstacle handle)
        {
            // A wrapper already in the live list has its steering shape replaced at its place.
            // A waiting one is queued once, and Synchronize reads its latest shape.
            int index = obstacles.IndexOf(obstacle);
            if (index >= 0)
                internal_obstacles[index] = handle;
            else if (!obstaclesToAdd.Contains(obstacle))
                obstaclesToAdd.Add(obstacle);
        }


        public void Update(float i_elapsedTime)
        {

        }
        /// <summary>
        /// Move all AI context added / removed items
        /// between the synchronized and unsynchronized
        /// lists,
        /// </summary>
        public void Synchronize()
        {
            foreach (var path in pathsToAdd)
            {
                paths.Add(path);
            }
            // Each pending list is cleared after its copy, so a second Synchronize adds nothing
            // twice.
            pathsToAdd.Clear();

            foreach (var ai in aisToAdd)
            {
                ais.Add(ai);
                internal_vehicles.Add(ai);
            }
            aisToAdd.Clear();

            foreach (var obstacle in obstaclesToAdd)
            {
                obstacles.Add(obstacle);
                // This takes the shape the wrapper holds at this moment, which is its most recent
                // Set*Shape result.
                internal_obstacles.Add(obstacle.obstacle);
            }
            obstaclesToAdd.Clear();
        }
    }
}
