using System.Collections;
using Newtonsoft.Json;
using Shared.DbModels;
using Shared.Enums;

namespace Shared.Models;

/// <summary>
/// A set of stat values. A stat not in the set reads 0, and a stat whose value comes to 0 is
/// dropped, so Values holds only the stats that count and sets add up stat by stat. Enumerating
/// gives the held stats in StatType order.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class Stats : IEnumerable<StatValue>
{
    /// <summary>The ranges shown as one "min-max" line, under the name of the third stat.</summary>
    private static readonly (StatType Min, StatType Max, StatType Header)[] Pairs =
    {
        (StatType.MinAC, StatType.MaxAC, StatType.AC),
        (StatType.MinMAC, StatType.MaxMAC, StatType.MAC),
        (StatType.MinDC, StatType.MaxDC, StatType.DC),
        (StatType.MinMC, StatType.MaxMC, StatType.MC),
        (StatType.MinSC, StatType.MaxSC, StatType.SC),
    };

    [JsonProperty]
    public SortedDictionary<StatType, int> Values { get; set; } = new();

    public Stats()
    {
    }

    public Stats(Stats stats)
    {
        if (stats != null)
            Values = new SortedDictionary<StatType, int>(stats.Values);
    }

    /// <summary>The stats that these collections give when completed.</summary>
    public Stats(IEnumerable<CollectionInfo> collections)
    {
        Add(collections);
    }

    public int this[StatType stat] => Values.TryGetValue(stat, out int value) ? value : 0;

    public int Count => Values.Count;

    public bool IsEmpty => Values.Count == 0;

    public void Clear() => Values.Clear();

    /// <summary>Whether both hold the same stats with the same values.</summary>
    public bool IsMatch(Stats stats)
    {
        stats ??= new Stats();

        return Count == stats.Count && Values.All(x => stats[x.Key] == x.Value);
    }

    public void Set(StatType stat, int value)
    {
        if (value == 0)
            Values.Remove(stat);
        else
            Values[stat] = value;
    }

    public void Add(StatType stat, int value) => Set(stat, this[stat] + value);

    public void Add(Stats stats)
    {
        if (stats == null) return;

        foreach (KeyValuePair<StatType, int> pair in stats.Values)
            Add(pair.Key, pair.Value);
    }

    /// <summary>Adds the stat that each collection gives when completed.</summary>
    public void Add(IEnumerable<CollectionInfo> collections)
    {
        foreach (CollectionInfo collection in collections)
            Add(collection.StatType, collection.Value);
    }

    /// <summary>
    /// Makes every range whole: a range with only one end set, or a top below its bottom, gets
    /// its top raised to the bottom, so each range shows as "min-max".
    /// </summary>
    public void UpdatePairStats()
    {
        foreach ((StatType min, StatType max, _) in Pairs)
            if (this[min] > this[max])
                Set(max, this[min]);
    }

    /// <summary>
    /// The shown line for a stat ("Luck: +1"). A range shows as one line ("DC: 2-5") under its
    /// own name (DC) or its top (MaxDC), never under its bottom (MinDC); the top reads at least
    /// the bottom. Null for a stat not held.
    /// </summary>
    public string GetHeaderValue(LanguageFile language, StatType stat)
    {
        foreach ((StatType min, StatType max, StatType header) in Pairs)
        {
            if (stat == min) return null;
            if (stat != max && stat != header) continue;

            if (this[min] == 0 && this[max] == 0) return null;

            return $"{language.GetEnumDescription(header)}: {this[min]}-{Math.Max(this[min], this[max])}";
        }

        int value = this[stat];
        if (value == 0) return null;

        return $"{language.GetEnumDescription(stat)}: {value:+#,##0;-#,##0}";
    }

    public IEnumerator<StatValue> GetEnumerator() => Values.Select(x => new StatValue(x.Key, x.Value)).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class StatValue
{
    public StatType StatType { get; }
    public int Value { get; }

    public StatValue(StatType statType, int value)
    {
        StatType = statType;
        Value = value;
    }
}
