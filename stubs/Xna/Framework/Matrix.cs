// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Matrix: real math (row vectors, v * M; Right = row 1,
// Up = row 2, Backward = row 3, Forward = -row 3, Translation = row 4). System.Numerics.Matrix4x4 has
// the same layout and conventions and does the heavier work.
using System;
using SN = System.Numerics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Only part of XNA's Matrix is here: static Multiply, Decompose, Lerp, CreateFromYawPitchRoll
    /// and the + and - operators, for example, are absent, so code using them will not build
    /// against this stub.
    /// </summary>
    [Serializable]
    public struct Matrix : IEquatable<Matrix>
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public Matrix(
            float m11, float m12, float m13, float m14,
            float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34,
            float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        internal Matrix(SN.Matrix4x4 m)
            : this(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                   m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44)
        {
        }

        internal SN.Matrix4x4 ToNumerics()
        {
            return new SN.Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24,
                                    M31, M32, M33, M34, M41, M42, M43, M44);
        }

        private static SN.Vector3 N(Vector3 v)
        {
            return new SN.Vector3(v.X, v.Y, v.Z);
        }

        public static Matrix Identity
        {
            get { return new Matrix(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f); }
        }

        /// <summary>
        /// XNA's Matrix also has Left and Down properties (the negated Right and Up rows); this
        /// stub has neither.
        /// </summary>
        public Vector3 Right
        {
            get { return new Vector3(M11, M12, M13); }
            set { M11 = value.X; M12 = value.Y; M13 = value.Z; }
        }

        public Vector3 Up
        {
            get { return new Vector3(M21, M22, M23); }
            set { M21 = value.X; M22 = value.Y; M23 = value.Z; }
        }

        public Vector3 Backward
        {
            get { return new Vector3(M31, M32, M33); }
            set { M31 = value.X; M32 = value.Y; M33 = value.Z; }
        }

        public Vector3 Forward
        {
            get { return new Vector3(-M31, -M32, -M33); }
            set { M31 = -value.X; M32 = -value.Y; M33 = -value.Z; }
        }

        public Vector3 Translation
        {
            get { return new Vector3(M41, M42, M43); }
            set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            return CreateTranslation(position.X, position.Y, position.Z);
        }

        public static Matrix CreateTranslation(float xPosition, float yPosition, float zPosition)
        {
            Matrix m = Identity;
            m.M41 = xPosition;
            m.M42 = yPosition;
            m.M43 = zPosition;
            return m;
        }

        public static Matrix CreateScale(float scale)
        {
            return CreateScale(scale, scale, scale);
        }

        public static Matrix CreateScale(float xScale, float yScale, float zScale)
        {
            Matrix m = Identity;
            m.M11 = xScale;
            m.M22 = yScale;
            m.M33 = zScale;
            return m;
        }

        public static Matrix CreateRotationX(float radians)
        {
            return new Matrix(SN.Matrix4x4.CreateRotationX(radians));
        }

        public static Matrix CreateRotationY(float radians)
        {
            return new Matrix(SN.Matrix4x4.CreateRotationY(radians));
        }

        public static Matrix CreateRotationZ(float radians)
        {
            return new Matrix(SN.Matrix4x4.CreateRotationZ(radians));
        }

        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
        {
            return new Matrix(SN.Matrix4x4.CreateFromAxisAngle(N(axis), angle));
        }

        public static Matrix CreateFromQuaternion(Quaternion quaternion)
        {
            return new Matrix(SN.Matrix4x4.CreateFromQuaternion(quaternion.ToNumerics()));
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return new Matrix(SN.Matrix4x4.CreateLookAt(N(cameraPosition), N(cameraTarget), N(cameraUpVector)));
        }

        public static Matrix CreateWorld(Vector3 position, Vector3 forward, Vector3 up)
        {
            return new Matrix(SN.Matrix4x4.CreateWorld(N(position), N(forward), N(up)));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return new Matrix(SN.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }

        public static Matrix CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane)
        {
            return new Matrix(SN.Matrix4x4.CreateOrthographic(width, height, zNearPlane, zFarPlane));
        }

        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
        {
            return new Matrix(SN.Matrix4x4.CreateOrthographicOffCenter(left, right, bottom, top, zNearPlane, zFarPlane));
        }

        public static Matrix Invert(Matrix matrix)
        {
            SN.Matrix4x4 result;
            SN.Matrix4x4.Invert(matrix.ToNumerics(), out result);
            return new Matrix(result);
        }

        public static Matrix Transpose(Matrix matrix)
        {
            return new Matrix(
                matrix.M11, matrix.M21, matrix.M31, matrix.M41,
                matrix.M12, matrix.M22, matrix.M32, matrix.M42,
                matrix.M13, matrix.M23, matrix.M33, matrix.M43,
                matrix.M14, matrix.M24, matrix.M34, matrix.M44);
        }

        public static Matrix operator *(Matrix matrix1, Matrix matrix2)
        {
            return new Matrix(SN.Matrix4x4.Multiply(matrix1.ToNumerics(), matrix2.ToNumerics()));
        }

        /// <summary>
        /// No == or != operator is defined, though XNA's Matrix has both; here matrices compare
        /// only through Equals.
        /// </summary>
        public bool Equals(Matrix other)
        {
            return ToNumerics().Equals(other.ToNumerics());
        }

        public override bool Equals(object obj)
        {
            return obj is Matrix && Equals((Matrix)obj);
        }

        public override int GetHashCode()
        {
            return ToNumerics().GetHashCode();
        }

        public override string ToString()
        {
            return "{ {M11:" + M11 + " M12:" + M12 + " M13:" + M13 + " M14:" + M14 + "} "
                + "{M21:" + M21 + " M22:" + M22 + " M23:" + M23 + " M24:" + M24 + "} "
                + "{M31:" + M31 + " M32:" + M32 + " M33:" + M33 + " M34:" + M34 + "} "
                + "{M41:" + M41 + " M42:" + M42 + " M43:" + M43 + " M44:" + M44 + "} }";
        }
    }
}
