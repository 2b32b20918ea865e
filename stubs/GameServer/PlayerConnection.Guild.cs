// Stand-in game server: guilds (creating, inviting, ranks, the notice, leaving, skills, wars, storage), kept in memory per world.
using System.Runtime.CompilerServices;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;

namespace GameServer;

public class GuildRecord
{
    public string Name { get; init; }
    public string Notice { get; set; } = string.Empty;
    public long Gold { get; set; }
    public long Experience { get; set; }
    public int GoldTax { get; set; }
    public int ExperienceTax { get; set; }
    public List<GuildMemberRecord> Members { get; } = new();
    public List<GuildSkillInfo> Skills { get; } = new();
    public List<UserItem> Storage { get; } = new();
    public List<UserStorageRequest> Requests { get; } = new();
}

public class GuildMemberRecord
{
    public CharacterRecord Character { get; init; }
    public GuildRank Rank { get; set; }
    public long GoldGained { get; set; }
    public long ExperienceGained { get; set; }
}

public partial class PlayerConnection
{
    // As the server's SharedSettings tell the client.
    public const int GuildCreationCost = 100, GuildCreationLevel = 2, GuildMemberLimit = 50, GuildNoticeLength = 500;
    // As the server's SharedSettings tell the client: a few hunts' taxes.
    public const long GuildWarGoldCost = 100, GuildWarExperienceCost = 30;
    public static readonly TimeSpan GuildWarDuration = TimeSpan.FromHours(2);
    /// <summary>The slots the guild window's storage bar counts against.</summary>
    public const int GuildStorageLimit = 100;

    /// <summary>The ranks that may invite and edit the notice: the leaders and those the client lets do it.</summary>
    private static readonly GuildRank[] InviteRanks = [GuildRank.RankLeader, GuildRank.RankViceLeader, GuildRank.Rank3, GuildRank.Enforcer];
    /// <summary>The ranks that may change ranks and remove members (the client's edit button).</summary>
    private static readonly GuildRank[] ManageRanks = [GuildRank.RankLeader, GuildRank.RankViceLeader];
    /// <summary>The ranks that may take items out of the guild storage (the client's storage grid is editable for them alone).</summary>
    private static readonly GuildRank[] StorageRanks = [GuildRank.Rank3, GuildRank.Enforcer];
    /// <summary>The ranks the client's rank box doesn't offer.</summary>
    private static readonly GuildRank[] UnassignableRanks = [GuildRank.None, GuildRank.RankLeader, GuildRank.RankOfficial];

    private static readonly ConditionalWeakTable<GameWorld, List<GuildRecord>> WorldGuilds = new();
    private static readonly ConditionalWeakTable<GameWorld, List<UserGuildWar>> WorldWars = new();

    private PlayerConnection _guildInviter;

    public List<GuildRecord> Guilds => WorldGuilds.GetValue(_world, _ => new List<GuildRecord>());
    public List<UserGuildWar> GuildWars => WorldWars.GetValue(_world, _ => new List<UserGuildWar>());

    private IEnumerable<UserGuildWar> WarsOf(GuildRecord guild) =>
        GuildWars.Where(x => x.EndTime > _world.Time.CurrentTime && (x.Guild1 == guild.Name || x.Guild2 == guild.Name));

    private GuildRecord GuildOf(CharacterRecord character) => Guilds.FirstOrDefault(x => x.Members.Any(m => m.Character == character));

    private GuildMemberRecord Membership(GuildRecord guild) => guild?.Members.FirstOrDefault(x => x.Character == Player.Character);

    private UserGuildMember RowOf(GuildMemberRecord member, bool online)
    {
        PlayerObject player = online ? Online(member.Character)?.Player : null;
        return new UserGuildMember
        {
            Name = member.Character.Name, Class = member.Character.Class, Level = member.Character.Level, Rank = member.Rank, IsOnline = online,
            LastOnline = online ? _world.Time.CurrentTime : member.Character.LastAccess,
            MapInfo = player?.Map ?? member.Character.Map, Location = player?.Location ?? member.Character.Location,
            GuildGoldGained = member.GoldGained, GuildExperienceGained = member.ExperienceGained,
        };
    }

