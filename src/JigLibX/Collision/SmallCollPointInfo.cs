/*
 * Holds one contact point as two offsets, one from each body's old position, plus the depth at
 * detection time; detect functions fill these and pass them to the collision functor. Positive
 * depth means overlap, and the capsule and heightmap tests can also store negative values for
 * points within tolerance but not touching.
 */
using Microsoft.Xna.Framework;

namespace JigLibX.Collision
{
    /// <summary>
    /// Compact information about a single collision point.
    /// </summary>
    public struct SmallCollPointInfo
    {
        /// <summary>
        /// Initial penetration depth.
        /// </summary>
        public float InitialPenetration;

        /// <summary>
        /// Collision radial vector of the first body.
        /// </summary>
        public Vector3 R0;

        /// <summary>
        /// Collision radial vector of the second body.
        /// </summary>
        public Vector3 R1;

        /// <summary>
        /// Constructor that takes reference references for the collision radial vectors.
        /// </summary>
        /// <param name="R0">Collision radial vector.</param>
        /// <param name="R1">Collision radial vector.</param>
        /// <param name="initialPenetration">Initial penetration depth.</param>
        public SmallCollPointInfo(ref Vector3 R0, ref Vector3 R1, float initialPenetration)
        {
            // The ref overload spares copying both vectors as arguments; it stores exactly what
            // the value overload stores.
            this.R0 = R0;
            this.R1 = R1;
            InitialPenetration = initialPenetration;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="R0">Collision radial vector.</param>
        /// <param name="R1">Collision radial vector.</param>
        /// <param name="initialPenetration">Initial penetration depth.</param>
        public SmallCollPointInfo(Vector3 R0, Vector3 R1, float initialPenetration)
        {
            this.R0 = R0;
            this.R1 = R1;
            InitialPenetration = initialPenetration;
        }
    }
}
