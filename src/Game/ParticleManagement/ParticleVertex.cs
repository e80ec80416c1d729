/*
 * Describes one particle vertex and the matching vertex declaration, which reads all four fields
 * from a single stream.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.ParticleManagement
{
    /// <summary>
    /// Custom vertex structure for drawing particles.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct ParticleVertex
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Random;
        public float Time;

        /// <summary>
        /// This must equal the field sizes in order: 12 bytes for Position, 12 for Velocity, 4 for
        /// the packed Color and 4 for Time, giving 32.
        /// </summary>
        public const int SizeInBytes = 32;


        /// <summary>
        /// The offsets 0, 12, 24 and 28 follow the sequential field layout. Velocity is exposed to
        /// the shader as Normal, Random as Color and Time as TextureCoordinate 0.
        /// </summary>
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0,  VertexElementFormat.Vector3,VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 28, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
    }

    
}
