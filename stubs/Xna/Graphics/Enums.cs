// Stands in for XNA 3.1's graphics enumerations. PrimitiveType, VertexElementFormat, VertexElementMethod,
// VertexElementUsage and SpriteEffects are stored in model and GUI files, so they keep XNA 3.1's (Direct3D 9)
// numbers; the others hold only the members the game names.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum PrimitiveType
    {
        PointList = 1,
        LineList = 2,
        LineStrip = 3,
        TriangleList = 4,
        TriangleStrip = 5,
        TriangleFan = 6,
    }

    public enum VertexElementFormat
    {
        Single = 0,
        Vector2 = 1,
        Vector3 = 2,
        Vector4 = 3,
        Color = 4,
        Byte4 = 5,
        Short2 = 6,
        Short4 = 7,
        Rgba32 = 8,
        NormalizedShort2 = 9,
        NormalizedShort4 = 10,
        Rg32 = 11,
        Rgba64 = 12,
        UInt101010 = 13,
        Normalized101010 = 14,
        HalfVector2 = 15,
        HalfVector4 = 16,
        Unused = 17,
    }

    public enum VertexElementMethod
    {
        Default = 0,
        UV = 4,
        LookUp = 5,
        LookUpPresampled = 6,
    }

    public enum VertexElementUsage
    {
        Position = 0,
        BlendWeight = 1,
        BlendIndices = 2,
        Normal = 3,
        PointSize = 4,
        TextureCoordinate = 5,
        Tangent = 6,
        Binormal = 7,
        TessellateFactor = 8,
        Color = 10,
        Fog = 11,
        Depth = 12,
        Sample = 13,
    }

    [Flags]
    public enum SpriteEffects
    {
        None = 0,
        FlipHorizontally = 1,
        FlipVertically = 2,
    }

    [Flags]
    public enum BufferUsage
    {
        None = 0,
        WriteOnly = 8,
    }

    public enum IndexElementSize
    {
        SixteenBits = 0,
        ThirtyTwoBits = 1,
    }

    public enum CullMode
    {
        None = 1,
        CullClockwiseFace = 2,
        CullCounterClockwiseFace = 3,
    }

    public enum Blend
    {
        Zero = 1,
        One = 2,
        SourceAlpha = 5,
        InverseSourceAlpha = 6,
    }

    public enum BlendFunction
    {
        Add = 1,
    }

    public enum CompareFunction
    {
        LessEqual = 4,
        Always = 8,
    }

    [Flags]
    public enum ColorWriteChannels
    {
        None = 0,
        Red = 1,
        Green = 2,
        Blue = 4,
        Alpha = 8,
        All = 15,
    }

    [Flags]
    public enum ClearOptions
    {
        Target = 1,
        DepthBuffer = 2,
        Stencil = 4,
    }

    public enum SurfaceFormat
    {
        Color,
        Single,
        Vector2,
    }

    public enum DepthFormat
    {
        Depth24Stencil8,
    }

    public enum MultiSampleType
    {
        None = 0,
    }

    public enum RenderTargetUsage
    {
        DiscardContents = 0,
        PreserveContents = 1,
        PlatformContents = 2,
    }

    public enum DeviceType
    {
        Hardware = 1,
    }

    public enum TextureUsage
    {
        None = 0,
    }

    [Flags]
    public enum QueryUsages
    {
        None = 0,
    }

    public enum ResourceType
    {
        RenderTarget,
    }

    public enum TextureFilter
    {
        None = 0,
        Point = 1,
        Linear = 2,
        Anisotropic = 3,
    }

    public enum SpriteBlendMode
    {
        None = 0,
        AlphaBlend = 1,
    }

    public enum SpriteSortMode
    {
        Deferred = 0,
        FrontToBack = 4,
    }

    public enum SaveStateMode
    {
        None = 0,
    }

    // The game names Matrix here (as XNA 4.0 does); XNA 3.1 split it into MatrixRows/MatrixColumns.
    public enum EffectParameterClass
    {
        Scalar = 0,
        Vector = 1,
        Matrix = 2,
        Object = 4,
    }

    public enum EffectParameterType
    {
        Void = 0,
        Int32 = 2,
        Single = 3,
        Texture = 5,
    }
}
