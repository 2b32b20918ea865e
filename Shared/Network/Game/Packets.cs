/*
 * Plain packet classes for client requests, grouped by area: login and select, chat and social,
 * group, guild, movement and combat, items, NPCs, magic and hero, mail and quests, market and
 * store, and ping tests. Each class implements IPacket and holds only properties.
 * Connection.ProcessPacket looks up a public Process method for the packet's exact type, so each
 * class is handled only where such an overload exists. Many requests name items by id, paired with
 * a GridType where the item could lie in more than one grid.
 */
using System.Drawing;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Interfaces;

namespace Shared.Network.Game;

// Packets the client sends. The few that the server also sends back with the same name
// (chat, invites, switches, pings) are the same class, since the scenes that handle them import
// this namespace.

#region Login and select

public class Login : IPacket
{
    /// <summary>
    /// The account is identified by e-mail address, the same key RequestPasswordReset takes.
    /// </summary>
    public string EMailAddress { get; set; }
    public string Password { get; set; }
}

public class RequestPasswordReset : IPacket
{
    public string EMailAddress { get; set; }
}

public class LanguageSelected : IPacket
{
    public string LanguageName { get; set; }
}

public class ResetPassword : IPacket
{
    /// <summary>
    /// Carries a reset key together with the new password. Nothing else identifies the account
    /// here.
    /// </summary>
    public string ResetKey { get; set; }
    public string NewPassword { get; set; }
}

public class CreateCharacter : IPacket
{
    public string Name { get; set; }
    public MirClass Class { get; set; }
    public MirGender Gender { get; set; }
}

public class DeleteCharacter : IPacket
{
    /// <summary>
    /// DeleteCharacter and StartGame pick a character by an int id, the same type GroupRemove,
    /// GuildStorageAccept and UserStorageRequest use for character ids.
    /// </summary>
    public int Id { get; set; }
}

public class StartGame : IPacket
{
    public int Id { get; set; }
    public bool Force { get; set; }
}

/// <summary>
/// These packets have no fields; the type alone is the request.
/// </summary>
public class Logout : IPacket { }
public class TownRevive : IPacket { }

#endregion

#region Chat and social

public class Chat : IPacket
{
    public string Message { get; set; }
    public string Sender { get; set; }
    public MessageType Type { get; set; }
    /// <summary>The map object that spoke, when the server relays a message.</summary>
    public long Id { get; set; }
}

/// <summary>
/// Social requests name the other player by character name, not by id.
/// </summary>
public class BlockAdd : IPacket
{
    public string Name { get; set; }
}

public class BlockRemove : IPacket
{
    public string Name { get; set; }
}

public class FriendInvite : IPacket
{
    public string Name { get; set; }
}

public class FriendRemove : IPacket
{
    public string Name { get; set; }
}

/// <summary>
/// Response packets here and in the group and guild regions carry only Accept. Nothing in them
/// names the invitation they answer.
/// </summary>
public class FriendResponse : IPacket
{
    public bool Accept { get; set; }
}

/// <summary>
/// The friend, group and guild switches share one shape, a single Allowed flag.
/// </summary>
public class FriendSwitch : IPacket
{
    public bool Allowed { get; set; }
}

public class MentorInvite : IPacket
{
    public string Name { get; set; }
}

public class MentorResponse : IPacket
{
    public bool Accept { get; set; }
}

public class MentorDismiss : IPacket
{
    public string Name { get; set; }
}

public class MentorLeave : IPacket { }

public class InspectPlayer : IPacket
{
    public string Name { get; set; }
}

public class TradeOpen : IPacket
{
    public string Name { get; set; }
}

/// <summary>Either side ends the trade; the server tells both.</summary>
public class TradeClose : IPacket { }

/// <summary>The gold the user offers; the server echoes it back as accepted.</summary>
public class TradeGold : IPacket
{
    /// <summary>
    /// Gold is a long, the same type as UserGuild.GuildGold.
    /// </summary>
    public long Amount { get; set; }
}

public class TradeConfirm : IPacket { }

#endregion

#region Group

public class GroupSwitch : IPacket
{
    public bool Allowed { get; set; }
}

public class GroupInvite : IPacket
{
    public string Name { get; set; }
}

public class GroupResponse : IPacket
{
    public bool Accept { get; set; }
}

/// <summary>The character id of the member removed, both ways.</summary>
public class GroupRemove : IPacket
{
    public int Id { get; set; }
}

public class GroupLeave : IPacket { }

