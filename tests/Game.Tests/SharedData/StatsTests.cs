/*
 * Checks Stats sums, the header text for stats and ranges, and whether items match for stacking.
 */
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Xunit;

namespace Game.Tests.SharedData;

public class StatsTests
{
    [Fact]
    public void SumsAddStatByStatAndDropStatsThatComeToZero()
    {
        Stats sum = new();
        // Luck 2 + −2 = 0, and MaxDC 4 + 3 + 1 = 8, with the collection entry adding its Value.
        // Count 1 shows the zero Luck entry was dropped, and a further −8 leaves the set empty.
        sum.Add(new Stats { Values = { [StatType.Luck] = 2, [StatType.MaxDC] = 4 } });
        sum.Add(new Stats { Values = { [StatType.Luck] = -2, [StatType.MaxDC] = 3 } });
        sum.Add(new[] { new CollectionInfo { StatType = StatType.MaxDC, Value = 1 } });

        Assert.Equal(8, sum[StatType.MaxDC]);
        Assert.Equal(0, sum[StatType.Luck]);
        Assert.Equal(1, sum.Count);

        sum.Add(StatType.MaxDC, -8);
        Assert.True(sum.IsEmpty);
    }

    [Fact]
    public void RangesShowOnOneLineUnderTheirTop()
    {
        LanguageFile english = new("English");
        Stats stats = new();
        stats.Add(StatType.MinDC, 3);
        stats.Add(StatType.Luck, 1);

        // Before UpdatePairStats, the DC line already shows 3-3 from MinDC alone. After it, MaxDC
        // is 3, MinDC has no line of its own, and MaxDC shows the same line as DC.
        Assert.EndsWith(": 3-3", stats.GetHeaderValue(english, StatType.DC));
        stats.UpdatePairStats();

        Assert.Equal(3, stats[StatType.MaxDC]);
        Assert.Null(stats.GetHeaderValue(english, StatType.MinDC));
        Assert.Equal(stats.GetHeaderValue(english, StatType.DC), stats.GetHeaderValue(english, StatType.MaxDC));
        // A single stat shows with a sign. A stat without a value gives no header.
        Assert.EndsWith(": +1", stats.GetHeaderValue(english, StatType.Luck));
        Assert.Null(stats.GetHeaderValue(english, StatType.MaxAC));
    }

    [Fact]
    public void ItemsStackOnlyWithTheSameKindAndStats()
    {
        ItemInfo potion = new() { Price = 10, StackSize = 10 };
        UserItem item = new(potion) { Amount = 4 };
        UserItem same = new(item);
        UserItem other = new(potion) { Stats = { Values = { [StatType.Luck] = 1 } } };

        // The copy matches the original, while an item carrying an extra Luck stat does not.
        Assert.True(item.IsMatch(same, true));
        Assert.False(item.IsMatch(other, false));
        // The price is per unit: 4 × 10 = 40.
        Assert.Equal(40, item.GetPrice(item.Amount));
    }
}
