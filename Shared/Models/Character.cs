/*
 * Plain data holders for character-related state (selection-screen entries, hero status, pets,
 * buffs, friends, rankings, chat, quests and hunting logs), with no behaviour of their own beyond
 * HeroInformation marking itself as a network packet.
 */
using System.Drawing;
using Shared.DbModels;
using Shared.Enums;
using Shared.Network.Interfaces;

namespace Shared.Models;

public class SelectCharacterInfo
{
    public int Id { get; set; }
    public string Name { get; set; }
    public MirClass Class { get; set; }
    public MirGender Gender { get; set; }
    public int Level { get; set; }
    public MapInfo Location { get; set; }
    public DateTime LastAccess { get; set; }
    public bool IsOnline { get; set; }
}

/// <summary>Also the server's packet telling the client about the character's hero.</summary>
public class HeroInformation : IPacket
{
    public bool HasHero { get; set; }
    public string Name { get; set; }
    public MirClass Class { get; set; }
    public MirGender Gender { get; set; }
    public int Level { get; set; }
    public int Health { get; set; }
    public int MaxHealth { get; set; }
    public int Mana { get; set; }
    public int MaxMana { get; set; }
    /// <summary>
    /// Decimal, unlike the long in UserHuntingLog.Experience; converting from decimal to long needs
    /// an explicit cast in C#.
    /// </summary>
    public decimal Experience { get; set; }
    public decimal MaxExperience { get; set; }
    public bool Sealed { get; set; }
    public bool Dead { get; set; }
    public bool Summoned { get; set; }
    public bool AutoPot { get; set; }
    /// <summary>
    /// No range check is done here, so any int, including values outside 0 to 100, is stored as
    /// given.
    /// </summary>
    public int AutoHPPercent { get; set; }
}

public class ClientPet
{
    public uint Id { get; set; }
    public MonsterInfo Monster { get; set; }
}

public class Buff
{
    public BuffType BuffType { get; set; }
    public TimeSpan Duration { get; set; }
    /// <summary>
    /// Initialised to a new Stats, so a freshly built Buff has an empty stats object rather than
    /// null, though the setter can still assign null.
    /// </summary>
    public Stats Stats { get; set; } = new();
}

public class FriendInfo
{
    public string Name { get; set; }
    public MirClass Class { get; set; }
    public bool IsOnline { get; set; }
    public DateTime LastOnline { get; set; }
    public MapInfo MapInfo { get; set; }
    /// <summary>
    /// A System.Drawing.Point, the only use of that import in this file, held separately from the
    /// MapInfo above.
    /// </summary>
    public Point Location { get; set; }
}

public class ClientRanking
{
    public int Rank { get; set; }
    public string Name { get; set; }
    public MirClass Class { get; set; }
    public int Level { get; set; }
    public decimal ExperienceGained { get; set; }
    public bool Online { get; set; }
    public int AccountLevel { get; set; }
    public int Achievements { get; set; }
    public int Collections { get; set; }
    public int HuntingLog { get; set; }
}

public class ChatMessage
{
    public string Message { get; set; }
    public MessageType Type { get; set; }
    public string Sender { get; set; }
    public DateTime DateTime { get; set; }
}

public class UserQuest
{
    public QuestInfo Info { get; set; }
    public int Progress { get; set; }
    public int CompleteCount { get; set; }
    public bool IsAccepted { get; set; }
    /// <summary>
    /// IsAccepted and IsCompleted are independent settable flags; nothing in this class ties them
    /// to Progress or CompleteCount.
    /// </summary>
    public bool IsCompleted { get; set; }
    public bool Track { get; set; }
}

public class UserHuntingLog
{
    public MonsterInfo Monster { get; set; }
    public long Experience { get; set; }
    public ItemRarity Grade { get; set; }
    public int KillCount { get; set; }
    public int DeathCount { get; set; }
    /// <summary>
    /// Damage totals are long, so they can exceed the int range used by KillCount and DeathCount.
    /// </summary>
    public long DamageDealt { get; set; }
    public long DamageTaken { get; set; }
    /// <summary>The bonus percent the log gives against this monster.</summary>
    public int Power { get; set; }
    public bool Complete { get; set; }
}