public class GroupGainMode : IPacket
{
    public AutoGainMode Mode { get; set; }
}

public class GroupRecallResponse : IPacket
{
    public bool Accept { get; set; }
}

#endregion

#region Guild

public class GuildCreate : IPacket
{
    public string GuildName { get; set; }
}

public class GuildEditNotice : IPacket
{
    public string Notice { get; set; }
    /// <summary>
    /// The notice and both tax values travel together, so changing one sends the current values of
    /// the others as well.
    /// </summary>
    public int GoldTax { get; set; }
    public int ExperienceTax { get; set; }
}

public class GuildEditMember : IPacket
{
    public string Name { get; set; }
    /// <summary>
    /// Names the member by character name, as UserGuildMember.Name holds it.
    /// </summary>
    public GuildRank Rank { get; set; }
}

public class GuildInvite : IPacket
{
    public string Name { get; set; }
}

public class GuildResponse : IPacket
{
    public bool Accept { get; set; }
}

public class GuildRemove : IPacket
{
    public string Name { get; set; }
}

public class GuildLeave : IPacket { }

public class GuildSwitch : IPacket
{
    public bool Allowed { get; set; }
}

public class GuildWarStart : IPacket
{
    public string GuildName { get; set; }
}

public class GuildSkillUnlock : IPacket
{
    public int Id { get; set; }
}

public class GuildUse : IPacket
{
    public GridType Grid { get; set; }
    public long Id { get; set; }
    public string GuildName { get; set; }
}

public class GuildStorageRequest : IPacket
{
    public long ItemId { get; set; }
    /// <summary>
    /// ItemId matches UserStorageRequest.ItemId; the requested Amount is a long.
    /// </summary>
    public long Amount { get; set; }
}

public class GuildStorageAccept : IPacket
{
    /// <summary>
    /// Picks one pending request by the requester's character id and the item id, the pair a
    /// UserStorageRequest holds, and accepts or rejects it.
    /// </summary>
    public int CharacterId { get; set; }
    public long ItemId { get; set; }
    public bool Accept { get; set; }
}

public class GuildStorageCancel : IPacket
{
    /// <summary>
    /// Cancels by item id alone, with no character id, unlike GuildStorageAccept.
    /// </summary>
    public long ItemId { get; set; }
}

#endregion

#region Movement and combat

public class Turn : IPacket
{
    /// <summary>
    /// Turn, Walk and Run carry only a direction; no start point or destination is sent.
    /// </summary>
    public MirDirection Direction { get; set; }
}

public class Walk : IPacket
{
    public MirDirection Direction { get; set; }
}

public class Run : IPacket
{
    public MirDirection Direction { get; set; }
}

public class Attack : IPacket
{
    public MirDirection Direction { get; set; }
    public MirAction Action { get; set; }
    public MagicType AttackMagic { get; set; }
}

public class Magic : IPacket
{
    public MirDirection Direction { get; set; }
    public MagicType Type { get; set; }
    /// <summary>
    /// Every cast sends both a target object id and a map point. The packet does not say which one
    /// applies.
    /// </summary>
    public long Target { get; set; }
    public Point Location { get; set; }
}

#endregion

#region Items

public class ItemMove : IPacket
{
    /// <summary>
    /// The item is named by id in GridFrom; only the destination gets a slot. Amount is a long, as
    /// in ItemSplit and ItemDrop.
    /// </summary>
    public GridType GridFrom { get; set; }
    public GridType GridTo { get; set; }
    public long ItemId { get; set; }
    public int SlotTo { get; set; }
    public long Amount { get; set; }
}

public class ItemSplit : IPacket
{
    public GridType Grid { get; set; }
    public long ItemId { get; set; }
    public int Slot { get; set; }
    public long Amount { get; set; }
}

public class ItemUse : IPacket
{
    public GridType Grid { get; set; }
    public long Id { get; set; }
    public int Slot { get; set; }
    /// <summary>
    /// UseAmount is an int, while the move, split and drop amounts are long.
    /// </summary>
    public int UseAmount { get; set; }
}

public class ItemDrop : IPacket
{
    /// <summary>
    /// ItemDrop names no grid, unlike ItemUse and ItemLock.
    /// </summary>
    public long Id { get; set; }
    public long Amount { get; set; }
}

public class ItemLock : IPacket
{
    public GridType Grid { get; set; }
    public long Id { get; set; }
    public bool Lock { get; set; }
}

public class ItemCombine : IPacket
{
    public long ItemId { get; set; }
    /// <summary>
    /// Both values are item ids, and neither comes with a grid.
    /// </summary>
    public long GemId { get; set; }
}

