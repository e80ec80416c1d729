// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Graphics graphics resources: textures, render targets and depth
// buffers. They keep their sizes and hold no pixels.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Dispose releases nothing here. These types also lack the IsDisposed and GraphicsDevice
    /// properties that XNA's resources have.
    /// </summary>
    public abstract class GraphicsResource : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public abstract class Texture : GraphicsResource
    {
    }

    public class Texture2D : Texture
    {
        private readonly int width;
        private readonly int height;

        internal Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }
    }

    public abstract class RenderTarget : GraphicsResource
    {
        private readonly int width;
        private readonly int height;

        internal RenderTarget(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }
    }

    public class RenderTarget2D : RenderTarget
    {
        private readonly Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, RenderTargetUsage usage)
            : base(width, height)
        {
            // The level count, format and usage are ignored; only the size is kept.
            texture = new Texture2D(width, height);
        }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality, RenderTargetUsage usage)
            : this(graphicsDevice, width, height, numberLevels, format, usage)
        {
        }

        // The target's contents as a texture of the target's size.
        public Texture2D GetTexture()
        {
            return texture;
        }
    }

    public class DepthStencilBuffer : GraphicsResource
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format)
        {
        }

        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
        {
        }
    }
}