    private UserGuild InfoOf(GuildRecord guild) => new()
    {
        GuildName = guild.Name, GuildNotice = guild.Notice, GuildGold = guild.Gold, GuildExperience = guild.Experience, GoldTax = guild.GoldTax,
        ExperienceTax = guild.ExperienceTax, StorageLimit = GuildStorageLimit, Storage = guild.Storage.ToList(),
        Members = guild.Members.Select(x => RowOf(x, Online(x.Character) != null)).ToList(), Skills = guild.Skills.ToList(), GuildWars = WarsOf(guild).ToList(),
        GuildRequests = guild.Requests.ToList(),
    };

    /// <summary>Sends the packet to every member in the game, but the one excepted.</summary>
    private static void SendGuild(GuildRecord guild, Shared.Network.Interfaces.IPacket packet, CharacterRecord except = null)
    {
        foreach (GuildMemberRecord member in guild.Members)
            if (member.Character != except)
                Online(member.Character)?.Send(packet);
    }

    /// <summary>On entering the game the user gets its guild; on both, the other members see it come or go.</summary>
    private void GuildOnline(bool online)
    {
        GuildRecord guild = GuildOf(Player.Character);

        if (online)
        {
            Send(new Shared.Network.Server.GuildSwitch { Allowed = Social(Player.Character).AllowGuild });
            if (guild != null) Send(new GuildUpdate { Guild = InfoOf(guild) });
        }
        else
            _guildInviter = null;

        if (guild != null)
            SendGuild(guild, new GuildMemberUpdate { Member = RowOf(Membership(guild), online) }, Player.Character);
    }

