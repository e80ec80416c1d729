/*
 * A capsule: the points within Radius of the segment that starts at Position and runs Length along
 * the orientation's Backward axis.
 */
using Microsoft.Xna.Framework;
using JigLibX.Math;

namespace JigLibX.Geometry
{
    /// <summary>
    /// Describes a capsule as the points within Radius of a segment from Position along Backward
    /// for Length. SetWorld rebuilds the world copy from the local one and a body transform, moving
    /// and turning it but copying radius and length unchanged, so a transform never rescales it.
    /// Bounds, volume and mass all come from that segment and radius. Segment queries test the two
    /// end spheres and then the cylinder side, keeping whichever hit lies earliest along the
    /// segment.
    /// </summary>
    public class Capsule : Primitive
    {
        private Vector3 position;
        private Matrix orientation;
        private float radius;
        private float length;

        public Capsule(Vector3 pos, Matrix orient, float radius, float length)
            : base(PrimitiveType.Capsule)
        {
            this.position = pos;
            this.orientation = orient;
            this.radius = radius;
            this.length = length;
        }

        public Vector3 Position { get { return position; } }

        public Matrix Orientation { get { return orientation; } }

        public float Radius { get { return radius; } }

        public float Length { get { return length; } }

        public Vector3 GetEnd()
        {
            // With position (0,0,0), Backward (0,0,1) and length 2 the end is (0,0,2).
            return position + length * orientation.Backward;
        }

        internal override Primitive Clone()
        {
            return new Capsule(position, orientation, radius, length);
        }

        internal override void SetWorld(Primitive local, ref Transform t)
        {
            Capsule src = (Capsule)local;
            // The local position is rotated by the body orientation before the body position is
            // added, so an offset capsule swings round the body origin.
            position = t.Position + Vector3.TransformNormal(src.position, t.Orientation);
            orientation = src.orientation * t.Orientation;
            radius = src.radius;
            length = src.length;
        }

        internal override void GetBoundingBox(out BoundingBox box)
        {
            Vector3 r = new Vector3(radius, radius, radius);
            Vector3 end = GetEnd();
            // The box around both ends, widened by the radius on every axis; ends (0,0,0) and
            // (0,0,2) with radius 1 give (-1,-1,-1) to (1,1,3).
            box = new BoundingBox(Vector3.Min(position, end) - r, Vector3.Max(position, end) + r);
        }

        internal override float GetVolume()
        {
            // Cylinder pi*r*r*L plus one whole sphere 4/3*pi*r^3 from the two caps; r 1 and L 2
            // give pi*(10/3), about 10.47.
            return MathHelper.Pi * radius * radius * (length + (4.0f / 3.0f) * radius);
        }

        internal override void GetMassProperties(float mass, out Vector3 centreOfMass, out Matrix inertia)
        {
            // Cylinder plus the two end caps taken as half spheres at the ends of the axis.
            centreOfMass = position + 0.5f * length * orientation.Backward;
            float volume = GetVolume();
            // Mass is split by volume; a zero volume gives the cylinder nothing, so no division by
            // zero happens.
            float mCyl = volume > 0 ? mass * MathHelper.Pi * radius * radius * length / volume : 0;
            float mCaps = mass - mCyl;
            float r2 = radius * radius;
            float axial = 0.5f * mCyl * r2 + 0.4f * mCaps * r2;
            float across = mCyl * (0.25f * r2 + length * length / 12.0f)
                + mCaps * (0.4f * r2 + 0.25f * length * length + 0.375f * radius * length);
            // As in Box, the moments go Right, Up, Backward, so the axial one, about Backward, is
            // last.
            inertia = RotatedInertia(across, across, axial, orientation);
        }

        internal override bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg)
        {
            // A start of 2 is beyond any fraction on the segment, so a test only wins by lowering
            // it, and the final frac <= 1 means one succeeded.
            frac = 2; pos = Vector3.Zero; normal = Vector3.Zero;
            float f; Vector3 p, n;
            // End spheres first, then the side of the cylinder between them.
            if (Sphere.SegmentSphere(out f, out p, out n, seg, position, radius) && f < frac) { frac = f; pos = p; normal = n; }
            if (Sphere.SegmentSphere(out f, out p, out n, seg, GetEnd(), radius) && f < frac) { frac = f; pos = p; normal = n; }

            Vector3 axis = orientation.Backward;
            Vector3 m = seg.Origin - position;
            Vector3 dPerp = seg.Delta - Vector3.Dot(seg.Delta, axis) * axis;
            Vector3 mPerp = m - Vector3.Dot(m, axis) * axis;
            // Removing the axis part leaves a 2D circle test: |mPerp + t*dPerp|^2 = r^2 gives
            // a*t^2 + 2b*t + c = 0.
            float a = dPerp.LengthSquared(), b = Vector3.Dot(mPerp, dPerp), c = mPerp.LengthSquared() - radius * radius;
            // A start inside the infinite cylinder (c <= 0) or a segment parallel to the axis (a
            // near zero) leaves only the end spheres.
            if (c > 0 && a > JiggleMath.Epsilon && b * b - a * c >= 0)
            {
                // The smaller root is where the segment enters the side.
                float t = (-b - (float)System.Math.Sqrt(b * b - a * c)) / a;
                Vector3 hit = seg.GetPoint(t);
                float along = Vector3.Dot(hit - position, axis);
                // The hit must lie on the segment, between the two ends of the axis, and before
                // any sphere hit.
                if (t >= 0 && t <= 1 && along >= 0 && along <= length && t < frac)
                {
                    frac = t;
                    pos = hit;
                    normal = (hit - (position + along * axis)) / radius;
                }
            }
            return frac <= 1;
        }
    }
}
