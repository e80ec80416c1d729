/*
 * Vector helpers for steering code. ParallelComponent keeps the part of a vector that lies along
 * a unit basis, TruncateLength shortens a vector to a maximum length without changing its
 * direction, and RotateAboutGlobalY turns a vector about the world Y axis by an angle in radians,
 * with the same sense as Matrix.CreateRotationY.
 */
using System;
using Microsoft.Xna.Framework;

namespace Solletix.AI.Steering
{
    /// <summary>
    /// Vector3 utilities used by the steering behaviours
    /// </summary>
    public static class Vector3Helpers
    {
        /// <summary>
        /// Returns the component of source parallel to unitBasis, which must have unit length.
        /// </summary>
        public static Vector3 ParallelComponent(Vector3 source, Vector3 unitBasis)
        {
            float projection = Vector3.Dot(source, unitBasis);
            return unitBasis * projection;
        }

        /// <summary>
        /// Returns source unchanged if it is no longer than maxLength, otherwise a vector in the
        /// same direction with length maxLength.
        /// </summary>
        public static Vector3 TruncateLength(Vector3 source, float maxLength)
        {
            float length = source.Length();
            if (length > maxLength)
            {
                return source * (maxLength / length);
            }
            return source;
        }

        /// <summary>
        /// Rotates source about the global Y axis by angle radians. A positive angle turns +X
        /// toward -Z, so a vehicle facing -Z turns toward +X (its right) with a negative angle.
        /// </summary>
        public static Vector3 RotateAboutGlobalY(Vector3 source, float angle)
        {
            float s = (float)Math.Sin(angle);
            float c = (float)Math.Cos(angle);
            return new Vector3((source.X * c) + (source.Z * s), source.Y, (source.Z * c) - (source.X * s));
        }
    }
}
