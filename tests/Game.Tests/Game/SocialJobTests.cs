/*
 * Tests mail, friends, groups, trading, mentoring and guilds through the client's GameScene while
 * the test's GameWorld plays the server. The constructor adds two characters to the world, lets a
 * LoginScene log Ann in automatically, then opens a second link for Bob that logs in and starts
 * the game by queued packets. The Pump here wraps the base one, which accepts pending sockets,
 * processes the world and runs the client frame, and also processes Bob's link, so his queued
 * packets go out and the replies collect in Received. Each test acts as Ann through windows and as
 * Bob by queuing packets, with AskFor filling input boxes and WaitFor waiting on Bob's side.
 */
using System.Net.Sockets;
using DXLibrary.Controls;
using Game.Envir;
using Game.Models;
using Game.Scenes;
using Game.Scenes.Game;
using GameServer;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Xunit;
using ServerPackets = Shared.Network.Server;

namespace Game.Tests.Game;

/// <summary>
/// Mail, friends, groups and guilds as the client's windows use them, against the stand-in
/// server: the client plays Ann (logged in automatically), the test plays Bob on a second link.
/// </summary>
[Collection("Client")]
public class SocialJobTests : StandInWorld
{
    private readonly CharacterRecord _ann, _bob;
    private readonly ServerEnd _bobLink;
    private readonly GameScene _scene;

    public SocialJobTests(StartClientFixture client) : base(client)
    {
        // Ann is made just able to found a guild, and founding leaves her exactly 500 gold
        // (asserted in the guild test); the trade and gold-tax tests count from that figure too.
        _ann = AddCharacter("ann@test", "Ann", MirClass.Warrior);
        _ann.Level = PlayerConnection.GuildCreationLevel;
        _ann.Gold = PlayerConnection.GuildCreationCost + 500;
        _bob = AddCharacter("bob@test", "Bob", MirClass.Wizard);

        // The auto-login password matches the one AddCharacter gives every account, so no form
        // input is needed.
        client.Envir.DXManager.Scene = new LoginScene(client.Envir) { AutoLoginId = "ann@test", AutoLoginPassword = "secret1", AutoLoginCharacter = "Ann" };
        // Waits for the game scene and for its User, since the scene can be in place before the
        // user data arrives.
        Pump(() => client.Envir.DXManager.Scene is GameScene { User: not null });
        _scene = (GameScene)client.Envir.DXManager.Scene;

        // Bob's socket reaches the same listener; the base Pump accepts it into the world on the
        // next frame.
        _bobLink = new ServerEnd(new TcpClient("127.0.0.1", client.Settings.Port));
        _bobLink.Enqueue(new Login { EMailAddress = "bob@test", Password = "secret1" });
        _bobLink.Enqueue(new StartGame { Id = _bob.Id });
        // Waiting for both StartInformation and MailList means Bob is fully in the game before any
        // test starts.
        Pump(() => _bobLink.Received.OfType<ServerPackets.StartInformation>().Any() && _bobLink.Received.OfType<ServerPackets.MailList>().Any());
    }

    public override void Dispose()
    {
        // The null check covers a constructor that failed before the link was made.
        _bobLink?.Client.Dispose();
        base.Dispose();
    }

    private CharacterRecord AddCharacter(string account, string name, MirClass mirClass)
    {
        Account owner = new() { EMailAddress = account, Password = "secret1" };
        // Both characters start at the world's start location on its start map, so Bob stands
        // beside Ann when the trade test needs it.
        CharacterRecord character = new()
        {
            Id = _world.NextCharacterId(), Account = owner, Name = name, Class = mirClass, Gender = MirGender.Male, Map = _world.StartMap, Location = _world.StartLocation,
        };
        owner.Characters.Add(character);
        // Accounts are keyed by address; adding a character to an address already used would
        // replace that account.
        _world.Accounts[account] = owner;
        return character;
    }

    /// <summary>Runs the client's frame, the server's world and Bob's link until the condition holds.</summary>
    private new void Pump(Func<bool> condition) => base.Pump(() =>
    {
        // Bob's link is processed before the condition is checked, so packets received in this
        // frame count toward it.
        _bobLink?.Process();
        return condition();
    });

