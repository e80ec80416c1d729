/*
 * Base of the collision shapes a skin is made of. A skin keeps each primitive three times: as
 * added (in the owning body's frame), and placed in the world at the start and at the end of the
 * step. SetWorld rebuilds a world copy from the body-frame one; the static shapes (triangle mesh,
 * heightmap) are only ever used without an owner, so their world copy is the shape itself.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Math;

namespace JigLibX.Geometry
{
    public abstract class Primitive
    {
        private int type;

        protected Primitive(PrimitiveType type)
        {
            this.type = (int)type;
        }

        /// <summary>
        /// One of the PrimitiveType values, as an int.
        /// </summary>
        public int Type { get { return type; } }

        internal abstract Primitive Clone();

        /// <summary>
        /// Makes this primitive a copy of local (same shape type) moved by t.
        /// </summary>
        internal abstract void SetWorld(Primitive local, ref Transform t);

        internal abstract void GetBoundingBox(out BoundingBox box);

        internal abstract float GetVolume();

        /// <summary>
        /// Centre of mass and the inertia tensor about it, both in the frame the primitive is
        /// given in, for a solid of the given mass.
        /// </summary>
        internal abstract void GetMassProperties(float mass, out Vector3 centreOfMass, out Matrix inertia);

        /// <summary>
        /// Nearest crossing of the segment with the surface: fraction along it, point and the
        /// surface normal there (facing the segment's start).
        /// </summary>
        internal abstract bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg);

        /// <summary>
        /// Adds line segments (pairs of points) outlining the shape; shapes without an outline add none.
        /// </summary>
        internal virtual void GetWireframe(List<Vector3> lines)
        {
        }

        /// <summary>
        /// Diagonal inertia tensor with the given principal moments, turned by orientation (whose
        /// rows are the principal axes).
        /// </summary>
        internal static Matrix RotatedInertia(float ix, float iy, float iz, Matrix orientation)
        {
            Matrix diag = Matrix.Identity;
            diag.M11 = ix;
            diag.M22 = iy;
            diag.M33 = iz;
            orientation.Translation = Vector3.Zero;
            return Matrix.Transpose(orientation) * diag * orientation;
        }
    }
}
