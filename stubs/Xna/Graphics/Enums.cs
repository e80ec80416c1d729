// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Graphics enumerations: the values the game names. Numbers are
// explicit where content files store them (Blend, VertexElementFormat/Method/Usage: see Content/ContentReader.cs).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Each enum lacks XNA's other members, so code naming one of them does not compile here. An
    /// unlisted number can still be cast in, as RenderState's defaults do.
    /// </summary>
    public enum Blend
    {
        SourceAlpha = 5,
        InverseSourceAlpha = 6
    }

    public enum BlendFunction
    {
        Add = 1
    }

    [Flags]
    public enum BufferUsage
    {
        None = 0,
        WriteOnly = 8,
        Points = 64
    }

    [Flags]
    public enum ClearOptions
    {
        Target = 1
    }

    [Flags]
    public enum ColorWriteChannels
    {
        None = 0,
        All = 15
    }

    public enum CompareFunction
    {
        Less = 2,
        LessEqual = 4,
        Greater = 5,
        GreaterEqual = 7
    }

    public enum CullMode
    {
        None = 1,
        CullClockwiseFace = 2,
        CullCounterClockwiseFace = 3
    }

    public enum DepthFormat
    {
        Depth24 = 1
    }

    public enum DeviceType
    {
        Hardware = 1
    }

    public enum MultiSampleType
    {
        None = 0,
        TwoSamples = 2,
        FourSamples = 4
    }

    public enum PrimitiveType
    {
        PointList = 1,
        LineList = 2,
        TriangleList = 4
    }

    [Flags]
    public enum QueryUsages
    {
        None = 0
    }

    public enum RenderTargetUsage
    {
        DiscardContents = 0,
        PlatformContents = 2
    }

    public enum ResourceType
    {
        RenderTarget = 8
    }

    [Flags]
    public enum SetDataOptions
    {
        NoOverwrite = 2
    }

    public enum ShaderProfile
    {
        PS_2_0 = 2,
        VS_2_0 = 14
    }

    public enum SpriteBlendMode
    {
        None = 0,
        AlphaBlend = 1,
        Additive = 2
    }

    [Flags]
    public enum SpriteEffects
    {
        None = 0,
        FlipHorizontally = 1,
        FlipVertically = 256
    }

    public enum SurfaceFormat
    {
        Color = 1,
        Single = 25,
        HalfSingle = 28
    }

    [Flags]
    public enum TextureUsage
    {
        Linear = 1073741824
    }

    public enum VertexElementFormat
    {
        Single = 0,
        Vector2 = 1,
        Vector3 = 2,
        Color = 4
    }

    public enum VertexElementMethod
    {
        Default = 0
    }

    public enum VertexElementUsage
    {
        Position = 0,
        Normal = 3,
        TextureCoordinate = 5,
        Color = 10
    }
}
