/*
 * Closest-distance queries between points, segments, planes and triangles. The segment queries
 * also give the fraction along each segment of the closest point.
 */
using Microsoft.Xna.Framework;
using JigLibX.Math;

namespace JigLibX.Geometry
{
    /// <summary>
    /// Closest-point queries, each built on projecting onto a segment or onto the triangle's edges
    /// and clamping to the part that exists. The segment and triangle queries return squared
    /// distances, leaving any square root to the caller.
    /// </summary>
    public static class Distance
    {
        /// <summary>
        /// Signed distance of pt from the plane, positive on the side the normal points to.
        /// </summary>
        public static float PointPlaneDistance(Vector3 pt, Plane plane)
        {
            // Normal (0,1,0) and D -2 put the plane at y = 2, so a point at y = 5 gives 3; with a
            // longer normal the value scales by its length.
            return Vector3.Dot(plane.Normal, pt) + plane.D;
        }

        public static float PointSegmentDistanceSq(out float t, Vector3 pt, Segment seg)
        {
            float lenSq = seg.Delta.LengthSquared();
            // The projection is clamped to 0..1, so points past an end measure to that end; a
            // segment of near-zero length uses its origin.
            t = lenSq > JiggleMath.Epsilon ? MathHelper.Clamp(Vector3.Dot(pt - seg.Origin, seg.Delta) / lenSq, 0, 1) : 0;
            return (pt - seg.GetPoint(t)).LengthSquared();
        }

        public static float SegmentSegmentDistanceSq(out float t0, out float t1, Segment seg0, Segment seg1)
        {
            Vector3 d0 = seg0.Delta, d1 = seg1.Delta, r = seg0.Origin - seg1.Origin;
            float a = d0.LengthSquared(), e = d1.LengthSquared(), f = Vector3.Dot(d1, r);
            // Both segments are points, so their origins are compared.
            if (a <= JiggleMath.Epsilon && e <= JiggleMath.Epsilon)
            {
                t0 = t1 = 0;
            }
            else if (a <= JiggleMath.Epsilon)
            {
                t0 = 0;
                // Only seg0 is a point, so its offset is projected onto seg1.
                t1 = MathHelper.Clamp(f / e, 0, 1);
            }
            else
            {
                float c = Vector3.Dot(d0, r);
                if (e <= JiggleMath.Epsilon)
                {
                    t1 = 0;
                    t0 = MathHelper.Clamp(-c / a, 0, 1);
                }
                else
                {
                    float b = Vector3.Dot(d0, d1);
                    float denom = a * e - b * b;
                    // Parallel segments make denom near zero; t0 is then fixed at 0 and t1 found
                    // from it.
                    t0 = denom > JiggleMath.Epsilon ? MathHelper.Clamp((b * f - c * e) / denom, 0, 1) : 0;
                    t1 = (b * t0 + f) / e;
                    // When t1 leaves 0..1 it is clamped and t0 is found again as the point of seg0
                    // nearest that end.
                    if (t1 < 0)
                    {
                        t1 = 0;
                        t0 = MathHelper.Clamp(-c / a, 0, 1);
                    }
                    else if (t1 > 1)
                    {
                        t1 = 1;
                        t0 = MathHelper.Clamp((b - c) / a, 0, 1);
                    }
                }
            }
            return (seg0.GetPoint(t0) - seg1.GetPoint(t1)).LengthSquared();
        }

        /// <summary>
        /// Point of the triangle nearest to pt; returns the squared distance.
        /// </summary>
        internal static float PointTriangleDistanceSq(out Vector3 closest, Vector3 pt, ref Triangle tri)
        {
            Vector3 a = tri.Origin, ab = tri.Edge0, ac = tri.Edge1;
            Vector3 ap = pt - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            // pt lies beyond the origin corner from both edges, so the corner itself is nearest.
            if (d1 <= 0 && d2 <= 0) { closest = a; return ap.LengthSquared(); }

            Vector3 bp = pt - (a + ab);
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            // Same test for corner a + ab.
            if (d3 >= 0 && d4 <= d3) { closest = a + ab; return bp.LengthSquared(); }

            float vc = d1 * d4 - d3 * d2;
            // pt projects inside edge ab and is on its outer side.
            if (vc <= 0 && d1 >= 0 && d3 <= 0)
            {
                closest = a + (d1 / (d1 - d3)) * ab;
                return (pt - closest).LengthSquared();
            }

            Vector3 cp = pt - (a + ac);
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            // Same test for corner a + ac.
            if (d6 >= 0 && d5 <= d6) { closest = a + ac; return cp.LengthSquared(); }

            float vb = d5 * d2 - d1 * d6;
            // Edge a to a + ac.
            if (vb <= 0 && d2 >= 0 && d6 <= 0)
            {
                closest = a + (d2 / (d2 - d6)) * ac;
                return (pt - closest).LengthSquared();
            }

            float va = d3 * d6 - d5 * d4;
            // Edge from a + ab to a + ac.
            if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0)
            {
                closest = (a + ab) + ((d4 - d3) / ((d4 - d3) + (d5 - d6))) * (ac - ab);
                return (pt - closest).LengthSquared();
            }

            // pt projects inside the face; va, vb and vc act as barycentric weights.
            float denom = 1.0f / (va + vb + vc);
            closest = a + ab * (vb * denom) + ac * (vc * denom);
            return (pt - closest).LengthSquared();
        }
    }
}
