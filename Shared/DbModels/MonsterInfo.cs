using Newtonsoft.Json;
using Shared.Enums;
using Shared.Models;

namespace Shared.DbModels;

public class MonsterInfo : DbObject
{
    public string MonsterName { get; set; }
    public MonsterImage Image { get; set; }
    public MonsterAI AI { get; set; }
    public int Level { get; set; }
    public int ViewRange { get; set; } = 7;
    public int MoveSpeed { get; set; }
    public bool Undead { get; set; }
    public bool IsBoss { get; set; }
    public long HuntingLogExperience { get; set; }
    /// <summary>Where the monster stands in the hunting log; 0 keeps it out.</summary>
    public int HuntingLogOrder { get; set; }
    /// <summary>The monster whose hunting log this one counts toward, when not its own.</summary>
    public MonsterInfo HuntingLog { get; set; }
    public List<DropInfo> Drops { get; set; } = new();

    /// <summary>The player's hunting log for this monster, linked on the client when it arrives.</summary>
    [JsonIgnore]
    public UserHuntingLog ClientHuntingLog { get; set; }

    public override string ToString() => MonsterName;
}

public class DropInfo : DbObject
{
    public ItemInfo Item { get; set; }
}
