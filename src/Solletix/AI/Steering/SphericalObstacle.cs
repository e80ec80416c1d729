/*
 * Models a sphere obstacle that vehicles query for an avoidance force. SteerToAvoid projects the
 * obstacle center onto the vehicle's forward line. When the sphere overlaps that line within a
 * speed-scaled look-ahead distance in front, it returns a sideways push away from the center.
 * SeenFrom is only stored here for callers to read and set.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Solletix.AI.Steering
{
    /// <summary>
    /// A spherical obstacle for avoiding
    /// </summary>
    public class SphericalObstacle : IObstacle
    {
        /// <summary>
        /// set by this.seenFrom
        /// </summary>
        private SeenFromState seenFrom;

        /// <summary>
        /// radius of the object
        /// </summary>
        public float Radius;

        /// <summary>
        /// center of the object in world space
        /// </summary>
        public Vector3 Center;

        /// <summary>
        /// Constructor sets the body
        /// </summary>
        /// <param name="r">The body radius</param>
        /// <param name="c">The body center</param>
        public SphericalObstacle(float r, Vector3 c)
        {
            // Radius and Center are public fields, so callers can move or resize the obstacle
            // after construction and the next SteerToAvoid call uses the new values.
            Radius = r;
            Center = c;
        }

        /// <summary>
        /// The side from which the obstacle was seen
        /// </summary>
        public SeenFromState SeenFrom
        {
            get { return seenFrom; }
            // Nothing in this class reads the stored side, so its meaning comes entirely from
            // callers.
            set { seenFrom = value; }
        }

        /// <summary>
        /// Returns a steering for avoiding a collision with this obstacle
        /// </summary>
        /// <param name="v">the querying vehicle</param>
        /// <param name="minTimeToCollision">minimum tolerated time to collision</param>
        /// <returns>a zero-vector if no collision will occur; an avoiding steering otherwise</returns>
        public Vector3 SteerToAvoid(IVehicle v, float minTimeToCollision)
        {
            // the distance the vehicle covers in minTimeToCollision
            float lookAheadDistance = minTimeToCollision * v.Speed;

            // radius that indicates danger
            float dangerRadius = lookAheadDistance + Radius;

            // steer away if vehicle will run into the dangerRadius
            float minDistance = Radius + v.Radius;

            // distance and position from vehicle to obstacle
            Vector3 diff = Center - v.Position;

            // the distance from v to the nearest point on its pathway
            float forwardDot = Vector3.Dot(diff, v.Forward);

            // the position of the nearest point on its pathway
            Vector3 inPath = v.Forward * forwardDot;

            // the vector from the nearest point on vehicle's pathway to the obstacle center
            // important for calculating the length of the pathway that lies inside an obstacle
            Vector3 pathToCenter = diff - inPath;

            // true if obstacle's body will enter the danger zone in front of the vehicle
            bool intersectsPath = pathToCenter.Length() < minDistance;
            // nearFuture holds when the center lies closer along the forward line than dangerRadius,
            // which is speed times minTimeToCollision plus Radius. For example, speed 10,
            // minTimeToCollision 2 and Radius 1 give 21, so an obstacle 10 ahead qualifies. The
            // projection through inPath assumes Forward has unit length.
            bool nearFuture = forwardDot < dangerRadius;
            // Obstacles beside or behind the vehicle give a forwardDot of zero or less and are
            // ignored.
            bool inFront = forwardDot > 0;

            // steer aside if the obstacle is in front and its path intersects the obstacle's body
            if (intersectsPath && nearFuture && inFront)
            {
                // pathToCenter points from the nearest path point to the center, so the push
                // is along Side away from it, and toward Side when the center lies on the path. With
                // Forward (0,0,1), Side (-1,0,0), diff (1,0,10) and Radius 1 plus vehicle radius 0.5,
                // the offset (1,0,0) has length 1, below 1.5, so (-1,0,0) is returned.
                float sideDot = Vector3.Dot(pathToCenter, v.Side);
                return v.Side * ((sideDot > 0) ? -1.0f : 1.0f);
            }

            // otherwise return zero-vector
            return Vector3.Zero;
        }
    }
}
