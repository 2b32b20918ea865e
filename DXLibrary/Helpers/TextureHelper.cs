using System.Drawing;
using System.Drawing.Imaging;
using SlimDX;

namespace DXLibrary.Helpers;

/// <summary>
/// Moves 32-bit pixels between locked textures and memory, row by row, honouring the lock's pitch.
/// </summary>
public static class TextureHelper
{
    public static void WritePixels(DataStream data, int pitch, byte[] pixels, int width, int height)
    {
        int rowLength = width * 4;

        for (int y = 0; y < height; y++)
        {
            data.Position = (long)y * pitch;
            data.Write(pixels, y * rowLength, rowLength);
        }
    }

    public static Bitmap ToBitmap(DataStream data, int pitch, int width, int height)
    {
        Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

        byte[] row = new byte[width * 4];
        for (int y = 0; y < height; y++)
        {
            data.Position = (long)y * pitch;
            data.Read(row, 0, row.Length);

            // The back buffer's alpha byte is undefined (X8R8G8B8), so every pixel is made opaque.
            for (int i = 3; i < row.Length; i += 4)
                row[i] = 255;

            System.Runtime.InteropServices.Marshal.Copy(row, 0, bits.Scan0 + y * bits.Stride, row.Length);
        }

        bitmap.UnlockBits(bits);
        return bitmap;
    }
}
