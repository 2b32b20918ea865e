/*
 * Checks the storage window's quick store on a ConnectedScene: the test fills the client's storage
 * and inventory grids directly, calls QuickStore, and reads the ItemMove packets the scripted
 * server end receives; nothing is sent back.
 */
using Game.Envir;
using Game.Scenes;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Xunit;

namespace Game.Tests.Game;

/// <summary>
/// The storage window's quick store: which inventory items it sends to storage, and into which
/// storage slots.
/// </summary>
[Collection("Client")]
public class StorageWindowTests : ConnectedScene
{
    public StorageWindowTests(StartClientFixture client) : base(client)
    {
    }

    /// <summary>
    /// Builds unsaved item data with only a name, type and stack size.
    /// </summary>
    private static ItemInfo Info(string name, ItemType type, int stack) => new ItemInfo { ItemName = name, Type = type, StackSize = stack };

    [Fact]
    public void QuickStoreSendsLootOntoStacksWithRoomOrIntoFreeSlots()
    {
        ItemInfo ore = Info("Ore", ItemType.Ore, 10), bone = Info("Bone", ItemType.Nothing, 1), potion = Info("Potion", ItemType.Potion, 10);

        _scene.StorageWindow.Grid.Items.AddRange([
            new UserItem(ore) { Id = 90, Slot = 4, Amount = 6 },
            new UserItem(bone) { Id = 91, Slot = 0 },
        ]);
        _scene.InventoryWindow.Grid.Items.AddRange([
            new UserItem(ore) { Id = 1, Amount = 3 },
            new UserItem(potion) { Id = 2, Amount = 2 },
            new UserItem(bone) { Id = 3 },
            new UserItem(bone) { Id = 4, IsLocked = true },
            new UserItem(bone) { Id = 5 },
        ]);

        _scene.StorageWindow.QuickStore();
        _client.PumpUntil(() => _server.Received.OfType<ItemMove>().Count() == 3, _server);

        // Ore 1 joins the slot-4 stack (6 + 3 ≤ 10). The potion is not sent. Bone 3 goes to slot
        // 1, since slot 0 holds a bone with stack size 1. Locked bone 4 is skipped, and bone 5
        // goes to slot 2.
        Assert.Equal([(1L, 4), (3L, 1), (5L, 2)], _server.Received.OfType<ItemMove>().Select(x => (x.ItemId, x.SlotTo)));
        Assert.All(_server.Received.OfType<ItemMove>(), x => Assert.Equal(GridType.Storage, x.GridTo));
    }
}
