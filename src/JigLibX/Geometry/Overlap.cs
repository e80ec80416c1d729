/*
 * Static tests that decide whether a line segment touches a triangle or an axis-aligned box. The
 * triangle test solves for the barycentric position of the hit and the fraction along the segment,
 * and the box test finds where the segment crosses each face plane and checks that point against
 * the box's other two axes.
 */
using Microsoft.Xna.Framework;
using JigLibX.Utils;

namespace JigLibX.Geometry
{
    /// <summary>
    /// class containing static utility methods to handle testing primitive vs.
    /// primitive for overlap
    /// </summary>
    public sealed class Overlap
    {
        /// <summary>
        /// tests a segment and triangle for overlap along the segment vector
        /// </summary>
        /// <param name="seg">the segment to test</param>
        /// <param name="triangle">the triangle to test</param>
        /// <returns>true if there is overlap</returns>
        public static bool SegmentTriangleOverlap(Segment seg, Triangle triangle)
        {
            // u and v are barycentric weights of the hit point on the triangle, and t is its
            // fraction along seg.Delta from seg.Origin.
            float t, u, v;

            // Find vectors for two edges sharing vert0
            Vector3 edge1 = triangle.Edge0;
            Vector3 edge2 = triangle.Edge1;

            Vector3 pvec = Vector3.Cross(seg.Delta, edge2);

            // If determinant is near zero, ray lies in plane of triangle
            float det = Vector3.Dot(edge1, pvec);

            // A determinant near zero means the segment runs parallel to the triangle's plane, and
            // this case always counts as no overlap.
            if (det > -1e-6f && det < 1e-6f)
            {
                return false;
            }

            float inv_det = 1.0f / det;

            // Calculate distance from vert0 to ray origin
            Vector3 tvec = seg.Origin - triangle.Origin;

            // Calculate U parameter and test bound
            u = inv_det * Vector3.Dot(tvec, pvec);
            if ((u < 0.0f) || (u > 1.0f))
            {
                return false;
            }

            // Prepare to test V parameter
            Vector3 qvec = Vector3.Cross(tvec, edge1);

            // Calculate V parameter and test bound
            v = inv_det * Vector3.Dot(seg.Delta, qvec);
            // Together with the u test, v at least 0 and u plus v at most 1 keep the hit inside
            // the triangle rather than elsewhere on its plane.
            if ((v < 0.0f) || ((u + v) > 1.0f))
            {
                return false;
            }

            // Calculate t, ray intersects triangle
            t = inv_det * Vector3.Dot(edge2, qvec);
            // A t between 0 and 1 keeps the hit between the segment's two ends, not on the
            // infinite line.
            if ((t < 0.0f) || (t > 1.0f))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only face crossings are found, so a segment lying wholly inside the box crosses no face
        /// and returns false.
        /// </summary>
        public static bool SegmentAABoxOverlap(Segment seg, AABox AABox)
        {
            Vector3 segOrigin = seg.Origin;
            Vector3 segEnd = seg.GetEnd();

            for (int i = 0; i < 3; i++)
            {
                // j and k are the two axes other than i, for example 1 and 2 when i is 0.
                int j = (i + 1) % 3;
                int k = (i + 2) % 3;

                faceOffsets[0] = JiggleUnsafe.Get(AABox.MinPos, i);
                faceOffsets[1] = JiggleUnsafe.Get(AABox.MaxPos, i);

                for (int face = 0; face < 2; face++)
                {
                    // f0 and f1 are the signed distances of the segment's ends from the face plane
                    // on axis i.
                    float f0 = JiggleUnsafe.Get(ref segOrigin, i) - faceOffsets[face];
                    float f1 = JiggleUnsafe.Get(ref segEnd, i) - faceOffsets[face];
                    float frac = -1.0f;
                    if (f0 * f1 < -1e-6f)
                    {
                        // Opposite signs mean the segment crosses the plane; with f0 of -2 and f1
                        // of 6, frac is 2 / 8 = 0.25.
                        frac = -f0 / (f1 - f0);
                    }
                    else if (System.Math.Abs(f0) < 1e-6f)
                    {
                        frac = 0.0f;
                    }
                    else if (System.Math.Abs(f1) < 1e-6f)
                    {
                        frac = 1.0f;
                    }

                    if (frac >= 0.0f)
                    {
                        Vector3 frac_pos = seg.GetPoint(frac);
                        // The crossing point counts only if it lies inside the face, with a 1e-6
                        // margin on both other axes.
                        if (JiggleUnsafe.Get(ref frac_pos, j) > JiggleUnsafe.Get(AABox.MinPos, j) - 1e-6f &&
                            JiggleUnsafe.Get(ref frac_pos, j) < JiggleUnsafe.Get(AABox.MaxPos, j) + 1e-6f &&
                            JiggleUnsafe.Get(ref frac_pos, k) > JiggleUnsafe.Get(AABox.MinPos, k) - 1e-6f &&
                            JiggleUnsafe.Get(ref frac_pos, k) < JiggleUnsafe.Get(AABox.MaxPos, k) + 1e-6f)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Shared scratch array holding the min and max plane values for the current axis, reused
        /// across calls.
        /// </summary>
        private static float[] faceOffsets = new float[2];

    }
}
