/*
 * Pairs two collision skins with the index of the primitive in each that a detect function should
 * test. Detect functions read each skin's old and new world primitives through these indexes, and
 * may swap the two sides so that a particular primitive type comes first. As a struct it is copied
 * on assignment, so such a swap changes only the detect function's own copy.
 */
using System;
using Microsoft.Xna.Framework;

namespace JigLibX.Collision
{
	/// <summary>
	/// Structure to hold information about collision.
	/// </summary>
	public struct CollDetectInfo
	{
		/// <summary>
		/// Index of the primitve in PhysObj0's CollisionSkin
		/// </summary>
		public int IndexPrim0;

		/// <summary>
		/// Index of the primitve in PhysObj1's CollisionSkin
		/// </summary>
		public int IndexPrim1;

		/// <summary>
		/// CollisionSkin of PhysObj0
		/// </summary>
		public CollisionSkin Skin0;

		/// <summary>
		/// CollisionSkin of PhysObj1
		/// </summary>
		public CollisionSkin Skin1;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="skin0">CollisionSkin of PhysObj0.</param>
        /// <param name="skin1">CollisionSkin of PhysObj1.</param>
        /// <param name="indexPrim0">Index of the primitive in Skin0.</param>
        /// <param name="indexPrim1">Index of the primitive in Skin1.</param>
		public CollDetectInfo(CollisionSkin skin0, CollisionSkin skin1,
			int indexPrim0, int indexPrim1)
		{
			IndexPrim0 = indexPrim0;
			IndexPrim1 = indexPrim1;
			Skin0 = skin0;
			Skin1 = skin1;
		}

		/// <summary>
		/// Gets an empty instance with no skins and zero primitive indices.
		/// </summary>
		public static CollDetectInfo Empty{
			get{
				// Both skins are null, so reading Owner or a primitive through this value throws a
				// NullReferenceException.
				return new CollDetectInfo(null, null, 0, 0);
			}
		}
	}
}
