/*
 * Declares the packets the server sends, each a class of public get/set properties with no
 * behaviour of its own. PacketSerializer identifies each one by a hash of its full type name and
 * writes its properties in ordinal name order. The byte layout therefore follows property names
 * and declared types, not the order written here, and renaming on one side breaks reading on the
 * other. NPCSpawn and GuildStorageMemberUpdate are not IPackets, so they travel only as properties
 * of other packets. Lists initialised with new() are replaced on arrival by freshly built lists,
 * or by null when null was sent.
 */
using System.Drawing;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Interfaces;

namespace Shared.Network.Server;

// Packets the server sends. Database objects (MapInfo, ItemInfo, QuestInfo ...) travel by index and
// arrive as the receiver's own instances.

#region Connection and select

public class VersionGood : IPacket { }

/// <summary>
/// With a one-int body the whole frame is 12 bytes: a 4-byte length prefix holding 8, a 4-byte type
/// id and 4 bytes for Ping.
/// </summary>
public class PingResponse : IPacket
{
    public int Ping { get; set; }
}

/// <summary>Follows the <see cref="CharacterList"/> of a successful login.</summary>
public class LoginResponse : IPacket
{
    /// <summary>
    /// On the wire the order is Duration (Int64 ticks), Message (null flag, then the string if
    /// present), then Result in its enum's underlying type.
    /// </summary>
    public LoginResult Result { get; set; }
    public string Message { get; set; }
    /// <summary>How long a ban lasts.</summary>
    public TimeSpan Duration { get; set; }
}

public class RequestPasswordResetResponse : IPacket
{
    /// <summary>
    /// Carries the same single field as ResetPasswordResponse, so the two differ on the wire only
    /// by type id, which is what tells them apart.
    /// </summary>
    public PasswordResetResult Result { get; set; }
}

public class ResetPasswordResponse : IPacket
{
    public PasswordResetResult Result { get; set; }
}

/// <summary>
/// Every property is a value type, so there are no null flags. The body is a fixed 86 bytes across
/// 17 fields from AllowAutoReturnTeleport to ViewRange, with GroupMemberLimit ahead of the Guild*
/// fields because 'r' precedes 'u'. That makes a 94-byte frame.
/// </summary>
public class SharedSettings : IPacket
{
    /// <summary>
    /// Written through DateTime.ToBinary, so its DateTimeKind survives the trip.
    /// </summary>
    public DateTime ServerTime { get; set; }
    public TimeSpan TimeOutDuration { get; set; }
    public float SystemSpeed { get; set; }
    public int ViewRange { get; set; }
    public int GroupMemberLimit { get; set; }
    public double MarketTax { get; set; }
    public TimeSpan MarketDuration { get; set; }
    public int GuildCreationCost { get; set; }
    public int GuildCreationLevel { get; set; }
    public int GuildMemberLimit { get; set; }
    public int GuildNoticeLength { get; set; }
    public long GuildWarGoldCost { get; set; }
    public long GuildWarExperienceCost { get; set; }
    public float ProtectionExperienceRate { get; set; }
    public float ProtectionDropRate { get; set; }
    public bool Launched { get; set; }
    public bool AllowAutoReturnTeleport { get; set; }
}

public class CharacterList : IPacket
{
    /// <summary>
    /// Written as a null flag, an Int32 count and then each entry. It precedes MaxCharacters
    /// because C sorts before M.
    /// </summary>
    public List<SelectCharacterInfo> Characters { get; set; } = new();
    public int MaxCharacters { get; set; }
}

public class CharacterSlotChanged : IPacket
{
    public int MaxCharacters { get; set; }
}

public class SelectUpdate : IPacket
{
    /// <summary>
    /// A null Character costs one false byte and arrives as null.
    /// </summary>
    public SelectCharacterInfo Character { get; set; }
}

public class CreateCharacterResponse : IPacket
{
    public CreateCharacterResult Result { get; set; }
}

public class DeleteCharacterResponse : IPacket
{
    public DeleteCharacterResult Result { get; set; }
}

public class StartGameResponse : IPacket
{
    /// <summary>
    /// The body order is Message, Result, Time. Time is restored with its DateTimeKind.
    /// </summary>
    public StartGameResult Result { get; set; }
    public string Message { get; set; }
    /// <summary>Server time the refusal lasts until.</summary>
    public DateTime Time { get; set; }
}

