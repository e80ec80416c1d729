// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Graphics vertex and index data: declarations, elements, buffers
// (which keep the data set on them) and the device's vertex streams. Nothing is sent to a GPU.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Buffers here store the typed array they were given rather than bytes in a vertex layout, so
    /// the declarations only supply strides. The SetDataOptions, BufferUsage and device arguments
    /// are ignored.
    /// </summary>
    public struct VertexElement
    {
        internal short Stream;
        internal short Offset;
        internal VertexElementFormat Format;
        internal VertexElementMethod Method;
        internal VertexElementUsage Usage;
        internal byte UsageIndex;

        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            Format = elementFormat;
            Method = elementMethod;
            Usage = elementUsage;
            UsageIndex = usageIndex;
        }
    }

    public class VertexDeclaration : GraphicsResource
    {
        private readonly VertexElement[] elements;

        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
            this.elements = (VertexElement[])elements.Clone();
        }

        public VertexElement[] GetVertexElements()
        {
            return (VertexElement[])elements.Clone();
        }

        // The stride of a stream: the end of its last-ending element.
        public static int GetVertexStrideSize(VertexElement[] elements, int stream)
        {
            int stride = 0;
            foreach (VertexElement element in elements)
            {
                if (element.Stream == stream)
                {
                    stride = Math.Max(stride, element.Offset + FormatSize(element.Format));
                }
            }
            return stride;
        }

        private static int FormatSize(VertexElementFormat format)
        {
            switch (format)
            {
                case VertexElementFormat.Single:
                case VertexElementFormat.Color:
                    return 4;
                case VertexElementFormat.Vector2:
                    return 8;
                case VertexElementFormat.Vector3:
                    return 12;
                default:
                    return 0;
            }
        }
    }

    public class VertexBuffer : GraphicsResource
    {
        // The data last set: the array given (copied), or the raw bytes a content file held.
        internal Array Data;

        internal VertexBuffer(Array data)
        {
            Data = data;
        }

        public void SetData<T>(T[] data) where T : struct
        {
            Data = (T[])data.Clone();
        }
    }

    public class DynamicVertexBuffer : VertexBuffer
    {
        private readonly int sizeInBytes;

        public DynamicVertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
            : base(null)
        {
            this.sizeInBytes = sizeInBytes;
        }

        public bool IsContentLost
        {
            // Always false here, where XNA reports true after the device has lost the buffer's
            // contents.
            get { return false; }
        }

        // Copies elementCount elements from startIndex into the buffer at offsetInBytes / vertexStride.
        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride, SetDataOptions options) where T : struct
        {
            int capacity = vertexStride > 0 ? sizeInBytes / vertexStride : data.Length;
            T[] store = Data as T[];
            if (store == null || store.Length < capacity)
            {
                store = new T[Math.Max(capacity, elementCount)];
                Data = store;
            }
            int first = vertexStride > 0 ? offsetInBytes / vertexStride : 0;
            // Elements past the end of the buffer are dropped silently here, where XNA throws. For
            // example, with sizeInBytes 160 and stride 16 the capacity is 10; offset 32 starts at
            // element 2, and of 12 elements only 8 are copied.
            int count = Math.Min(elementCount, store.Length - first);
            if (count > 0)
            {
                Array.Copy(data, startIndex, store, first, count);
            }
        }
    }

    public class IndexBuffer : GraphicsResource
    {
        internal readonly bool SixteenBits;
        internal readonly byte[] Data;

        internal IndexBuffer(bool sixteenBits, byte[] data)
        {
            SixteenBits = sixteenBits;
            Data = data;
        }
    }

    public sealed class VertexStream
    {
        internal VertexBuffer Source;
        internal int OffsetInBytes;
        internal int VertexStride;

        internal VertexStream()
        {
        }

        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
            Source = vb;
            OffsetInBytes = offsetInBytes;
            VertexStride = vertexStride;
        }
    }

    public sealed class VertexStreamCollection
    {
        private readonly VertexStream[] streams = new VertexStream[16];

        internal VertexStreamCollection()
        {
            for (int i = 0; i < streams.Length; i++)
            {
                streams[i] = new VertexStream();
            }
        }

        public VertexStream this[int index]
        {
            get { return streams[index]; }
        }
    }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }

        public static VertexElement[] VertexElements
        {
            get
            {
                return new VertexElement[]
                {
                    new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                    new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
                };
            }
        }
    }

    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }

        public static VertexElement[] VertexElements
        {
            get
            {
                return new VertexElement[]
                {
                    new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                    new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
                };
            }
        }
    }
}
