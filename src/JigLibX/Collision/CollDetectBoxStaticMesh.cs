/*
 * Tests a box against a static triangle mesh. Triangles are one-sided: only a box whose centre is
 * on the front of a triangle (the side its normal points to) touches it, and it is pushed out
 * along that normal. Contacts are the box corners that lie behind the triangle's plane (or within
 * the tolerance in front of it) and over the triangle, and the triangle corners that lie inside
 * the box. The contacts of all triangles go out together, grouped by normal direction.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Geometry;

namespace JigLibX.Collision
{
    public class CollDetectBoxStaticMesh : DetectFunctor
    {
        private List<int> candidates = new List<int>();
        private MeshContacts contacts = new MeshContacts();

        public CollDetectBoxStaticMesh()
            : base("BoxStaticMesh", (int)PrimitiveType.Box, (int)PrimitiveType.TriangleMesh)
        {
        }

        public override void CollDetect(CollDetectInfo info, float collTolerance, CollisionFunctor collisionFunctor)
        {
            if (info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0).Type == Type1)
            {
                CollisionSkin skin = info.Skin0; info.Skin0 = info.Skin1; info.Skin1 = skin;
                int index = info.IndexPrim0; info.IndexPrim0 = info.IndexPrim1; info.IndexPrim1 = index;
            }

            Vector3 pos0 = info.Skin0.Owner != null ? info.Skin0.Owner.OldPosition : Vector3.Zero;
            Vector3 pos1 = info.Skin1.Owner != null ? info.Skin1.Owner.OldPosition : Vector3.Zero;

            Box box = (Box)info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0);
            TriangleMesh mesh = (TriangleMesh)info.Skin1.GetPrimitiveOldWorld(info.IndexPrim1);

            BoundingBox bb;
            box.GetBoundingBox(out bb);
            Vector3 tol = new Vector3(collTolerance, collTolerance, collTolerance);
            bb = new BoundingBox(bb.Min - tol, bb.Max + tol);
            mesh.GetTrianglesIntersectingAABox(candidates, ref bb);
            if (candidates.Count == 0)
                return;

            Vector3[] corners;
            box.GetCornerPoints(out corners);
            Vector3 centre = box.GetCentre();
            Vector3 half = box.GetHalfSideLengths();
            Vector3 ax = box.GetAxis(0), ay = box.GetAxis(1), az = box.GetAxis(2);

            contacts.Clear();
            for (int k = 0; k < candidates.Count; k++)
            {
                Triangle tri;
                Vector3 n;
                mesh.GetTriangle(candidates[k], out tri, out n);

                float centreDist = Vector3.Dot(n, centre - tri.Origin);
                if (centreDist < 0)
                    continue;
                float radius = half.X * System.Math.Abs(Vector3.Dot(ax, n)) + half.Y * System.Math.Abs(Vector3.Dot(ay, n)) +
                               half.Z * System.Math.Abs(Vector3.Dot(az, n));
                if (centreDist - radius > collTolerance)
                    continue;

                for (int c = 0; c < 8; c++)
                {
                    float dist = Vector3.Dot(n, corners[c] - tri.Origin);
                    if (dist < collTolerance && IsOverTriangle(corners[c] - dist * n, ref tri))
                        contacts.Add(n, corners[c] - pos0, corners[c] - pos1, -dist);
                }

                for (int v = 0; v < 3; v++)
                {
                    // A triangle corner inside the box: the depth is how far the box must move
                    // along the normal for the corner to leave it.
                    Vector3 p = tri.GetPoint(v);
                    Vector3 rel = p - centre;
                    float depth = ExitDistance(Vector3.Dot(rel, ax), -Vector3.Dot(n, ax), half.X);
                    depth = System.Math.Min(depth, ExitDistance(Vector3.Dot(rel, ay), -Vector3.Dot(n, ay), half.Y));
                    depth = System.Math.Min(depth, ExitDistance(Vector3.Dot(rel, az), -Vector3.Dot(n, az), half.Z));
                    if (depth > 0)
                        contacts.Add(n, p - pos0, p - pos1, depth);
                }
            }
            contacts.Notify(ref info, collisionFunctor);
        }

        /// <summary>
        /// Along one box axis: distance a point at coordinate c moving at rate d (per unit of
        /// travel) goes before it leaves the slab from -h to h; zero or less when outside it.
        /// </summary>
        private static float ExitDistance(float c, float d, float h)
        {
            if (c <= -h || c >= h)
                return 0;
            if (System.Math.Abs(d) < 1.0e-6f)
                return float.MaxValue;
            return ((d > 0 ? h : -h) - c) / d;
        }

        /// <summary>
        /// Whether a point in the triangle's plane lies inside it (with a small margin).
        /// </summary>
        internal static bool IsOverTriangle(Vector3 p, ref Triangle tri)
        {
            Vector3 e0 = tri.Edge0, e1 = tri.Edge1, d = p - tri.Origin;
            float d00 = Vector3.Dot(e0, e0), d01 = Vector3.Dot(e0, e1), d11 = Vector3.Dot(e1, e1);
            float d20 = Vector3.Dot(d, e0), d21 = Vector3.Dot(d, e1);
            float denom = d00 * d11 - d01 * d01;
            if (denom <= 0)
                return false;
            float v = (d11 * d20 - d01 * d21) / denom;
            float w = (d00 * d21 - d01 * d20) / denom;
            const float margin = 1.0e-3f;
            return v >= -margin && w >= -margin && v + w <= 1 + margin;
        }
    }
}
