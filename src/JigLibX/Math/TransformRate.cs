/*
 * Linear and angular velocity of a body, consumed by Transform.ApplyTransformRate, which reads the
 * angular vector's direction as the rotation axis and its length as the rate in radians per unit
 * time.
 */
using System;

using Microsoft.Xna.Framework;

//
// TransformRate.

namespace JigLibX.Math
{
    public struct TransformRate
    {

        //
        // Fields

        public Vector3 Velocity;
        public Vector3 AngularVelocity;


        //
        // Constructors

        public TransformRate(Vector3 velocity, Vector3 angularVelocity)
        {
            this.Velocity = velocity;
            this.AngularVelocity = angularVelocity;
        }


        //
        // Zero

        public static TransformRate Zero
        {
            // Default struct, so both vectors are zero.
            get { return new TransformRate(); }
        }


        //
        // Add

        public static TransformRate Add(TransformRate rate1, TransformRate rate2)
        {
            TransformRate result;
            result = new TransformRate();
            Vector3.Add(ref rate1.Velocity, ref rate2.Velocity, out result.Velocity);
            Vector3.Add(ref rate1.AngularVelocity, ref rate2.AngularVelocity, out result.AngularVelocity);
            return result;
        }


        //
        // Add

        public static void Add(ref TransformRate rate1, ref TransformRate rate2, out TransformRate result)
        {
            // Adds component-wise and writes result field by field, which meets the out rule
            // without constructing result first.
            Vector3.Add(ref rate1.Velocity, ref rate2.Velocity, out result.Velocity);
            Vector3.Add(ref rate1.AngularVelocity, ref rate2.AngularVelocity, out result.AngularVelocity);
        }
    }
}
