/*
 * Rigid transform holding a position and a rotation stored twice, as a quaternion and as a matrix
 * rebuilt from it. ApplyTransformRate integrates a TransformRate over a time step and Multiply
 * composes two transforms; both refresh the matrix from the quaternion.
 */
using System;

using Microsoft.Xna.Framework;

//
// JigLibX.Math.Transform

namespace JigLibX.Math
{
    public struct Transform
    {

        //
        // Fields

        public Vector3 Position;
        public Quaternion Rotation;
        public Matrix Orientation;


        //
        // Identity

        static public Transform Identity
        {
            // Needed because default(Transform) has a zero quaternion and a zero matrix, neither
            // of which is a rotation.
            get { return new Transform(Vector3.Zero, Quaternion.Identity); }
        }


        //
        // Constructors

        public Transform(Vector3 position, Matrix orientation)
        {
            this.Position = position;
            // The matrix is converted to a quaternion and back, so Orientation matches Rotation
            // instead of holding the argument as given.
            this.Rotation = Quaternion.CreateFromRotationMatrix(orientation);
            this.Orientation = Matrix.CreateFromQuaternion(Rotation);
        }


        public Transform(Vector3 position, Quaternion rotation)
        {
            this.Position = position;
            this.Rotation = rotation;
            this.Orientation = Matrix.CreateFromQuaternion(Rotation);
        }


        //
        // Methods

        public void UpdateOrientationMatrix()
        {
            // Call this after changing Rotation directly, otherwise Orientation keeps the old
            // rotation.
            this.Orientation = Matrix.CreateFromQuaternion(this.Rotation);
        }


        //
        // ApplyTransformRate

        public void ApplyTransformRate(ref TransformRate rate, float dt)
        {
            Vector3 dLoc;
            Vector3.Multiply(ref rate.Velocity, dt, out dLoc);
            Vector3.Add(ref this.Position, ref dLoc, out this.Position);

            Vector3 angularVel = rate.AngularVelocity;

            float angVelNum = angularVel.Length();

            // Zero angular velocity skips the rotation and avoids dividing by a zero length. For
            // example, (0,0,2) with dt 0.5 gives axis (0,0,1) and an angle of 1 radian.
            if (angVelNum > 0.0f)
            {
                Vector3.Divide(ref angularVel, angVelNum, out angularVel);
                angVelNum *= dt;

                // The increment is multiplied on the left of the current rotation.
                this.Rotation = Quaternion.Multiply(Quaternion.CreateFromAxisAngle(angularVel, angVelNum), this.Rotation);
                this.UpdateOrientationMatrix();
            }
        }


        //
        // multiply operator

        public static Transform operator *(Transform lhs, Transform rhs)
        {
            Transform result;
            Multiply(ref lhs, ref rhs, out result);
            return result;
        }


        //
        // Multiply

        public static Transform Multiply(Transform lhs, Transform rhs)
        {
            Transform result;
            result = new Transform();
            Multiply(ref lhs, ref rhs, out result);
            return result;
        }


        //
        // Multiply

        public static void Multiply(ref Transform lhs, ref Transform rhs, out Transform result)
        {
            result = new Transform();
            Quaternion.Multiply(ref lhs.Rotation, ref rhs.Rotation, out result.Rotation);
            // rhs is taken in lhs's frame: its position is rotated by lhs and then offset by lhs's
            // position, so lhs at (1,0,0) with no rotation and rhs at (0,2,0) give (1,2,0).
            Vector3.Transform(ref rhs.Position, ref lhs.Rotation, out result.Position);
            Vector3.Add(ref lhs.Position, ref result.Position, out result.Position);
            result.UpdateOrientationMatrix();
        }
    }
}