/// <summary>
/// Like the other empty packets, its frame is only the length prefix, holding 4, and the type id: 8
/// bytes in all.
/// </summary>
public class SelectLogout : IPacket { }
public class GameLogout : IPacket { }

#endregion

#region Map objects

public class StartInformation : IPacket
{
    /// <summary>
    /// Serialised in ordinal order, starting with Armour, AttackMode, BindPoint and CharacterId, so
    /// the Int64 ObjectId lands near the end, after Name, rather than first as declared.
    /// </summary>
    public long ObjectId { get; set; }
    public int CharacterId { get; set; }
    public string Name { get; set; }
    public string GuildName { get; set; }
    public int Level { get; set; }
    public MirClass Class { get; set; }
    public MirGender Gender { get; set; }
    public int Hair { get; set; }
    public int Weapon { get; set; }
    public int Armour { get; set; }
    public MapInfo MapInfo { get; set; }
    public Point Location { get; set; }
    public MirDirection Direction { get; set; }
    /// <summary>The safe zone the character returns to (the town it starts in).</summary>
    public SafeZoneInfo BindPoint { get; set; }
    public int Health { get; set; }
    public int Mana { get; set; }
    public Stats Stats { get; set; }
    public long Experience { get; set; }
    public long Gold { get; set; }
    public bool Dead { get; set; }
    public AttackMode AttackMode { get; set; }
    public PetMode PetMode { get; set; }
}

public class MapChanged : IPacket
{
    public MapInfo MapInfo { get; set; }
    public Point Location { get; set; }
    public MirDirection Direction { get; set; }
}

/// <summary>The server's answer to each move or action: where the user really is.</summary>
public class UserLocation : IPacket
{
    /// <summary>
    /// The body is Direction, then Location as two Int32s, X then Y.
    /// </summary>
    public Point Location { get; set; }
    public MirDirection Direction { get; set; }
}

public class ObjectTurn : IPacket
{
    /// <summary>
    /// The body is Direction, then Location as X and Y Int32s, then ObjectId as an Int64.
    /// </summary>
    public long ObjectId { get; set; }
    public Point Location { get; set; }
    public MirDirection Direction { get; set; }
}

public class ObjectMove : IPacket
{
    public long ObjectId { get; set; }
    public Point Location { get; set; }
    public MirDirection Direction { get; set; }
    /// <summary>
    /// Distance sorts first, so the body begins with it, ahead of Direction.
    /// </summary>
    public int Distance { get; set; }
}

public class ObjectAttack : IPacket
{
    public long ObjectId { get; set; }
    public Point Location { get; set; }
    public MirDirection Direction { get; set; }
    public MirAction Action { get; set; }
    public MagicType AttackMagic { get; set; }
    /// <summary>
    /// The ordinal order here is Action, AttackMagic, Direction, Location, ObjectId, TargetId.
    /// </summary>
    public long TargetId { get; set; }
}

public class ObjectMagic : IPacket
{
    public long ObjectId { get; set; }
    public Point Location { get; set; }
    public MirDirection Direction { get; set; }
    public MagicType Type { get; set; }
    /// <summary>
    /// Targets and Locations are separate lists, each with its own flag and count, and nothing in
    /// serialisation ties their lengths together. Three entries cost 1 + 4 + 3×8 = 29 bytes in
    /// either list.
    /// </summary>
    public List<long> Targets { get; set; } = new();
    public List<Point> Locations { get; set; } = new();
}

public class ObjectStruck : IPacket
{
    public long ObjectId { get; set; }
    public Point Location { get; set; }
    public MirDirection Direction { get; set; }
    /// <summary>
    /// AttackerId sorts ahead of Direction, so it is the first field in the body.
    /// </summary>
    public long AttackerId { get; set; }
}

public class ObjectDied : IPacket
{
    public long ObjectId { get; set; }
    public Point Location { get; set; }
    public MirDirection Direction { get; set; }
}

public class ObjectRevive : IPacket
{
    public long ObjectId { get; set; }
    public Point Location { get; set; }
}

public class ObjectRemove : IPacket
{
    public long ObjectId { get; set; }
}

public class HealthChanged : IPacket
{
    public long ObjectId { get; set; }
    /// <summary>
    /// Change is a signed Int32, so a negative value is carried as is.
    /// </summary>
    public int Change { get; set; }
}

