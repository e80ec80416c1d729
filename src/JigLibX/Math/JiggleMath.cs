/*
 * Small numeric helpers shared by the geometry and collision code: three-way minimum and maximum,
 * a normalisation that leaves near-zero vectors untouched, and the few vector operations the
 * solver needs that XNA does not offer directly.
 */
using Microsoft.Xna.Framework;

namespace JigLibX.Math
{
    public static class JiggleMath
    {
        internal const float Epsilon = 1.0e-6f;

        public static float Min(float a, float b, float c)
        {
            return System.Math.Min(a, System.Math.Min(b, c));
        }

        public static float Max(float a, float b, float c)
        {
            return System.Math.Max(a, System.Math.Max(b, c));
        }

        /// <summary>
        /// Normalises the vector in place; a vector shorter than Epsilon is left as it is.
        /// </summary>
        public static void NormalizeSafe(ref Vector3 v)
        {
            float len = v.Length();
            if (len > Epsilon)
                v /= len;
        }

        /// <summary>
        /// Any unit vector perpendicular to v (v need not be normalised).
        /// </summary>
        internal static Vector3 Perpendicular(Vector3 v)
        {
            Vector3 p = System.Math.Abs(v.X) < 0.6f ? Vector3.Cross(v, Vector3.UnitX) : Vector3.Cross(v, Vector3.UnitY);
            NormalizeSafe(ref p);
            return p;
        }

        internal static float ToDegrees(float radians)
        {
            return radians * (180.0f / MathHelper.Pi);
        }
    }
}
