/*
 * Emits particles into a ParticleSystem at a set rate, optionally following a bound scene object
 * with a local offset. Each Update saves the old transform, recomputes the new one, then spaces
 * emissions evenly in time between the two positions. Unused time is carried between frames, so
 * the rate does not depend on frame length. Each particle gets a random box offset and zero
 * velocity. A warmup emits until the system refuses, then advances the system over the time that
 * covers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.ParticleManagement;

namespace Game.SceneManagement.Objects
{
	public class ParticleEmitter : SceneObject
	{

		//*** Instance
		public Transform localTransform = Transform.Identity;
		/// <summary>
		/// When set, transform is rebuilt every Update as localTransform composed with this
		/// object's transform.
		/// </summary>
		private SceneObject bindedNode;
		public ParticleSystem particleSystem;
		/// <summary>
		/// Reciprocal of particlesPerSecond, kept in step by SetEmissionRate.
		/// </summary>
		public float timeBetweenParticles;
		public float particlesPerSecond;
		/// <summary>
		/// Time since the last emission that was not yet enough for the next particle. It carries
		/// over to the next Update.
		/// </summary>
		public float timeLeftOver;
		public Transform previousTransform;
		public bool needWarmup;
		/// <summary>
		/// Per-axis half-size of the random box added to each particle's position.
		/// </summary>
		public Vector3 spread;

		//*************************************************************************
		// Init
		//*************************************************************************

		public ParticleEmitter(SceneContext i_scene, ParticleSystem i_particleSystem, Transform i_transform, float particlesPerSecond, Vector3 i_spread )
			: base(i_scene)
		{
			transform = i_transform;
			particleSystem = i_particleSystem;
			spread = i_spread;
			SetEmissionRate(particlesPerSecond);
		}

		//*************************************************************************
		// Accessors
		//*************************************************************************

		public void SetEmissionRate(float i_particlesPerSecond)
		{
			particlesPerSecond = i_particlesPerSecond;
			// For example, a rate of 20 gives 0.05 seconds between particles. A zero rate gives
			// infinity, but Update emits nothing while the rate is not above zero.
			timeBetweenParticles = 1.0f / i_particlesPerSecond;
		}

		public void BindSceneObject(SceneObject i_node, Transform i_localTransform)
		{
			if (bindedNode != i_node)
			{
				bindedNode = i_node;
			}
			localTransform = i_localTransform;
		}

		//*************************************************************************
		// Update
		//*************************************************************************

		public override void Update(float i_elapsedTime)
		{
			// A zero or negative step is skipped, which also avoids dividing by zero when
			// slerpAmount is computed.
			if (i_elapsedTime <= 0)
				return;

			// Base
			base.Update(i_elapsedTime);

			// Save stuff to nemorize particle last pos
			previousTransform = Transform;

			// Update transforma
			if (bindedNode != null)
				transform = localTransform * bindedNode.Transform;

			// If there is no velocity, no particles will be emitted in this update.
			Vector3 velocity = Vector3.Zero;
			if (particlesPerSecond > 0)
			{
				// See how much (fractional) time has elapsed since this update or warmup
				float effectiveTimeSinceLastEmission = timeLeftOver + i_elapsedTime;
				// Set up a counter for letting the inner look know where we currently are in time
				float timeSinceLastEmission = -timeLeftOver;
				// Emit a particle for each fraction of a second we're at
				while (needWarmup || (effectiveTimeSinceLastEmission > timeBetweenParticles))
				{
					// Update the time accordingly
					timeSinceLastEmission += timeBetweenParticles;
					// Worked example: at 0.05 per particle, with 0.02 left over and a 0.1 frame,
					// the loop emits at 0.03 and 0.08 into the frame (lerp 0.3 and 0.8). It then
					// stops with 0.02 carried over. During warmup the loop ignores this time test
					// and runs until AddParticle returns false. Amounts above 1 then extrapolate
					// past the current position.
					effectiveTimeSinceLastEmission -= timeBetweenParticles;

					// This tells us the position of the system as of the last time we were emitting a particle
					float slerpAmount = timeSinceLastEmission / i_elapsedTime;
					// Figure out exactly where this particle is emitted
					Vector3 position = Vector3.Lerp(previousTransform.Position, transform.Position, slerpAmount);

					Vector3 randVector;
					randVector.X = 2 * RandomGenerator.RandomFloat() - 1;
					randVector.Y = 2 * RandomGenerator.RandomFloat() - 1;
					// Each RandomFloat value r is mapped to 2r minus 1. Multiplying by spread
					// component-wise then offsets the particle inside a box centred on the path.
					randVector.Z = 2 * RandomGenerator.RandomFloat() - 1;
					position += spread * randVector;

					// Now create the particle and break if the system wants us to stop
					if (!particleSystem.AddParticle(position, velocity))
						break;

				}

				// For the next update, we need to remember how much time has gone by "since" the last emission
				timeLeftOver = effectiveTimeSinceLastEmission;

				// Make sure that frames are at least at the rate we told the system we were going to use during warmup
				if (needWarmup)
				{
					// Warmup is cleared after one run, and the leftover time is reset. The system
					// is then updated by the emitted time span beyond this frame's elapsed time.
					timeLeftOver = 0;
					needWarmup = false;
					particleSystem.Update(timeSinceLastEmission - i_elapsedTime);
				}
			}

		}


	}

}