    /// <summary>A character of the level with the gold founds a guild of a free name (checked as character names are) and leads it.</summary>
    public void Process(GuildCreate p)
    {
        if (Player == null) return;

        CharacterRecord me = Player.Character;
        string name = p.GuildName?.Trim() ?? string.Empty;

        if (GuildOf(me) != null) SystemMessage("You are already in a guild.");
        else if (!Globals.CharacterRegex.IsMatch(name)) SystemMessage("A guild name is 3 to 15 letters or digits.");
        else if (Guilds.Any(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase))) SystemMessage($"The guild {name} already exists.");
        else if (me.Level < GuildCreationLevel) SystemMessage($"You need level {GuildCreationLevel} to found a guild.");
        else if (me.Gold < GuildCreationCost) SystemMessage($"You need {GuildCreationCost:n0} gold to found a guild.");
        else
        {
            ChangeGold(-GuildCreationCost);
            GuildRecord guild = new() { Name = name };
            guild.Members.Add(new GuildMemberRecord { Character = me, Rank = GuildRank.RankLeader });
            Guilds.Add(guild);
            Send(new GuildUpdate { Guild = InfoOf(guild) });
        }
    }

    public void Process(Shared.Network.Game.GuildSwitch p)
    {
        if (Player == null) return;

        Social(Player.Character).AllowGuild = p.Allowed;
        Send(new Shared.Network.Server.GuildSwitch { Allowed = p.Allowed });
    }

    /// <summary>A member of an inviting rank asks a player who is online, in no guild and takes invitations.</summary>
    public void Process(Shared.Network.Game.GuildInvite p)
    {
        if (Player == null) return;

        CharacterRecord me = Player.Character, target = FindCharacter(p.Name);
        PlayerConnection other = target == null ? null : Online(target);
        GuildRecord guild = GuildOf(me);

        if (guild == null || !InviteRanks.Contains(Membership(guild).Rank)) SystemMessage("You may not invite to a guild.");
        else if (other == null) SystemMessage($"{p.Name} is not online.");
        else if (GuildOf(target) != null) SystemMessage($"{target.Name} is already in a guild.");
        else if (guild.Members.Count >= GuildMemberLimit) SystemMessage("Your guild is full.");
        else if (!Social(target).AllowGuild || Blocks(target, me) || other._guildInviter != null) SystemMessage($"{target.Name} is not taking guild invitations.");
        else
        {
            other._guildInviter = this;
            other.Send(new Shared.Network.Server.GuildInvite { Name = me.Name, GuildName = guild.Name });
        }
    }

    /// <summary>An accepted invitation joins the inviter's guild as a member; the others see the new row.</summary>
    public void Process(GuildResponse p)
    {
        PlayerConnection inviter = _guildInviter;
        _guildInviter = null;
        if (Player == null || inviter?.Player == null) return;

        CharacterRecord me = Player.Character;
        GuildRecord guild = GuildOf(inviter.Player.Character);
        if (!p.Accept)
        {
            inviter.SystemMessage($"{me.Name} declined your guild invitation.");
            return;
        }

        if (guild == null || GuildOf(me) != null || guild.Members.Count >= GuildMemberLimit) return;

        GuildMemberRecord member = new() { Character = me, Rank = GuildRank.Member };
        guild.Members.Add(member);
        Send(new GuildUpdate { Guild = InfoOf(guild) });
        SendGuild(guild, new GuildMemberUpdate { Member = RowOf(member, true) }, me);
    }

    /// <summary>The notice (up to the length the client is told) and the taxes, as percentages, for every member.</summary>
    public void Process(GuildEditNotice p)
    {
        if (Player == null) return;

        GuildRecord guild = GuildOf(Player.Character);
        if (guild == null || !InviteRanks.Contains(Membership(guild).Rank) || (p.Notice?.Length ?? 0) > GuildNoticeLength ||
            p.GoldTax is < 0 or > 100 || p.ExperienceTax is < 0 or > 100) return;

        guild.Notice = p.Notice ?? string.Empty;
        guild.GoldTax = p.GoldTax;
        guild.ExperienceTax = p.ExperienceTax;
        SendGuild(guild, new GuildNoticeUpdate { Notice = guild.Notice, GoldTax = guild.GoldTax, ExperienceTax = guild.ExperienceTax });
    }

    /// <summary>A leader gives another member (not the leader) one of the ranks the client offers.</summary>
    public void Process(GuildEditMember p)
    {
        if (Player == null) return;

        GuildRecord guild = GuildOf(Player.Character);
        GuildMemberRecord target = guild?.Members.FirstOrDefault(x => x.Character.Name == p.Name);
        if (target == null || !ManageRanks.Contains(Membership(guild).Rank) || target.Rank == GuildRank.RankLeader ||
            !Enum.IsDefined(typeof(GuildRank), p.Rank) || UnassignableRanks.Contains(p.Rank)) return;

        target.Rank = p.Rank;
        SendGuild(guild, new GuildMemberUpdate { Member = RowOf(target, Online(target.Character) != null) });
    }

    /// <summary>A leader removes another member (not the leader).</summary>
    public void Process(GuildRemove p)
    {
        if (Player == null) return;

        GuildRecord guild = GuildOf(Player.Character);
        GuildMemberRecord target = guild?.Members.FirstOrDefault(x => x.Character.Name == p.Name);
        if (target == null || target.Character == Player.Character || !ManageRanks.Contains(Membership(guild).Rank) || target.Rank == GuildRank.RankLeader) return;

        RemoveFromGuild(guild, target);
        SendMail(target.Character, Player.Character.Name, $"You have been removed from the guild {guild.Name}.", new List<UserItem>());
    }

    public void Process(GuildLeave p)
    {
        if (Player == null) return;

        GuildRecord guild = GuildOf(Player.Character);
        if (guild != null) RemoveFromGuild(guild, Membership(guild));
    }

    /// <summary>
    /// The member goes (and loses the guild window); a leader who leaves hands the guild to the
    /// highest ranked member left, and the last one out ends the guild.
    /// </summary>
    private void RemoveFromGuild(GuildRecord guild, GuildMemberRecord member)
    {
        guild.Members.Remove(member);
        Online(member.Character)?.Send(new GuildUpdate { Guild = null });

        if (guild.Members.Count == 0)
        {
            Guilds.Remove(guild);
            return;
        }

        SendGuild(guild, new GuildMemberRemove { Name = member.Character.Name });
        if (member.Rank != GuildRank.RankLeader) return;

        GuildMemberRecord heir = guild.Members.OrderBy(x => x.Rank).First();
        heir.Rank = GuildRank.RankLeader;
        SendGuild(guild, new GuildMemberUpdate { Member = RowOf(heir, Online(heir.Character) != null) });
    }

    /// <summary>
    /// Takes the guild's tax (the percentage its notice sets) off a member's gain of gold or experience
    /// into the guild, and tells the members; returns the tax.
    /// </summary>
    public long GuildTax(long amount, bool gold)
    {
        GuildRecord guild = GuildOf(Player.Character);
        long tax = guild == null ? 0 : amount * (gold ? guild.GoldTax : guild.ExperienceTax) / 100;
        if (tax <= 0) return 0;

        GuildMemberRecord member = Membership(guild);
        if (gold) (guild.Gold, member.GoldGained) = (guild.Gold + tax, member.GoldGained + tax);
        else (guild.Experience, member.ExperienceGained) = (guild.Experience + tax, member.ExperienceGained + tax);
        SendGuild(guild, new GuildStorageUpdate
        {
            GuildGold = guild.Gold, GuildExperience = guild.Experience,
            Updates = [new GuildStorageMemberUpdate { Name = member.Character.Name, GuildGoldGained = member.GoldGained, GuildExperienceGained = member.ExperienceGained }],
        });
        return tax;
    }

    /// <summary>A member asks for (part of) a stack of the guild storage; the request is listed for the guild.</summary>
    public void Process(Shared.Network.Game.GuildStorageRequest p)
    {
        if (Player == null) return;

        GuildRecord guild = GuildOf(Player.Character);
        UserItem item = guild?.Storage.FirstOrDefault(x => x.Id == p.ItemId);
        if (item == null || p.Amount <= 0 || p.Amount > item.Amount || guild.Requests.Any(x => x.ItemId == item.Id && x.CharacterId == Player.Character.Id)) return;

        UserStorageRequest request = new()
        {
            ItemId = item.Id, CharacterId = Player.Character.Id, CharacterName = Player.Character.Name, Item = new UserItem(item) { Amount = (int)p.Amount },
        };
        guild.Requests.Add(request);
        SendGuild(guild, new Shared.Network.Server.GuildStorageRequest { Request = request });
    }

    /// <summary>A leader or deputy denies a request, or accepts it: the amount asked goes from the storage into the bag of the requester, who must be in the game.</summary>
    public void Process(GuildStorageAccept p)
    {
        if (Player == null) return;

        GuildRecord guild = GuildOf(Player.Character);
        UserStorageRequest request = guild?.Requests.FirstOrDefault(x => x.ItemId == p.ItemId && x.CharacterId == p.CharacterId);
        if (request == null || !ManageRanks.Contains(Membership(guild).Rank)) return;

        UserItem item = guild.Storage.FirstOrDefault(x => x.Id == p.ItemId);
        PlayerConnection requester = guild.Members.Where(x => x.Character.Id == p.CharacterId).Select(x => Online(x.Character)).FirstOrDefault();
        if (p.Accept && (item == null || item.Amount < request.Item.Amount || requester == null))
        {
            SystemMessage($"{request.CharacterName} cannot take that item now.");
            return;
        }

        DropStorageRequest(guild, request);
        if (!p.Accept) return;

        TakeItem(item, request.Item.Amount);
        requester.GiveItem(new UserItem(request.Item) { Id = _world.NextItemId() }, false);
    }

    /// <summary>The requester takes back its own request.</summary>
    public void Process(GuildStorageCancel p)
    {
        if (Player == null) return;

        GuildRecord guild = GuildOf(Player.Character);
        UserStorageRequest request = guild?.Requests.FirstOrDefault(x => x.ItemId == p.ItemId && x.CharacterId == Player.Character.Id);
        if (request != null) DropStorageRequest(guild, request);
    }

    private static void DropStorageRequest(GuildRecord guild, UserStorageRequest request)
    {
        guild.Requests.Remove(request);
        SendGuild(guild, new GuildStorageRequestCancel { CharacterId = request.CharacterId, ItemId = request.ItemId });
    }

    /// <summary>A leader unlocks a skill the guild lacks (after the one before it) with the guild's gold and experience.</summary>
    public void Process(GuildSkillUnlock p)
    {
        if (Player == null) return;

        GuildRecord guild = GuildOf(Player.Character);
        GuildSkillInfo skill = _world.Context.GetItems<GuildSkillInfo>().FirstOrDefault(x => x.Index == p.Id);
        if (guild == null || skill == null || !ManageRanks.Contains(Membership(guild).Rank) || guild.Skills.Contains(skill)) return;

        if ((skill.PreviousSkill != null && !guild.Skills.Contains(skill.PreviousSkill)) || guild.Gold < skill.GoldCost || guild.Experience < skill.ExperienceCost)
        {
            SystemMessage("Your guild cannot unlock that skill yet.");
            return;
        }

        guild.Gold -= skill.GoldCost;
        guild.Experience -= skill.ExperienceCost;
        guild.Skills.Add(skill);
        SendGuild(guild, new GuildStorageUpdate { GuildGold = guild.Gold, GuildExperience = guild.Experience });
        SendGuild(guild, new GuildSkillUnlocked { Skill = skill });
    }

    /// <summary>A leader pays the guild's gold and experience to start a war with another guild it isn't at war with; both guilds are told.</summary>
    public void Process(Shared.Network.Game.GuildWarStart p)
    {
        if (Player == null) return;

        GuildRecord guild = GuildOf(Player.Character);
        GuildRecord enemy = Guilds.FirstOrDefault(x => string.Equals(x.Name, p.GuildName, StringComparison.OrdinalIgnoreCase));
        if (guild == null || !ManageRanks.Contains(Membership(guild).Rank)) SystemMessage("You may not start a guild war.");
        else if (enemy == null || enemy == guild) SystemMessage($"There is no other guild named {p.GuildName}.");
        else if (WarsOf(guild).Any(x => x.Guild1 == enemy.Name || x.Guild2 == enemy.Name)) SystemMessage($"You are already at war with {enemy.Name}.");
        else if (guild.Gold < GuildWarGoldCost || guild.Experience < GuildWarExperienceCost) SystemMessage("Your guild cannot pay for a war.");
        else
        {
            guild.Gold -= GuildWarGoldCost;
            guild.Experience -= GuildWarExperienceCost;
            UserGuildWar war = new() { Id = GuildWars.Count + 1, Guild1 = guild.Name, Guild2 = enemy.Name, EndTime = _world.Time.CurrentTime + GuildWarDuration };
            GuildWars.Add(war);
            SendGuild(guild, new GuildStorageUpdate { GuildGold = guild.Gold, GuildExperience = guild.Experience });
            SendGuild(guild, new Shared.Network.Server.GuildWarStart { GuildWar = war });
            SendGuild(enemy, new Shared.Network.Server.GuildWarStart { GuildWar = war });
        }
    }

    /// <summary>A "!~" chat line: said to the user's guild; false when it has none.</summary>
    private bool GuildChat(string text)
    {
        GuildRecord guild = GuildOf(Player.Character);
        if (guild == null) return false;

        SendGuild(guild, new Chat { Message = text, Sender = Player.Character.Name, Type = MessageType.Guild, Id = Player.ObjectId });
        return true;
    }
}
