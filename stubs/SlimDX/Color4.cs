// Stand-in for SlimDX.Color4.
using System.Drawing;

namespace SlimDX;

/// <summary>A colour with float channels from 0 to 1.</summary>
public struct Color4
{
    public float Alpha, Red, Green, Blue;

    public Color4(float alpha, float red, float green, float blue)
    {
        Alpha = alpha;
        Red = red;
        Green = green;
        Blue = blue;
    }

    public Color4(Color color) : this(color.A / 255F, color.R / 255F, color.G / 255F, color.B / 255F) { }

    public int ToArgb() => (Channel(Alpha) << 24) | (Channel(Red) << 16) | (Channel(Green) << 8) | Channel(Blue);

    private static int Channel(float value) => value <= 0 ? 0 : value >= 1 ? 255 : (int)(value * 255F + 0.5F);

    public static implicit operator Color4(Color color) => new(color);
}
