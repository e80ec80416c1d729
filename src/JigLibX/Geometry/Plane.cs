/*
 * An infinite plane: the points p with Dot(Normal, p) + D = 0, the same form as an XNA Plane, with
 * the normal pointing to the free side. Planes are kept in world terms, so the matrix that takes
 * a world point into the plane's frame is the identity.
 */
using Microsoft.Xna.Framework;
using JigLibX.Math;

namespace JigLibX.Geometry
{
    public class Plane : Primitive
    {
        /// <summary>
        /// Unit normal; a public field so it can be passed by reference.
        /// </summary>
        public Vector3 normal;
        private float d;

        public Plane(Vector3 n, float d)
            : base(PrimitiveType.Plane)
        {
            this.normal = n;
            JiggleMath.NormalizeSafe(ref normal);
            this.d = d;
        }

        public Plane(Vector3 pos0, Vector3 pos1, Vector3 pos2)
            : base(PrimitiveType.Plane)
        {
            normal = Vector3.Cross(pos1 - pos0, pos2 - pos0);
            JiggleMath.NormalizeSafe(ref normal);
            d = -Vector3.Dot(normal, pos0);
        }

        public Vector3 Normal { get { return normal; } }

        internal float D { get { return d; } }

        public Matrix InverseTransformMatrix
        {
            get { return Matrix.Identity; }
        }

        internal override Primitive Clone()
        {
            return new Plane(normal, d);
        }

        internal override void SetWorld(Primitive local, ref Transform t)
        {
            Plane src = (Plane)local;
            normal = Vector3.TransformNormal(src.normal, t.Orientation);
            d = src.d - Vector3.Dot(normal, t.Position);
        }

        internal override void GetBoundingBox(out BoundingBox box)
        {
            const float huge = 1.0e6f;
            box = new BoundingBox(new Vector3(-huge, -huge, -huge), new Vector3(huge, huge, huge));
        }

        internal override float GetVolume()
        {
            return 0;
        }

        internal override void GetMassProperties(float mass, out Vector3 centreOfMass, out Matrix inertia)
        {
            centreOfMass = Vector3.Zero;
            inertia = RotatedInertia(0, 0, 0, Matrix.Identity);
        }

        internal override bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg)
        {
            frac = 0; pos = Vector3.Zero; normal = this.normal;
            float d0 = Distance.PointPlaneDistance(seg.Origin, this);
            float d1 = Distance.PointPlaneDistance(seg.GetEnd(), this);
            if (d0 * d1 > 0 || d0 == d1) return false;
            frac = d0 / (d0 - d1);
            pos = seg.GetPoint(frac);
            if (d0 < 0) normal = -normal;
            return true;
        }
    }
}
