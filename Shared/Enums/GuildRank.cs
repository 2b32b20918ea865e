namespace Shared.Enums;

/// <summary>
/// Members are listed by rank ascending, so the leader comes first.
/// </summary>
public enum GuildRank
{
    None,
    RankLeader,
    RankViceLeader,
    RankOfficial,
    Rank3,
    Enforcer,
    Member,
}
