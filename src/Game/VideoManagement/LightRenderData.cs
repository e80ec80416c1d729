/*
 * Per-frame light snapshot: clip distances, the world matrix and its inverse, the shadow
 * view-projection matrix and frustum, light and ambient colours as vectors, and the light
 * direction.
 */
using Microsoft.Xna.Framework;

namespace Game.VideoManagement
{
	/// <summary>
	/// Describes everything that the video manager needs to know about
	/// a light might to be rendered in the current frame.
	/// </summary>
	public struct LightRenderData
	{
		public float FarPlaneDistance;
		public float NearPlaneDistance;

		public Matrix worldMatrix;
		public Matrix worldMatrixInv;

		public Matrix shadowViewProjectionMatrix;

		public BoundingFrustum frustum;
		
		public Vector3 Color;
		public Vector3 AmbientColor;

		public Vector3 Direction;		
	}
}
