// Stand-in game server: friends, the block list, mentors and groups, kept per character in memory.
using System.Runtime.CompilerServices;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;

namespace GameServer;

/// <summary>What the stand-in keeps of a character's ties to others (beside its CharacterRecord).</summary>
public class SocialRecord
{
    public List<CharacterRecord> Friends { get; } = new();
    public List<CharacterRecord> Blocked { get; } = new();
    public CharacterRecord Mentor { get; set; }
    public List<CharacterRecord> Apprentices { get; } = new();
    public bool AllowFriend { get; set; } = true;
    public bool AllowGroup { get; set; } = true;
    public bool AllowGuild { get; set; } = true;
}

/// <summary>Players in a group; the first is the leader.</summary>
public class PlayerGroup
{
    public List<PlayerConnection> Members { get; } = new();
    public AutoGainMode GainMode { get; set; }
    public PlayerConnection Leader => Members[0];
}

public partial class PlayerConnection
{
    /// <summary>As many as the client lists (it hides its add button at 25).</summary>
    public const int FriendLimit = 25;
    /// <summary>The group size the server's SharedSettings gives the client.</summary>
    public const int GroupMemberLimit = 11;
    /// <summary>As many as the client lets a mentor take (it hides its offer button at 5).</summary>
    public const int ApprenticeLimit = 5;

    private static readonly ConditionalWeakTable<CharacterRecord, SocialRecord> SocialRecords = new();

    private PlayerConnection _friendInviter, _groupInviter, _mentorInviter;
    private PlayerGroup _group;

    public static SocialRecord Social(CharacterRecord character) => SocialRecords.GetValue(character, _ => new SocialRecord());

    /// <summary>The link playing this character now, or null when it is not in the game.</summary>
    private static PlayerConnection Online(CharacterRecord character) =>
        character.Account.Connection is { IsConnected: true, Player: { } player } connection && player.Character == character ? connection : null;

    private CharacterRecord FindCharacter(string name) =>
        _world.AllCharacters.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Whether the owner of this record has blocked that character.</summary>
    private static bool Blocks(CharacterRecord owner, CharacterRecord other) => Social(owner).Blocked.Contains(other);

    /// <summary>Shows the named character's name, class, gender, level, guild and what it wears.</summary>
    public void Process(Shared.Network.Game.InspectPlayer p)
    {
        CharacterRecord target = FindCharacter(p.Name);
        if (Player == null || target == null) return;

        Send(new Shared.Network.Server.InspectPlayer
        {
            Name = target.Name, GuildName = GuildOf(target)?.Name, Class = target.Class, Gender = target.Gender, Level = target.Level,
            Items = target.Items.Where(x => x.Grid == GridType.Equipment).ToList(),
        });
    }

    /// <summary>Called once the player stands on its map (end of Process(StartGame)): sends its social, group, guild and mail state.</summary>
    partial void EnterGame();

    /// <summary>Called while Player is still set, before it leaves the game (logout or disconnect): tells friends, group and guild.</summary>
    partial void LeaveGame();

    partial void EnterGame()
    {
        CharacterRecord me = Player.Character;
        SocialRecord social = Social(me);

        Send(new FriendSwitch { Allowed = social.AllowFriend });
        Send(new GroupSwitch { Allowed = social.AllowGroup });
        Send(new FriendList { List = social.Friends.Select(x => FriendOf(x, Online(x) != null)).ToList() });
        Send(new BlockList { List = social.Blocked.Select(x => x.Name).ToList() });
        TellFriends(true);
        SendMentor(me);

        GuildOnline(true);
        SendMailList();
    }

    partial void LeaveGame()
    {
        LeaveGroup();
        DismissHero();
        _friendInviter = _groupInviter = _mentorInviter = null;
        TellFriends(false);
        GuildOnline(false);
    }

