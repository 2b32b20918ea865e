/*
 * Runs the market, game store, rankings, quests, crafting and collections through the client's
 * windows against the test's GameWorld. The constructor links the client with Accept, which also
 * registers the server-side PlayerConnection, and installs a bare GameScene. Start then logs in by
 * queuing packets directly rather than through a login scene, creates Ann, lets a test change her
 * record before StartGame, and waits until the scene shows her and her five starting potions.
 * Tests either act through windows or drive the world directly, for example through a second
 * PlayerConnection or Damage calls.
 */
using Game.Envir;
using Game.Scenes;
using Game.Scenes.Game;
using GameServer;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Xunit;

namespace Game.Tests.Game;

/// <summary>
/// The market, game store, rankings, quests and crafting, driven through the client's windows
/// against the stand-in server's world (its data and maps loaded by the client as its own).
/// </summary>
[Collection("Client")]
public class TradeJobTests : StandInWorld
{
    private readonly GameScene _scene;

    public TradeJobTests(StartClientFixture client) : base(client)
    {
        // The link is accepted at once, so the base Pump has no pending socket to take for the
        // client.
        client.Envir.Connection = new GConnection(client.Envir, Accept().Socket);

        _scene = new GameScene(client.Envir);
        client.Envir.DXManager.Scene = _scene;
    }

    /// <summary>Logs the client in, makes its character (given what the test adds to it) and starts the game.</summary>
    private CharacterRecord Start(Action<CharacterRecord> prepare = null)
    {
        // Clearing first makes the wait below depend on the list this login returns, not on one
        // left over.
        _client.Envir.Characters.Clear();
        _client.Envir.Enqueue(new Login { EMailAddress = "ann@test", Password = "pass" });
        _client.Envir.Enqueue(new CreateCharacter { Name = "Ann", Class = MirClass.Warrior, Gender = MirGender.Female });
        Pump(() => _client.Envir.Characters.Any(x => x.Name == "Ann"));

        CharacterRecord character = _world.AllCharacters.Single(x => x.Name == "Ann");
        // Runs after creation and before StartGame, so levels or items it adds are in the record
        // the game starts from.
        prepare?.Invoke(character);
        _client.Envir.Enqueue(new StartGame { Id = character.Id });
        // Waiting for the five starting potions ensures the bag has arrived, not only the user.
        Pump(() => _scene.User?.Name == "Ann" && Held("Health Potion") == 5);
        return character;
    }

    private UserItem Item(string name, int amount) =>
        new(_world.Context.GetItems<ItemInfo>().Single(x => x.ItemName == name)) { Id = _world.NextItemId(), Amount = amount, Grid = GridType.Inventory, Slot = 10 };

    /// <summary>
    /// Sums across stacks, so split stacks of one item count together.
    /// </summary>
    private int Held(string name) => _scene.InventoryWindow.Grid.Items.Where(x => x.Info.ItemName == name).Sum(x => x.Amount);

    private void Buy(DXLibrary.Controls.DXControl offer, int amount)
    {
        // Clicking the offer opens the amount window, found anywhere under the scene by the
        // recursive Find.
        offer.InvokeMouseClick();
        BuyItemAmountWindow window = Find<BuyItemAmountWindow>(_scene);
        window.NumberPad.Value = amount;
        window.ConfirmButton.InvokeMouseClick();
    }