    /// <summary>Types the name (or amount) into the box the control opened and confirms it.</summary>
    private void AskFor(DXControl button, string name)
    {
        button.InvokeMouseClick();
        // Last picks the newest input window, the one this click opened, should an earlier one
        // still be among the scene's children.
        DXTextInputWindow box = _scene.Children.OfType<DXTextInputWindow>().Last();
        box.InputBox.Text = name;
        box.ConfirmButton.InvokeMouseClick();
    }

    /// <summary>The first packet of type T Bob has received, once it arrives.</summary>
    private T WaitFor<T>()
    {
        Pump(() => _bobLink.Received.OfType<T>().Any());
        // Returns the earliest matching packet, not the latest, when several have arrived.
        return _bobLink.Received.OfType<T>().First();
    }

    [Fact]
    public void TheWelcomeMailIsListedAndItsPotionsCollectedIntoTheBag()
    {
        // The world gives each character a welcome mail on login; it holds three potions in all.
        Pump(() => _scene.MailWindow.MailListBox.Count == 1);
        UserMail mail = _scene.MailWindow.MailListBox.Items.Single();
        Assert.Equal(3, mail.Items.Sum(x => x.Amount));
        Assert.True(_scene.MenuWindow.MailAlertIcon.IsVisible);

        _scene.MailWindow.CollectAllButton.InvokeMouseClick();
        // The mail's item list empties once the server confirms the collection.
        Pump(() => mail.Items.Count == 0);

        // Both the server's record and the client's bag show the three potions, and the alert goes
        // once nothing is left to collect.
        Assert.Equal(3, _ann.Items.Where(x => x.Grid == GridType.Inventory).Sum(x => x.Amount));
        Assert.Equal(3, _scene.InventoryWindow.Grid.Items.Sum(x => x.Amount));
        Assert.False(_scene.MenuWindow.MailAlertIcon.IsVisible);

        _scene.MailWindow.DeleteAllButton.InvokeMouseClick();
        Pump(() => _scene.MailWindow.MailListBox.Count == 0);
    }

    [Fact]
    public void AnAcceptedFriendRequestListsBothAndABlockedPlayerCannotInvite()
    {
        // Lowercase on purpose of the test: the invite still reaches Bob, so the name is looked up
        // regardless of case.
        AskFor(_scene.SocialWindow.AddFriendButton, "bob");
        Assert.Equal("Ann", WaitFor<FriendInvite>().Name);
        _bobLink.Enqueue(new FriendResponse { Accept = true });
        Pump(() => _scene.SocialWindow.Friends.Count == 1);

        FriendInfo friend = _scene.SocialWindow.Friends.Items.Single();
        Assert.Equal("Bob", friend.Name);
        Assert.True(friend.IsOnline);
        // Bob's side also gets a FriendAdd naming Ann, so each lists the other.
        Assert.Equal("Ann", _bobLink.Received.OfType<ServerPackets.FriendAdd>().Single().Friend.Name);

        AskFor(_scene.SocialWindow.AddBlockButton, "Bob");
        Pump(() => _scene.SocialWindow.Blocked.Count == 1);
        Assert.Equal("Bob", _scene.SocialWindow.Blocked.Items.Single());

        // Bob, now blocked by Ann, invites her to a group; the refusal comes back to him as a
        // system chat message.
        _bobLink.Enqueue(new GroupInvite { Name = "Ann" });
        Pump(() => _bobLink.Received.OfType<Chat>().Any(x => x.Type == MessageType.System));
        // Last is used because the refusal is the newest chat message Bob has received.
        Assert.Equal("Ann is not taking group invitations.", _bobLink.Received.OfType<Chat>().Last().Message);
    }

