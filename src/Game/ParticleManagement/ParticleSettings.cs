/*
 * Plain data for one particle effect, loaded by name through the content manager when a
 * ParticleSystem is built. MaxParticles sets the ring size, Duration sets the retirement age, and
 * the velocity ranges and sensitivity shape each new particle. The two blend factors go straight
 * into the render state. Fields the content does not set keep the defaults shown.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Game.ParticleManagement
{
    /// <summary>
    /// Class for some commonly changed particle settings
    /// </summary>
    public class ParticleSettings
    {
        #region Fields

        /// <summary>
        /// The effect that performs the particle animation and drawing.
        /// </summary>
        public Effect ParticleEffect;
        /// <summary>
        /// Used as the key into ParticleEffect.Techniques, so it must name a technique in that
        /// effect.
        /// </summary>
        public string TechniqueName;
        /// <summary>
        /// Maximum number of particles which the system can display at once.
        /// </summary>
        public int MaxParticles = 100;

        /// <summary>
        /// Duration of each particle in its life cicle.
        /// </summary>
        public TimeSpan Duration = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Minimum horizontal speed in units per second of each particle.
        /// </summary>
        public float MinHorizontalVelocity;

        /// <summary>
        /// Maximum horizontal speed in units per second of each particle.
        /// </summary>
        public float MaxHorizontalVelocity;

        /// <summary>
        /// Minimum vertical speed in units per second of each particle.
        /// </summary>
        public float MinVerticalVelocity;

        /// <summary>
        /// Maximum vertical speed in units per second of each particle.
        /// </summary>
        public float MaxVerticalVelocity;

        /// <summary>
        /// How strongly the particles interact with the velocity of their parent trail.
        /// The trail's velocity is multiplied by this value to determine the
        /// starting velocity of a particle.
        /// </summary>
        public float EmitterVelocitySensitivity = 1;

        /// <summary>
        /// Alpha blending state of the particle.
        /// </summary>
        public Blend SourceBlend = Blend.SourceAlpha;

        /// <summary>
        /// Alpha blending state of the particle
        /// </summary>
        public Blend DestinationBlend = Blend.InverseSourceAlpha;
        #endregion
    }
}