    [Fact]
    public void ASellOrderIsFoundBySearchAndBoughtTheSellerPaidLessTax()
    {
        // Bob, another player, puts 3 rubies up at 30 each.
        PlayerConnection bob = Accept().Server;
        // Bob's packets go straight into his server connection's Process, with no socket round
        // trip.
        bob.Process(new Login { EMailAddress = "bob@test", Password = "pass" });
        bob.Process(new CreateCharacter { Name = "Bob", Class = MirClass.Wizard, Gender = MirGender.Male });
        CharacterRecord seller = _world.AllCharacters.Single(x => x.Name == "Bob");
        // The rubies are added between character creation and StartGame, so Bob starts with them
        // and can list them.
        seller.Items.Add(Item("Ruby", 3));
        bob.Process(new StartGame { Id = seller.Id });
        bob.Process(new MarketPlaceSellOrder { Grid = GridType.Inventory, ItemId = seller.Items.Last().Id, Amount = 3, PriceEach = 30 });
        Start();

        // The search the window makes as it opens shows the rubies; a search after it shows them again.
        _scene.MarketWindow.Show();
        // The listing slot can be null until its row arrives, so both the count and the entry are
        // waited for.
        Pump(() => _scene.MarketWindow.MarketListings.Count == 1 && _scene.MarketWindow.MarketListings[0] != null);
        _scene.MarketWindow.ItemNameSearchEdit.Text = "rub";
        _scene.MarketWindow.SearchButton.InvokeMouseClick();
        Pump(() => _scene.MarketWindow.MarketListings.Count == 1 && _scene.MarketWindow.MarketListings[0] != null);
        Assert.Equal(30, _scene.MarketWindow.MarketListings[0].Price);

        Buy(Find<MarketListItem>(_scene.MarketWindow.MarketListings), 2);
        Pump(() => Held("Ruby") == 2);

        // Ann starts with 100 gold and pays 2 × 30 = 60.
        Assert.Equal(100 - 60, _scene.Gold);
        Assert.Equal(1, _scene.MarketWindow.MarketListings[0].Item.Amount);
        // Bob's gold rises by the 60 paid minus 4 in tax; one ruby remains listed.
        Assert.Equal(100 + 60 - 4, seller.Gold);
    }

    [Fact]
    public void AStackDraggedToTheSellCellIsListed()
    {
        Start();

        MarketSellOrderWindow sell = _scene.MarketSellOrderWindow;
        sell.Show();
        // Slot 0 holds the five starting potions; they are moved into the sell cell, and three are
        // listed at 15 each.
        _scene.InventoryWindow.Grid[0].InvokeMouseClick();
        sell.SelectedItemGrid[0].InvokeMouseClick();
        sell.SellAmountBox.Value = 3;
        sell.SellPriceBox.Value = 15;
        sell.RegisterButton.InvokeMouseClick();
        Pump(() => _scene.MarketWindow.MarketSellOrders.Count == 1);

        Assert.Equal((3, 15), (_scene.MarketWindow.MarketSellOrders[0].Item.Amount, _scene.MarketWindow.MarketSellOrders[0].Price));
        // The three listed potions leave the bag: 5 − 3 = 2.
        Assert.Equal(2, Held("Health Potion"));
    }

    [Fact]
    public void TheStoreListsItsItemAndSellsItForGold()
    {
        Start();

        _scene.GameStoreWindow.Show();
        // The store holds exactly one item.
        GameStoreInfo book = Assert.Single(_scene.GameStoreWindow.StoreItems);
        Assert.Equal("Spell Book", book.Item.ItemName);

        Buy(_scene.GameStoreWindow.ItemPanels[0], 1);
        // The sale's count comes in a packet after the book's, maybe a frame later.
        Pump(() => Held("Spell Book") == 1 && book.Sale != null);

        Assert.Equal(100 - 50, _scene.Gold);
        Assert.Equal(1, book.Sale.PurchaseCount);
    }

    [Fact]
    public void TheRankingsShowTheCharacter()
    {
        // The level set before StartGame is what the ranking reports.
        Start(x => x.Level = 5);

        _scene.RankingWindow.Show();
        Pump(() => _scene.RankingWindow.RankingsListBox.Count == 1 && _scene.RankingWindow.RankingsListBox[0] != null);

        ClientRanking rank = _scene.RankingWindow.RankingsListBox[0];
        Assert.Equal(("Ann", 5, true), (rank.Name, rank.Level, rank.Online));
    }

