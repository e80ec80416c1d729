/*
 * An oriented box given by one corner (Position), an orientation whose rows are the box axes, and
 * the side lengths along those axes: the box spans Position + x*Right + y*Up + z*Backward for x,
 * y, z from zero to the side lengths. An orientation that carries a scale is folded into the side
 * lengths, so the stored axes are always unit length and describe the same box.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Math;

namespace JigLibX.Geometry
{
    public class Box : Primitive
    {
        private Vector3 position;
        private Matrix orientation;
        private Vector3 sideLengths;

        public Box(Vector3 pos, Matrix orient, Vector3 sideLengths)
            : base(PrimitiveType.Box)
        {
            this.position = pos;
            Vector3 right = orient.Right, up = orient.Up, back = orient.Backward;
            float lr = right.Length(), lu = up.Length(), lb = back.Length();
            this.sideLengths = new Vector3(sideLengths.X * lr, sideLengths.Y * lu, sideLengths.Z * lb);
            this.orientation = Matrix.Identity;
            if (lr > JiggleMath.Epsilon) this.orientation.Right = right / lr;
            if (lu > JiggleMath.Epsilon) this.orientation.Up = up / lu;
            if (lb > JiggleMath.Epsilon) this.orientation.Backward = back / lb;
        }

        internal Vector3 Position { get { return position; } }

        internal Vector3 SideLengths { get { return sideLengths; } }

        internal Vector3 GetCentre()
        {
            return position + Vector3.TransformNormal(0.5f * sideLengths, orientation);
        }

        internal Vector3 GetHalfSideLengths()
        {
            return 0.5f * sideLengths;
        }

        /// <summary>
        /// The eight corners; corner i has bit 0, 1, 2 set when it is at the far end of the
        /// Right, Up, Backward side.
        /// </summary>
        public void GetCornerPoints(out Vector3[] pts)
        {
            pts = new Vector3[8];
            Vector3 x = orientation.Right * sideLengths.X;
            Vector3 y = orientation.Up * sideLengths.Y;
            Vector3 z = orientation.Backward * sideLengths.Z;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = position;
                if ((i & 1) != 0) p += x;
                if ((i & 2) != 0) p += y;
                if ((i & 4) != 0) p += z;
                pts[i] = p;
            }
        }

        /// <summary>
        /// Unit axis i (0 Right, 1 Up, 2 Backward).
        /// </summary>
        internal Vector3 GetAxis(int i)
        {
            return i == 0 ? orientation.Right : (i == 1 ? orientation.Up : orientation.Backward);
        }

        internal override Primitive Clone()
        {
            Box box = new Box(position, Matrix.Identity, sideLengths);
            box.orientation = orientation;
            return box;
        }

        internal override void SetWorld(Primitive local, ref Transform t)
        {
            Box src = (Box)local;
            position = t.Position + Vector3.TransformNormal(src.position, t.Orientation);
            orientation = src.orientation * t.Orientation;
            sideLengths = src.sideLengths;
        }

        internal override void GetBoundingBox(out BoundingBox box)
        {
            Vector3 centre = GetCentre();
            Vector3 half = GetHalfSideLengths();
            Vector3 ext = Vector3.Zero;
            for (int i = 0; i < 3; i++)
            {
                Vector3 a = GetAxis(i) * (i == 0 ? half.X : (i == 1 ? half.Y : half.Z));
                ext += new Vector3(System.Math.Abs(a.X), System.Math.Abs(a.Y), System.Math.Abs(a.Z));
            }
            box = new BoundingBox(centre - ext, centre + ext);
        }

        internal override float GetVolume()
        {
            return sideLengths.X * sideLengths.Y * sideLengths.Z;
        }

        internal override void GetMassProperties(float mass, out Vector3 centreOfMass, out Matrix inertia)
        {
            centreOfMass = GetCentre();
            float x2 = sideLengths.X * sideLengths.X, y2 = sideLengths.Y * sideLengths.Y, z2 = sideLengths.Z * sideLengths.Z;
            float k = mass / 12.0f;
            inertia = RotatedInertia(k * (y2 + z2), k * (x2 + z2), k * (x2 + y2), orientation);
        }

        internal override bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg)
        {
            // Slab test in the box frame, where the box spans 0..sideLengths.
            frac = 0; pos = Vector3.Zero; normal = Vector3.Zero;
            Vector3 rel = seg.Origin - position;
            float tEnter = 0.0f, tExit = 1.0f;
            int enterAxis = -1;
            float enterSign = 0;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = GetAxis(i);
                float o = Vector3.Dot(rel, axis);
                float d = Vector3.Dot(seg.Delta, axis);
                float len = i == 0 ? sideLengths.X : (i == 1 ? sideLengths.Y : sideLengths.Z);
                if (System.Math.Abs(d) < JiggleMath.Epsilon)
                {
                    if (o < 0 || o > len) return false;
                    continue;
                }
                float t0 = (0 - o) / d, t1 = (len - o) / d;
                float sign = -1;
                if (t0 > t1) { float tmp = t0; t0 = t1; t1 = tmp; sign = 1; }
                if (t0 > tEnter) { tEnter = t0; enterAxis = i; enterSign = sign; }
                if (t1 < tExit) tExit = t1;
                if (tEnter > tExit) return false;
            }
            // A segment starting inside the box does not count as crossing it.
            if (enterAxis < 0) return false;
            frac = tEnter;
            pos = seg.GetPoint(tEnter);
            normal = enterSign * GetAxis(enterAxis);
            return true;
        }

        internal override void GetWireframe(List<Vector3> lines)
        {
            Vector3[] c;
            GetCornerPoints(out c);
            for (int i = 0; i < 8; i++)
            {
                for (int bit = 1; bit < 8; bit <<= 1)
                {
                    if ((i & bit) == 0)
                    {
                        lines.Add(c[i]);
                        lines.Add(c[i | bit]);
                    }
                }
            }
        }
    }
}
