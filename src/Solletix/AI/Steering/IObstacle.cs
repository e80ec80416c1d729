/*
 * Describes obstacles for steering. SeenFromState says from which side of its surface an obstacle
 * counts, and IObstacle pairs that setting with SteerToAvoid. A vehicle calls SteerToAvoid with a
 * look-ahead time and gets back a lateral avoidance force, or zero when no collision is predicted.
 */
using Microsoft.Xna.Framework;
using Solletix.AI.Steering;

namespace Solletix.AI.Steering
{
    /// <summary>
    /// Is this object supposed to be seen 
    /// </summary>
    public enum SeenFromState
    {
        Outside,
        Inside,
        Both
    }

    /// <summary>
    /// This interface define obstacles that can be placed into a CSophiaObstacleDatabase, 
    /// to be later recovered by proximity queries.
    /// </summary>
    public interface IObstacle
    {
        /// <summary>
        /// Where this obstacle is visible from 
        /// </summary>
        SeenFromState SeenFrom
        {
            // Writable, so an obstacle's visible side can be changed after it has been created.
            get;
            set;
        }

        /// <summary>
        /// Compute a steering vector (perpendicular to the vehicle's current forward vector) 
        /// to project the vehicle away from any potential future intersection with the sphere 
        /// defined by this obstacle. 
        /// </summary>
        /// <param name="v">Vehicle to avoid the obstacle</param>
        /// <param name="minTimeToCollision">Vehicle path prediction time</param>
        /// <returns>Steering force to avoid obstacle or Vector3.Zero if no effect is perceived</returns>
        Vector3 SteerToAvoid(IVehicle v, float minTimeToCollision);
    }
}