    /// <summary>After the user's place changes: its group, its guild and the friends who list it, in the game, see where it is now.</summary>
    private void Moved()
    {
        CharacterRecord me = Player.Character;

        if (_group != null)
            foreach (PlayerConnection member in _group.Members)
                member.Send(new GroupMemberLocation { Id = Player.ObjectId, MapInfo = Player.Map, Location = Player.Location });

        foreach (CharacterRecord friend in Social(me).Friends.Where(x => Social(x).Friends.Contains(me)))
            Online(friend)?.Send(new FriendLocation { Name = me.Name, MapInfo = Player.Map, Location = Player.Location });

        GuildRecord guild = GuildOf(me);
        if (guild != null) SendGuild(guild, new GuildMemberLocation { Name = me.Name, MapInfo = Player.Map, Location = Player.Location }, me);
    }

    #region Friends

    private FriendInfo FriendOf(CharacterRecord character, bool online)
    {
        PlayerObject player = online ? Online(character).Player : null;
        return new FriendInfo
        {
            Name = character.Name, Class = character.Class, IsOnline = online, LastOnline = online ? _world.Time.CurrentTime : character.LastAccess,
            MapInfo = player?.Map ?? character.Map, Location = player?.Location ?? character.Location,
        };
    }

    /// <summary>Everyone online who lists this character as a friend sees it come or go.</summary>
    private void TellFriends(bool online)
    {
        CharacterRecord me = Player.Character;
        if (!online) me.LastAccess = _world.Time.CurrentTime;

        FriendUpdate update = new() { Friend = FriendOf(me, online) };
        foreach (CharacterRecord friend in Social(me).Friends)
            if (Social(friend).Friends.Contains(me))
                Online(friend)?.Send(update);
    }

    /// <summary>Asks a player who is online, takes friends and hasn't blocked the user.</summary>
    public void Process(FriendInvite p)
    {
        if (Player == null) return;

        CharacterRecord me = Player.Character, target = FindCharacter(p.Name);
        PlayerConnection other = target == null ? null : Online(target);

        if (other == null) SystemMessage($"{p.Name} is not online.");
        else if (target == me) SystemMessage("You cannot add yourself as a friend.");
        else if (Social(me).Friends.Contains(target)) SystemMessage($"{target.Name} is already your friend.");
        else if (Social(me).Friends.Count >= FriendLimit) SystemMessage("Your friend list is full.");
        else if (!Social(target).AllowFriend || Blocks(target, me) || Social(target).Friends.Count >= FriendLimit || other._friendInviter != null)
            SystemMessage($"{target.Name} is not taking friend requests.");
        else
        {
            other._friendInviter = this;
            other.Send(new FriendInvite { Name = me.Name });
        }
    }

    /// <summary>An accepted request makes the two friends of each other.</summary>
    public void Process(FriendResponse p)
    {
        PlayerConnection inviter = _friendInviter;
        _friendInviter = null;
        if (Player == null || inviter?.Player == null) return;

        CharacterRecord me = Player.Character, them = inviter.Player.Character;
        if (!p.Accept)
        {
            inviter.SystemMessage($"{me.Name} declined your friend request.");
            return;
        }

        if (Social(me).Friends.Contains(them)) return;

        Social(me).Friends.Add(them);
        Social(them).Friends.Add(me);
        Send(new FriendAdd { Friend = FriendOf(them, true) });
        inviter.Send(new FriendAdd { Friend = FriendOf(me, true) });
    }

    /// <summary>Ends the friendship on both sides.</summary>
    public void Process(FriendRemove p)
    {
        if (Player == null) return;

        CharacterRecord me = Player.Character;
        CharacterRecord friend = Social(me).Friends.FirstOrDefault(x => string.Equals(x.Name, p.Name, StringComparison.OrdinalIgnoreCase));
        if (friend == null) return;

        Social(me).Friends.Remove(friend);
        Send(new FriendRemove { Name = friend.Name });
        if (Social(friend).Friends.Remove(me))
            Online(friend)?.Send(new FriendRemove { Name = me.Name });
    }

    public void Process(FriendSwitch p)
    {
        if (Player == null) return;

        Social(Player.Character).AllowFriend = p.Allowed;
        Send(new FriendSwitch { Allowed = p.Allowed });
    }

    #endregion

    #region Block list

    /// <summary>A blocked character can't ask the user to be friends, to group or to join a guild.</summary>
    public void Process(BlockAdd p)
    {
        if (Player == null) return;

        CharacterRecord me = Player.Character, target = FindCharacter(p.Name);

        if (target == null) SystemMessage($"There is no character named {p.Name}.");
        else if (target == me) SystemMessage("You cannot block yourself.");
        else if (!Blocks(me, target))
        {
            Social(me).Blocked.Add(target);
            Send(new BlockAdd { Name = target.Name });
        }
    }

