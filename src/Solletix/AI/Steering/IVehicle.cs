/*
 * Describes a moving vehicle for steering behaviours, on top of the local-space frame it inherits.
 * It exposes mass, bounding radius, the force gathered for the current frame, read-only velocity
 * and acceleration, a settable speed, and settable force and speed limits. PredictFuturePosition
 * extrapolates the position from current motion over a given number of seconds.
 */
using Microsoft.Xna.Framework;

namespace Solletix.AI.Steering
{
    /// <summary>
    /// This interface define a moving vehicle.
    /// </summary>
    /// <remarks>
    /// Vehicle should inherit from an specific Local Space or inherit from an specific Local Space interface.
    /// It should also implement the interface IObstacle, if the user wants the vehicle to be inserted into
    /// CSophiaObstacleDatabase.
    /// </remarks>
    public interface IVehicle : ILocalSpace
    {
        /// <summary>
        /// Mass of vehicle
        /// </summary>
        float Mass
        {
            get;
            set;
        }

        /// <summary>
        /// Bounding sphere radius
        /// </summary>
        float Radius
        {
            get;
            set;
        }

        /// <summary>
        /// Total force to be applied in the vehicle in the current frame
        /// </summary>
        Vector3 TotalForce
        {
            get; set;
        }

        /// <summary>
        /// Velocity of this vehicle
        /// </summary>
        Vector3 Velocity
        {
            // Velocity has no setter while Speed does, so code that changes how fast a vehicle
            // moves goes through Speed.
            get;
        }

        /// <summary>
        /// Acceleration of this vehicle
        /// </summary>
        Vector3 Acceleration
        {
            get;
        }

        /// <summary>
        /// Absolute speed of vehicle.
        /// </summary>
        float Speed
        {
            get; set;
        }

        /// <summary>
        /// Predict future position of vehicle based on speed, without global acceleration.
        /// </summary>
        /// <param name="predictionTime">Number of seconds to predict.</param>
        /// <returns></returns>
        Vector3 PredictFuturePosition(float predictionTime);

        /// <summary>
        /// Maximum force suported in the vehicle's acceleration.
        /// </summary>
        float MaxForce
        {
            // MaxForce and MaxSpeed are only declared as limits here; the interface does not
            // enforce them.
            get; set;
        }

        /// <summary>
        /// Maximum speed allowed.
        /// </summary>
        float MaxSpeed
        {
            get; set;
        }
    }
}