    [Fact]
    public void AQuestIsAcceptedCountsItsKillsAndIsCompletedForItsReward()
    {
        Start();
        QuestInfo quest = _world.Context.GetItems<QuestInfo>().Single();

        _scene.QuestWindow.Show();
        QuestInfoListItem row = Find<QuestInfoListItem>(_scene.QuestWindow.MissionList);
        Assert.Same(quest, row.Item);
        row.ActionButton.InvokeMouseClick();
        // ClientQuest stays null until the server confirms the quest.
        Pump(() => quest.ClientQuest is { IsAccepted: true });

        // The three boars the quest asks for, killed in the forest.
        PlayerObject player = _world.Objects.OfType<PlayerObject>().Single();
        for (int i = 0; i < quest.TaskCount; i++)
        {
            // Each boar has 1 health, so Ann's 1 damage kills it on the quest's target map;
            // TaskCount kills fill the quest.
            MonsterObject boar = new() { ObjectId = _world.NextObjectId(), Info = quest.Targets[0].Monster, Map = quest.Targets[0].Map, Health = 1 };
            _world.Objects.Add(boar);
            _world.Damage(boar, 1, player);
        }
        Pump(() => quest.ClientQuest.Progress == quest.TaskCount);

        // Clicking the quest's row in the tracker completes it.
        Find<ActiveQuestListItem>(_scene.QuestTrackerWindow.ActiveQuests).InvokeMouseClick();
        Pump(() => quest.ClientQuest.IsCompleted);

        // The reward adds 5 potions to the 5 she started with.
        Pump(() => Held("Health Potion") == 5 + 5);
        Assert.Equal(1, quest.ClientQuest.CompleteCount);
        // A completed quest leaves the tracker.
        Assert.Empty(_scene.QuestTrackerWindow.ActiveQuests.Items);
    }

    [Fact]
    public void ACraftUsesTheChosenMaterialsAndGivesTheResult()
    {
        Start(x => x.Items.Add(Item("Iron Ore", 7)));

        _scene.CraftWindow.Show();
        // With the box checked, AutoSelect fills in the materials for the one recipe selected.
        _scene.CraftWindow.AutoSelectCheck.Checked = true;
        _scene.CraftWindow.CraftingListBox.SelectedItem = _world.Context.GetItems<CraftInfo>().Single();
        _scene.CraftWindow.AutoSelect();
        _scene.CraftWindow.CraftButton.InvokeMouseClick();
        Pump(() => Held("Silver Ring") == 1);

        // The craft takes 5 of the 7 ore, leaving 2.
        Assert.Equal(2, Held("Iron Ore"));
    }

    [Fact]
    public void TheDonatedOutfitCompletesItsCollection()
    {
        UserItem cap = Item("Leather Cap", 1);
        // Item puts everything in slot 10, so the cap moves to 11 to avoid sharing a slot with the
        // robe.
        cap.Slot = 11;
        Start(x => x.Items.AddRange([Item("Cloth Robe", 1), cap]));

        _scene.CollectionWindow.Show();
        CollectionInfoListItem row = Find<CollectionInfoListItem>(_scene.CollectionWindow.CollectionListBox);
        CollectionInfo outfit = row.Item;
        foreach (CollectionItemControl slot in new[] { row.Slot1, row.Slot2 })
        {
            // Each click opens an amount window; confirming it donates the item, and that slot's
            // target completes.
            slot.InvokeMouseClick();
            Find<ItemAmountWindow>(_scene).ConfirmButton.InvokeMouseClick();
            Pump(() => slot.Target.Complete);
        }

        // The collection completes once both pieces are donated, and neither piece is left in the
        // bag.
        Pump(() => outfit.Complete);
        Assert.Equal("Town Outfit", outfit.CollectionName);
        Assert.Equal(0, Held("Cloth Robe") + Held("Leather Cap"));
    }
}
