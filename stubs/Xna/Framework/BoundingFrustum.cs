// Stand-in for XNA 3.1 Microsoft.Xna.Framework.BoundingFrustum: real math. The six planes come from a
// view * projection matrix (clip space -w..w in x and y, 0..w in z) with normals pointing out of the
// frustum, so a point p is inside when plane.DotCoordinate(p) <= 0 for every plane.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public class BoundingFrustum
    {
        private Matrix matrix;
        private Plane near, far, left, right, top, bottom;
        private Plane[] planes = new Plane[6];

        public BoundingFrustum(Matrix value)
        {
            Matrix = value;
        }

        public Matrix Matrix
        {
            get { return matrix; }
            set
            {
                matrix = value;
                Matrix m = value;
                near = MakePlane(-m.M13, -m.M23, -m.M33, -m.M43);
                far = MakePlane(m.M13 - m.M14, m.M23 - m.M24, m.M33 - m.M34, m.M43 - m.M44);
                left = MakePlane(-m.M14 - m.M11, -m.M24 - m.M21, -m.M34 - m.M31, -m.M44 - m.M41);
                right = MakePlane(m.M11 - m.M14, m.M21 - m.M24, m.M31 - m.M34, m.M41 - m.M44);
                top = MakePlane(m.M12 - m.M14, m.M22 - m.M24, m.M32 - m.M34, m.M42 - m.M44);
                bottom = MakePlane(-m.M14 - m.M12, -m.M24 - m.M22, -m.M34 - m.M32, -m.M44 - m.M42);
                planes[0] = near;
                planes[1] = far;
                planes[2] = left;
                planes[3] = right;
                planes[4] = top;
                planes[5] = bottom;
            }
        }

        private static Plane MakePlane(float a, float b, float c, float d)
        {
            float len = (float)Math.Sqrt(a * a + b * b + c * c);
            // A zero-length normal leaves the plane unnormalized here, whereas XNA divides by the
            // length regardless, so a degenerate matrix gives it non-finite planes.
            if (len > 0f)
            {
                float inv = 1f / len;
                a *= inv;
                b *= inv;
                c *= inv;
                d *= inv;
            }
            return new Plane(new Vector3(a, b, c), d);
        }

        public Plane Near
        {
            get { return near; }
        }

        public Plane Far
        {
            get { return far; }
        }

        public Plane Left
        {
            get { return left; }
        }

        public Plane Right
        {
            get { return right; }
        }

        public Plane Top
        {
            get { return top; }
        }

        public Plane Bottom
        {
            get { return bottom; }
        }

        // The eight corners: near then far, each top-left, top-right, bottom-right, bottom-left.
        public Vector3[] GetCorners()
        {
            Matrix inverse = Matrix.Invert(matrix);
            float[] xs = { -1f, 1f, 1f, -1f };
            float[] ys = { 1f, 1f, -1f, -1f };
            Vector3[] corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                Vector4 clip = new Vector4(xs[i % 4], ys[i % 4], i < 4 ? 0f : 1f, 1f);
                Vector4 world = Vector4.Transform(clip, inverse);
                corners[i] = new Vector3(world.X / world.W, world.Y / world.W, world.Z / world.W);
            }
            return corners;
        }

        public ContainmentType Contains(BoundingBox box)
        {
            bool intersects = false;
            for (int i = 0; i < 6; i++)
            {
                Vector3 n = planes[i].Normal;
                // The corners farthest along and against the normal.
                Vector3 pos = new Vector3(n.X >= 0f ? box.Max.X : box.Min.X, n.Y >= 0f ? box.Max.Y : box.Min.Y, n.Z >= 0f ? box.Max.Z : box.Min.Z);
                Vector3 neg = new Vector3(n.X >= 0f ? box.Min.X : box.Max.X, n.Y >= 0f ? box.Min.Y : box.Max.Y, n.Z >= 0f ? box.Min.Z : box.Max.Z);
                if (planes[i].DotCoordinate(neg) > 0f)
                {
                    return ContainmentType.Disjoint;
                }
                if (planes[i].DotCoordinate(pos) > 0f)
                {
                    intersects = true;
                }
            }
            return intersects ? ContainmentType.Intersects : ContainmentType.Contains;
        }

        public ContainmentType Contains(BoundingSphere sphere)
        {
            bool intersects = false;
            for (int i = 0; i < 6; i++)
            {
                float d = planes[i].DotCoordinate(sphere.Center);
                if (d > sphere.Radius)
                {
                    return ContainmentType.Disjoint;
                }
                if (d > -sphere.Radius)
                {
                    intersects = true;
                }
            }
            return intersects ? ContainmentType.Intersects : ContainmentType.Contains;
        }

        public bool Intersects(BoundingBox box)
        {
            // This reuses the per-plane test, which can call a box that lies outside the frustum
            // near one of its edges or corners intersecting; XNA answers this overload with an
            // exact convex intersection test instead.
            return Contains(box) != ContainmentType.Disjoint;
        }
    }
}