    public void Process(BlockRemove p)
    {
        if (Player == null) return;

        SocialRecord social = Social(Player.Character);
        CharacterRecord target = social.Blocked.FirstOrDefault(x => x.Name == p.Name);
        if (target == null) return;

        social.Blocked.Remove(target);
        Send(new BlockRemove { Name = target.Name });
    }

    #endregion

    #region Mentor

    /// <summary>The character's mentor and apprentices, for its social window, when it is in the game.</summary>
    private static void SendMentor(CharacterRecord character) =>
        Online(character)?.Send(new MentorUpdate { MentorName = Social(character).Mentor?.Name, Apprentices = Social(character).Apprentices.Select(x => x.Name).ToList() });

    /// <summary>A user with no mentor and room for an apprentice offers to mentor a player who is online, has no mentor and hasn't blocked the user.</summary>
    public void Process(MentorInvite p)
    {
        if (Player == null) return;

        CharacterRecord me = Player.Character, target = FindCharacter(p.Name);
        PlayerConnection other = target == null ? null : Online(target);

        if (other == null) SystemMessage($"{p.Name} is not online.");
        else if (target == me) SystemMessage("You cannot mentor yourself.");
        else if (Social(me).Mentor != null || Social(me).Apprentices.Count >= ApprenticeLimit) SystemMessage("You cannot take another apprentice.");
        else if (Social(target).Mentor != null) SystemMessage($"{target.Name} already has a mentor.");
        else if (Blocks(target, me) || other._mentorInviter != null) SystemMessage($"{target.Name} is not taking mentor offers.");
        else
        {
            other._mentorInviter = this;
            other.Send(new MentorInvite { Name = me.Name });
        }
    }

    /// <summary>An accepted offer makes the inviter the user's mentor; both see it.</summary>
    public void Process(MentorResponse p)
    {
        PlayerConnection inviter = _mentorInviter;
        _mentorInviter = null;
        if (Player == null || inviter?.Player == null) return;

        CharacterRecord me = Player.Character, mentor = inviter.Player.Character;
        if (!p.Accept)
        {
            inviter.SystemMessage($"{me.Name} declined your mentor offer.");
            return;
        }

        if (Social(me).Mentor != null || Social(mentor).Mentor != null || Social(mentor).Apprentices.Count >= ApprenticeLimit) return;

        Social(me).Mentor = mentor;
        Social(mentor).Apprentices.Add(me);
        SendMentor(me);
        SendMentor(mentor);
    }

    public void Process(MentorLeave p)
    {
        if (Player != null) EndMentoring(Social(Player.Character).Mentor, Player.Character);
    }

    public void Process(MentorDismiss p)
    {
        if (Player != null) EndMentoring(Player.Character, Social(Player.Character).Apprentices.FirstOrDefault(x => x.Name == p.Name));
    }

    /// <summary>Parts a mentor and an apprentice; both see it.</summary>
    private static void EndMentoring(CharacterRecord mentor, CharacterRecord apprentice)
    {
        if (mentor == null || apprentice == null) return;

        Social(mentor).Apprentices.Remove(apprentice);
        Social(apprentice).Mentor = null;
        SendMentor(mentor);
        SendMentor(apprentice);
    }

    #endregion

    #region Group

    private GroupMember RowOf(PlayerConnection member) => new()
    {
        CharacterId = member.Player.Character.Id, Id = member.Player.ObjectId, Name = member.Player.Character.Name, Class = member.Player.Character.Class,
        IsLeader = member == member._group.Leader, MapInfo = member.Player.Map, Location = member.Player.Location,
    };

    /// <summary>Every member gets every member's row (the client adds the new ones and updates the rest).</summary>
    private static void SendGroup(PlayerGroup group)
    {
        foreach (PlayerConnection member in group.Members)
        foreach (PlayerConnection row in group.Members)
            member.Send(member.RowOf(row));
    }