public class ItemFilter : IPacket
{
    /// <summary>
    /// The same three fields as DropFilter: a whole ItemInfo, its pick-up rule and the auto-sell
    /// flag.
    /// </summary>
    public ItemInfo Item { get; set; }
    public PickUpRule Rule { get; set; }
    public bool AutoSell { get; set; }
}

public class ClassChange : IPacket
{
    public GridType Grid { get; set; }
    public long Id { get; set; }
    public MirClass ClassToChange { get; set; }
}

public class GenderChange : IPacket
{
    public GridType Grid { get; set; }
    public long Id { get; set; }
    public MirGender GenderToChange { get; set; }
}

public class PickUp : IPacket
{
    public long Id { get; set; }
}

public class CraftItem : IPacket
{
    public int Id { get; set; }
    /// <summary>
    /// Each material is an item id with an amount. The list starts empty rather than null.
    /// </summary>
    public List<ItemAmount> Materials { get; set; } = new();
}

public class CollectionAdd : IPacket
{
    public CollectionTargetInfo Target { get; set; }
}

#endregion

#region NPC

public class NPCOpen : IPacket
{
    public long Id { get; set; }
}

public class NPCButton : IPacket
{
    /// <summary>
    /// No NPC id is sent with a button; only NPCOpen carries one.
    /// </summary>
    public int Button { get; set; }
}

public class NPCClose : IPacket { }

public class NPCBuyItem : IPacket
{
    /// <summary>
    /// Id is an int good id, unlike the long map object id that NPCOpen takes.
    /// </summary>
    public int Id { get; set; }
    public long Amount { get; set; }
}

public class NPCItemSell : IPacket
{
    /// <summary>
    /// Sales and repairs name items by ItemAmount or ItemGrid and carry no NPC id.
    /// </summary>
    public List<ItemAmount> Sales { get; set; } = new();
}

public class NPCItemRepair : IPacket
{
    public List<ItemGrid> Repairs { get; set; } = new();
}

/// <summary>
/// Client to server: the rows to buy automatically. Server to client: the order was taken.
/// </summary>
public class NPCAutoBuyItems : IPacket
{
    public List<ItemAmount> BuyList { get; set; } = new();
}

public class NPCAutoBuySetAmount : IPacket
{
    /// <summary>
    /// Sets, for one good, the amount that ClientSale.AutoBuyAmount holds.
    /// </summary>
    public int Id { get; set; }
    public long Amount { get; set; }
}

/// <summary>Buys <see cref="BuyList"/> from the map NPC with object id <see cref="Id"/>.</summary>
public class SystemAutoBuyItems : IPacket
{
    public long Id { get; set; }
    public List<ItemAmount> BuyList { get; set; } = new();
}

public class SystemAutoSell : IPacket
{
    /// <summary>
    /// The System packets carry the same kind of lists as NPCItemSell and NPCItemRepair, plus the
    /// map NPC's object id.
    /// </summary>
    public long Id { get; set; }
    public List<ItemAmount> Items { get; set; } = new();
}

public class SystemAutoItemRepair : IPacket
{
    public long Id { get; set; }
    public List<ItemGrid> Items { get; set; } = new();
}

#endregion

#region Magic and hero

public class MagicKeyBind : IPacket
{
    public MagicType MagicType { get; set; }
    /// <summary>
    /// Key uses the scheme UserMagic.Key documents: 0 to 23 for the bar keys, -1 for none.
    /// </summary>
    public int Key { get; set; }
}

public class MagicToggle : IPacket
{
    public MagicType MagicType { get; set; }
    public bool Toggle { get; set; }
}

public class MagicAutoToggle : IPacket
{
    public MagicType MagicType { get; set; }
    public bool AutoUse { get; set; }
}

public class ChangeAttackMode : IPacket
{
    public AttackMode Mode { get; set; }
}

public class ChangePetMode : IPacket
{
    public PetMode Mode { get; set; }
}

public class ToggleHero : IPacket { }

public class SetHeroAutoPot : IPacket
{
    public bool AutoPot { get; set; }
    public int AutoHPPercent { get; set; }
}

public class SetHeroMagicAuto : IPacket
{
    public MagicType MagicType { get; set; }
    public bool AutoUse { get; set; }
}

public class AutoHuntReturn : IPacket { }

public class Teleportation : IPacket
{
    /// <summary>
    /// Sends a whole MapInfo and a point, not a map id.
    /// </summary>
    public MapInfo Map { get; set; }
    public Point Location { get; set; }
}

