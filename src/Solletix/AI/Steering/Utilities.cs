/*
 * Small scalar helpers for steering code. Square multiplies a value by itself, Interpolate blends
 * linearly from x0 to x1 by alpha, Clip limits a value to a range, and BlendIntoAccumulator moves
 * a smoothed vector toward a new value by a rate clipped to 0..1, which is how steering smooths a
 * quantity over several frames.
 */
using Microsoft.Xna.Framework;

namespace Solletix.AI.Steering
{
    /// <summary>
    /// Scalar utilities shared by the steering behaviours
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Returns x * x
        /// </summary>
        public static float Square(float x)
        {
            return x * x;
        }

        /// <summary>
        /// Linear interpolation: x0 at alpha 0, x1 at alpha 1; alpha is not clipped.
        /// </summary>
        public static float Interpolate(float alpha, float x0, float x1)
        {
            return x0 + ((x1 - x0) * alpha);
        }

        /// <summary>
        /// Constrains x to lie between min and max.
        /// </summary>
        public static float Clip(float x, float min, float max)
        {
            if (x < min)
                return min;
            if (x > max)
                return max;
            return x;
        }

        /// <summary>
        /// Moves the accumulator toward newValue by smoothRate (clipped to 0..1): 0 keeps the old
        /// value, 1 replaces it.
        /// </summary>
        /// <param name="smoothRate">Blend weight, usually elapsed time times a rate</param>
        /// <param name="newValue">Value to blend in</param>
        /// <param name="smoothedAccumulator">Smoothed value, updated in place</param>
        public static void BlendIntoAccumulator(float smoothRate, Vector3 newValue, ref Vector3 smoothedAccumulator)
        {
            smoothedAccumulator = Vector3.Lerp(smoothedAccumulator, newValue, Clip(smoothRate, 0, 1));
        }
    }
}
