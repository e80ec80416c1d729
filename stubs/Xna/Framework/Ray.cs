// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Ray: real math.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Ray
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }

        // Distance t along Direction (in units of Direction's length) where the ray meets the plane;
        // null when the ray is parallel to the plane or the plane is behind the ray's start.
        public float? Intersects(Plane plane)
        {
            float den = Vector3.Dot(Direction, plane.Normal);
            if (Math.Abs(den) < 1e-5f)
            {
                return null;
            }
            float t = (-plane.D - Vector3.Dot(plane.Normal, Position)) / den;
            if (t < 0f)
            {
                if (t < -1e-5f)
                {
                    return null;
                }
                t = 0f;
            }
            return t;
        }

        // Distance t along Direction where the ray enters the box (0 when it starts inside); null on a miss.
        public float? Intersects(BoundingBox box)
        {
            float tMin = 0f;
            float tMax = float.MaxValue;
            float[] origin = { Position.X, Position.Y, Position.Z };
            float[] direction = { Direction.X, Direction.Y, Direction.Z };
            float[] min = { box.Min.X, box.Min.Y, box.Min.Z };
            float[] max = { box.Max.X, box.Max.Y, box.Max.Z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(direction[i]) < 1e-6f)
                {
                    if (origin[i] < min[i] || origin[i] > max[i])
                    {
                        return null;
                    }
                    continue;
                }
                float inv = 1f / direction[i];
                float t1 = (min[i] - origin[i]) * inv;
                float t2 = (max[i] - origin[i]) * inv;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return null;
                }
            }
            return tMin;
        }

        public override string ToString()
        {
            return "{Position:" + Position + " Direction:" + Direction + "}";
        }
    }
}
