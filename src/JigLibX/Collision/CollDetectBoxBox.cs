/*
 * Tests two boxes with the separating axis theorem over the 15 candidate axes (three face normals
 * of each box and the nine cross products of their edges). The axis of least overlap gives the
 * normal and depth; a gap within the tolerance still counts, as a contact with negative depth.
 * For a face axis, the face of the other box that most opposes that face is clipped to it and each
 * clipped corner inside (or within tolerance of) the face becomes a contact. For an edge axis the
 * contact is the midpoint of the closest points of the two edges.
 */
using Microsoft.Xna.Framework;
using JigLibX.Geometry;
using JigLibX.Math;

namespace JigLibX.Collision
{
    public class CollDetectBoxBox : DetectFunctor
    {
        private Vector3[] polygon = new Vector3[8];
        private Vector3[] clipped = new Vector3[8];

        public CollDetectBoxBox()
            : base("BoxBox", (int)PrimitiveType.Box, (int)PrimitiveType.Box)
        {
        }

        public override unsafe void CollDetect(CollDetectInfo info, float collTolerance, CollisionFunctor collisionFunctor)
        {
            Vector3 pos0 = info.Skin0.Owner != null ? info.Skin0.Owner.OldPosition : Vector3.Zero;
            Vector3 pos1 = info.Skin1.Owner != null ? info.Skin1.Owner.OldPosition : Vector3.Zero;

            Box box0 = (Box)info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0);
            Box box1 = (Box)info.Skin1.GetPrimitiveOldWorld(info.IndexPrim1);

            Vector3 c0 = box0.GetCentre(), c1 = box1.GetCentre();
            Vector3 h0 = box0.GetHalfSideLengths(), h1 = box1.GetHalfSideLengths();
            Vector3[] a0 = { box0.GetAxis(0), box0.GetAxis(1), box0.GetAxis(2) };
            Vector3[] a1 = { box1.GetAxis(0), box1.GetAxis(1), box1.GetAxis(2) };
            float[] e0 = { h0.X, h0.Y, h0.Z };
            float[] e1 = { h1.X, h1.Y, h1.Z };
            Vector3 d = c1 - c0;

