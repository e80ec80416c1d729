// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Graphics.GraphicsDevice: keeps its state and draws nothing.
// It is also the text screen: SpriteBatch.DrawString hands it the frame's strings, and Present() joins them
// (in draw order, a string repeated at once shown once, " | " between them, newlines made spaces) into ScreenText, printing that line to standard
// output when it differs from the last printed line and a second has passed since the last print.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The device is built with no adapter, window or parameters and has a fixed 1280 x 720 back
    /// buffer until Reset. Clear and the Draw methods ignore their arguments. The settings the game
    /// writes (viewport, render state, streams, indices, declaration) are kept so the game can read
    /// them back. The screen-text fields are static, so every device shares one ScreenText and one
    /// print throttle, while each device gathers its own frame strings.
    /// </summary>
    public class GraphicsDevice
    {
        private static readonly object screenLock = new object();
        private static readonly Stopwatch screenClock = Stopwatch.StartNew();
        private static string lastPrinted = string.Empty;
        private static TimeSpan lastPrintTime = TimeSpan.MinValue;
        private static string screenText = string.Empty;

        private readonly List<string> frameStrings = new List<string>();
        private readonly PresentationParameters presentationParameters = new PresentationParameters();
        private readonly RenderState renderState = new RenderState();
        private readonly VertexStreamCollection vertices = new VertexStreamCollection();
        private RenderTarget2D renderTarget;

        internal GraphicsDevice()
        {
            presentationParameters.BackBufferWidth = 1280;
            presentationParameters.BackBufferHeight = 720;
            Viewport = BackBufferViewport();
            DepthStencilBuffer = new DepthStencilBuffer(this, 1280, 720, DepthFormat.Depth24);
        }

        // Stand-in (tests): the line the last Present() showed.
        public static string ScreenText
        {
            get
            {
                lock (screenLock)
                {
                    return screenText;
                }
            }
        }

        public PresentationParameters PresentationParameters
        {
            get { return presentationParameters; }
        }

        public Viewport Viewport { get; set; }

        public RenderState RenderState
        {
            get { return renderState; }
        }

        public DepthStencilBuffer DepthStencilBuffer { get; set; }

        public VertexDeclaration VertexDeclaration { get; set; }

        public IndexBuffer Indices { get; set; }

        public VertexStreamCollection Vertices
        {
            get { return vertices; }
        }

        internal void Reset(PresentationParameters parameters)
        {
            // A size left at 0 means the default, as a window would give.
            presentationParameters.BackBufferWidth = parameters.BackBufferWidth > 0 ? parameters.BackBufferWidth : 1280;
            presentationParameters.BackBufferHeight = parameters.BackBufferHeight > 0 ? parameters.BackBufferHeight : 720;
            presentationParameters.MultiSampleType = parameters.MultiSampleType;
            presentationParameters.MultiSampleQuality = parameters.MultiSampleQuality;
            Viewport = BackBufferViewport();
            DepthStencilBuffer = new DepthStencilBuffer(this, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight, DepthFormat.Depth24);
        }

        private Viewport BackBufferViewport()
        {
            Viewport viewport = new Viewport();
            viewport.Width = presentationParameters.BackBufferWidth;
            viewport.Height = presentationParameters.BackBufferHeight;
            return viewport;
        }

        // As in XNA, setting a target sets the viewport to its size; null goes back to the back buffer.
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            // Targets at other indices are ignored here, where XNA binds the target to that slot.
            if (renderTargetIndex != 0)
            {
                return;
            }
            this.renderTarget = renderTarget;
            if (renderTarget == null)
            {
                Viewport = BackBufferViewport();
            }
            else
            {
                Viewport viewport = new Viewport();
                viewport.Width = renderTarget.Width;
                viewport.Height = renderTarget.Height;
                Viewport = viewport;
            }
        }

        public void Clear(Color color)
        {
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
        {
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount)
        {
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, short[] indexData, int indexOffset, int primitiveCount)
        {
        }

        internal void AddScreenString(string text)
        {
            if (text == null)
            {
                return;
            }
            string line = text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
            lock (screenLock)
            {
                // A shadowed string is drawn twice in a row: it is shown once.
                if (frameStrings.Count == 0 || frameStrings[frameStrings.Count - 1] != line)
                {
                    frameStrings.Add(line);
                }
            }
        }

        public void Present()
        {
            string toPrint = null;
            lock (screenLock)
            {
                screenText = string.Join(" | ", frameStrings.ToArray());
                frameStrings.Clear();
                TimeSpan now = screenClock.Elapsed;
                if (screenText != lastPrinted && (lastPrintTime == TimeSpan.MinValue || now - lastPrintTime >= TimeSpan.FromSeconds(1)))
                {
                    lastPrinted = screenText;
                    lastPrintTime = now;
                    toPrint = screenText;
                }
            }
            if (toPrint != null)
            {
                Console.WriteLine(toPrint);
            }
        }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }

        public int BackBufferHeight { get; set; }

        public MultiSampleType MultiSampleType { get; set; }

        public int MultiSampleQuality { get; set; }
    }

    public struct Viewport
    {
        public int Width { get; set; }

        public int Height { get; set; }

        // The middle 90% of the viewport.
        public Rectangle TitleSafeArea
        {
            get
            {
                int marginX = (int)(Width * 0.05f);
                int marginY = (int)(Height * 0.05f);
                return new Rectangle(marginX, marginY, Width - 2 * marginX, Height - 2 * marginY);
            }
        }
    }

    public class RenderState
    {
        internal RenderState()
        {
            DepthBufferEnable = true;
            DepthBufferWriteEnable = true;
            DepthBufferFunction = CompareFunction.LessEqual;
            CullMode = CullMode.CullCounterClockwiseFace;
            SourceBlend = (Blend)2;
            DestinationBlend = (Blend)1;
            BlendFunction = BlendFunction.Add;
            AlphaBlendOperation = BlendFunction.Add;
            ColorWriteChannels = ColorWriteChannels.All;
            PointSizeMax = 64f;
        }

        public bool AlphaBlendEnable { get; set; }

        public BlendFunction AlphaBlendOperation { get; set; }

        public CompareFunction AlphaFunction { get; set; }

        public bool AlphaTestEnable { get; set; }

        public BlendFunction BlendFunction { get; set; }

        public ColorWriteChannels ColorWriteChannels { get; set; }

        public CullMode CullMode { get; set; }

        public bool DepthBufferEnable { get; set; }

        public CompareFunction DepthBufferFunction { get; set; }

        public bool DepthBufferWriteEnable { get; set; }

        public Blend DestinationBlend { get; set; }

        public Blend SourceBlend { get; set; }

        public float PointSizeMax { get; set; }

        public bool PointSpriteEnable { get; set; }

        public int ReferenceAlpha { get; set; }
    }

    public class GraphicsAdapter
    {
        private static readonly GraphicsAdapter defaultAdapter = new GraphicsAdapter();
        private readonly DisplayMode currentDisplayMode = new DisplayMode();

        private GraphicsAdapter()
        {
        }

        public static GraphicsAdapter DefaultAdapter
        {
            get { return defaultAdapter; }
        }

        public DisplayMode CurrentDisplayMode
        {
            get { return currentDisplayMode; }
        }

        // Every format is supported: nothing is drawn.
        public bool CheckDeviceFormat(DeviceType deviceType, SurfaceFormat adapterFormat, TextureUsage usage, QueryUsages queryUsages, ResourceType resourceType, SurfaceFormat checkFormat)
        {
            return true;
        }
    }

    public class DisplayMode
    {
        internal DisplayMode()
        {
        }

        public SurfaceFormat Format
        {
            // Always Color here, where XNA reports the display's actual format.
            get { return SurfaceFormat.Color; }
        }
    }
}
