/*
 * Per-frame camera snapshot for the video manager: clip distances, field of view, the world, view,
 * projection and combined view-projection matrices, the frustum and a visible bounding box.
 */
using Microsoft.Xna.Framework;

namespace Game.VideoManagement
{
	/// <summary>
	/// Describes everything that the video manager needs to know about a camera for
	/// use in a given frame.
	/// </summary>
	public struct CameraRenderData
	{
		public float nearPlaneDistance;
		public float farPlaneDistance;

		public float fieldOfView;

		public Matrix worldMatrix;
		public Matrix viewMatrix;
		public Matrix projectionMatrix;
		public Matrix viewProjectionMatrix;
		
		public BoundingFrustum frustum;

		public BoundingBox visibleBox;
	}
}
