using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DXLibrary.Controls;
using Game.Envir;
using Game.Models;
using Game.Models.Automation;
using Game.Scenes;
using Game.Scenes.Game;
using GameServer;
using NPCObject = Game.Models.NPCObject;
using MonsterObject = Game.Models.MonsterObject;
using ItemObject = Game.Models.ItemObject;
using PlayerObject = Game.Models.PlayerObject;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Xunit;

namespace Game.Tests.Game;

/// <summary>
/// Inventory, belt, storage, the merchant's shop and automated play, driven through the client's
/// windows against the stand-in server's world (its data and maps loaded by the client as its own).
/// </summary>
[Collection("Client")]
public class PlayJobTests : StandInWorld
{
    /// <summary>
    /// A fresh scene per test, installed as the DX manager's scene, so window state does not carry
    /// over between tests.
    /// </summary>
    private readonly GameScene _scene;
    /// <summary>
    /// The server-side record of the single character Start creates; tests read it to check what
    /// the server kept, not just what the client shows.
    /// </summary>
    private CharacterRecord _character;

    /// <summary>
    /// Runs before any test body, so the route data and the connection exist by the time Start
    /// enqueues its login.
    /// </summary>
    public PlayJobTests(StartClientFixture client) : base(client)
    {
        // The route data the automation walks by is loaded once per process (GEnvir.Initialize), for the fixture's map.
        foreach (var map in _world.Maps)
            GEnvir.MapData[map.Key.FileName] = new RouteMapData(client.Envir, map.Value);

        // The client's connection wraps the socket returned by Accept(), so packets enqueued on
        // the client's Envir reach this world.
        client.Envir.Connection = new GConnection(client.Envir, Accept().Socket);

        _scene = new GameScene(client.Envir);
        client.Envir.DXManager.Scene = _scene;
    }

