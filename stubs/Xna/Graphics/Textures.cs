// Stands in for XNA 3.1's graphics resources, textures, render targets and depth buffers. Nothing is drawn:
// each object keeps its size and format, and a texture keeps the pixels given to it (blank until then).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class GraphicsResource : IDisposable
    {
        private readonly GraphicsDevice graphicsDevice;

        internal GraphicsResource(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDevice; }
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            // This only sets the flag, and the object keeps working afterwards. XNA releases the
            // resource, and later use throws ObjectDisposedException.
            IsDisposed = true;
        }
    }

    public abstract class Texture : GraphicsResource
    {
        internal Texture(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }
    }

    public class Texture2D : Texture
    {
        private readonly int width;
        private readonly int height;
        // Pixel bytes as last set; null while the texture is blank.
        private byte[] pixels;

        internal Texture2D(GraphicsDevice graphicsDevice, int width, int height)
            : base(graphicsDevice)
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

        public void GetData<T>(T[] data) where T : struct
        {
            Span<byte> target = MemoryMarshal.AsBytes(data.AsSpan());
            target.Clear();
            if (pixels != null)
                pixels.AsSpan(0, Math.Min(pixels.Length, target.Length)).CopyTo(target);
        }

        public void SetData<T>(T[] data) where T : struct
        {
            pixels = MemoryMarshal.AsBytes(data.AsSpan()).ToArray();
        }

        // Every pixel becomes the colour (what a resolve of a cleared back buffer gives).
        internal void Fill(Color color)
        {
            uint[] packed = new uint[width * height];
            Array.Fill(packed, color.PackedValue);
            SetData(packed);
        }
    }

    public class ResolveTexture2D : Texture2D
    {
        /// <summary>
        /// The level count and format are dropped; the texture keeps only its size.
        /// </summary>
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height)
        {
        }
    }

    public abstract class RenderTarget : GraphicsResource
    {
        private readonly int width;
        private readonly int height;
        private readonly SurfaceFormat format;
        private readonly MultiSampleType multiSampleType;
        private readonly int multiSampleQuality;

        internal RenderTarget(GraphicsDevice graphicsDevice, int width, int height, SurfaceFormat format,
            MultiSampleType multiSampleType, int multiSampleQuality)
            : base(graphicsDevice)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            this.multiSampleType = multiSampleType;
            this.multiSampleQuality = multiSampleQuality;
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        public SurfaceFormat Format
        {
            get { return format; }
        }

        public MultiSampleType MultiSampleType
        {
            get { return multiSampleType; }
        }

        public int MultiSampleQuality
        {
            get { return multiSampleQuality; }
        }
    }

    public class RenderTarget2D : RenderTarget
    {
        private Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format,
            MultiSampleType multiSampleType, int multiSampleQuality, RenderTargetUsage usage)
            : base(graphicsDevice, width, height, format, multiSampleType, multiSampleQuality)
        {
        }

        // The same texture each time, as in XNA 3.1.
        public Texture2D GetTexture()
        {
            // Nothing is rendered into this texture, so it stays blank until SetData is called,
            // while XNA's holds what was drawn to the target.
            if (texture == null)
                texture = new Texture2D(GraphicsDevice, Width, Height);
            return texture;
        }
    }

    public class DepthStencilBuffer : IDisposable
    {
        private readonly int width;
        private readonly int height;
        private readonly DepthFormat format;

        /// <summary>
        /// The device and multisample arguments are not kept.
        /// </summary>
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format,
            MultiSampleType multiSampleType, int multiSampleQuality)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        public DepthFormat Format
        {
            get { return format; }
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
