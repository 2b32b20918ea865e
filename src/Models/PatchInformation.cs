/*
 * File name, checksum and compressed size for one patch file.
 */
namespace Game.Models;

public class PatchInformation
{
    public string FileName { get; set; }
    public byte[] Checksum { get; set; }
    public long CompressedSize { get; set; }
}