public class ManaChanged : IPacket
{
    /// <summary>
    /// Unlike HealthChanged there is no ObjectId here, so the body is just the four-byte Change.
    /// </summary>
    public int Change { get; set; }
}

public class ObjectPlayer : IPacket
{
    public long Id { get; set; }
    public MapInfo MapInfo { get; set; }
    public Point Location { get; set; }
    public MirDirection Direction { get; set; }
    public string Name { get; set; }
    public string GuildName { get; set; }
    public int Level { get; set; }
    public MirGender Gender { get; set; }
    public MirClass Class { get; set; }
    public int Weapon { get; set; }
    public int Armour { get; set; }
    public int Hair { get; set; }
    public int Health { get; set; }
    public int MaxHealth { get; set; }
    public int Light { get; set; }
    public bool Dead { get; set; }
    /// <summary>
    /// Ordinal order puts PKPoints before Poisons, since uppercase K (0x4B) precedes lowercase o
    /// (0x6F).
    /// </summary>
    public int PKPoints { get; set; }
    public bool Brown { get; set; }
    public bool Blocking { get; set; }
    public bool IsHero { get; set; }
    /// <summary>
    /// An enum list is written as a flag, a count and then each item in the enum's underlying type.
    /// </summary>
    public List<PoisonType> Poisons { get; set; } = new();
    public List<BuffType> Buffs { get; set; } = new();
}

public class ObjectMonster : IPacket
{
    public long Id { get; set; }
    /// <summary>
    /// CoolEye sorts before Dead and Direction, and ExtraInt follows Extra because the shorter
    /// prefix sorts first.
    /// </summary>
    public MonsterInfo Info { get; set; }
    public MapInfo MapInfo { get; set; }
    public Point Location { get; set; }
    public MirDirection Direction { get; set; }
    /// <summary>For a part of a larger monster, the id of its main body.</summary>
    public long MainBodyId { get; set; }
    public int Light { get; set; }
    public bool Dead { get; set; }
    public int Health { get; set; }
    public int MaxHealth { get; set; }
    public long OwnerId { get; set; }
    public long TargetId { get; set; }
    public bool Shocked { get; set; }
    public bool Enraged { get; set; }
    public bool CoolEye { get; set; }
    /// <summary>
    /// PetOwner is a string and so carries a null flag; the numeric fields around it carry none.
    /// </summary>
    public string PetOwner { get; set; }
    public int PetLevel { get; set; }
    public bool Extra { get; set; }
    public int ExtraInt { get; set; }
    public List<PoisonType> Poisons { get; set; } = new();
    public List<BuffType> Buffs { get; set; } = new();
}

public class ObjectItem : IPacket
{
    public long Id { get; set; }
    /// <summary>
    /// OwnerTime sorts after OwnerName, and PlayerDropped comes last in the body.
    /// </summary>
    public UserItem Item { get; set; }
    public MapInfo MapInfo { get; set; }
    public Point Location { get; set; }
    public string OwnerName { get; set; }
    public DateTime OwnerTime { get; set; }
    public bool PlayerDropped { get; set; }
}

public class ObjectNPC : IPacket
{
    /// <summary>
    /// NPCRespawnInfo and Spawn each carry their own null flag, so either, both or neither can be
    /// present.
    /// </summary>
    public long Id { get; set; }
    /// <summary>The respawn entry when the client's database has it.</summary>
    public NPCRespawnInfo NPCRespawnInfo { get; set; }
    /// <summary>The spawn by ids, used when <see cref="NPCRespawnInfo"/> is missing.</summary>
    public NPCSpawn Spawn { get; set; }
}

