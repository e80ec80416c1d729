// Stand-in for XNA 3.1 Microsoft.Xna.Framework.BoundingSphere: real math.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        public ContainmentType Contains(Vector3 point)
        {
            float d2 = Vector3.DistanceSquared(point, Center);
            float r2 = Radius * Radius;
            if (d2 < r2)
            {
                return ContainmentType.Contains;
            }
            // A point exactly on the surface gives Intersects here, where XNA gives Disjoint.
            return d2 == r2 ? ContainmentType.Intersects : ContainmentType.Disjoint;
        }

        public override string ToString()
        {
            return "{Center:" + Center + " Radius:" + Radius + "}";
        }
    }
}
