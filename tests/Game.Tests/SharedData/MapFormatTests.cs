/*
 * Saves a small map, reads it back, and checks that Close keeps only the size and walls. Data that
 * is not a map is rejected.
 */
using Shared.Formats;
using Xunit;

namespace Game.Tests.SharedData;

public class MapFormatTests
{
    [Fact]
    public void WrittenMapReadsBackAndCloseKeepsOnlySizeAndWalls()
    {
        MapFormat map = new(3, 2);
        // Walls are indexed x + y × Width, so cell (2,1) of a 3-wide map is index 5, which is
        // checked after Close.
        map.Walls[2 + 1 * 3] = true;
        MapCell cell = map.GetCell(1, 1);
        cell.BackLibraryIndex = 2;
        cell.BackIndex = 40;
        cell.FrontIndex = 7;
        cell.FrontAnimationFrame = 255;
        cell.Light = 5;

        string path = Path.GetTempFileName();
        try
        {
            map.Save(path);
            MapFormat read = new(path);

            Assert.Equal((3, 2), (read.Width, read.Height));
            Assert.Equal(map.Walls, read.Walls);
            MapCell readCell = read.GetCell(1, 1);
            // MiddleIndex was never set and reads back as −1. The byte fields keep 255 and 5.
            Assert.Equal((2, 40, -1, 7, (byte)255, (byte)5),
                (readCell.BackLibraryIndex, readCell.BackIndex, readCell.MiddleIndex, readCell.FrontIndex, readCell.FrontAnimationFrame, readCell.Light));
            // x = 3 is outside a width of 3, so GetCell returns null.
            Assert.Null(read.GetCell(3, 0));

            read.Close();
            Assert.Null(read.GetCell(1, 1));
            Assert.True(read.Walls[5]);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void OtherFilesAreNotMaps()
    {
        // These eight bytes are not accepted as a map, so the constructor throws
        // InvalidDataException.
        Assert.Throws<InvalidDataException>(() => new MapFormat(new byte[] { 1, 2, 3, 4, 0, 0, 0, 0 }));
    }
}
