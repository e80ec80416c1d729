/*
 * One contact found in an octree: the node and polygon hit, where and how deep, and the squared
 * distance that orders contacts nearest first when a list of them is sorted.
 */
using System;
using Microsoft.Xna.Framework;

namespace Game.SceneManagement
{
    public struct OctreeIntersection : IComparable<OctreeIntersection>
    {
        public OctreeNode Node;
        /// <summary>
        /// Triangle index inside Node: its corners are Node.Indices[PolygonIndex * 3 + 0..2] and
        /// its plane is Node.Planes[PolygonIndex].
        /// </summary>
        public int PolygonIndex;
        public OctreeIntersectionType IntersectType;
        public Vector3 IntersectionPoint;
        public Vector3 IntersectionNormal;
        /// <summary>
        /// How far a sphere reaches past the polygon; zero for ray hits.
        /// </summary>
        public float IntersectionDepth;
        public float DistanceSquared;

        public int CompareTo(OctreeIntersection other)
        {
            if (DistanceSquared > other.DistanceSquared)
                return 1;
            else if (DistanceSquared < other.DistanceSquared)
                return -1;

            return 0;
        }
    }
}
