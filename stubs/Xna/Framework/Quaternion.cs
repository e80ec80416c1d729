// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Quaternion: real math, handed on to System.Numerics.Quaternion
// (same conventions).
using System;
using SN = System.Numerics;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public Quaternion(Vector3 vectorPart, float scalarPart)
        {
            X = vectorPart.X;
            Y = vectorPart.Y;
            Z = vectorPart.Z;
            W = scalarPart;
        }

        internal Quaternion(SN.Quaternion q)
        {
            X = q.X;
            Y = q.Y;
            Z = q.Z;
            W = q.W;
        }

        internal SN.Quaternion ToNumerics()
        {
            return new SN.Quaternion(X, Y, Z, W);
        }

        public static Quaternion Identity
        {
            get { return new Quaternion(0f, 0f, 0f, 1f); }
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
        }

        public void Normalize()
        {
            float inv = 1f / Length();
            X *= inv;
            Y *= inv;
            Z *= inv;
            W *= inv;
        }

        public static Quaternion Conjugate(Quaternion value)
        {
            return new Quaternion(-value.X, -value.Y, -value.Z, value.W);
        }

        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            return new Quaternion(SN.Quaternion.CreateFromAxisAngle(new SN.Vector3(axis.X, axis.Y, axis.Z), angle));
        }

        public static Quaternion CreateFromRotationMatrix(Matrix matrix)
        {
            return new Quaternion(SN.Quaternion.CreateFromRotationMatrix(matrix.ToNumerics()));
        }

        public static Quaternion Multiply(Quaternion quaternion1, Quaternion quaternion2)
        {
            return new Quaternion(SN.Quaternion.Multiply(quaternion1.ToNumerics(), quaternion2.ToNumerics()));
        }

        public static void Multiply(ref Quaternion quaternion1, ref Quaternion quaternion2, out Quaternion result)
        {
            result = Multiply(quaternion1, quaternion2);
        }

        public static Quaternion Slerp(Quaternion quaternion1, Quaternion quaternion2, float amount)
        {
            return new Quaternion(SN.Quaternion.Slerp(quaternion1.ToNumerics(), quaternion2.ToNumerics(), amount));
        }

        /// <summary>
        /// XNA's Quaternion also has the +, * and unary - operators and Add, Dot, Inverse, Lerp and
        /// CreateFromYawPitchRoll; of these operators this stub keeps only binary subtraction, so
        /// products must go through Multiply.
        /// </summary>
        public static Quaternion operator -(Quaternion quaternion1, Quaternion quaternion2)
        {
            return new Quaternion(quaternion1.X - quaternion2.X, quaternion1.Y - quaternion2.Y,
                                  quaternion1.Z - quaternion2.Z, quaternion1.W - quaternion2.W);
        }

        public static bool operator ==(Quaternion quaternion1, Quaternion quaternion2)
        {
            return quaternion1.X == quaternion2.X && quaternion1.Y == quaternion2.Y
                && quaternion1.Z == quaternion2.Z && quaternion1.W == quaternion2.W;
        }

        public static bool operator !=(Quaternion quaternion1, Quaternion quaternion2)
        {
            return !(quaternion1 == quaternion2);
        }

        public bool Equals(Quaternion other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Quaternion && this == (Quaternion)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919) ^ (W.GetHashCode() * 104729);
        }

        public override string ToString()
        {
            return "{X:" + X + " Y:" + Y + " Z:" + Z + " W:" + W + "}";
        }
    }
}
