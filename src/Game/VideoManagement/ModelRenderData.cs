/*
 * Per-model draw entry: bounding sphere, world matrix, per-joint matrices, a visibility-test
 * result flag and an optional RGBA colour multiplier.
 */
using Microsoft.Xna.Framework;

namespace Game.VideoManagement
{
	/// <summary>
	/// Holds data required to render a given model.
	/// </summary>
	public struct ModelRenderData
	{
		public BoundingSphere aabs;
		public Matrix worldMatrix;

		public Matrix[] jointMatrices;

		public bool VisibilityTestFailed;

		public bool ColorMultiplierEnabled;
		public Vector4 ColorMultiplier;	// RGBA values; times between 0 (invisible) and 1 (fully visible)
	}
}