    /// <summary>
    /// Takes the user out of its group: everyone sees it go and it sees the others go; a group
    /// left with one member ends, and a new leader is the next member.
    /// </summary>
    private void LeaveGroup()
    {
        PlayerGroup group = _group;
        if (group == null) return;

        bool leader = group.Leader == this;
        foreach (PlayerConnection member in group.Members)
            member.Send(new GroupRemove { Id = Player.Character.Id });

        group.Members.Remove(this);
        _group = null;
        foreach (PlayerConnection member in group.Members)
            Send(new GroupRemove { Id = member.Player.Character.Id });

        if (group.Members.Count == 1)
        {
            PlayerConnection last = group.Members[0];
            last.Send(new GroupRemove { Id = last.Player.Character.Id });
            last._group = null;
            group.Members.Clear();
        }
        else if (leader)
            SendGroup(group);
    }

    public void Process(GroupSwitch p)
    {
        if (Player == null) return;

        Social(Player.Character).AllowGroup = p.Allowed;
        Send(new GroupSwitch { Allowed = p.Allowed });
    }

    /// <summary>The leader (or a player with no group) asks a player who takes groups and isn't in one.</summary>
    public void Process(GroupInvite p)
    {
        if (Player == null) return;

        CharacterRecord me = Player.Character, target = FindCharacter(p.Name);
        PlayerConnection other = target == null ? null : Online(target);

        if (other == null) SystemMessage($"{p.Name} is not online.");
        else if (other == this) SystemMessage("You cannot invite yourself.");
        else if (_group != null && _group.Leader != this) SystemMessage("Only the group leader can invite.");
        else if (_group != null && _group.Members.Count >= GroupMemberLimit) SystemMessage("Your group is full.");
        else if (other._group != null) SystemMessage($"{target.Name} is already in a group.");
        else if (!Social(target).AllowGroup || Blocks(target, me) || other._groupInviter != null) SystemMessage($"{target.Name} is not taking group invitations.");
        else
        {
            other._groupInviter = this;
            other.Send(new GroupInvite { Name = me.Name });
        }
    }

    /// <summary>Joins the inviter's group, made now with the inviter as leader if it had none.</summary>
    public void Process(GroupResponse p)
    {
        PlayerConnection inviter = _groupInviter;
        _groupInviter = null;
        if (Player == null || inviter?.Player == null || _group != null) return;

        if (!p.Accept)
        {
            inviter.SystemMessage($"{Player.Character.Name} declined your group invitation.");
            return;
        }

        PlayerGroup group = inviter._group;
        if (group != null && (group.Leader != inviter || group.Members.Count >= GroupMemberLimit)) return;

        if (group == null)
        {
            group = new PlayerGroup();
            group.Members.Add(inviter);
            inviter._group = group;
            inviter.Send(new GroupGainMode { Mode = group.GainMode });
        }

        group.Members.Add(this);
        _group = group;
        SendGroup(group);
        Send(new GroupGainMode { Mode = group.GainMode });
    }

    /// <summary>The leader removes a member by character id; one's own id leaves.</summary>
    public void Process(GroupRemove p)
    {
        if (Player == null || _group == null) return;

        if (p.Id == Player.Character.Id)
        {
            LeaveGroup();
            return;
        }

        if (_group.Leader != this) return;
        _group.Members.FirstOrDefault(x => x.Player.Character.Id == p.Id)?.LeaveGroup();
    }

    public void Process(GroupLeave p)
    {
        if (Player != null) LeaveGroup();
    }

    /// <summary>The leader sets how the group shares what it gains; every member is told.</summary>
    public void Process(GroupGainMode p)
    {
        if (Player == null || _group?.Leader != this) return;

        _group.GainMode = p.Mode;
        foreach (PlayerConnection member in _group.Members)
            member.Send(new GroupGainMode { Mode = p.Mode });
    }

    /// <summary>A "!!" chat line: said to the user's group; false when it has none.</summary>
    private bool GroupChat(string text)
    {
        if (_group == null) return false;

        Chat chat = new() { Message = text, Sender = Player.Character.Name, Type = MessageType.Group, Id = Player.ObjectId };
        foreach (PlayerConnection member in _group.Members)
            member.Send(chat);
        return true;
    }

    #endregion
}
