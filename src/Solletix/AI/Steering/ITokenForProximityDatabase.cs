using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Solletix.AI.Steering
{
    /// <summary>
    /// This interface define a token used inserted or retrieved from a proximity database ojbect.
    /// </summary>
    /// <typeparam name="ContentType">Type of content object</typeparam>
    public interface ITokenForProximityDatabase<ContentType> : IDisposable
    {
        /// <summary>
        /// Notify a proximity database that this token's object has moved.
        /// </summary>
        /// <param name="position">new position</param>
        void UpdateForNewPosition(Vector3 position);

        /// <summary>
        /// Find all the objects within radius of "center." 
        /// </summary>
        /// <param name="center">Center point.</param>
        /// <param name="radius">Radius to search within.</param>
        /// <param name="results">Results of the proximity to be added to this collection.</param>
        void FindNeighbors(Vector3 center, float radius, ref List<ContentType> results);
    }
}
