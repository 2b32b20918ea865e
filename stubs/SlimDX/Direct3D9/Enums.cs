// Stand-in for the SlimDX.Direct3D9 enums, with Direct3D 9's values.
namespace SlimDX.Direct3D9;

/// <summary>
/// Only two of Direct3D 9's many formats are defined here.
/// </summary>
public enum Format
{
    A8R8G8B8 = 21,
    X8R8G8B8 = 22,
}

[Flags]
public enum Usage
{
    None = 0,
    RenderTarget = 1,
}

public enum Pool
{
    Default = 0,
    Managed = 1,
}

[Flags]
public enum LockFlags
{
    ReadOnly = 0x10,
    Discard = 0x2000,
}

[Flags]
public enum ClearFlags
{
    Target = 1,
}

public enum RenderState
{
    AlphaBlendEnable = 27,
    SourceBlend = 19,
    DestinationBlend = 20,
    BlendOperation = 171,
    BlendFactor = 193,
    TextureFactor = 60,
}

public enum TextureStage
{
    AlphaOperation = 4,
    AlphaArg1 = 5,
    AlphaArg2 = 6,
}

public enum TextureOperation
{
    Modulate = 4,
}

public enum TextureArgument
{
    Diffuse = 0,
    Texture = 2,
    TFactor = 3,
}

public enum Blend
{
    Zero = 1,
    One = 2,
    SourceColor = 3,
    InverseSourceColor = 4,
    SourceAlpha = 5,
    InverseSourceAlpha = 6,
    DestinationAlpha = 7,
    InverseDestinationAlpha = 8,
    DestinationColor = 9,
    InverseDestinationColor = 10,
    SourceAlphaSaturated = 11,
    BlendFactor = 14,
    InverseBlendFactor = 15,
}

public enum BlendOperation
{
    Add = 1,
    Subtract = 2,
    ReverseSubtract = 3,
    Minimum = 4,
    Maximum = 5,
}

[Flags]
public enum SpriteFlags
{
    None = 0,
    AlphaBlend = 16,
}

public enum DeviceType
{
    Hardware = 1,
}

[Flags]
public enum CreateFlags
{
    HardwareVertexProcessing = 0x40,
}

public enum SwapEffect
{
    Discard = 1,
}

[Flags]
public enum PresentInterval
{
    Default = 0,
    Immediate = unchecked((int)0x80000000),
}
