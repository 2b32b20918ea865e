/*
 * Plain data classes for a guild as a user sees it: its name and notice, gold and experience,
 * taxes, storage limit, members, stored items, skills, wars and pending storage requests. They
 * hold no logic. Every list property starts as an empty list, so a newly built guild has no null
 * collections.
 */
using System.Drawing;
using Shared.DbModels;
using Shared.Enums;

namespace Shared.Models;

public class UserGuild
{
    public string GuildName { get; set; }
    public string GuildNotice { get; set; }
    public long GuildGold { get; set; }
    public long GuildExperience { get; set; }
    public int GoldTax { get; set; }
    public int ExperienceTax { get; set; }
    public int StorageLimit { get; set; }
    public List<UserGuildMember> Members { get; set; } = new();
    public List<UserItem> Storage { get; set; } = new();
    public List<GuildSkillInfo> Skills { get; set; } = new();
    /// <summary>
    /// Each war names both guilds as strings. A guild finds its own side by comparing its name with
    /// Guild1 or Guild2, and the kill counts follow the same order.
    /// </summary>
    public List<UserGuildWar> GuildWars { get; set; } = new();
    public List<UserStorageRequest> GuildRequests { get; set; } = new();
}

public class UserGuildMember
{
    public string Name { get; set; }
    public MirClass Class { get; set; }
    public int Level { get; set; }
    public GuildRank Rank { get; set; }
    public long GuildGoldGained { get; set; }
    public long GuildExperienceGained { get; set; }
    public bool IsOnline { get; set; }
    public DateTime LastOnline { get; set; }
    public MapInfo MapInfo { get; set; }
    /// <summary>
    /// A System.Drawing point, kept beside MapInfo.
    /// </summary>
    public Point Location { get; set; }
}

public class UserGuildWar
{
    public int Id { get; set; }
    public string Guild1 { get; set; }
    public string Guild2 { get; set; }
    public int Guild1Kills { get; set; }
    public int Guild2Kills { get; set; }
    public DateTime EndTime { get; set; }
}

/// <summary>A member's request for an item from the guild storage.</summary>
public class UserStorageRequest
{
    /// <summary>
    /// These fields pair with GuildStorageAccept, which picks a request by CharacterId and ItemId,
    /// and with GuildStorageCancel, which picks one by ItemId alone.
    /// </summary>
    public long ItemId { get; set; }
    public int CharacterId { get; set; }
    public string CharacterName { get; set; }
    public UserItem Item { get; set; }
}
