namespace Shared.Enums;

/// <summary>
/// The guild ranks that may accept or deny storage requests and unlock guild skills, named as the
/// guild windows test them against GuildRank.
/// </summary>
public static class MemberRank
{
    public const GuildRank Leader = GuildRank.RankLeader;
    public const GuildRank Deputy = GuildRank.RankViceLeader;
}
