/*
 * Static geometry helpers over XNA math types: a frustum and sphere test, segment and plane
 * intersection, building, transforming and intersecting bounding boxes, a shortest-arc rotation
 * between two directions, and small float and vector extension methods. The methods share no state
 * and each works only on its arguments; Pi is the one field that another member here, GetRotation,
 * reads.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Game
{
    public static class MathUtils
    {
        /// <summary>
        /// Returns true only when, for each of the six planes, the plane value at the sphere centre
        /// is at most the radius, so the centre is no more than one radius on the positive side of
        /// any plane. The nested ifs stop at the first plane that fails, so spheres rejected early
        /// cost fewer dot products.
        /// </summary>
        public static bool Intersects(ref BoundingFrustum i_frustum, ref BoundingSphere i_sphere)
        {
            if (i_frustum.Near.DotCoordinate(i_sphere.Center) - i_sphere.Radius <= 0)
                if (i_frustum.Far.DotCoordinate(i_sphere.Center) - i_sphere.Radius <= 0)
                    if (i_frustum.Left.DotCoordinate(i_sphere.Center) - i_sphere.Radius <= 0)
                        if (i_frustum.Right.DotCoordinate(i_sphere.Center) - i_sphere.Radius <= 0)
                            if (i_frustum.Top.DotCoordinate(i_sphere.Center) - i_sphere.Radius <= 0)
                                return (i_frustum.Bottom.DotCoordinate(i_sphere.Center) - i_sphere.Radius <= 0);
            return false;
        }

        /// <summary>
        /// These are public static fields rather than constants, so they can be reassigned at run
        /// time; DoublePi and TwoPi hold the same value.
        /// </summary>
        public static float Pi = 3.1415927f;
        public static float HalfPi = 1.5707964f;
        public static float QuarterPi = 0.7853982f;
        public static float DoublePi = 6.2831855f;
        public static float TwoPi = 6.2831855f;

        /// <summary>
        /// Returns a unit vector perpendicular to i_vector by removing from a helper axis its
        /// component along i_vector; this holds exactly when i_vector has unit length, because the
        /// dot product is not divided by its squared length.
        /// </summary>
        public static Vector3 PerpendicularVector(Vector3 i_vector)
        {
            Vector3 axis;
            float absY = Math.Abs(i_vector.Y);
            // The helper axis must not be close to parallel with i_vector, or the subtraction
            // leaves a near-zero vector; Up is replaced by Right only when Y is strictly the
            // largest component. Example: (0,0,1) keeps Up, the dot is 0, and the result is
            // (0,1,0).
            if ((absY > Math.Abs(i_vector.X)) && (absY > Math.Abs(i_vector.Z)))
            {
                axis = Vector3.Right;
            }
            else
            {
                axis = Vector3.Up;
            }
            return Vector3.Normalize(axis + (i_vector * -Vector3.Dot(axis, i_vector)));
        }

        /// <summary>
        /// Finds where the line through i_p1 and i_p2 crosses the plane by linear interpolation
        /// between the two signed plane values.
        /// </summary>
        public static Vector3 SegmentPlaneIntersection(Plane i_plane, Vector3 i_p1, Vector3 i_p2)
        {
            Vector3 r = i_p2 - i_p1;

            float distance1;
            float distance2;
            Vector4 point = new Vector4(i_p1, 1.0f);
            i_plane.Dot(ref point, out distance1);
            point = new Vector4(i_p2, 1.0f);
            i_plane.Dot(ref point, out distance2);

            // Example: distance1 = 2 and distance2 = -6 give t = 2/8 = 0.25, a quarter of the way
            // from i_p1. If both points lie on the same side, t falls outside 0..1 and the point
            // lies beyond the segment; equal distances divide by zero and give a non-finite t.
            float t = distance1 / (distance1 - distance2);
            return i_p1 + (r * t);
        }

        /// <summary>
        /// Containment test with inclusive bounds: a point lying exactly on a face counts as
        /// inside.
        /// </summary>
        public static bool Intersects(BoundingBox box, Vector3 point)
        {
            if (point.X < box.Min.X) return false;
            if (point.Y < box.Min.Y) return false;
            if (point.Z < box.Min.Z) return false;

            if (point.X > box.Max.X) return false;
            if (point.Y > box.Max.Y) return false;
            if (point.Z > box.Max.Z) return false;

            return true;
        }

        /// <summary>
        /// Grows the box componentwise over all points, starting from the first, so the array must
        /// hold at least one point; an empty array fails on the first index.
        /// </summary>
        public static void CreateBoundingBoxFromPoints(ref Vector3[] i_points, out BoundingBox box)
        {
            box.Min = i_points[0];
            box.Max = i_points[0];

            for (int i = 1, e = i_points.Length; i < e; ++i)
            {
                box.Min = Vector3.Min(box.Min, i_points[i] );
                box.Max = Vector3.Max(box.Max, i_points[i] );
            }
        }

        /// <summary>
        /// Overlap of two axis-aligned boxes as the smaller maxima and larger minima; when the
        /// boxes do not overlap, Min exceeds Max on at least one axis and nothing here reports it.
        /// </summary>
        public static void CreateIntersection(ref BoundingBox a,ref BoundingBox b, out BoundingBox box)
        {
            box.Max = Vector3.Min(a.Max, b.Max);
            box.Min = Vector3.Max(a.Min, b.Min);
        }

        /// <summary>
        /// Transforms all eight corners and takes their componentwise extremes, giving an
        /// axis-aligned box that encloses the transformed box; under rotation it is generally
        /// larger than the rotated box itself.
        /// </summary>
        public static void TransformBoundingBox(ref Matrix m, ref BoundingBox bb, out BoundingBox o_box)
        {
            Vector3 v1 = new Vector3(bb.Min.X, bb.Max.Y, bb.Max.Z);
            Vector3 v2 = new Vector3(bb.Max.X, bb.Max.Y, bb.Max.Z);
            Vector3 v3 = new Vector3(bb.Max.X, bb.Min.Y, bb.Max.Z);
            Vector3 v4 = new Vector3(bb.Min.X, bb.Min.Y, bb.Max.Z);
            Vector3 v5 = new Vector3(bb.Max.X, bb.Max.Y, bb.Min.Z);
            Vector3 v6 = new Vector3(bb.Min.X, bb.Max.Y, bb.Min.Z);
            Vector3 v7 = new Vector3(bb.Min.X, bb.Min.Y, bb.Min.Z);
            Vector3 v8 = new Vector3(bb.Max.X, bb.Min.Y, bb.Min.Z);

            Vector3.Transform(ref v1, ref m, out v1);
            Vector3.Transform(ref v2, ref m, out v2);
            Vector3.Transform(ref v3, ref m, out v3);
            Vector3.Transform(ref v4, ref m, out v4);
            Vector3.Transform(ref v5, ref m, out v5);
            Vector3.Transform(ref v6, ref m, out v6);
            Vector3.Transform(ref v7, ref m, out v7);
            Vector3.Transform(ref v8, ref m, out v8);

            // Seeding both Min and Max with the first transformed corner means the merges that
            // follow need no sentinel values.
            o_box = new BoundingBox(v1, v1);

            o_box.Min = Vector3.Min(o_box.Min, v2);
            o_box.Max = Vector3.Max(o_box.Max, v2);

            o_box.Min = Vector3.Min(o_box.Min, v3);
            o_box.Max = Vector3.Max(o_box.Max, v3);

            o_box.Min = Vector3.Min(o_box.Min, v4);
            o_box.Max = Vector3.Max(o_box.Max, v4);

            o_box.Min = Vector3.Min(o_box.Min, v5);
            o_box.Max = Vector3.Max(o_box.Max, v5);

            o_box.Min = Vector3.Min(o_box.Min, v6);
            o_box.Max = Vector3.Max(o_box.Max, v6);

            o_box.Min = Vector3.Min(o_box.Min, v7);
            o_box.Max = Vector3.Max(o_box.Max, v7);

            o_box.Min = Vector3.Min(o_box.Min, v8);
            o_box.Max = Vector3.Max(o_box.Max, v8);
        }

       

        /// <summary>
        /// Only the centre goes through the matrix; the radius is copied unchanged, so any scale in
        /// m is not reflected in the output sphere.
        /// </summary>
        public static void TransformBoundingSphere(ref Matrix m,ref BoundingSphere i_sphere, out BoundingSphere o_sphere)
        {
            Vector3.Transform(ref  i_sphere.Center, ref m, out o_sphere.Center);
            o_sphere.Radius = i_sphere.Radius;
        }

        /// <summary>
        /// Returns the shortest-arc rotation taking direction src onto dest; both are expected to
        /// be unit vectors, since their dot product is used directly as the cosine of the angle.
        /// </summary>
        public static Quaternion GetRotation(Vector3 src, Vector3 dest)
        {
            float d = Vector3.Dot(src, dest);
            if (d >= 1.0f)
                return Quaternion.Identity;
            else if (d < (1e-6f - 1.0f))
            {
                // Opposite directions have no unique rotation axis, so a half turn is taken about
                // an axis perpendicular to src: its cross product with UnitX, or with UnitY when
                // src lies along X and that product is zero.
                Vector3 axis = Vector3.Cross(Vector3.UnitX, src);
                if (axis.LengthSquared() == 0) axis = Vector3.Cross(Vector3.UnitY, src);

                axis.Normalize();
                return Quaternion.CreateFromAxisAngle(axis, Pi);
            }
            else
            {
                // Half-angle form: s = sqrt(2(1 + cos)) equals twice the cosine of the half angle,
                // so the vector part is the cross product divided by s and w is s/2. Example: src
                // = X and dest = Y give d = 0, s = sqrt 2, c = (0,0,1) and q = (0,0,0.707,0.707),
                // a quarter turn about Z.
                float s = (float)Math.Sqrt((1 + d) * 2);
                float invs = 1 / s;

                Vector3 c = Vector3.Cross(src, dest);

                Quaternion q = new Quaternion(invs * c, 0.5f * s);
                // Normalizing restores unit length when src or dest is only roughly unit length.
                q.Normalize();

                return q;
            }

        }

        /// <summary>
        /// Sets an inverted box, Min at the largest float and Max at the most negative, so the
        /// first Vector3.Min and Max merge with any point yields exactly that point.
        /// Single.MinValue is the most negative finite float, not the smallest positive one.
        /// </summary>
        public static void  ResetBoundingBox(ref BoundingBox box)
{
            box.Min = new Vector3(Single.MaxValue, Single.MaxValue, Single.MaxValue);
            box.Max = new Vector3(Single.MinValue, Single.MinValue, Single.MinValue);
}

        /// <summary>
        /// True only for values strictly inside (-1e-6, 1e-6); exactly plus or minus 1e-6 counts as
        /// non-zero.
        /// </summary>
        public static bool NearlyZero(this float val) 
        {
            return val < 1e-6f && val > -1e-6f;
        }

        public static float Cos(this float angle) { return (float) Math.Cos(angle); }
        public static float Abs(this float value) { return Math.Abs(value); }
        public static float Sin(this float angle) { return (float)Math.Sin(angle); }

        /// <summary>
        /// Compares the squared distance with delta, so delta is in squared units: delta = 0.01
        /// accepts vectors less than 0.1 apart.
        /// </summary>
        public static bool NearlyEqual(this Vector3 v1, Vector3 v2, float delta)
        {
            return (v2 - v1).LengthSquared() < delta;
        }

        public static Vector3 ABS(this Vector3 v)
        {
            return new Vector3(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z));
        }

        /// <summary>
        /// D is set to -dot(normal, point) so that dot(normal, point) + D is zero, which puts the
        /// given point on the plane.
        /// </summary>
        public static Plane PlaneFromPointNormal(Vector3 point, Vector3 normal)
        {
            return new Plane(normal, -Vector3.Dot(normal, point));
        }

        /// <summary>
        /// The normal's direction follows the winding a, b, c around b; collinear points give a
        /// zero cross product, which has no direction to normalize.
        /// </summary>
        public static Vector3 NormalFromPoints(Vector3 a,Vector3 b ,Vector3 c)
        {
            return Vector3.Normalize(Vector3.Cross(a - b, c - b));
        }
    }
}
