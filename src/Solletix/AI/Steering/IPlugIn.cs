/*
 * Contract for a pluggable game mode driven by a host loop. Open sets it up, Update advances its
 * entities by elapsed seconds, Redraw draws them using total and elapsed time, Reset restores the
 * starting state and Close ends the mode. Name, SelectionOrderSortKey and RequestInitialSelection
 * let a selection GUI list the modes, order them and pick the first one. HandleFunctionKeys and
 * PrintMiniHelpForFunctionKeys route function-key input and its help text, and Vehicles exposes
 * every vehicle the mode runs.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Solletix.AI.Steering
{
    /// <summary>
    /// This interface define behaviors that can be pluggled to a game engine, by calling the appropriate methods 
    /// to play a mode, update its state, redraw a scene and close the mode.
    /// </summary>
    public interface IPlugIn
    {
        /// <summary>
        /// Allocates variables or groups entities 
        /// </summary>
        void Open();

        /// <summary>
        /// Call this function to update the state of the game entities
        /// </summary>
        /// <param name="elapsedTime">Elapsed time since last update</param>
        void Update(float elapsedTime);

        /// <summary>
        /// Call this function to redraw the game entities
        /// </summary>
        /// <param name="currentTime">Total running time of the scene</param>
        /// <param name="elapsedTime">Elapsed time since last update</param>
        void Redraw(float currentTime, float elapsedTime);

        /// <summary>
        /// Closes the current game mode
        /// </summary>
        void Close();

        /// <summary>
        /// Reset the state of the current game mode
        /// </summary>
        void Reset();

        /// <summary>
        /// Name of this plugin
        /// </summary>
        string Name
        {
            get;
        }

        /// <summary>
        /// A sort key for ordering by "selection order" in the GUI.
        /// </summary>
        float SelectionOrderSortKey
        {
            get;
        }

        /// <summary>
        /// Is PlugIn the default (initial) selection?
        /// </summary>
        bool RequestInitialSelection
        {
            // More than one plugin may return true; the interface itself does not choose between
            // them.
            get;
        }

        /// <summary>
        /// Handles function keys
        /// This function is tipically called by the game loop.
        /// </summary>
        /// <param name="key">Function key</param>
        void HandleFunctionKeys(Keys key);

        /// <summary>
        /// Print mini help
        /// </summary>
        void PrintMiniHelpForFunctionKeys();

        /// <summary>
        /// A list of all vehicles in the current game mode
        /// </summary>
        List<IVehicle> Vehicles
        {
            get;
        }
    }
}
