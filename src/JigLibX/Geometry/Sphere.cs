/*
 * A sphere given by its centre and radius.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Math;

namespace JigLibX.Geometry
{
    public class Sphere : Primitive
    {
        private Vector3 position;
        private float radius;

        public Sphere(Vector3 pos, float radius)
            : base(PrimitiveType.Sphere)
        {
            this.position = pos;
            this.radius = radius;
        }

        public Vector3 Position { get { return position; } }

        public float Radius { get { return radius; } }

        internal override Primitive Clone()
        {
            return new Sphere(position, radius);
        }

        internal override void SetWorld(Primitive local, ref Transform t)
        {
            Sphere src = (Sphere)local;
            position = t.Position + Vector3.TransformNormal(src.position, t.Orientation);
            radius = src.radius;
        }

        internal override void GetBoundingBox(out BoundingBox box)
        {
            Vector3 r = new Vector3(radius, radius, radius);
            box = new BoundingBox(position - r, position + r);
        }

        internal override float GetVolume()
        {
            return (4.0f / 3.0f) * MathHelper.Pi * radius * radius * radius;
        }

        internal override void GetMassProperties(float mass, out Vector3 centreOfMass, out Matrix inertia)
        {
            centreOfMass = position;
            float i = 0.4f * mass * radius * radius;
            inertia = RotatedInertia(i, i, i, Matrix.Identity);
        }

        internal override bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg)
        {
            return SegmentSphere(out frac, out pos, out normal, seg, position, radius);
        }

        /// <summary>
        /// First entry of the segment into the sphere; a segment starting inside does not count.
        /// </summary>
        internal static bool SegmentSphere(out float frac, out Vector3 pos, out Vector3 normal, Segment seg, Vector3 centre, float radius)
        {
            frac = 0; pos = Vector3.Zero; normal = Vector3.Zero;
            Vector3 m = seg.Origin - centre;
            float a = seg.Delta.LengthSquared();
            float b = Vector3.Dot(m, seg.Delta);
            float c = m.LengthSquared() - radius * radius;
            if (c <= 0 || a < JiggleMath.Epsilon) return false;
            float disc = b * b - a * c;
            if (disc < 0) return false;
            float t = (-b - (float)System.Math.Sqrt(disc)) / a;
            if (t < 0 || t > 1) return false;
            frac = t;
            pos = seg.GetPoint(t);
            normal = (pos - centre) / radius;
            return true;
        }

        internal override void GetWireframe(List<Vector3> lines)
        {
            const int n = 16;
            for (int ring = 0; ring < 3; ring++)
            {
                for (int i = 0; i < n; i++)
                {
                    lines.Add(position + radius * RingPoint(ring, i * MathHelper.TwoPi / n));
                    lines.Add(position + radius * RingPoint(ring, (i + 1) * MathHelper.TwoPi / n));
                }
            }
        }

        private static Vector3 RingPoint(int ring, float a)
        {
            float c = (float)System.Math.Cos(a), s = (float)System.Math.Sin(a);
            return ring == 0 ? new Vector3(c, s, 0) : (ring == 1 ? new Vector3(c, 0, s) : new Vector3(0, c, s));
        }
    }
}
