/*
 * Gathers the contacts a primitive makes with many triangles of a mesh and reports them as a few
 * contact sets, one per direction: contacts whose normals are close share a set (and the average
 * of their normals), so a floor reports one set and a floor-and-wall corner two. A set keeps at
 * most MaxPoints points, the deepest ones.
 */
using Microsoft.Xna.Framework;
using JigLibX.Math;

namespace JigLibX.Collision
{
    internal class MeshContacts
    {
        private const int MaxGroups = 4;
        private const int MaxPoints = 16;
        private const float SameDirection = 0.9f;

        private Vector3[] normalSums = new Vector3[MaxGroups];
        private int[] counts = new int[MaxGroups];
        private SmallCollPointInfo[][] points = new SmallCollPointInfo[MaxGroups][];
        private int numGroups;

        public MeshContacts()
        {
            for (int i = 0; i < MaxGroups; i++)
                points[i] = new SmallCollPointInfo[MaxPoints];
        }

        public void Clear()
        {
            numGroups = 0;
        }

        public void Add(Vector3 normal, Vector3 r0, Vector3 r1, float depth)
        {
            int group = -1;
            float bestDot = -2;
            for (int i = 0; i < numGroups; i++)
            {
                Vector3 n = normalSums[i];
                JiggleMath.NormalizeSafe(ref n);
                float dot = Vector3.Dot(n, normal);
                if (dot > bestDot) { bestDot = dot; group = i; }
            }
            if (group < 0 || (bestDot < SameDirection && numGroups < MaxGroups))
            {
                group = numGroups++;
                normalSums[group] = Vector3.Zero;
                counts[group] = 0;
            }

            normalSums[group] += normal;
            SmallCollPointInfo[] pts = points[group];
            if (counts[group] < MaxPoints)
            {
                pts[counts[group]++] = new SmallCollPointInfo(r0, r1, depth);
                return;
            }
            int shallowest = 0;
            for (int i = 1; i < MaxPoints; i++)
                if (pts[i].InitialPenetration < pts[shallowest].InitialPenetration) shallowest = i;
            if (depth > pts[shallowest].InitialPenetration)
                pts[shallowest] = new SmallCollPointInfo(r0, r1, depth);
        }

        public unsafe void Notify(ref CollDetectInfo info, CollisionFunctor collisionFunctor)
        {
            for (int i = 0; i < numGroups; i++)
            {
                Vector3 n = normalSums[i];
                JiggleMath.NormalizeSafe(ref n);
                fixed (SmallCollPointInfo* p = points[i])
                {
                    collisionFunctor.CollisionNotify(ref info, ref n, p, counts[i]);
                }
            }
        }
    }
}
