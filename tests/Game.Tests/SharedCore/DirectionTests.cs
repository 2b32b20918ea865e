/*
 * Checks the shared point and direction helpers from one fixed Origin at (10,10). The tests cover
 * moving a point and reading back its direction and tile distance, rotating directions and the
 * sixteen-sector direction. They also check that tile range is square while screen distance is
 * straight-line.
 */
using System.Drawing;
using Shared;
using Shared.Enums;
using Xunit;

namespace Game.Tests.SharedCore;

public class DirectionTests
{
    private static readonly Point Origin = new Point(10, 10);

    [Fact]
    public void MoveAndDirectionFromPointAgreeForEveryDirection()
    {
        foreach (MirDirection direction in Enum.GetValues(typeof(MirDirection)))
        {
            // For each direction, a three-tile move must map back to that direction, lie 3 tiles
            // away and count as in line. Up moves y down: Up by 3 gives (10,7), and DownLeft by 2
            // gives (8,12).
            Point destination = Origin.Move(direction, 3);

            Assert.Equal(direction, Origin.DirectionFromPoint(destination));
            Assert.Equal(3, Origin.Distance(destination));
            Assert.True(Origin.InLine(destination));
        }

        Assert.Equal(new Point(10, 7), Origin.Move(MirDirection.Up, 3));
        Assert.Equal(new Point(8, 12), Origin.Move(MirDirection.DownLeft, 2));
    }

    [Fact]
    public void ShiftDirectionWrapsBothWays()
    {
        Assert.Equal(MirDirection.Up, MirDirection.UpLeft.ShiftDirection(1));
        Assert.Equal(MirDirection.UpLeft, MirDirection.Up.ShiftDirection(-1));
        // Shifting wraps at both ends: UpLeft + 1 is Up and Up − 1 is UpLeft. Shifting Right by 12
        // goes past the end and lands on Left.
        Assert.Equal(MirDirection.Left, MirDirection.Right.ShiftDirection(12));
    }

    [Fact]
    public void OffLineTargetsGetSignDiagonalOrNearestAngle()
    {
        Point target = new Point(15, 11);

        // (15,11) is five right and one down. DirectionFromPoint goes by the signs and gives
        // DownRight, while the approximate version picks the nearest angle, Right. A target equal
        // to the origin gives Down.
        Assert.Equal(MirDirection.DownRight, Origin.DirectionFromPoint(target));
        Assert.Equal(MirDirection.Right, Functions.ApproximateDirectionFromPoint(Origin, target));
        Assert.False(Origin.InLine(target));
        Assert.Equal(MirDirection.Down, Origin.DirectionFromPoint(Origin));
    }

    [Fact]
    public void GetDirection16CountsSectorsClockwiseFromUp()
    {
        // Sectors count clockwise from straight up: up is 0, right is 4 and left is 12. (14,0) is
        // one sector round, while (9,0) is only slightly left of up and still counts as 0.
        Assert.Equal(0, Functions.GetDirection16(Origin, new Point(10, 0)));
        Assert.Equal(1, Functions.GetDirection16(Origin, new Point(14, 0)));
        Assert.Equal(4, Functions.GetDirection16(Origin, new Point(20, 10)));
        Assert.Equal(12, Functions.GetDirection16(Origin, new Point(0, 10)));
        Assert.Equal(0, Functions.GetDirection16(Origin, new Point(9, 0)));
    }

    [Fact]
    public void TileRangeIsSquareWhileScreenDistanceIsStraight()
    {
        Assert.True(Origin.InRange(new Point(13, 7), 3));
        Assert.False(Origin.InRange(new Point(14, 10), 3));
        Assert.Equal(4, Origin.Distance(new Point(14, 7)));
        Assert.Equal(5D, Functions.Distance(new PointF(0, 0), new PointF(3, 4)), 6);
    }
}
