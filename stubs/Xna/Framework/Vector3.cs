// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Vector3: real math (XNA conventions: right-handed, Forward = -Z).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Unlike XNA's Vector3, this stub lacks Reflect, Hermite, SmoothStep, Barycentric, Negate, and
    /// most ref/out overloads such as those of Dot, Cross and Lerp.
    /// </summary>
    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero
        {
            get { return new Vector3(0f, 0f, 0f); }
        }

        public static Vector3 One
        {
            get { return new Vector3(1f, 1f, 1f); }
        }

        public static Vector3 UnitX
        {
            get { return new Vector3(1f, 0f, 0f); }
        }

        public static Vector3 UnitY
        {
            get { return new Vector3(0f, 1f, 0f); }
        }

        public static Vector3 UnitZ
        {
            get { return new Vector3(0f, 0f, 1f); }
        }

        public static Vector3 Up
        {
            get { return new Vector3(0f, 1f, 0f); }
        }

        public static Vector3 Down
        {
            get { return new Vector3(0f, -1f, 0f); }
        }

        public static Vector3 Right
        {
            get { return new Vector3(1f, 0f, 0f); }
        }

        public static Vector3 Left
        {
            get { return new Vector3(-1f, 0f, 0f); }
        }

        public static Vector3 Forward
        {
            get { return new Vector3(0f, 0f, -1f); }
        }

        public static Vector3 Backward
        {
            get { return new Vector3(0f, 0f, 1f); }
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public float LengthSquared()
        {
            return X * X + Y * Y + Z * Z;
        }

        public void Normalize()
        {
            float inv = 1f / Length();
            X *= inv;
            Y *= inv;
            Z *= inv;
        }

        public static Vector3 Normalize(Vector3 value)
        {
            value.Normalize();
            return value;
        }

        public static float Dot(Vector3 vector1, Vector3 vector2)
        {
            return vector1.X * vector2.X + vector1.Y * vector2.Y + vector1.Z * vector2.Z;
        }

        public static Vector3 Cross(Vector3 vector1, Vector3 vector2)
        {
            return new Vector3(
                vector1.Y * vector2.Z - vector1.Z * vector2.Y,
                vector1.Z * vector2.X - vector1.X * vector2.Z,
                vector1.X * vector2.Y - vector1.Y * vector2.X);
        }

        public static float Distance(Vector3 value1, Vector3 value2)
        {
            return (value1 - value2).Length();
        }

        public static float DistanceSquared(Vector3 value1, Vector3 value2)
        {
            return (value1 - value2).LengthSquared();
        }

        public static Vector3 Lerp(Vector3 value1, Vector3 value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }

        public static Vector3 CatmullRom(Vector3 value1, Vector3 value2, Vector3 value3, Vector3 value4, float amount)
        {
            float t2 = amount * amount;
            float t3 = t2 * amount;
            return 0.5f * (2f * value2
                + (value3 - value1) * amount
                + (2f * value1 - 5f * value2 + 4f * value3 - value4) * t2
                + (3f * value2 - value1 - 3f * value3 + value4) * t3);
        }

        /// <summary>
        /// When a component of min exceeds max, this stub returns max's value, because Min is
        /// applied last; XNA tests max first and min last, so there min's value wins.
        /// </summary>
        public static Vector3 Clamp(Vector3 value1, Vector3 min, Vector3 max)
        {
            return Min(Max(value1, min), max);
        }

        public static Vector3 Max(Vector3 value1, Vector3 value2)
        {
            return new Vector3(Math.Max(value1.X, value2.X), Math.Max(value1.Y, value2.Y), Math.Max(value1.Z, value2.Z));
        }

        public static void Max(ref Vector3 value1, ref Vector3 value2, out Vector3 result)
        {
            result = Max(value1, value2);
        }

        public static Vector3 Min(Vector3 value1, Vector3 value2)
        {
            return new Vector3(Math.Min(value1.X, value2.X), Math.Min(value1.Y, value2.Y), Math.Min(value1.Z, value2.Z));
        }

        public static void Min(ref Vector3 value1, ref Vector3 value2, out Vector3 result)
        {
            result = Min(value1, value2);
        }

        public static void Add(ref Vector3 value1, ref Vector3 value2, out Vector3 result)
        {
            result = new Vector3(value1.X + value2.X, value1.Y + value2.Y, value1.Z + value2.Z);
        }

        public static void Subtract(ref Vector3 value1, ref Vector3 value2, out Vector3 result)
        {
            result = new Vector3(value1.X - value2.X, value1.Y - value2.Y, value1.Z - value2.Z);
        }

        public static void Multiply(ref Vector3 value1, float scaleFactor, out Vector3 result)
        {
            result = new Vector3(value1.X * scaleFactor, value1.Y * scaleFactor, value1.Z * scaleFactor);
        }

        public static void Divide(ref Vector3 value1, float value2, out Vector3 result)
        {
            float inv = 1f / value2;
            result = new Vector3(value1.X * inv, value1.Y * inv, value1.Z * inv);
        }

        // Row vector times matrix: (x, y, z, 1) * m.
        public static Vector3 Transform(Vector3 position, Matrix matrix)
        {
            Vector3 result;
            Transform(ref position, ref matrix, out result);
            return result;
        }

        public static void Transform(ref Vector3 position, ref Matrix matrix, out Vector3 result)
        {
            float x = position.X * matrix.M11 + position.Y * matrix.M21 + position.Z * matrix.M31 + matrix.M41;
            float y = position.X * matrix.M12 + position.Y * matrix.M22 + position.Z * matrix.M32 + matrix.M42;
            float z = position.X * matrix.M13 + position.Y * matrix.M23 + position.Z * matrix.M33 + matrix.M43;
            result = new Vector3(x, y, z);
        }

        // Rotation of the vector by the quaternion (q v q*).
        public static Vector3 Transform(Vector3 value, Quaternion rotation)
        {
            Vector3 result;
            Transform(ref value, ref rotation, out result);
            return result;
        }

        public static void Transform(ref Vector3 value, ref Quaternion rotation, out Vector3 result)
        {
            Vector3 u = new Vector3(rotation.X, rotation.Y, rotation.Z);
            Vector3 t = 2f * Cross(u, value);
            result = value + rotation.W * t + Cross(u, t);
        }

        // Direction times the matrix's 3x3 part (no translation).
        public static Vector3 TransformNormal(Vector3 normal, Matrix matrix)
        {
            return new Vector3(
                normal.X * matrix.M11 + normal.Y * matrix.M21 + normal.Z * matrix.M31,
                normal.X * matrix.M12 + normal.Y * matrix.M22 + normal.Z * matrix.M32,
                normal.X * matrix.M13 + normal.Y * matrix.M23 + normal.Z * matrix.M33);
        }

        public static Vector3 operator +(Vector3 value1, Vector3 value2)
        {
            return new Vector3(value1.X + value2.X, value1.Y + value2.Y, value1.Z + value2.Z);
        }

        public static Vector3 operator -(Vector3 value1, Vector3 value2)
        {
            return new Vector3(value1.X - value2.X, value1.Y - value2.Y, value1.Z - value2.Z);
        }

        public static Vector3 operator -(Vector3 value)
        {
            return new Vector3(-value.X, -value.Y, -value.Z);
        }

        public static Vector3 operator *(Vector3 value1, Vector3 value2)
        {
            return new Vector3(value1.X * value2.X, value1.Y * value2.Y, value1.Z * value2.Z);
        }

        public static Vector3 operator *(Vector3 value, float scaleFactor)
        {
            return new Vector3(value.X * scaleFactor, value.Y * scaleFactor, value.Z * scaleFactor);
        }

        public static Vector3 operator *(float scaleFactor, Vector3 value)
        {
            return new Vector3(value.X * scaleFactor, value.Y * scaleFactor, value.Z * scaleFactor);
        }

        public static Vector3 operator /(Vector3 value, float divider)
        {
            float inv = 1f / divider;
            return new Vector3(value.X * inv, value.Y * inv, value.Z * inv);
        }

        public static bool operator ==(Vector3 value1, Vector3 value2)
        {
            return value1.X == value2.X && value1.Y == value2.Y && value1.Z == value2.Z;
        }

        public static bool operator !=(Vector3 value1, Vector3 value2)
        {
            return !(value1 == value2);
        }

        public bool Equals(Vector3 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3 && this == (Vector3)obj;
        }

        /// <summary>
        /// XNA sums the three component hashes; this stub mixes them with multipliers, so hash
        /// values differ from XNA's, though equal vectors still hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        }

        public override string ToString()
        {
            return "{X:" + X + " Y:" + Y + " Z:" + Z + "}";
        }
    }
}
