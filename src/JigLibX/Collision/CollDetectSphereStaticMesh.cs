/*
 * Tests a sphere against a static triangle mesh. Each triangle whose front faces the sphere's
 * centre and whose nearest point is within the radius (plus tolerance) gives one contact, with the
 * normal from that point to the centre. The contacts of all triangles go out together, grouped by
 * normal direction.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Geometry;
using JigLibX.Math;

namespace JigLibX.Collision
{
    public class CollDetectSphereStaticMesh : DetectFunctor
    {
        private List<int> candidates = new List<int>();
        private MeshContacts contacts = new MeshContacts();

        public CollDetectSphereStaticMesh()
            : base("SphereStaticMesh", (int)PrimitiveType.Sphere, (int)PrimitiveType.TriangleMesh)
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

            Sphere sphere = (Sphere)info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0);
            TriangleMesh mesh = (TriangleMesh)info.Skin1.GetPrimitiveOldWorld(info.IndexPrim1);
            Vector3 centre = sphere.Position;
            // reach is the radius plus the tolerance; every test below uses it.
            float reach = sphere.Radius + collTolerance;

            // The query box has sides of 2 * reach around the centre, so it holds any triangle
            // that could be in reach.
            BoundingBox bb = new BoundingBox(centre - new Vector3(reach, reach, reach), centre + new Vector3(reach, reach, reach));
            mesh.GetTrianglesIntersectingAABox(candidates, ref bb);
            if (candidates.Count == 0)
                return;

            // contacts persists across calls, so clearing it drops the last pair's results.
            contacts.Clear();
            for (int k = 0; k < candidates.Count; k++)
            {
                Triangle tri;
                Vector3 n;
                mesh.GetTriangle(candidates[k], out tri, out n);
                float centreDist = Vector3.Dot(n, centre - tri.Origin);
                // A centre behind the plane, or further from it than reach, is rejected before the
                // costlier exact distance.
                if (centreDist < 0 || centreDist > reach)
                    continue;
                Vector3 closest;
                // The nearest point can lie on an edge or corner, so distSq may exceed the plane
                // distance squared.
                float distSq = Distance.PointTriangleDistanceSq(out closest, centre, ref tri);
                if (distSq > reach * reach)
                    continue;
                float dist = (float)System.Math.Sqrt(distSq);
                // A centre lying on the triangle gives no direction, so the face normal stands in.
                Vector3 normal = dist > JiggleMath.Epsilon ? (centre - closest) / dist : n;
                float depth = sphere.Radius - dist;
                // pt is midway between the sphere's surface and the nearest point. With radius 1
                // and dist 0.8, depth is 0.2 and pt is 0.9 from the centre.
                Vector3 pt = centre - (sphere.Radius - 0.5f * depth) * normal;
                contacts.Add(normal, pt - pos0, pt - pos1, depth);
            }
            contacts.Notify(ref info, collisionFunctor);
        }
    }
}
