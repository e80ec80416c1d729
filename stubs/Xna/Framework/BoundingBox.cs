// Stand-in for XNA 3.1 Microsoft.Xna.Framework.BoundingBox: real math (axis-aligned box Min..Max).
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct BoundingBox
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }

        public static BoundingBox CreateFromSphere(BoundingSphere sphere)
        {
            Vector3 r = new Vector3(sphere.Radius, sphere.Radius, sphere.Radius);
            return new BoundingBox(sphere.Center - r, sphere.Center + r);
        }

        public static BoundingBox CreateMerged(BoundingBox original, BoundingBox additional)
        {
            return new BoundingBox(Vector3.Min(original.Min, additional.Min), Vector3.Max(original.Max, additional.Max));
        }

        public ContainmentType Contains(BoundingBox box)
        {
            if (box.Max.X < Min.X || box.Min.X > Max.X
                || box.Max.Y < Min.Y || box.Min.Y > Max.Y
                || box.Max.Z < Min.Z || box.Min.Z > Max.Z)
            {
                return ContainmentType.Disjoint;
            }
            if (box.Min.X >= Min.X && box.Max.X <= Max.X
                && box.Min.Y >= Min.Y && box.Max.Y <= Max.Y
                && box.Min.Z >= Min.Z && box.Max.Z <= Max.Z)
            {
                return ContainmentType.Contains;
            }
            return ContainmentType.Intersects;
        }

        public bool Intersects(BoundingSphere sphere)
        {
            Vector3 closest = Vector3.Clamp(sphere.Center, Min, Max);
            return Vector3.DistanceSquared(closest, sphere.Center) <= sphere.Radius * sphere.Radius;
        }

        public override string ToString()
        {
            return "{Min:" + Min + " Max:" + Max + "}";
        }
    }
}
