/*
 * Results of testing a bounding box against an octree leaf, with explicit values 0 to 3.
 */
namespace Game.SceneManagement
{
	/// <summary>
	/// Defines the result of a bounding box vs octree leaf
	/// containment test.
	/// </summary>
	public enum OctreeIntersectionType
	{
		None = 0,
		Inside = 1,
		Edge = 2,
		Point = 3,
	};
}
