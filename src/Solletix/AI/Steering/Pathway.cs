/*
 * Declares the abstract path followed by steering. Subclasses supply the geometry: the nearest
 * point with its tangent and signed outside distance, conversions between points and distances
 * along the path, a loop flag, and the length. The two concrete helpers answer inside and outside
 * queries by calling MapPointToPath and keeping only its signed outside value.
 */
namespace Solletix.AI.Steering
{
    using Microsoft.Xna.Framework;

    /**
     * Class that represents a path. Different types of pathways can be created by overriding
     * this class.
     */
    public abstract class Pathway
    {
        /**
         * Given an arbitrary 3d position, find the path point that is nearest to it.
         * In addition to returning that point as the function value, also return
         * the tangent to the path at that point and the outside distance, the distance 
         * from the point to the path, a positive value if outside, negative if inside.
         */
        public abstract Vector3 MapPointToPath(Vector3 point, out Vector3 tangent,
            out float outside);

        /**
         * Given a distance along the path, convert it to a point on the path.
         */
        public abstract Vector3 MapPathDistanceToPoint(float pathDistance);

        /**
         * Given a point in space, convert it to a distance along the path.
         */
        public abstract float MapPointToPathDistance(Vector3 point);

        /**
         * Does the path form a closed loop?
         */
        public abstract bool IsCyclic();

        /**
         * How long is the path?
         */
        public abstract float Length();

        /**
         * Returns true if a give 3d point is inside the path tube.
         */
        public bool IsInsidePath(Vector3 point)
        {
            float outside;
            Vector3 tangent;
            // The nearest point and tangent are discarded. A point exactly on the boundary
            // (outside equal to 0) counts as not inside.
            MapPointToPath(point, out tangent, out outside);
            return outside < 0;
        }

        /**
         * How much does a give 3d point stick outside of the path tube?
         */
        public float HowFarOutsidePath(Vector3 point)
        {
            float outside;
            Vector3 tangent;
            // Returned as is, so points inside the tube give a negative value rather than zero.
            MapPointToPath(point, out tangent, out outside);
            return outside;
        }
    }
}