    [Fact]
    public void AnInvitedPlayerJoinsTheGroupAndAGroupOfOneEnds()
    {
        AskFor(_scene.GroupWindow.InviteButton, "Bob");
        Assert.Equal("Ann", WaitFor<GroupInvite>().Name);
        _bobLink.Enqueue(new GroupResponse { Accept = true });
        Pump(() => _scene.GroupWindow.Members.Count == 2);

        Assert.Equal(["Ann", "Bob"], _scene.GroupWindow.Members.Items.Select(x => x.Name));
        // The inviter becomes leader and is listed first; Bob is second, with his character Id.
        Assert.True(_scene.GroupWindow.Members.Items.First().IsLeader);
        Assert.Equal(_bob.Id, _scene.GroupWindow.Members.Items.Last().CharacterId);

        // When Bob leaves, a group of Ann alone ends, so her member list empties entirely.
        _bobLink.Enqueue(new GroupLeave());
        Pump(() => _scene.GroupWindow.Members.Count == 0);
    }

    [Fact]
    public void ATradeOpenedByFacingMovesAnItemAndGoldBothWays()
    {
        _bob.Gold = 300;
        // Changes to Bob's record reach the world directly, as he is already in the game, so he
        // has 300 gold and two rubies to trade.
        _bob.Items.Add(new UserItem(_world.Context.GetItems<ItemInfo>().Single(x => x.ItemName == "Ruby")) { Id = _world.NextItemId(), Amount = 2, Grid = GridType.Inventory });
        // Collecting the welcome mail gives Ann a single stack, three potions in inventory slot 0,
        // for the trade.
        Pump(() => _scene.MailWindow.MailListBox.Count == 1);
        _scene.MailWindow.CollectAllButton.InvokeMouseClick();
        MapObject bob = null;
        // The condition assigns bob as a side effect once Bob's object appears on Ann's map.
        Pump(() => _scene.InventoryWindow.Grid.Items.Count == 1 && (bob = _scene.MapControl.Objects.FirstOrDefault(x => x.Name == "Bob")) != null);

        // Ann turns to face Bob, who stands beside her, and presses the trade key (Alt+=), which sends no name.
        _client.Envir.Enqueue(new Turn { Direction = _scene.User.Location.DirectionFromPoint(bob.Location) });
        // TradeOpen carries no name; the server takes the player in the faced direction, which the
        // Turn queued just before sets.
        _client.Envir.Enqueue(new TradeOpen());
        Pump(() => _scene.TradeWindow.IsVisible && _bobLink.Received.OfType<TradeOpen>().Any());
        Assert.Equal("Bob", _scene.TradeWindow.PartnerNameLabel.Text);

        // Picking up the potions and dropping them on the trade grid opens an amount window; two
        // of the three are offered.
        _scene.InventoryWindow.Grid[0].InvokeMouseClick();
        _scene.TradeWindow.UserItemGrid[0].InvokeMouseClick();
        ItemAmountWindow amount = Find<ItemAmountWindow>(_scene);
        amount.NumberPad.Value = 2;
        amount.ConfirmButton.InvokeMouseClick();
        // Clicking the gold label opens an input box; Ann offers 100 gold.
        AskFor(_scene.TradeWindow.UserGoldLabel, "100");
        // The rubies were added to Bob's record last, so Last gives their Id; moving them into
        // TradeYour puts them in his offer.
        _bobLink.Enqueue(new ItemMove { GridFrom = GridType.Inventory, GridTo = GridType.TradeYour, ItemId = _bob.Items.Last().Id, Amount = 2 });
        _bobLink.Enqueue(new TradeGold { Amount = 250 });
        // Waits until both sides' gold and Bob's item offer are visible in Ann's window.
        Pump(() => _scene.TradeWindow.PartnerGoldLabel.Text == "250" && _scene.TradeWindow.UserGoldLabel.Text == "100" && _scene.TradeWindow.PartnerItemGrid.Items.Any());

        _scene.TradeWindow.ConfirmButton.InvokeMouseClick();
        // The trade completes once both sides have confirmed; the window then closes and the
        // rubies arrive.
        _bobLink.Enqueue(new TradeConfirm());
        Pump(() => !_scene.TradeWindow.IsVisible && _scene.InventoryWindow.Grid.Items.Any(x => x.Info.ItemName == "Ruby"));

        // Ann started with the founding cost plus 500, gives 100 and gets 250.
        Assert.Equal(PlayerConnection.GuildCreationCost + 500 - 100 + 250, _scene.Gold);
        // Bob: 300 − 250 + 100 = 150.
        Assert.Equal(300 - 250 + 100, _bob.Gold);
        Assert.Equal(2, _scene.InventoryWindow.Grid.Items.Single(x => x.Info.ItemName == "Ruby").Amount);
        // Ann keeps 3 − 2 = 1 potion, and Bob's record gains the 2 she gave.
        Assert.Equal(1, _scene.InventoryWindow.Grid.Items.Single(x => x.Info.ItemName == "Health Potion").Amount);
        Assert.Equal(2, _bob.Items.Single(x => x.Info.ItemName == "Health Potion").Amount);
    }