            float best = float.MaxValue;
            Vector3 bestAxis = Vector3.Zero;
            int bestKind = -1, bestI = 0, bestJ = 0;   // kind 0: face of box0, 1: face of box1, 2: edge pair
            for (int kind = 0; kind < 3; kind++)
            {
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < (kind == 2 ? 3 : 1); j++)
                    {
                        Vector3 axis = kind == 0 ? a0[i] : (kind == 1 ? a1[i] : Vector3.Cross(a0[i], a1[j]));
                        if (kind == 2)
                        {
                            float len = axis.Length();
                            if (len < 1.0e-3f) continue;
                            axis /= len;
                        }
                        float overlap = Project(a0, e0, axis) + Project(a1, e1, axis) - System.Math.Abs(Vector3.Dot(d, axis));
                        if (overlap < -collTolerance)
                            return;
                        // Edge axes must be clearly better, which keeps face contacts for resting boxes.
                        if (kind == 2 ? overlap < 0.95f * best - 1.0e-3f : overlap < best)
                        {
                            best = overlap;
                            bestAxis = axis;
                            bestKind = kind;
                            bestI = i;
                            bestJ = j;
                        }
                    }
                }
            }

            // Normal pointing from box1 toward box0.
            Vector3 normal = Vector3.Dot(d, bestAxis) > 0 ? -bestAxis : bestAxis;
            SmallCollPointInfo* points = stackalloc SmallCollPointInfo[8];
            int numPoints = 0;

            if (bestKind < 2)
            {
                bool refIs0 = bestKind == 0;
                Vector3[] ra = refIs0 ? a0 : a1, ia = refIs0 ? a1 : a0;
                float[] re = refIs0 ? e0 : e1, ie = refIs0 ? e1 : e0;
                Vector3 rc = refIs0 ? c0 : c1, ic = refIs0 ? c1 : c0;
                Vector3 faceNormal = refIs0 ? -normal : normal;   // outward, toward the other box
                Vector3 faceCentre = rc + re[bestI] * faceNormal;
                Vector3 u = ra[(bestI + 1) % 3], v = ra[(bestI + 2) % 3];
                float hu = re[(bestI + 1) % 3], hv = re[(bestI + 2) % 3];

                // Incident face: the face of the other box turned most against faceNormal.
                int k = 0;
                for (int i = 1; i < 3; i++)
                    if (System.Math.Abs(Vector3.Dot(ia[i], faceNormal)) > System.Math.Abs(Vector3.Dot(ia[k], faceNormal))) k = i;
                Vector3 incNormal = Vector3.Dot(ia[k], faceNormal) > 0 ? -ia[k] : ia[k];
                Vector3 incCentre = ic + ie[k] * incNormal;
                Vector3 iu = ia[(k + 1) % 3] * ie[(k + 1) % 3], iv = ia[(k + 2) % 3] * ie[(k + 2) % 3];
                polygon[0] = incCentre + iu + iv;
                polygon[1] = incCentre - iu + iv;
                polygon[2] = incCentre - iu - iv;
                polygon[3] = incCentre + iu - iv;
                int count = 4;
                count = Clip(count, u, Vector3.Dot(u, faceCentre) + hu);
                count = Clip(count, -u, -Vector3.Dot(u, faceCentre) + hu);
                count = Clip(count, v, Vector3.Dot(v, faceCentre) + hv);
                count = Clip(count, -v, -Vector3.Dot(v, faceCentre) + hv);

                for (int i = 0; i < count; i++)
                {
                    float depth = -Vector3.Dot(polygon[i] - faceCentre, faceNormal);
                    if (depth < -collTolerance) continue;
                    Vector3 p = polygon[i] + 0.5f * depth * faceNormal;
                    points[numPoints++] = new SmallCollPointInfo(p - pos0, p - pos1, depth);
                }
            }
            else
            {
                Segment edge0 = SupportEdge(c0, a0, e0, bestI, -normal);
                Segment edge1 = SupportEdge(c1, a1, e1, bestJ, normal);
                float t0, t1;
                Distance.SegmentSegmentDistanceSq(out t0, out t1, edge0, edge1);
                Vector3 p = 0.5f * (edge0.GetPoint(t0) + edge1.GetPoint(t1));
                points[numPoints++] = new SmallCollPointInfo(p - pos0, p - pos1, best);
            }

            if (numPoints > 0)
                collisionFunctor.CollisionNotify(ref info, ref normal, points, numPoints);
        }

        private static float Project(Vector3[] axes, float[] extents, Vector3 axis)
        {
            return extents[0] * System.Math.Abs(Vector3.Dot(axes[0], axis)) +
                   extents[1] * System.Math.Abs(Vector3.Dot(axes[1], axis)) +
                   extents[2] * System.Math.Abs(Vector3.Dot(axes[2], axis));
        }

        /// <summary>
        /// The edge of a box parallel to axis i that lies furthest along dir.
        /// </summary>
        private static Segment SupportEdge(Vector3 centre, Vector3[] axes, float[] extents, int i, Vector3 dir)
        {
            Vector3 p = centre;
            for (int k = 0; k < 3; k++)
            {
                if (k != i)
                    p += (Vector3.Dot(axes[k], dir) > 0 ? extents[k] : -extents[k]) * axes[k];
            }
            return new Segment(p - extents[i] * axes[i], 2 * extents[i] * axes[i]);
        }

        /// <summary>
        /// Keeps the part of the polygon where Dot(n, p) is at most offset.
        /// </summary>
        private int Clip(int count, Vector3 n, float offset)
        {
            int outCount = 0;
            for (int i = 0; i < count; i++)
            {
                Vector3 a = polygon[i], b = polygon[(i + 1) % count];
                float da = Vector3.Dot(n, a) - offset, db = Vector3.Dot(n, b) - offset;
                if (da <= 0)
                    clipped[outCount++] = a;
                if ((da < 0 && db > 0) || (da > 0 && db < 0))
                    clipped[outCount++] = a + (da / (da - db)) * (b - a);
            }
            for (int i = 0; i < outCount; i++)
                polygon[i] = clipped[i];
            return outCount;
        }
    }
}
