using Shared.Models;

namespace Shared.DbModels;

public class SetInfo : DbObject
{
    public string SetName { get; set; }
    public Stats Stats { get; set; } = new();
    public List<SetPartInfo> Parts { get; set; } = new();

    public override string ToString() => SetName;
}

/// <summary>One slot of a set, filled by any of up to three items.</summary>
public class SetPartInfo : DbObject
{
    public ItemInfo Item { get; set; }
    public ItemInfo Item2 { get; set; }
    public ItemInfo Item3 { get; set; }
}