    [Fact]
    public void AnAcceptedMentorOfferListsTheApprenticeUntilItLeaves()
    {
        AskFor(_scene.SocialWindow.OfferMentorButton, "Bob");
        Assert.Equal("Ann", WaitFor<MentorInvite>().Name);
        _bobLink.Enqueue(new MentorResponse { Accept = true });
        Pump(() => _scene.SocialWindow.Apprentices.Count == 1);

        Assert.Equal("Bob", _scene.SocialWindow.Apprentices.Items.Single());
        // Bob's latest MentorUpdate must name Ann, confirming the link from his side as well.
        Pump(() => _bobLink.Received.OfType<ServerPackets.MentorUpdate>().Last().MentorName == "Ann");

        // The apprentice leaving removes him from Ann's list.
        _bobLink.Enqueue(new MentorLeave());
        Pump(() => _scene.SocialWindow.Apprentices.Count == 0);
    }

    [Fact]
    public void AFoundedGuildTakesItsCostAndAnInvitedMemberStoresAnItem()
    {
        _scene.GuildWindow.CreateGuildNameTextBox.Text = "Wolves";
        _scene.GuildWindow.CreateGuildButton.InvokeMouseClick();
        // Guild is null until the server confirms the founding.
        Pump(() => _scene.GuildWindow.Guild != null);

        Assert.Equal("Wolves", _scene.GuildWindow.Guild.GuildName);
        // Founding takes the cost from Ann's gold, leaving the 500 she had above it.
        Assert.Equal(500, _ann.Gold);
        Assert.Equal(GuildRank.RankLeader, _scene.GuildWindow.Rank);

        AskFor(_scene.GuildWindow.MemberInviteButton, "Bob");
        // Bob's invite names the guild, not the inviter.
        Assert.Equal("Wolves", WaitFor<ServerPackets.GuildInvite>().GuildName);
        _bobLink.Enqueue(new GuildResponse { Accept = true });
        Pump(() => _scene.GuildWindow.Guild.Members.Count == 2);
        Assert.Equal(GuildRank.Member, _scene.GuildWindow.Guild.Members.Single(x => x.Name == "Bob").Rank);

        // The first item in the world's data, put straight into Bob's record as a single piece.
        UserItem item = new(_world.Context.GetItems<ItemInfo>().First()) { Id = _world.NextItemId(), Amount = 1, Grid = GridType.Inventory };
        _bob.Items.Add(item);
        // SlotTo 4 is kept: the stored item lands in guild storage slot 4, and Bob's record no
        // longer holds it.
        _bobLink.Enqueue(new ItemMove { GridFrom = GridType.Inventory, GridTo = GridType.GuildStorage, ItemId = item.Id, Amount = 1, SlotTo = 4 });
        Pump(() => _scene.GuildWindow.StorageGrid.Items.Count == 1);
        Assert.Equal(4, _scene.GuildWindow.Guild.Storage.Single().Slot);
        Assert.DoesNotContain(item, _bob.Items);
    }

