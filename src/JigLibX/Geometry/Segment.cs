/*
 * A finite line segment given by its start point and the vector from start to end. A fraction t
 * from 0 to 1 picks a point along it.
 */
using Microsoft.Xna.Framework;

namespace JigLibX.Geometry
{
    public struct Segment
    {
        public Vector3 Origin;
        public Vector3 Delta;

        public Segment(Vector3 origin, Vector3 delta)
        {
            this.Origin = origin;
            this.Delta = delta;
        }

        public Vector3 GetPoint(float t)
        {
            return Origin + t * Delta;
        }

        public Vector3 GetEnd()
        {
            return Origin + Delta;
        }
    }
}
