/*
 * Per-frame draw entry for one particle system: its emitter, the bounding box used for frustum
 * culling, and flags that mark it as hidden in darkness or excluded from shadow casting.
 */
using Microsoft.Xna.Framework;

namespace Game.ParticleManagement
{
	public struct ParticleRenderData
	{
		/// <summary>
		/// Particle system that we need to draw for this frame.
		/// </summary>
		public ParticleSystem emitter;

		/// <summary>
		/// Bounding box for this particle system; used in frustum culling.
		/// </summary>
		public BoundingBox aabb;

		/// <summary>
		/// True if the particle system is located somewhere within darkness.
		/// </summary>
		public bool invisible;

		/// <summary>
		/// The particle system shouldn't cast a shadow
		/// </summary>
		public bool notShadowCaster;
	}
}
