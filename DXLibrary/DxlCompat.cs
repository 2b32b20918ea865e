using System.IO;

namespace DXLibrary;

public static class DxlCompat
{
    /// <summary>
    /// The first bytes of every image library this client reads.
    /// </summary>
    public const string Signature = "DXL1";

    /// <summary>
    /// Returns <paramref name="path"/> when the file is an image library in this client's layout,
    /// or null when it is not; a library made from null holds no images, so it draws nothing.
    /// </summary>
    public static string EnsureMarbleCompatible(string path)
    {
        using FileStream stream = File.OpenRead(path);
        byte[] signature = new byte[Signature.Length];

        if (stream.Read(signature, 0, signature.Length) != signature.Length)
            return null;

        return System.Text.Encoding.ASCII.GetString(signature) == Signature ? path : null;
    }
}
