// Stands in for XNA 3.1's GraphicsDevice and the state it carries. Nothing is drawn: draw calls do nothing,
// while render states, render targets, sampler states, vertex streams, buffers and the viewport keep the
// values set. The back buffer has the size the GraphicsDeviceManager asks for; a resolve of it gives the
// colour it was last cleared to.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The device here is built internally from just a back-buffer size, while XNA 3.1's
    /// GraphicsDevice has a public constructor taking an adapter, device type, window handle and
    /// presentation parameters.
    /// </summary>
    public class GraphicsDevice : IDisposable
    {
        private readonly PresentationParameters presentationParameters = new PresentationParameters();
        private readonly RenderState renderState = new RenderState();
        private readonly SamplerStateCollection samplerStates = new SamplerStateCollection();
        private readonly VertexStreamCollection vertices = new VertexStreamCollection();
        private readonly GraphicsDeviceCapabilities capabilities = new GraphicsDeviceCapabilities();
        private readonly RenderTarget[] renderTargets = new RenderTarget[4];
        private Viewport viewport;
        private Color backBufferColor;

        internal GraphicsDevice(int backBufferWidth, int backBufferHeight)
        {
            presentationParameters.BackBufferWidth = backBufferWidth;
            presentationParameters.BackBufferHeight = backBufferHeight;
            viewport.Width = backBufferWidth;
            viewport.Height = backBufferHeight;
            viewport.MaxDepth = 1f;
            DepthStencilBuffer = new DepthStencilBuffer(this, backBufferWidth, backBufferHeight,
                DepthFormat.Depth24Stencil8, MultiSampleType.None, 0);
        }

        public PresentationParameters PresentationParameters
        {
            get { return presentationParameters; }
        }

        public Viewport Viewport
        {
            get { return viewport; }
            set { viewport = value; }
        }

        public DisplayMode DisplayMode
        {
            // The display mode is fixed: its format is always Color, whatever the real display
            // uses.
            get { return GraphicsAdapter.DefaultAdapter.CurrentDisplayMode; }
        }

        public GraphicsDeviceCapabilities GraphicsDeviceCapabilities
        {
            get { return capabilities; }
        }

        public RenderState RenderState
        {
            get { return renderState; }
        }

        public SamplerStateCollection SamplerStates
        {
            get { return samplerStates; }
        }

        public VertexStreamCollection Vertices
        {
            get { return vertices; }
        }

        public DepthStencilBuffer DepthStencilBuffer { get; set; }

        public IndexBuffer Indices { get; set; }

        public VertexDeclaration VertexDeclaration { get; set; }

        public bool IsDisposed { get; private set; }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            // The viewport keeps its value when a target is set, while Direct3D 9, under XNA,
            // resets it to the new target's full size.
            renderTargets[renderTargetIndex] = renderTarget;
        }

        public RenderTarget GetRenderTarget(int renderTargetIndex)
        {
            return renderTargets[renderTargetIndex];
        }

        public void Clear(Color color)
        {
            Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, color, 1f, 0);
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
            // Only a clear of the back buffer is recorded, as the colour a later resolve gives.
            // Clearing a render target, depth or stencil changes nothing here, while XNA clears
            // those surfaces.
            if ((options & ClearOptions.Target) != 0 && renderTargets[0] == null)
                backBufferColor = color;
        }

        public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
        {
            // The texture is filled at its own width and height, not the back buffer's.
            resolveTarget.Fill(backBufferColor);
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex,
            int numVertices, int startIndex, int primitiveCount)
        {
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset,
            int primitiveCount) where T : struct
        {
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset,
            int numVertices, short[] indexData, int indexOffset, int primitiveCount) where T : struct
        {
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    // Starts with XNA's default states.
    public class RenderState
    {
        public bool AlphaBlendEnable { get; set; }
        public BlendFunction AlphaBlendOperation { get; set; } = BlendFunction.Add;
        public bool AlphaTestEnable { get; set; }
        public BlendFunction BlendFunction { get; set; } = BlendFunction.Add;
        public ColorWriteChannels ColorWriteChannels { get; set; } = ColorWriteChannels.All;
        public CullMode CullMode { get; set; } = CullMode.CullCounterClockwiseFace;
        public bool DepthBufferEnable { get; set; } = true;
        public CompareFunction DepthBufferFunction { get; set; } = CompareFunction.LessEqual;
        public bool DepthBufferWriteEnable { get; set; } = true;
        public Blend DestinationBlend { get; set; } = Blend.Zero;
        public bool SeparateAlphaBlendEnabled { get; set; }
        public Blend SourceBlend { get; set; } = Blend.One;

        internal RenderState()
        {
        }
    }

    public sealed class SamplerState
    {
        public TextureFilter MinFilter { get; set; } = TextureFilter.Linear;
        public int MaxAnisotropy { get; set; } = 1;

        internal SamplerState()
        {
        }
    }

    public sealed class SamplerStateCollection
    {
        private readonly SamplerState[] samplers = new SamplerState[16];

        internal SamplerStateCollection()
        {
            for (int i = 0; i < samplers.Length; i++)
                samplers[i] = new SamplerState();
        }

        public SamplerState this[int index]
        {
            get { return samplers[index]; }
        }
    }

    public sealed class GraphicsDeviceCapabilities
    {
        public int MaxAnisotropy
        {
            // This is a fixed value, not read from hardware as XNA's capabilities are.
            get { return 16; }
        }

        internal GraphicsDeviceCapabilities()
        {
        }
    }

    public sealed class GraphicsAdapter
    {
        private static readonly GraphicsAdapter defaultAdapter = new GraphicsAdapter();

        private GraphicsAdapter()
        {
        }

        public static GraphicsAdapter DefaultAdapter
        {
            get { return defaultAdapter; }
        }

        public DisplayMode CurrentDisplayMode
        {
            get { return new DisplayMode(SurfaceFormat.Color); }
        }

        // Every format and depth pairing is taken.
        public bool CheckDeviceFormat(DeviceType deviceType, SurfaceFormat adapterFormat, TextureUsage usage,
            QueryUsages queryUsages, ResourceType resourceType, SurfaceFormat checkFormat)
        {
            return true;
        }

        public bool CheckDepthStencilMatch(DeviceType deviceType, SurfaceFormat adapterFormat,
            SurfaceFormat renderTargetFormat, DepthFormat depthStencilFormat)
        {
            return true;
        }
    }

    public struct DisplayMode
    {
        private readonly SurfaceFormat format;

        internal DisplayMode(SurfaceFormat format)
        {
            this.format = format;
        }

        public SurfaceFormat Format
        {
            get { return format; }
        }
    }
}
