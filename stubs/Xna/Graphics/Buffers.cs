// Stands in for XNA 3.1's vertex and index buffers, vertex declarations and vertex formats. Nothing is drawn,
// but a buffer keeps the bytes given by SetData and hands them back from GetData (model files are written
// back from them).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public class VertexBuffer : GraphicsResource
    {
        private readonly byte[] bytes;

        public VertexBuffer(GraphicsDevice graphicsDevice, Type vertexType, int elementCount, BufferUsage usage)
            : base(graphicsDevice)
        {
            bytes = new byte[elementCount * Marshal.SizeOf(vertexType)];
        }

        public int SizeInBytes
        {
            get { return bytes.Length; }
        }

        public void GetData<T>(T[] data) where T : struct
        {
            BufferBytes.Read(bytes, data);
        }

        public void SetData<T>(T[] data) where T : struct
        {
            BufferBytes.Write(bytes, data);
        }
    }

    public class IndexBuffer : GraphicsResource
    {
        private readonly byte[] bytes;

        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage)
            : base(graphicsDevice)
        {
            bytes = new byte[elementCount * Marshal.SizeOf(indexType)];
        }

        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize)
            : base(graphicsDevice)
        {
            bytes = new byte[sizeInBytes];
        }

        public int SizeInBytes
        {
            get { return bytes.Length; }
        }

        public void GetData<T>(T[] data) where T : struct
        {
            BufferBytes.Read(bytes, data);
        }

        public void SetData<T>(T[] data) where T : struct
        {
            BufferBytes.Write(bytes, data);
        }
    }

    // Copies between a buffer's bytes and an array of any plain struct, from the start of both.
    internal static class BufferBytes
    {
        internal static void Read<T>(byte[] bytes, T[] data) where T : struct
        {
            Span<byte> target = MemoryMarshal.AsBytes(data.AsSpan());
            // If the array holds more bytes than the buffer, only the buffer's bytes are copied
            // and the rest of the array is left as it was, where XNA throws. For example, a
            // 24-byte buffer read into a 3-element Vector3 array (36 bytes) fills only the first
            // two elements.
            int count = Math.Min(bytes.Length, target.Length);
            bytes.AsSpan(0, count).CopyTo(target);
        }

        internal static void Write<T>(byte[] bytes, T[] data) where T : struct
        {
            ReadOnlySpan<byte> source = MemoryMarshal.AsBytes(data.AsSpan());
            // In the same way, an array longer than the buffer has its extra bytes dropped without
            // error, where XNA throws.
            int count = Math.Min(bytes.Length, source.Length);
            source.Slice(0, count).CopyTo(bytes);
        }
    }

    public class VertexDeclaration : GraphicsResource
    {
        private readonly VertexElement[] elements;

        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
            : base(graphicsDevice)
        {
            this.elements = (VertexElement[])elements.Clone();
        }

        public VertexElement[] GetVertexElements()
        {
            return (VertexElement[])elements.Clone();
        }
    }

    public struct VertexElement
    {
        private short stream;
        private short offset;
        private VertexElementFormat format;
        private VertexElementMethod method;
        private VertexElementUsage usage;
        private byte usageIndex;

        public VertexElement(short stream, short offset, VertexElementFormat elementFormat,
            VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            this.stream = stream;
            this.offset = offset;
            this.format = elementFormat;
            this.method = elementMethod;
            this.usage = elementUsage;
            this.usageIndex = usageIndex;
        }

        public short Stream
        {
            get { return stream; }
            set { stream = value; }
        }

        public short Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        public VertexElementFormat VertexElementFormat
        {
            get { return format; }
            set { format = value; }
        }

        public VertexElementMethod VertexElementMethod
        {
            get { return method; }
            set { method = value; }
        }

        public VertexElementUsage VertexElementUsage
        {
            get { return usage; }
            set { usage = value; }
        }

        public byte UsageIndex
        {
            get { return usageIndex; }
            set { usageIndex = value; }
        }
    }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
        };

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }
    }

    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }
    }

    public sealed class VertexStream
    {
        public VertexBuffer VertexBuffer { get; private set; }
        public int OffsetInBytes { get; private set; }
        public int VertexStride { get; private set; }

        internal VertexStream()
        {
        }

        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = vertexBuffer;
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
                streams[i] = new VertexStream();
        }

        public VertexStream this[int index]
        {
            get { return streams[index]; }
        }
    }
}