/// <summary>
/// Not an IPacket, so it has no type id and cannot be sent alone. Inside ObjectNPC it is written
/// property by property after a null flag and read back through its implicit public constructor.
/// </summary>
public class NPCSpawn
{
    public int RespawnId { get; set; }
    public int MapId { get; set; }
    public int NPCInfoId { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public string NPCName { get; set; }
    public int Image { get; set; }
}

public class ObjectSpell : IPacket
{
    public long Id { get; set; }
    public MapInfo MapInfo { get; set; }
    public Point Location { get; set; }
    public MirDirection Direction { get; set; }
    public SpellImage Image { get; set; }
}

public class PlayerPKPoints : IPacket
{
    public long Id { get; set; }
    public int PKPoints { get; set; }
}

public class LightChanged : IPacket
{
    public LightSetting Light { get; set; }
}

/// <summary>
/// The body is a single Int32, so the frame is 12 bytes, like PingResponse.
/// </summary>
public class PingTest3 : IPacket
{
    public int Health { get; set; }
}

#endregion

#region User

public class CharacterItems : IPacket
{
    /// <summary>
    /// Six lists, each written as a flag, a count and the items, in the order AutoBuff, AutoPotion,
    /// Belt, Equipment, Inventory, Storage.
    /// </summary>
    public List<UserItem> Inventory { get; set; } = new();
    public List<UserItem> Equipment { get; set; } = new();
    public List<UserItem> Belt { get; set; } = new();
    public List<UserItem> Storage { get; set; } = new();
    public List<UserItem> AutoPotion { get; set; } = new();
    public List<UserItem> AutoBuff { get; set; } = new();
}

/// <summary>The user's stats, sent again when what it wears or its level changes them.</summary>
public class StatsUpdate : IPacket
{
    public Stats Stats { get; set; }
}

public class LevelUp : IPacket
{
    public int Level { get; set; }
    public long Experience { get; set; }
}

/// <summary>
/// With a positive <see cref="Level"/> the level and experience are absolute; otherwise
/// <see cref="Amount"/> is added.
/// </summary>
public class GainExperience : IPacket
{
    /// <summary>
    /// The body order is Amount, Experience, Level, Tax: 8 + 8 + 4 + 8 = 28 bytes.
    /// </summary>
    public long Amount { get; set; }
    public long Tax { get; set; }
    public int Level { get; set; }
    public long Experience { get; set; }
}

public class GainGold : IPacket
{
    public long Amount { get; set; }
    public long Tax { get; set; }
}

public class GainGuildExperience : IPacket
{
    public long Amount { get; set; }
}

public class GainGuildGold : IPacket
{
    public long Amount { get; set; }
}

public class AttackModeChanged : IPacket
{
    public AttackMode Mode { get; set; }
}

public class PetModeChanged : IPacket
{
    public PetMode Mode { get; set; }
}

public class AutoHuntSavedLocation : IPacket
{
    public MapInfo MapInfo { get; set; }
}

public class BuffList : IPacket
{
    public List<Buff> Buffs { get; set; } = new();
}

public class BuffAdd : IPacket
{
    public Buff Buff { get; set; }
}

public class BuffRemove : IPacket
{
    public BuffType BuffType { get; set; }
}

public class BuffDuration : IPacket
{
    public BuffType BuffType { get; set; }
    /// <summary>
    /// Duration travels as Int64 ticks, so one second is sent as 10,000,000.
    /// </summary>
    public TimeSpan Duration { get; set; }
}

public class HuntingLogList : IPacket
{
    public List<UserHuntingLog> List { get; set; } = new();
}

#endregion

#region Items

public class ItemAmountChanged : IPacket
{
    /// <summary>
    /// Grid and Id pick out the item, and each of the Item*Changed packets pairs them with the
    /// value that changed.
    /// </summary>
    public GridType Grid { get; set; }
    public long Id { get; set; }
    public int Amount { get; set; }
}

public class ItemSlotChanged : IPacket
{
    public GridType Grid { get; set; }
    public long Id { get; set; }
    public int Slot { get; set; }
}

public class ItemDurabilityChanged : IPacket
{
    public GridType Grid { get; set; }
    public long Id { get; set; }
    public int Durability { get; set; }
}

public class ItemInfoChanged : IPacket
{
    public GridType Grid { get; set; }
    public long Id { get; set; }
    public ItemInfo Info { get; set; }
    public bool GemSuccess { get; set; }
}

public class ItemStatsChanged : IPacket
{
    public GridType Grid { get; set; }
    public long Id { get; set; }
    /// <summary>
    /// The body order is GemSuccess, Grid, Id, IsBound, SealedStats, Stats. A null SealedStats
    /// costs only its false flag.
    /// </summary>
    public Stats Stats { get; set; }
    /// <summary>Null leaves the item's sealed stats as they are.</summary>
    public Stats SealedStats { get; set; }
    public bool IsBound { get; set; }
    public bool GemSuccess { get; set; }
}

public class ItemGained : IPacket
{
    public UserItem Item { get; set; }
    /// <summary>False when the item only moved in, so it is not marked new.</summary>
    public bool Gained { get; set; }
}

public class PickUpFailed : IPacket
{
    public long Id { get; set; }
}

#endregion

#region Magic and hero

public class MagicList : IPacket
{
    public List<UserMagic> Magics { get; set; } = new();
}

public class MagicUpdate : IPacket
{
    public UserMagic Magic { get; set; }
}

public class MagicCooldown : IPacket
{
    public MagicType Type { get; set; }
    /// <summary>
    /// NextCastTime goes through ToBinary, so a Utc value arrives unchanged and a Local one is
    /// re-expressed in the receiver's time zone.
    /// </summary>
    public DateTime NextCastTime { get; set; }
}

public class HeroInventory : IPacket
{
    public List<UserItem> Inventory { get; set; } = new();
    public List<UserItem> Equipment { get; set; } = new();
    public bool AutoPot { get; set; }
    /// <summary>
    /// AutoHPPercent is written before AutoPot, since 'H' precedes 'P'.
    /// </summary>
    public int AutoHPPercent { get; set; }
}

public class HeroMagicList : IPacket
{
    /// <summary>
    /// Written as HasHero, Magics, Mana, MaxMana. Magics precedes Mana because 'g' precedes 'n'.
    /// </summary>
    public bool HasHero { get; set; }
    public List<UserMagic> Magics { get; set; } = new();
    public int Mana { get; set; }
    public int MaxMana { get; set; }
}

#endregion

#region NPC

public class NPCResponse : IPacket
{
    public NPCRespawnInfo Info { get; set; }
    public string Say { get; set; }
    /// <summary>
    /// CanRepairItems and CanSellItems lead the body, followed by Info, Sales and Say.
    /// </summary>
    public List<ClientSale> Sales { get; set; } = new();
    public bool CanSellItems { get; set; }
    public bool CanRepairItems { get; set; }
}

public class ClientSaleUpdate : IPacket
{
    public ClientSale Sale { get; set; }
}

public class SystemAutoBuyComplete : IPacket
{
    /// <summary>The map NPC the purchase was made from.</summary>
    public long Id { get; set; }
}

public class SystemAutoSellComplete : IPacket { }
public class SystemAutoRepairComplete : IPacket { }

#endregion

#region Social

public class BlockList : IPacket
{
    /// <summary>
    /// Each string in the list gets its own null flag, so a null entry survives as null.
    /// </summary>
    public List<string> List { get; set; } = new();
}

public class FriendList : IPacket
{
    public List<FriendInfo> List { get; set; } = new();
}

public class FriendAdd : IPacket
{
    public FriendInfo Friend { get; set; }
}

public class FriendUpdate : IPacket
{
    public FriendInfo Friend { get; set; }
}

public class FriendLocation : IPacket
{
    public string Name { get; set; }
    public MapInfo MapInfo { get; set; }
    public Point Location { get; set; }
}

public class MentorUpdate : IPacket
{
    public string MentorName { get; set; }
    public List<string> Apprentices { get; set; } = new();
}

public class InspectPlayer : IPacket
{
    public string Name { get; set; }
    public string GuildName { get; set; }
    public MirClass Class { get; set; }
    public MirGender Gender { get; set; }
    public int Hair { get; set; }
    public int Level { get; set; }
    public int CollectionsCount { get; set; }
    public List<UserItem> Items { get; set; } = new();
}

public class TradePartnerGold : IPacket
{
    public long Amount { get; set; }
}

public class TradePartnerItem : IPacket
{
    public UserItem Item { get; set; }
}

#endregion

#region Group

/// <summary>A group member; also the row the group window lists.</summary>
public class GroupMember : IPacket
{
    /// <summary>
    /// Being an IPacket, it has its own type id and can be sent alone as well as inside another
    /// packet.
    /// </summary>
    public int CharacterId { get; set; }
    public long Id { get; set; }
    public string Name { get; set; }
    public MirClass Class { get; set; }
    public bool IsLeader { get; set; }
    public MapInfo MapInfo { get; set; }
    public Point Location { get; set; }
}

public class GroupMemberId : IPacket
{
    public int CharacterId { get; set; }
    public long Id { get; set; }
}

public class GroupMemberLocation : IPacket
{
    public long Id { get; set; }
    public MapInfo MapInfo { get; set; }
    public Point Location { get; set; }
}

public class GroupRecall : IPacket
{
    public string Name { get; set; }
    /// <summary>
    /// Map is a plain string, so it takes the string branch and no DbContext lookup happens for it.
    /// </summary>
    public string Map { get; set; }
}

#endregion

#region Guild

public class GuildUpdate : IPacket
{
    public UserGuild Guild { get; set; }
}

public class GuildInvite : IPacket
{
    public string Name { get; set; }
    public string GuildName { get; set; }
}

public class GuildSwitch : IPacket
{
    public bool Allowed { get; set; }
}

public class GuildNoticeUpdate : IPacket
{
    public string Notice { get; set; }
    public int GoldTax { get; set; }
    public int ExperienceTax { get; set; }
}

public class GuildMemberUpdate : IPacket
{
    public UserGuildMember Member { get; set; }
}

public class GuildMemberRemove : IPacket
{
    public string Name { get; set; }
}

public class GuildMemberLocation : IPacket
{
    public string Name { get; set; }
    public MapInfo MapInfo { get; set; }
    public Point Location { get; set; }
}

public class GuildStorageUpdate : IPacket
{
    public long GuildGold { get; set; }
    public long GuildExperience { get; set; }
    /// <summary>
    /// Each GuildStorageMemberUpdate row is written property by property behind its own null flag.
    /// </summary>
    public List<GuildStorageMemberUpdate> Updates { get; set; } = new();
}

/// <summary>
/// Not an IPacket, so it has no type id and moves only as part of a packet.
/// </summary>
public class GuildStorageMemberUpdate
{
    public string Name { get; set; }
    public long GuildGoldGained { get; set; }
    public long GuildExperienceGained { get; set; }
}

public class GuildStorageRequest : IPacket
{
    public UserStorageRequest Request { get; set; }
}

public class GuildStorageRequestCancel : IPacket
{
    public int CharacterId { get; set; }
    public long ItemId { get; set; }
}

public class GuildSkillUnlocked : IPacket
{
    public GuildSkillInfo Skill { get; set; }
}

public class GuildSkillLocked : IPacket
{
    public GuildSkillInfo Skill { get; set; }
}

public class GuildWarStart : IPacket
{
    public UserGuildWar GuildWar { get; set; }
}

public class GuildWarKills : IPacket
{
    /// <summary>
    /// Written as Guild1Kills, Guild2Kills, Id, all Int32, so the body is 12 bytes.
    /// </summary>
    public int Id { get; set; }
    public int Guild1Kills { get; set; }
    public int Guild2Kills { get; set; }
}

#endregion

#region Mail

public class MailList : IPacket
{
    public List<UserMail> Mail { get; set; } = new();
}

public class MailNew : IPacket
{
    public UserMail Mail { get; set; }
}

public class MailUpdate : IPacket
{
    public UserMail Mail { get; set; }
}

public class MailDelete : IPacket
{
    public int Id { get; set; }
}

#endregion

#region Quests, collections, achievements, rankings

public class QuestList : IPacket
{
    public List<UserQuest> Quests { get; set; } = new();
}

public class QuestUpdate : IPacket
{
    public UserQuest Quest { get; set; }
}

public class QuestProgress : IPacket
{
    public QuestInfo Quest { get; set; }
    /// <summary>
    /// Progress is written before Quest, since 'P' precedes 'Q'.
    /// </summary>
    public int Progress { get; set; }
}

public class QuestTrack : IPacket
{
    public QuestInfo Quest { get; set; }
    public bool Track { get; set; }
}

public class CollectionList : IPacket
{
    public List<CollectionInfo> Collections { get; set; } = new();
    /// <summary>Targets already filled.</summary>
    public List<CollectionTargetInfo> CollectionProgress { get; set; } = new();
}

public class CollectionProgress : IPacket
{
    public CollectionTargetInfo Target { get; set; }
}

public class CollectionComplete : IPacket
{
    public CollectionInfo Collection { get; set; }
}

public class AchievementList : IPacket
{
    public List<AchievementInfo> Achievements { get; set; } = new();
}

public class AchievementUpdate : IPacket
{
    public AchievementInfo Achievement { get; set; }
}

public class AchievementStatsUpdate : IPacket
{
    public AchievementStats Stats { get; set; }
}

public class RankingInformation : IPacket
{
    /// <summary>
    /// Sent as a flag, an Int32 count, then key and value for each entry, with keys in their enum's
    /// underlying type. The reader builds a fresh Dictionary, and a repeated key would keep its
    /// last value.
    /// </summary>
    public Dictionary<RankingType, int> RankingCounts { get; set; } = new();
    public DateTime NextUpdate { get; set; }
}

public class GetRankings : IPacket
{
    public RankingType RankingType { get; set; }
    public List<ClientRanking> Ranks { get; set; } = new();
}

#endregion

#region Market and store

public class MarketSearchResult : IPacket
{
    public int Count { get; set; }
    public bool PreOrders { get; set; }
}

/// <summary>Listings of the last search by their position in its results.</summary>
public class MarketListings : IPacket
{
    public bool PreOrders { get; set; }
    /// <summary>
    /// Keys travel as Int32, and each UserMarket value is written by its declared type, in the
    /// dictionary's enumeration order.
    /// </summary>
    public Dictionary<int, UserMarket> Listings { get; set; } = new();
}

public class MarketOrders : IPacket
{
    /// <summary>
    /// Written as BuyOrders, History, SellOrders, each with its own flag and count.
    /// </summary>
    public List<UserMarket> SellOrders { get; set; } = new();
    public List<UserMarket> BuyOrders { get; set; } = new();
    public List<MarketHistory> History { get; set; } = new();
}

public class MarketSellOrder : IPacket
{
    public UserMarket Market { get; set; }
}

public class MarketBuyOrder : IPacket
{
    public UserMarket Market { get; set; }
}

public class MarketUpdate : IPacket
{
    public UserMarket Market { get; set; }
}

public class MarketHistoryUpdate : IPacket
{
    public MarketHistory History { get; set; }
}

public class MarketSellOrderSummary : IPacket
{
    public UserItem Item { get; set; }
    public long LastSold { get; set; }
    public int OrderCount { get; set; }
    public long BestPrice { get; set; }
    /// <summary>
    /// This packet and MarketPreOrderSummary differ only in CheapestListing versus HighestListing.
    /// Both of those sort straight after BestPrice, ahead of Item, LastSold and OrderCount.
    /// </summary>
    public long CheapestListing { get; set; }
}

public class MarketPreOrderSummary : IPacket
{
    public UserItem Item { get; set; }
    public long LastSold { get; set; }
    public int OrderCount { get; set; }
    public long BestPrice { get; set; }
    public long HighestListing { get; set; }
}

public class GameStoreSaleList : IPacket
{
    public List<GameStoreSale> List { get; set; } = new();
}

public class GameStoreSaleUpdate : IPacket
{
    public GameStoreSale Sale { get; set; }
}

public class GameGoldOrderList : IPacket
{
    public List<ClientGameGoldOrder> List { get; set; } = new();
    /// <summary>
    /// Each decimal takes 16 bytes through BinaryWriter.Write(decimal). CurrentBalance is written
    /// before the list and VerifyingBalance after it.
    /// </summary>
    public decimal CurrentBalance { get; set; }
    public decimal VerifyingBalance { get; set; }
}

public class GameGoldOrder : IPacket
{
    public ClientGameGoldOrder Order { get; set; }
    public decimal CurrentBalance { get; set; }
    public decimal VerifyingBalance { get; set; }
}

public class GameGoldOrderStatus : IPacket
{
    public int Id { get; set; }
    public OrderStatus Status { get; set; }
    public int OrderAmount { get; set; }
    /// <summary>
    /// The body is CurrentBalance, Id, OrderAmount, OrderCost, Status, VerifyingBalance. Three
    /// decimals and two Int32s make 56 bytes, plus the width of Status.
    /// </summary>
    public decimal OrderCost { get; set; }
    public decimal CurrentBalance { get; set; }
    public decimal VerifyingBalance { get; set; }
}

public class PaymentHistoryList : IPacket
{
    public List<ClientPaymentHistory> List { get; set; } = new();
}

public class PaymentHistory : IPacket
{
    public ClientPaymentHistory History { get; set; }
    /// <summary>
    /// Announce sorts first, then CurrentBalance, History and VerifyingBalance.
    /// </summary>
    public bool Announce { get; set; }
    public decimal CurrentBalance { get; set; }
    public decimal VerifyingBalance { get; set; }
}

#endregion
