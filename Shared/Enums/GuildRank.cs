using System.ComponentModel;

namespace Shared.Enums;

/// <summary>
/// Members are listed by rank ascending, so the leader comes first.
/// </summary>
public enum GuildRank
{
    None,
    [Description("Leader")]
    RankLeader,
    [Description("Vice Leader")]
    RankViceLeader,
    [Description("Official")]
    RankOfficial,
    [Description("Rank 3")]
    Rank3,
    Enforcer,
    Member,
}
