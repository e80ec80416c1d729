/*
 * Pairs an octree node with its squared distance. CompareTo orders by that distance, ascending, so
 * sorting a list of these puts the nearest nodes first, and equal distances compare as equal.
 */
using System;
using Microsoft.Xna.Framework;

namespace Game.SceneManagement
{
	/// <summary>
	/// Utilized for sorting nodes.
	/// </summary>
	public struct VisibleOctreeNode : IComparable<VisibleOctreeNode>
	{
		public float DistanceSquared;
		public OctreeNode Node;


		public VisibleOctreeNode(float distSquared, OctreeNode node)
		{
			this.DistanceSquared = distSquared;
			this.Node = node;
		}


        public int CompareTo(VisibleOctreeNode other)
        {
            if (DistanceSquared > other.DistanceSquared)
                return 1;
            else if (DistanceSquared < other.DistanceSquared)
                return -1;

            return 0;
        }
	}
}