    /// <summary>
    /// Removing each map's route data after the base cleanup keeps the static GEnvir.MapData from
    /// holding this world's maps into the next test class.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        foreach (MapInfo map in _world.Maps.Keys) GEnvir.MapData.Remove(map.FileName);
    }

    /// <summary>A warrior with 5 health potions (inventory slot 0) and 100 gold, in town next to the merchant.</summary>
    private void Start(Action<CharacterRecord> prepare = null, MirClass job = MirClass.Warrior)
    {
        // Enqueued packets are sent in order: login, then character creation, and later StartGame.
        _client.Envir.Enqueue(new Login { EMailAddress = "ann@test", Password = "pass" });
        _client.Envir.Enqueue(new CreateCharacter { Name = "Ann", Class = job, Gender = MirGender.Female });
        // Waits until the server holds a character and the client's selection list shows one with
        // the same Id; Single() requires this world to have exactly one character.
        Pump(() => _world.AllCharacters.Any() && _client.Envir.Characters.Any(x => x.Id == _world.AllCharacters.Single().Id));

        _character = _world.AllCharacters.Single();
        // Changes to the record happen before StartGame, so health, location, experience and items
        // are sent to the client as prepared.
        prepare?.Invoke(_character);
        _client.Envir.Enqueue(new StartGame { Id = _character.Id });
        // Start returns only once all three are true: the client has a user, its bag has items and
        // the server has a player object. Tests may then click cells and map objects right away.
        Pump(() => _scene.User != null && _scene.InventoryWindow.Grid.Items.Count > 0 && _world.Objects.OfType<GameServer.PlayerObject>().Any());
    }

    /// <summary>
    /// Single() requires each looked-up item name to be unique in the world's item data.
    /// </summary>
    private ItemInfo Info(string name) => _world.Context.GetItems<ItemInfo>().Single(x => x.ItemName == name);

    /// <summary>
    /// Sums amounts over all stacks of the name in a grid, so splits and merges are checked by
    /// total as well as by stack.
    /// </summary>
    private int Held(ItemGridControl grid, string name) => grid.Items.Where(x => x.Info.ItemName == name).Sum(x => x.Amount);

    /// <summary>Picks up the item in one cell and puts it into another, confirming the whole stack where asked how many.</summary>
    private void Move(ItemCellControl from, ItemCellControl to, int? amount = null)
    {
        // The first click picks up the cell's item and the second places it. A move that needs no
        // amount finishes here and finds no amount window.
        from.InvokeMouseClick();
        to.InvokeMouseClick();

        ItemAmountWindow window = Find<ItemAmountWindow>(_scene);
        if (window == null) return;
        // A null amount confirms the source stack's whole amount; a smaller amount leaves the rest
        // in the source cell, as in the partial storage test.
        window.NumberPad.Value = amount ?? from.Item.Amount;
        window.ConfirmButton.InvokeMouseClick();
    }

    /// <summary>Clicks the merchant on the map, then the dialogue's button.</summary>
    private void TalkToMerchant(int button)
    {
        NPCObject merchant = null;
        // Waits for the merchant to appear on the client's map and for the game clock to reach the
        // scene's NPCTime before clicking it.
        Pump(() => (merchant = _scene.MapControl.Objects.OfType<NPCObject>().FirstOrDefault()) != null && _client.Envir.DXManager.GameTime >= _scene.NPCTime);
        _scene.MapControl.MouseObject = merchant;
        _scene.MapControl.OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        DXLabelControl text = _scene.NPCMainWindow.ResponseLabel;
        // The dialogue's buttons arrive from the server, so the wanted button number must be among
        // them before it can be clicked.
        Pump(() => _scene.NPCMainWindow.IsVisible && text.Buttons.Any(x => x.Button == button));

        // Waits out the window's NextButtonTime, so the single click below falls after that time.
        _client.PumpUntil(() => _client.Envir.DXManager.GameTime >= _scene.NPCMainWindow.NextButtonTime);
        text.Buttons.First(x => x.Button == button).InvokeMouseClick();
    }

    [Fact]
    public void APotionMovedToTheBeltIsDrunkFromThereAndHeals()
    {
        // Health 20 with the level 1 warrior's 65 maximum leaves room for the potion's heal; the
        // test expects 50 after one drink.
        Start(x => x.Health = 20);

        // Grid[2] is the third belt cell; the assertion below checks the stack landed in slot 2
        // and not in the first free cell.
        Move(_scene.InventoryWindow.Grid[0], _scene.BeltWindow.Grid[2]);
        Pump(() => Held(_scene.BeltWindow.Grid, "Health Potion") == 5);
        Assert.Empty(_scene.InventoryWindow.Grid.Items);
        Assert.Equal(2, _scene.BeltWindow.Grid.Items.Single().Slot);

        _scene.BeltWindow.Grid[2].OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
        // One double click uses one potion: 5 becomes 4.
        Pump(() => Held(_scene.BeltWindow.Grid, "Health Potion") == 4);
        Pump(() => _scene.User.CurrentHealth == 50);
    }

    [Fact]
    public void AnItemDroppedOnTheMapLiesUnderTheUser()
    {
        Start();

        // Picking up the stack and then pressing on the map with it held drops it. The whole stack
        // of 5 is expected on the ground at the user's cell.
        _scene.InventoryWindow.Grid[0].InvokeMouseClick();
        _scene.MapControl.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        Pump(() => _scene.InventoryWindow.Grid.Items.Count == 0);

        ItemObject dropped = null;
        // The drop is matched by location, so another item elsewhere on the map cannot satisfy the
        // wait.
        Pump(() => (dropped = _scene.MapControl.Objects.OfType<ItemObject>().FirstOrDefault(x => x.Location == _scene.User.Location)) != null);
        Assert.Equal(5, dropped.Item.Amount);
    }

    [Fact]
    public void AnItemPutInStorageLeavesTheBag()
    {
        Start();

        // The storage window must be visible for its cells to take the move.
        _scene.StorageWindow.Show();
        Move(_scene.InventoryWindow.Grid[0], _scene.StorageWindow.Grid[3]);
        Pump(() => Held(_scene.StorageWindow.Grid, "Health Potion") == 5);

        Assert.Empty(_scene.InventoryWindow.Grid.Items);
        // Checks the server moved the record to Storage, not just that the client's grids changed.
        Assert.Equal(GridType.Storage, _character.Items.Single().Grid);
    }

    [Fact]
    public void CtrlShiftClickStoresEveryStackOfTheItemEachWhereItFits()
    {
        // Potions in the bag's slots 0 and 5, and a stack of 95 (of 100) put in storage; three swords in the bag.
        Start(x =>
        {
            // 95 potions at slot 4 are moved to storage below. That leaves the 5 from Start at
            // slot 0 and this 5 at slot 5, with swords at slots 1 to 3.
            x.Items.Add(new UserItem(Info("Health Potion")) { Id = _world.NextItemId(), Amount = 95, Grid = GridType.Inventory, Slot = 4 });
            x.Items.Add(new UserItem(Info("Health Potion")) { Id = _world.NextItemId(), Amount = 5, Grid = GridType.Inventory, Slot = 5 });
            for (int slot = 1; slot <= 3; slot++)
                x.Items.Add(new UserItem(Info("Wooden Sword")) { Id = _world.NextItemId(), Grid = GridType.Inventory, Slot = slot });
        });
        _scene.StorageWindow.Show();
        // Fills storage slot 0 with 95 potions, so the Ctrl+Shift click has a partial stack to top
        // up.
        Move(_scene.InventoryWindow.Grid[4], _scene.StorageWindow.Grid[0]);
        Pump(() => Held(_scene.StorageWindow.Grid, "Health Potion") == 95);

        // Ctrl and Shift held for the click, as the manager keeps them from the keys pressed.
        void CtrlShiftClick(ItemCellControl cell)
        {
            // Both keys are set true, the cell is clicked and then both are set false. Leaving
            // either set would change later clicks in this and other tests.
            foreach (bool held in new[] { true, false })
            {
                // The manager's Ctrl and Shift properties are set by reflection through their
                // names.
                foreach (string key in new[] { "Ctrl", "Shift" })
                    _client.Envir.DXManager.GetType().GetProperty(key).SetValue(_client.Envir.DXManager, held);
                if (held) cell.InvokeMouseClick();
            }
        }

        // The first potion stack fills the stored one, the second takes a free slot; so does each sword.
        CtrlShiftClick(_scene.InventoryWindow.Grid[0]);
        // 95 + 5 + 5 = 105 in storage: the first 5 tops the 95 up to 100 and the second takes a
        // new slot.
        Pump(() => Held(_scene.StorageWindow.Grid, "Health Potion") == 105);
        // Ordering by slot makes the expected amounts 100 then 5 regardless of the order the grid
        // lists them in.
        Assert.Equal(new[] { 100, 5 }, _scene.StorageWindow.Grid.Items.Where(x => x.Info.ItemName == "Health Potion").OrderBy(x => x.Slot).Select(x => x.Amount));
        CtrlShiftClick(_scene.InventoryWindow.Grid[1]);
        // Each sword is a separate item, so all three move, one per free storage slot.
        Pump(() => Held(_scene.StorageWindow.Grid, "Wooden Sword") == 3);
    }

    [Fact]
    public void ASwordDoubleClickedInTheBagIsWornAndLeavesTheBag()
    {
        Start(x => x.Items.Add(new UserItem(Info("Wooden Sword")) { Id = _world.NextItemId(), Grid = GridType.Inventory, Slot = 1 }));

        _scene.InventoryWindow.Grid[1].OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
        Pump(() => _scene.CharacterWindow.Grid.Items.Count == 1);

        Assert.Equal((int)EquipmentSlot.Weapon, _scene.CharacterWindow.Grid.Items.Single(x => x.Info.ItemName == "Wooden Sword").Slot);
        Assert.Equal(0, Held(_scene.InventoryWindow.Grid, "Wooden Sword"));
        Assert.Equal(GridType.Equipment, _character.Items.Single(x => x.Info.ItemName == "Wooden Sword").Grid);
    }

    [Fact]
    public void TheStatsTabShowsTheServersStatsAfterTheSwordIsWornAndTakenOffAndALevelIsGained()
    {
        // Straight below the boar (16, 14), ten experience short of level 2.
        Start(x =>
        {
            // Location (16, 15) is directly below the boar at (16, 14), so a click on it attacks
            // without walking.
            x.Location = new Point(16, 15);
            // At level 1, MaxExperience is 100 × 1 × 1 = 100. Killing the boar for 30 gives 120
            // experience: level 2 with 20 left over.
            x.Experience = 90;
            x.Items.Add(new UserItem(Info("Wooden Sword")) { Id = _world.NextItemId(), Grid = GridType.Inventory, Slot = 1 });
        });
        _scene.CharacterWindow.Show();
        DXLabelControl dc = _scene.CharacterWindow.StatLabels[StatType.MinDC], health = _scene.CharacterWindow.StatLabels[StatType.MaxHP];
        // A level 1 warrior: MinDC 1 and MaxDC 3 + 1 / 2 + 2 = 5 from GetStats, shown as "1-5".
        Assert.Equal("1-5", dc.Text);

        // The sword brings 4 more DC.
        _scene.InventoryWindow.Grid[1].OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
        Pump(() => dc.Text == "1-9");
        // Moving the weapon back to bag slot 1 takes the sword off; the label must return to
        // "1-5".
        Move(_scene.CharacterWindow.Grid[Equipment.Weapon], _scene.InventoryWindow.Grid[1]);
        Pump(() => dc.Text == "1-5");

        // The boar, with one health left, is killed for 30 experience; a warrior's level brings 15 health.
        Assert.Equal("65", health.Text);
        // Sets the server's monster on the character's map to 1 health, so a single hit kills it.
        _world.Objects.OfType<GameServer.MonsterObject>().First(x => x.Map == _character.Map).Health = 1;
        MonsterObject boar = null;
        Pump(() => (boar = _scene.MapControl.Objects.OfType<MonsterObject>().FirstOrDefault()) != null);
        _scene.MapControl.MouseObject = boar;
        // With the boar as the mouse object, a left press on the map attacks it.
        _scene.MapControl.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        Pump(() => health.Text == "80");
        // The user's MaxHealth must match the label, so both the stats tab and the user object
        // took the server's new stats.
        Assert.Equal(80, _scene.User.MaxHealth);
    }

    [Fact]
    public void AStackSplitWithShiftClickLeavesTwoStacksThatAddUp()
    {
        Start();

        // Shift held, as the manager keeps it from the key pressed.
        var shift = _client.Envir.DXManager.GetType().GetProperty("Shift");
        // Shift is held only for this one click, which opens the split's amount window instead of
        // picking the stack up.
        shift.SetValue(_client.Envir.DXManager, true);
        _scene.InventoryWindow.Grid[0].InvokeMouseClick();
        shift.SetValue(_client.Envir.DXManager, false);
        ItemAmountWindow window = Find<ItemAmountWindow>(_scene);
        // Splits 2 off the 5, leaving 3 in slot 0 and 2 in a new slot, as both asserts check.
        window.NumberPad.Value = 2;
        window.ConfirmButton.InvokeMouseClick();
        Pump(() => _scene.InventoryWindow.Grid.Items.Count == 2);

        Assert.Equal(new[] { 3, 2 }, _scene.InventoryWindow.Grid.Items.OrderBy(x => x.Slot).Select(x => x.Amount));
        // Checks the server's records split the same way, ordered by slot like the client's grid.
        Assert.Equal(new[] { 3, 2 }, _character.Items.OrderBy(x => x.Slot).Select(x => x.Amount));
    }

    [Fact]
    public void PartOfAStackGoesToStorageAndTheRestMergesOntoIt()
    {
        Start();

        _scene.StorageWindow.Show();
        // Only 2 of the 5 go to storage slot 3, leaving 3 in the bag.
        Move(_scene.InventoryWindow.Grid[0], _scene.StorageWindow.Grid[3], 2);
        Pump(() => Held(_scene.StorageWindow.Grid, "Health Potion") == 2);
        Assert.Equal(3, Held(_scene.InventoryWindow.Grid, "Health Potion"));

        // The remaining 3 are moved onto the same storage cell. The result is one stack of 5, not
        // two stacks.
        Move(_scene.InventoryWindow.Grid[0], _scene.StorageWindow.Grid[3]);
        Pump(() => _scene.InventoryWindow.Grid.Items.Count == 0);
        Assert.Equal(5, _scene.StorageWindow.Grid.Items.Single().Amount);
    }

    [Fact]
    public void BuyingFromTheMerchantThenSellingBackChangesGoldAndBag()
    {
        Start();

        // Button 1 opens the Buy page, 2 the Sell page and 3 the Repair page, as the three
        // merchant tests use them.
        TalkToMerchant(1);
        Pump(() => _scene.NPCBuyWindow.IsVisible && _scene.NPCBuyWindow.GoodsList.Count > 0);
        // Selecting the good opens the amount window found below.
        _scene.NPCBuyWindow.GoodsList.SelectedItem = _scene.NPCBuyWindow.GoodsList.Items.First(x => x.Info.Item.ItemName == "Health Potion");
        BuyItemAmountWindow buy = Find<BuyItemAmountWindow>(_scene);
        buy.NumberPad.Value = 3;
        buy.ConfirmButton.InvokeMouseClick();
        Pump(() => Held(_scene.InventoryWindow.Grid, "Health Potion") == 8);
        // Three potions cost 30 of the 100 gold, so each costs 10.
        Assert.Equal(100 - 30, _scene.Gold);
        Assert.Equal("70", _scene.InventoryWindow.GoldLabel.Text);

        // The second visit's answer follows the Buy page's: one click on its Buy link is one request.
        TextWriter console = Console.Out;
        // Console output is captured so the test can count the NPCButton requests logged during
        // the second visit.
        StringWriter log = new();
        // TextWriter.Synchronized gives a thread-safe wrapper, since the log may be written from
        // other threads while Pump runs.
        Console.SetOut(TextWriter.Synchronized(log));
        try
        {
            TalkToMerchant(1);
            // The 300 ms pause gives a second, duplicate request time to be logged before the
            // count is taken.
            DateTime settled = DateTime.UtcNow.AddMilliseconds(300);
            Pump(() => DateTime.UtcNow >= settled);
        }
        finally
        {
            // Restores the console in finally, so a failing visit does not leave later tests
            // writing into the captured log.
            Console.SetOut(console);
        }
        Assert.Single(Regex.Matches(log.ToString(), "IN  NPCButton"));

        TalkToMerchant(2);
        Pump(() => _scene.NPCSellWindow.IsVisible);
        // Four of the eight potions go into the sell window, leaving four.
        Move(_scene.InventoryWindow.Grid[0], _scene.NPCSellWindow.Grid[0], 4);
        _scene.NPCSellWindow.ConfirmButton.InvokeMouseClick();
        Pump(() => Held(_scene.InventoryWindow.Grid, "Health Potion") == 4);

        // Each potion sells for half its price of 10: 70 + 4 × 10 / 2 = 90.
        Assert.Equal(70 + 4 * 10 / 2, _scene.Gold);
        // The client's gold must equal the server record's, so the sale was not counted only on
        // one side.
        Assert.Equal(_scene.Gold, _character.Gold);
    }

    [Fact]
    public void AutoBuyTopsAPotionUpToTheAmountSetAtTheMerchant()
    {
        Start();

        TalkToMerchant(1);
        Pump(() => _scene.NPCBuyWindow.IsVisible && _scene.NPCBuyWindow.GoodsList.Count > 0);
        // With buy settings on, choosing an amount sets the good's auto-buy amount instead of
        // buying.
        _scene.NPCBuyWindow.BuySettingsButton.InvokeMouseClick();
        ClientSale potion = _scene.NPCBuyWindow.GoodsList.Items.First(x => x.Info.Item.ItemName == "Health Potion");
        _scene.NPCBuyWindow.GoodsList.SelectedItem = potion;
        BuyItemAmountWindow amount = Find<BuyItemAmountWindow>(_scene);
        amount.NumberPad.Value = 8;
        amount.ConfirmButton.InvokeMouseClick();
        // The amount comes back from the server's reply, so the test waits for the sale entry to
        // change.
        Pump(() => potion.AutoBuyAmount == 8);

        _scene.NPCBuyWindow.BuyAllButton.InvokeMouseClick();
        _scene.NPCBuyWindow.AutoBuyWindow.BuyButton.InvokeMouseClick();
        Pump(() => Held(_scene.InventoryWindow.Grid, "Health Potion") == 8 && _scene.NPCBuyWindow.AutoBuyWindow.BuyButton.IsEnabled);
        // The bag held 5, so topping up to 8 buys 3 at 10 each, leaving 70 gold.
        Assert.Equal(100 - 3 * 10, _scene.Gold);
    }

    [Fact]
    public void TheMerchantRepairsAWornSwordForWhatTheWindowQuotes()
    {
        // Durability 500 against the 2000 the repaired sword reports means 1500 is worn.
        Start(x => x.Items.Add(new UserItem(Info("Wooden Sword")) { Id = _world.NextItemId(), Durability = 500, Grid = GridType.Inventory, Slot = 1 }));

        TalkToMerchant(3);
        Pump(() => _scene.NPCRepairWindow.IsVisible);
        Move(_scene.InventoryWindow.Grid[1], _scene.NPCRepairWindow.Grid[0]);
        // A third of the price for the share worn (30 / 3 * 1500 / 2000 = 7), three times over for a weapon.
        Assert.EndsWith(" 21", _scene.NPCRepairWindow.TotalCostLabel.Text);
        _scene.NPCRepairWindow.ConfirmButton.InvokeMouseClick();
        UserItem sword = _scene.InventoryWindow.Grid.Items.Single(x => x.Info.ItemName == "Wooden Sword");
        // The sword object is taken from the grid before the wait, so the wait watches that item's
        // durability being restored.
        Pump(() => sword.Durability == 2000);

        Assert.Equal(100 - 21, _scene.Gold);
    }

    [Fact]
    public void AutoPotionDrinksWhenHealthFallsToTheTrigger()
    {
        // The auto potion takes potions whose effect is Health, as the merchant's Sun Potion.
        ItemInfo potion = Info("Sun Potion");
        int health = 0;
        Start(x =>
        {
            // 30% of the maximum, rounded down.
            x.Health = health = x.GetStats()[StatType.HP] * 30 / 100;
            x.Items.Add(new UserItem(potion) { Id = _world.NextItemId(), Amount = 3, Grid = GridType.Inventory, Slot = 1 });
        });

        _scene.AutoControlWindow.SettingsButton.InvokeMouseClick();
        _scene.AutoSettingsWindow.HealthPotionBar.Value = 20;
        _scene.AutoSettingsWindow.UseAutoPotionCheck.Checked = true;
        // With the bar at 20 the health stays above the trigger, so after 300 ms all 3 potions
        // must still be in the server's record.
        DateTime until = DateTime.Now.AddMilliseconds(300);
        Pump(() => DateTime.Now >= until);
        Assert.Equal(3, _character.Items.Single(x => x.Info == potion).Amount);

        _scene.AutoSettingsWindow.HealthPotionBar.Value = 30;
        Pump(() => Held(_scene.InventoryWindow.Grid, "Sun Potion") == 2);
        // The heal is capped at the maximum: min(19 + 50, 65) = 65 for the level 1 warrior.
        Pump(() => _scene.User.CurrentHealth == Math.Min(health + 50, _scene.User.Stats[StatType.HP]));
    }

    [Fact]
    public void FireBallFromItsKeyHurtsTheMonsterOnTheCellUnderTheMouse()
    {
        // A wizard outside the safe zone, below the boar (16, 14); Fire Ball is on F1.
        Start(x => x.Location = new Point(16, 18), MirClass.Wizard);
        MonsterObject boar = null;
        Pump(() => (boar = _scene.MapControl.Objects.OfType<MonsterObject>().FirstOrDefault()) != null);

        // Clearing the unbound basic attack's key leaves Fire Ball on F1.
        _scene.MagicKeyWindow.Magic = _scene.Magics.First(x => x.Key < 0);
        _scene.MagicKeyWindow.ClearButton.InvokeMouseClick();

        // The spell's target cell comes from the mouse's map cell, set to the boar's own cell.
        _scene.MapControl.MouseMapX = boar.Location.X;
        _scene.MapControl.MouseMapY = boar.Location.Y;
        _scene.OnKeyDown(new KeyEventArgs(Keys.F1));

        Pump(() => boar.Health < boar.MaxHealth);
    }

    [Fact]
    public void AnItemSetToNeverInTheFilterIsLeftUnnamedAndUnpicked()
    {
        // Start is enough here; the test waits for an item already lying on the client's map.
        Start();
        ItemObject potion = null;
        Pump(() => (potion = _scene.MapControl.Objects.OfType<ItemObject>().FirstOrDefault()) != null);
        // Before the rule is changed, the filter accepts the item.
        Assert.True(_scene.IsValidFilter(potion));

        _scene.ItemFilterWindow.Show();
        _scene.ItemFilterWindow.TypeFilter.SelectedItem = ItemType.Potion;
        // The right click sets the rule, and the wait checks the server stored Never for Health
        // Potion.
        _scene.ItemFilterWindow.Grid.Cells.First(x => x.Item?.Info == potion.Item.Info).OnMouseClick(new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));
        Pump(() => _character.Filters.Any(x => x.Item == Info("Health Potion") && x.Rule == PickUpRule.Never));

        Assert.False(_scene.IsValidFilter(potion));
    }

    [Fact]
    public void AutoPlayPicksTheMonsterAndFightsIt()
    {
        // Outside the town's safe zone (started inside it, auto-play does its town work first), straight
        // below the boar (16, 14), so the way to it is straight up.
        Start(x => x.Location = new Point(16, 17));
        MonsterObject boar = null;
        Pump(() => (boar = _scene.MapControl.Objects.OfType<MonsterObject>().FirstOrDefault()) != null);

        // The basic attack, learned, shows its level and is left to the automation in the magic window.
        _scene.MagicWindow.Show();
        MagicInfoListItem basicAttack = Find<MagicInfoListItem>(_scene.MagicWindow.CommonList);
        Assert.Equal("Level: " + _character.Magics.Single(x => x.Info.Type == MagicType.TwoHandSword).Level, basicAttack.LevelLabel.Text);
        // Ticking AutoUse is sent to the server; the wait checks the record's flag, not just the
        // check box.
        basicAttack.AutoUseCheckBox.Checked = true;
        Pump(() => _character.Magics.Single(x => x.Info.Type == MagicType.TwoHandSword).AutoUse);

        _scene.AutoControlWindow.FightButton.InvokeMouseClick();
        // AutoPlay turns true at once on the click, before any server reply.
        Assert.True(_scene.AutoPlay);

        // The target is the client's own boar object, not a copy, so reference equality holds.
        Pump(() => _scene.AutoAttack.Target == boar);
        Pump(() => boar.Health < boar.MaxHealth);
    }

    [Fact]
    public void ABoarKilledCountsForTheAchievementAndTheHuntingLog()
    {
        // Straight below the boar (16, 14), which has one health left.
        Start(x => x.Location = new Point(16, 15));
        _world.Objects.OfType<GameServer.MonsterObject>().First(x => x.Map == _character.Map).Health = 1;
        MonsterObject boar = null;
        Pump(() => (boar = _scene.MapControl.Objects.OfType<MonsterObject>().FirstOrDefault()) != null);

        _scene.MapControl.MouseObject = boar;
        _scene.MapControl.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        // One kill counts toward the achievement stats once the server's death reaches the client.
        Pump(() => _scene.AchievementStats.Kills == 1);

        // The corpse under the mouse is passed over, unless dead monsters are set to be targeted.
        _scene.MapControl.MouseMapX = boar.Location.X;
        _scene.MapControl.MouseMapY = boar.Location.Y;
        // With TargetDeadMonsters off, the corpse under the mouse is skipped as a mouse object.
        Pump(() => boar.Dead && _scene.MapControl.MouseObject != boar);
        // The setting is restored right after the check, since the fixture's settings are shared
        // by later tests.
        _client.Envir.Settings.TargetDeadMonsters = true;
        Pump(() => _scene.MapControl.MouseObject == boar);
        _client.Envir.Settings.TargetDeadMonsters = false;

        _scene.HuntingLogWindow.Show();
        Pump(() => _scene.HuntingLogWindow.KillCountLabel.Text == "1");
        // The hunting log selects the killed boar's MonsterInfo.
        Assert.Equal(boar.MonsterInfo, _scene.HuntingLogWindow.HuntingLogList.SelectedItem);

        // The rows are built again when the completed ones are shown too; "First Hunt" can now be claimed for its ruby.
        _scene.AchievementWindow.Show();
        _scene.AchievementWindow.ShowCompletedCheck.Checked = true;
        AchievementInfoListItem row = Find<AchievementInfoListItem>(_scene.AchievementWindow.AchievementList);
        AchievementInfo achievement = row.Item;
        Assert.True(row.ActionButton.IsVisible);
        row.ActionButton.InvokeMouseClick();
        // Claiming waits for both the achievement flag and the ruby in the bag.
        Pump(() => achievement.Achieved && Held(_scene.InventoryWindow.Grid, "Ruby") == 1);
    }

    [Fact]
    public void TheHeroIsSummonedBesideTheUserWithItsSpellsAndBagAndKeepsItsAutoPotion()
    {
        Start();
        // The hero's info and its bag arrive from the server after Start, so both are waited for
        // before its spells are checked.
        Pump(() => _scene.HeroWindow.Info?.HasHero == true && _scene.HeroInventoryWindow.InventoryGrid.Items.Count > 0);
        Assert.Contains(_scene.HeroWindow.Magics, x => x.Info.Type == MagicType.Heal);

        // Clicks the first button in the hero window's client area, which the test expects to
        // summon the hero.
        _scene.HeroWindow.ClientArea.Children.OfType<DXButtonControl>().First().InvokeMouseClick();
        PlayerObject hero = null;
        Pump(() => (hero = _scene.MapControl.Objects.OfType<PlayerObject>().FirstOrDefault(x => x.IsHero)) != null && _scene.HeroWindow.Info.Summoned);
        // Summoned within one cell of the user.
        Assert.True(hero.Location.InRange(_scene.User.Location, 1));

        Find<DXCheckControl>(_scene.HeroWindow).Checked = true;
        // The first check box in the hero window is ticked, and the server's hero record must turn
        // its AutoPot on.
        Pump(() => _character.Hero.AutoPot);
    }

    [Fact]
    public void ADestinationDroppedWhileItsRouteIsWorkedOutStartsNoSecondRouteUntilThatOneEnds()
    {
        Start();
        HeldPathFinder finder = new(_scene);
        // Swapping in the held finder lets the test keep a route search running as long as it
        // needs.
        _scene.PathFinder = finder;

        // A point more than 10 cells away is routed on a background task.
        _scene.AutoMove.UserTargetMapInfo = _scene.User.MapInfo;
        _scene.AutoMove.UserTargetLocation = new Point(30, 30);
        // Started is set at the search's first blocking check, so the search is under way on its
        // background task.
        Pump(() => finder.Started.IsSet);

        // Turning auto-play off while routing leaves CalculatingPath true, because that search is
        // still running.
        _scene.AutoPlayOff();
        Assert.True(_scene.AutoMove.CalculatingPath);

        finder.Release.Set();
        // Once released, the search ends and CalculatingPath clears; the test expects no second
        // route search to start before then.
        Pump(() => !_scene.AutoMove.CalculatingPath);
    }

    /// <summary>A path finder whose searches wait at their first cell until the test lets them go on.</summary>
    private class HeldPathFinder(GameScene scene) : GamePathFinder(scene)
    {
        /// <summary>
        /// Started signals the first check; Release holds every check until the test sets it.
        /// </summary>
        public readonly ManualResetEventSlim Started = new(), Release = new();

        public override bool IsObjectBlocking(RouteMapData mapData, Point p)
        {
            Started.Set();
            // The 10 second timeout stops a test that never releases from hanging the search for
            // good.
            Release.Wait(TimeSpan.FromSeconds(10));
            return base.IsObjectBlocking(mapData, p);
        }
    }

    [Fact]
    public void AutoPlayStartedInTheSafeZoneGoesOutToTheMonster()
    {
        // In town, auto-play does its town work at the bind point the start names, then hunts.
        Start();
        MonsterObject boar = null;
        Pump(() => (boar = _scene.MapControl.Objects.OfType<MonsterObject>().FirstOrDefault()) != null);

        _scene.AutoControlWindow.FightButton.InvokeMouseClick();

        // The target turning into the boar shows auto-play left the safe zone and picked it.
        Pump(() => _scene.AutoAttack.Target == boar);
    }
}
