using Newtonsoft.Json;
using Shared.Enums;
using Shared.Models;

namespace Shared.DbModels;

public class CollectionInfo : DbObject
{
    /// <summary>The shown name; {0} and {1} stand for the first item's and its set's names.</summary>
    public string CollectionName { get; set; }
    public int Order { get; set; }
    public StatType StatType { get; set; }
    public int Value { get; set; }
    public List<CollectionTargetInfo> Targets { get; set; } = new();

    /// <summary>Set on the client from the player's collection progress.</summary>
    [JsonIgnore]
    public bool Complete { get; set; }

    /// <summary>Set on the client: the player carries an item for a target still open.</summary>
    [JsonIgnore]
    public bool HasItem { get; set; }

    public override string ToString() => CollectionName;
}

public class CollectionTargetInfo : DbObject
{
    public CollectionInfo Collection { get; set; }
    public ItemInfo Item { get; set; }
    /// <summary>The durability an item must have; 0 takes any.</summary>
    public int Durability { get; set; }
    public Stats Stats { get; set; } = new();

    [JsonIgnore]
    public bool Complete { get; set; }
    [JsonIgnore]
    public bool HasItem { get; set; }

    /// <summary>Whether an item of this kind can still fill this open target.</summary>
    public bool IsMatch(ItemInfo info) => info != null && Item == info && !Complete;

    /// <summary>
    /// An item fills this target when it is the target's item, has at least the required
    /// durability and carries at least every stat the target asks for.
    /// </summary>
    public bool MatchesUserItem(UserItem item)
    {
        if (item?.Info != Item) return false;
        if (Durability > 0 && item.Durability < Durability) return false;

        return Stats.Values.All(x => item.Stats[x.Key] >= x.Value);
    }
}
