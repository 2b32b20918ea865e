/*
 * Checks small shared rules. These are TimeSpan text, formatting that tolerates missing arguments
 * and class requirement flags. They also include choosing an inventory slot for an item and
 * mapping monster sound ids to files.
 */
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Xunit;

namespace Game.Tests.SharedCore;

public class SharedRulesTests
{
    [Fact]
    public void GetStringShowsUnitsByItsSwitches()
    {
        TimeSpan time = new TimeSpan(1, 2, 5, 9);

        Assert.Equal("1 Day 2 Hours 5 Minutes 9 Seconds", Functions.GetString(time));
        // With all three switches off only the largest unit is kept, "1 Day". A span of 40 seconds
        // keeps seconds for the same reason. Negative spans print as 0 Seconds.
        Assert.Equal("1 Day", Functions.GetString(time, false, false, false));
        Assert.Equal("1d 2h 5m", Functions.GetString(time, true, true, false));
        Assert.Equal("0 Seconds", Functions.GetString(TimeSpan.FromSeconds(-5)));
        Assert.Equal("40 Seconds", Functions.GetString(TimeSpan.FromSeconds(40), false, false, false));
    }

    [Fact]
    public void TryFormatGivesTheFormatBackWhenArgumentsAreMissing()
    {
        Assert.Equal("a 1 b", Functions.TryFormat("a {0} b", 1));
        // An index past the supplied arguments makes TryFormat return the format unchanged instead
        // of throwing.
        Assert.Equal("a {1} b", Functions.TryFormat("a {1} b", 1));
    }

    [Fact]
    public void ClassMatchesOnlyItsOwnFlag()
    {
        // A class passes only when its own flag is set. Common covers Taoist but not Assassin, and
        // even All rejects None.
        Assert.True(Functions.IsCorrectClass(MirClass.Taoist, RequiredMirClass.Common));
        Assert.False(Functions.IsCorrectClass(MirClass.Assassin, RequiredMirClass.Common));
        Assert.True(Functions.IsCorrectClass(MirClass.Assassin, RequiredMirClass.All));
        Assert.False(Functions.IsCorrectClass(MirClass.None, RequiredMirClass.All));
    }

    [Fact]
    public void MergeSlotPrefersAStackWithRoomElseTheLowestFreeSlot()
    {
        ItemInfo potion = new ItemInfo { StackSize = 10 };
        List<UserItem> items =
        [
            new UserItem(potion) { Slot = 0, Amount = 10 },
            new UserItem(potion) { Slot = 2, Amount = 4 },
        ];

        // Slot 0 holds a full stack of 10, and slot 2 holds 4 of 10, so slot 2 has room and wins.
        Assert.Equal(2, Functions.GetMergeOrFreeSlot(items, potion));

        items[1].Amount = 10;
        // Once slot 2 is full too, the lowest slot absent from the list, 1, is chosen.
        Assert.Equal(1, Functions.GetMergeOrFreeSlot(items, potion));
    }

    [Fact]
    public void MonsterSoundsResolveToTheirImageFolder()
    {
        // The id is the monster sound base, plus image 52 scaled by 50, plus the MonsterDie
        // offset. It resolves to the Monster/52 folder, while an id only 49 past the base has no
        // path.
        SoundFile file = (SoundFile)(Globals.MonsterSoundBase + 52 * 50 + (int)SoundFile.MonsterDie);

        Assert.True(Globals.SoundPaths.TryGetValue(file, out string path));
        Assert.Equal(Path.Combine("Monster", "52", "MonsterDie.wav"), path);
        Assert.True(Globals.SoundPaths.TryGetValue(SoundFile.ButtonA, out path));
        Assert.False(Globals.SoundPaths.TryGetValue((SoundFile)(Globals.MonsterSoundBase + 49), out _));
    }
}
