/*
 * Describes a planar parallelogram by an origin corner and two edge vectors. Any point on it is a
 * weighted sum of those three vectors.
 */
#region Using Statements
using Microsoft.Xna.Framework;
#endregion

namespace JigLibX.Geometry
{
	/// <summary>
	/// This structure is representation of rectangle.
	/// This structure is very simple and describes rectangle with world origin,
	/// first and second axis. To get a point on the rectangle you have to call method
	/// GetPoint(t0, t1).
	/// </summary>
	public struct Rectangle
	{
		public Vector3 Origin;
		public Vector3 Edge0, Edge1;

		public Rectangle(Vector3 origin, Vector3 edge0, Vector3 edge1)
		{
			this.Origin = origin;
			this.Edge0 = edge0;
			this.Edge1 = edge1;

		}

		/// <summary>
		/// Returns a point on the rectangle.
		/// </summary>
		public Vector3 GetPoint(float t0, float t1)
		{
			// With t0 and t1 each from 0 to 1 the point stays on the shape. Values outside that
			// range move off it in the same plane. For example, (0.5, 0.5) gives the centre, and
			// (1, 1) gives the corner opposite Origin.
			return Origin + t0 * Edge0 + t1 * Edge1;
		}

	}
}
