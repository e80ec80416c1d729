/*
 * Describes a local coordinate frame in world space: an origin (Position) and three unit axes,
 * Forward, Side and Up. Side is the right-hand side of Forward. Vehicles expose their frame
 * through it, so obstacles and neighbours can measure offsets along those axes.
 */
using Microsoft.Xna.Framework;

namespace Solletix.AI.Steering
{
    /// <summary>
    /// This interface define a local space: a position and an orthonormal basis.
    /// </summary>
    public interface ILocalSpace
    {
        /// <summary>
        /// Origin of the local space in world coordinates
        /// </summary>
        Vector3 Position
        {
            get;
            set;
        }

        /// <summary>
        /// Unit forward axis
        /// </summary>
        Vector3 Forward
        {
            get;
            set;
        }

        /// <summary>
        /// Unit side axis, pointing to the right of Forward
        /// </summary>
        Vector3 Side
        {
            get;
            set;
        }

        /// <summary>
        /// Unit up axis
        /// </summary>
        Vector3 Up
        {
            get;
            set;
        }
    }
}