    [Fact]
    public void TheGoldTaxTheLeaderSetsIsTakenFromAPickUpIntoTheGuildGold()
    {
        _scene.GuildWindow.CreateGuildNameTextBox.Text = "Wolves";
        _scene.GuildWindow.CreateGuildButton.InvokeMouseClick();
        Pump(() => _scene.GuildWindow.Guild != null);
        _scene.GuildWindow.InfoEditNoticeButton.InvokeMouseClick();
        // A tax of 10 percent, set through the notice editor and saved with it.
        _scene.GuildWindow.InfoGoldTaxBox.Value = 10;
        _scene.GuildWindow.InfoSaveNoticeButton.InvokeMouseClick();
        // Turning on gold chat makes the pickup show a GoldChanges message, asserted at the end.
        _client.Envir.Settings.ShowGoldExperienceChat = true;

        ItemInfo gold = _world.Context.GetItems<ItemInfo>().Single(x => x.Effect == ItemEffect.Gold);
        // Fifty gold is dropped on Ann's own cell so that PickUp finds it without moving.
        _world.DropItem(new UserItem(gold) { Id = _world.NextItemId(), Amount = 50 }, _world.StartMap, _scene.User.Location);
        // Cells with nothing on them can be null, hence the null check ending in == true.
        Pump(() => _scene.MapControl.ObjectsRows[_scene.User.Location.X, _scene.User.Location.Y]?.OfType<Models.ItemObject>().Any() == true);
        _scene.PickUp();
        // 10 percent of 50 = 5 goes to the guild, leaving Ann 45: 500 + 45.
        Pump(() => _scene.GuildWindow.Guild.GuildGold == 5);

        Assert.Equal(500 + 45, _scene.Gold);
        // Ann is the sole member, so she is credited with all 5.
        Assert.Equal(5, _scene.GuildWindow.Guild.Members.Single().GuildGoldGained);
        Assert.Contains(_scene.ChatTabControl.ChatPages.SelectMany(x => x.ChatList.ItemsList), x => x.Type == MessageType.GoldChanges);
    }

    [Fact]
    public void AnAcceptedStorageRequestMovesTheItemIntoTheRequestersBag()
    {
        _scene.GuildWindow.CreateGuildNameTextBox.Text = "Wolves";
        _scene.GuildWindow.CreateGuildButton.InvokeMouseClick();
        Pump(() => _scene.GuildWindow.Guild != null);
        AskFor(_scene.GuildWindow.MemberInviteButton, "Bob");
        WaitFor<ServerPackets.GuildInvite>();
        _bobLink.Enqueue(new GuildResponse { Accept = true });
        UserItem item = new(_world.Context.GetItems<ItemInfo>().Single(x => x.ItemName == "Ruby")) { Id = _world.NextItemId(), Amount = 3, Grid = GridType.Inventory };
        _bob.Items.Add(item);
        // The move is queued before the request on the same link, so the rubies are in guild
        // storage when Bob asks for 2 of the 3.
        _bobLink.Enqueue(new ItemMove { GridFrom = GridType.Inventory, GridTo = GridType.GuildStorage, ItemId = item.Id, Amount = 3 });
        _bobLink.Enqueue(new GuildStorageRequest { ItemId = item.Id, Amount = 2 });
        Pump(() => _scene.GuildWindow.StorageRequestList.Count == 1);

        // Ann, as leader, accepts the request from its row in the request list.
        Find<GuildStorageRequestListItem>(_scene.GuildWindow.StorageRequestList).AcceptButton.InvokeMouseClick();
        // Storage keeps 3 − 2 = 1 ruby, and Bob's bag gets the 2 in a single ItemGained.
        Pump(() => _scene.GuildWindow.StorageRequestList.Count == 0 && _scene.GuildWindow.StorageGrid.Items.Single().Amount == 1);

        Assert.Equal(1, _scene.GuildWindow.Guild.Storage.Single().Amount);
        Assert.Equal(2, _bob.Items.Single(x => x.Grid == GridType.Inventory && x.Info.ItemName == "Ruby").Amount);
        Assert.Equal(2, _bobLink.Received.OfType<ServerPackets.ItemGained>().Last().Item.Amount);
    }
}
