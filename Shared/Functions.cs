using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Text;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;

namespace Shared;

public static class Functions
{
    /// <summary>
    /// One tile in the given direction, as X and Y offsets, indexed by (int)direction - 1.
    /// </summary>
    private static readonly Point[] DirectionOffsets =
    [
        new Point(0, -1), new Point(1, -1), new Point(1, 0), new Point(1, 1),
        new Point(0, 1), new Point(-1, 1), new Point(-1, 0), new Point(-1, -1),
    ];

    public static Point Move(this Point location, MirDirection direction, int distance)
    {
        Point offset = DirectionOffsets[(int)direction - 1];

        return new Point(location.X + offset.X * distance, location.Y + offset.Y * distance);
    }

    /// <summary>
    /// Turns the direction clockwise by <paramref name="steps"/> eighths of a turn (anticlockwise
    /// when negative), wrapping from UpLeft back to Up.
    /// </summary>
    public static MirDirection ShiftDirection(this MirDirection direction, int steps)
    {
        int index = ((int)direction - 1 + steps) % 8;
        if (index < 0) index += 8;

        return (MirDirection)(index + 1);
    }

    /// <summary>
    /// Tiles apart when walking in eight directions: the larger of the X and Y gaps.
    /// </summary>
    public static int Distance(this Point a, Point b) => Math.Max(Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y));

    /// <summary>
    /// The X gap plus the Y gap.
    /// </summary>
    public static int TotalDistance(this Point a, Point b) => Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);

    /// <summary>
    /// Straight-line distance in screen space.
    /// </summary>
    public static double Distance(PointF a, PointF b)
    {
        double x = b.X - a.X;
        double y = b.Y - a.Y;

        return Math.Sqrt(x * x + y * y);
    }

    /// <summary>
    /// True when both the X and Y gaps are at most <paramref name="range"/>: a square around the point.
    /// </summary>
    public static bool InRange(this Point a, Point b, int range) => InRange(a.X, a.Y, b.X, b.Y, range);

    public static bool InRange(this Point a, int x, int y, int range) => InRange(a.X, a.Y, x, y, range);

    public static bool InRange(int x1, int y1, int x2, int y2, int range) =>
        Math.Abs(x1 - x2) <= range && Math.Abs(y1 - y2) <= range;

    /// <summary>
    /// True when <paramref name="b"/> lies on one of the eight lines through <paramref name="a"/>:
    /// same column, same row or a diagonal.
    /// </summary>
    public static bool InLine(this Point a, Point b)
    {
        int x = Math.Abs(a.X - b.X);
        int y = Math.Abs(a.Y - b.Y);

        return x == 0 || y == 0 || x == y;
    }

    /// <summary>
    /// The direction whose X and Y signs match the step from source to destination, so any
    /// destination off the eight lines gets the diagonal towards it. The same point gives Down.
    /// </summary>
    public static MirDirection DirectionFromPoint(this Point source, Point destination) =>
        DirectionFromPoint(source.X, source.Y, destination.X, destination.Y);

    public static MirDirection DirectionFromPoint(int x1, int y1, int x2, int y2)
    {
        int x = Math.Sign(x2 - x1);
        int y = Math.Sign(y2 - y1);

        if (x == 0 && y == 0) return MirDirection.Down;

        return (MirDirection)(Array.IndexOf(DirectionOffsets, new Point(x, y)) + 1);
    }

    /// <summary>
    /// The one of the eight directions nearest to the angle from source to destination, each
    /// covering 45 degrees centred on it. The same point gives Up.
    /// </summary>
    public static MirDirection ApproximateDirectionFromPoint(Point source, Point destination) =>
        (MirDirection)(GetSector(source, destination, 8) + 1);

    /// <summary>
    /// Which of sixteen 22.5-degree sectors, centred on Up (0) and counted clockwise, the
    /// destination lies in as seen from the start. The same point gives 0.
    /// </summary>
    public static int GetDirection16(Point start, Point end) => GetSector(start, end, 16);

    private static int GetSector(Point source, Point destination, int sectors)
    {
        int x = destination.X - source.X;
        int y = destination.Y - source.Y;

        if (x == 0 && y == 0) return 0;

        // Clockwise angle from straight up (screen Y grows downwards), 0 to 360.
        double angle = Math.Atan2(x, -y) * 180 / Math.PI;
        if (angle < 0) angle += 360;

        double size = 360D / sectors;

        return (int)((angle + size / 2) / size) % sectors;
    }

    public static bool IsCorrectClass(MirClass playerClass, RequiredMirClass requiredClass) => playerClass switch
    {
        MirClass.Warrior => requiredClass.HasFlag(RequiredMirClass.Warrior),
        MirClass.Wizard => requiredClass.HasFlag(RequiredMirClass.Wizard),
        MirClass.Taoist => requiredClass.HasFlag(RequiredMirClass.Taoist),
        MirClass.Assassin => requiredClass.HasFlag(RequiredMirClass.Assassin),
        _ => false,
    };

    /// <summary>
    /// The lowest slot that no item in the grid uses.
    /// </summary>
    public static int GetFreeSlot(IEnumerable<UserItem> items)
    {
        HashSet<int> used = new HashSet<int>(items.Where(x => x != null).Select(x => x.Slot));

        int slot = 0;
        while (used.Contains(slot)) slot++;

        return slot;
    }

    /// <summary>
    /// The slot of a stack of the same item that still has room, else the lowest free slot.
    /// </summary>
    public static int GetMergeOrFreeSlot(IEnumerable<UserItem> items, ItemInfo info)
    {
        UserItem stack = items.FirstOrDefault(x => x != null && x.Info == info && x.Amount < info.StackSize);

        return stack?.Slot ?? GetFreeSlot(items);
    }

    /// <summary>
    /// The player's count towards the achievement's target.
    /// </summary>
    public static double GetProgress(AchievementInfo achievement, AchievementStats stats) =>
        stats.GetCount(achievement.AchievementType);

    /// <summary>
    /// The value's [Description] text, or its name when it has none.
    /// </summary>
    public static string GetEnumDescription(this Enum value)
    {
        FieldInfo field = value.GetType().GetField(value.ToString());

        return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }

    /// <summary>
    /// A duration as text, from days down to seconds, e.g. "1 Day 2 Hours 5 Minutes".
    /// <paramref name="details"/> off keeps only the largest unit; <paramref name="small"/> writes
    /// "1d 2h 5m"; <paramref name="seconds"/> off leaves seconds out unless nothing larger is left.
    /// Negative durations count as zero.
    /// </summary>
    public static string GetString(TimeSpan time, bool details = true, bool small = false, bool seconds = true)
    {
        if (time < TimeSpan.Zero) time = TimeSpan.Zero;

        (int Value, string Name, string Short)[] units =
        [
            ((int)time.TotalDays, "Day", "d"),
            (time.Hours, "Hour", "h"),
            (time.Minutes, "Minute", "m"),
            (time.Seconds, "Second", "s"),
        ];

        StringBuilder text = new StringBuilder();

        for (int i = 0; i < units.Length; i++)
        {
            bool last = i == units.Length - 1;
            if (last && !seconds && text.Length > 0) break;

            (int value, string name, string shortName) = units[i];
            if (value == 0 && !(last && text.Length == 0)) continue;

            if (text.Length > 0) text.Append(' ');

            if (small)
                text.Append(value).Append(shortName);
            else
                text.Append(value).Append(' ').Append(name).Append(value == 1 ? "" : "s");

            if (!details) break;
        }

        return text.ToString();
    }

    /// <summary>
    /// string.Format that gives back the format itself when it does not fit the arguments, so a
    /// bad translation shows its text instead of throwing.
    /// </summary>
    public static string TryFormat(this string format, params object[] args)
    {
        try
        {
            return string.Format(format, args);
        }
        catch (FormatException)
        {
            return format;
        }
    }

    private const string RandomCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    /// <summary>
    /// Letters and digits drawn at random.
    /// </summary>
    public static string RandomString(int length)
    {
        char[] text = new char[length];

        for (int i = 0; i < length; i++)
            text[i] = RandomCharacters[Random.Shared.Next(RandomCharacters.Length)];

        return new string(text);
    }
}