#endregion

#region Mail, quests, rankings, collections

public class MailCollect : IPacket
{
    /// <summary>
    /// A mail is picked by int id, matching UserMail.Id.
    /// </summary>
    public int Id { get; set; }
}

public class MailCollectAll : IPacket { }
public class MailDeleteAll : IPacket { }

public class QuestAccept : IPacket
{
    /// <summary>
    /// Quest packets name the quest by an int id.
    /// </summary>
    public int QuestId { get; set; }
}

public class QuestComplete : IPacket
{
    public int QuestId { get; set; }
}

public class QuestAbandon : IPacket
{
    public int QuestId { get; set; }
}

public class QuestTrack : IPacket
{
    public int QuestId { get; set; }
    public bool Track { get; set; }
}

public class QuestOpenWindow : IPacket
{
    public WindowType Window { get; set; }
}

public class RankingGet : IPacket
{
    public RankingType RankingType { get; set; }
    public List<int> Ranks { get; set; } = new();
}

public class AchievementComplete : IPacket
{
    public int AchievementId { get; set; }
}

#endregion

#region Market and store

public class MarketSearch : IPacket
{
    public string ItemName { get; set; }
    public ItemType ItemType { get; set; }
    public bool PreOrders { get; set; }
}

public class MarketGetListings : IPacket
{
    public List<int> Indexes { get; set; } = new();
}

public class MarketPlaceSellOrder : IPacket
{
    public GridType Grid { get; set; }
    public long ItemId { get; set; }
    /// <summary>
    /// Amount and PriceEach are int here, as UserMarket.Price is, while the fill and cancel amounts
    /// are long.
    /// </summary>
    public int Amount { get; set; }
    public int PriceEach { get; set; }
}

public class MarketPlacePreOrder : IPacket
{
    /// <summary>
    /// A pre-order describes the wanted item as a whole UserItem. A sell order instead names a held
    /// item by grid and id.
    /// </summary>
    public UserItem Item { get; set; }
    public int PriceEach { get; set; }
}

public class MarketFillSellOrder : IPacket
{
    public int Id { get; set; }
    public long Amount { get; set; }
}

public class MarketFillPreOrder : IPacket
{
    public int Id { get; set; }
    public GridType Grid { get; set; }
    /// <summary>
    /// Filling a pre-order names the held item to hand over by grid and id.
    /// </summary>
    public long ItemId { get; set; }
    public long Amount { get; set; }
}

public class MarketCancelSellOrder : IPacket
{
    public int Id { get; set; }
    public long Amount { get; set; }
}

public class MarketCancelBuyOrder : IPacket
{
    public int Id { get; set; }
    public long Amount { get; set; }
}

/// <summary>Asks what the market pays for <see cref="Item"/>.</summary>
public class MarketSellOrderSummary : IPacket
{
    public UserItem Item { get; set; }
}

/// <summary>Asks what the market asks for <see cref="Item"/>.</summary>
public class MarketPreOrderSummary : IPacket
{
    public UserItem Item { get; set; }
}

public class GameStoreBuy : IPacket
{
    public int Id { get; set; }
    public int Amount { get; set; }
    public decimal ExchangeRate { get; set; }
}

public class GameStoreOrder : IPacket
{
    /// <summary>
    /// An int, the same type as ClientGameGoldOrder.OrderAmount.
    /// </summary>
    public int OrderAmount { get; set; }
}

public class GameStorePaid : IPacket
{
    /// <summary>
    /// GameStorePaid and GameStoreCancel pick an order by int id, as ClientGameGoldOrder.Id holds
    /// it.
    /// </summary>
    public int Id { get; set; }
}

public class GameStoreCancel : IPacket
{
    public int Id { get; set; }
}

public class GameStoreAccountBuffs : IPacket
{
    public bool Enabled { get; set; }
}

#endregion

#region Ping tests

/// <summary>Server checks of the client's responsiveness; the client answers each with its clock.</summary>
public class PingTest1 : IPacket
{
    /// <summary>
    /// Each ping test carries only the server's clock in ServerTime.
    /// </summary>
    public DateTime ServerTime { get; set; }
}

public class PingTest2 : IPacket
{
    public DateTime ServerTime { get; set; }
}

/// <summary>
/// The same single field as PingTest1 and PingTest2.
/// </summary>
public class PingTest4 : IPacket
{
    public DateTime ServerTime { get; set; }
}

#endregion
