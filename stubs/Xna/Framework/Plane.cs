// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Plane: real math (Normal . p + D = 0).
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Plane : IEquatable<Plane>
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector3 normal, float d)
        {
            Normal = normal;
            D = d;
        }

        // Normal = normalized (b - a) x (c - a); the plane passes through a.
        public Plane(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            Normal = Vector3.Normalize(Vector3.Cross(point2 - point1, point3 - point1));
            D = -Vector3.Dot(Normal, point1);
        }

        public void Dot(ref Vector4 value, out float result)
        {
            result = Normal.X * value.X + Normal.Y * value.Y + Normal.Z * value.Z + D * value.W;
        }

        public float DotCoordinate(Vector3 value)
        {
            return Vector3.Dot(Normal, value) + D;
        }

        public float DotNormal(Vector3 value)
        {
            return Vector3.Dot(Normal, value);
        }

        /// <summary>
        /// Unlike XNA's Plane, this stub defines no == or != operator and has no Normalize or
        /// Intersects methods.
        /// </summary>
        public bool Equals(Plane other)
        {
            return Normal == other.Normal && D == other.D;
        }

        public override bool Equals(object obj)
        {
            return obj is Plane && Equals((Plane)obj);
        }

        public override int GetHashCode()
        {
            return Normal.GetHashCode() ^ D.GetHashCode();
        }

        public override string ToString()
        {
            return "{Normal:" + Normal + " D:" + D + "}";
        }
    }
}
