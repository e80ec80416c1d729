/*
 * Reads one ParticleSettings object from compiled content by pulling its fields from the input
 * stream in a fixed sequence and assigning each to a new settings object. The effect, the duration
 * and the two blend values come through ReadObject, and the rest are read as raw strings, ints or
 * floats.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
namespace Game.ParticleManagement
{
    /// <summary>
    /// Custom content reader for loading ParticleSettings objects.
    /// </summary>
    class ParticleSettingsReader : ContentTypeReader<ParticleSettings>
    {
        protected override ParticleSettings Read(ContentReader input, ParticleSettings existingInstance)
        {
            // A new object is always built and returned; existingInstance is ignored. The reads
            // must stay in the exact order the values were written, because a change in order or
            // type shifts every value that follows.
            ParticleSettings settings = new ParticleSettings();
            settings.ParticleEffect = input.ReadObject<Microsoft.Xna.Framework.Graphics.Effect>();
            settings.TechniqueName = input.ReadString();
            settings.MaxParticles = input.ReadInt32();
            settings.Duration = input.ReadObject<TimeSpan>();
            settings.EmitterVelocitySensitivity = input.ReadSingle();
            settings.MinHorizontalVelocity = input.ReadSingle();
            settings.MaxHorizontalVelocity = input.ReadSingle();
            settings.MinVerticalVelocity = input.ReadSingle();
            settings.MaxVerticalVelocity = input.ReadSingle();
            settings.SourceBlend = input.ReadObject<Microsoft.Xna.Framework.Graphics.Blend>();
            settings.DestinationBlend = input.ReadObject<Microsoft.Xna.Framework.Graphics.Blend>();
            return settings;
        }
    }
}
