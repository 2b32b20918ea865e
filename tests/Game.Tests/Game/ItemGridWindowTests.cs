/*
 * Checks ItemGridControl inside a GameScene built on the shared client fixture: which cell each
 * item lands in by slot or after auto-sorting, how rows past the visible height scroll into view,
 * and the grid's entry in the scene's AllGrids. The fixture is reset both when the test class is
 * made and when it is disposed, so each test starts from a clean client.
 */
using Game.Scenes;
using Game.Scenes.Game;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Xunit;

namespace Game.Tests.Game;

/// <summary>
/// The item grid every window shows items in: which cell shows which item, what scrolls, and
/// the scene's list of grids it joins and leaves.
/// </summary>
[Collection("Client")]
public class ItemGridWindowTests : IDisposable
{
    private readonly StartClientFixture _client;
    private readonly GameScene _scene;
    private readonly ItemInfo _gold, _fame, _experience;

    public ItemGridWindowTests(StartClientFixture client)
    {
        _client = client;
        client.Reset();
        _scene = new GameScene(client.Envir);
        client.Envir.DXManager.Scene = _scene;

        _gold = client.Envir.GoldItemInfo;
        _fame = client.Envir.FameItemInfo;
        _experience = client.Envir.ExperienceItemInfo;
    }

    public void Dispose() => _client.Reset();

    /// <summary>
    /// Requirement checks are off so the test items are placed without meeting any requirement.
    /// </summary>
    private ItemGridControl Grid(int width, int height, int length) => new ItemGridControl(_scene, _scene)
    {
        GridType = GridType.Inventory,
        GridWidth = width,
        GridHeight = height,
        GridLength = length,
        CheckRequirements = false,
    };

    [Fact]
    public void ItemsShowInTheCellOfTheirSlotOrInOrderWhenSorted()
    {
        ItemGridControl grid = Grid(5, 2, 10);
        UserItem gold = new UserItem(_gold) { Slot = 7 };
        UserItem fame = new UserItem(_fame) { Slot = 3 };
        UserItem experience = new UserItem(_experience) { Slot = 5 };
        // A 5x2 grid has ten cells; each item shows in the cell matching its Slot, and other cells
        // stay empty.
        grid.Items.AddRange([gold, fame, experience]);

        grid.UpdateDisplay();
        Assert.Same(gold, grid[7].Item);
        Assert.Same(fame, grid[3].Item);
        Assert.Null(grid[0].Item);

        // Sorting packs the items into the first cells in an order other than by slot, since
        // fame's slot 3 is lowest yet it comes second.
        grid.AutoSort = true;
        Assert.Equal([experience, fame, gold], grid.Cells.Take(3).Select(x => x.Item));
        Assert.Null(grid[3].Item);
    }

    [Fact]
    public void RowsBeyondTheGridHeightScrollIntoView()
    {
        // Twenty cells five wide make four rows while two are visible, so the scroll bar appears
        // and only cells 0 to 9 show at first.
        ItemGridControl grid = Grid(5, 2, 20);

        Assert.True(grid.ScrollBar.IsVisible);
        Assert.True(grid[9].IsVisible);
        Assert.False(grid[10].IsVisible);

        // Scrolling to 2 shows rows 2 and 3, cells 10 to 19, with cell 10 moved to the top at Y 0;
        // a ten-cell grid fits entirely and needs no scroll bar.
        grid.ScrollBar.Value = 2;

        Assert.False(grid[0].IsVisible);
        Assert.True(grid[19].IsVisible);
        Assert.Equal(0, grid[10].Y);
        Assert.False(Grid(5, 2, 10).ScrollBar.IsVisible);
    }

    [Fact]
    public void GridsJoinTheScenesListUntilDisposed()
    {
        // Creating the grid is enough to add it to AllGrids; disposing it takes it out.
        ItemGridControl grid = Grid(1, 1, 1);
        Assert.Contains(grid, _scene.AllGrids);

        grid.Dispose();

        Assert.DoesNotContain(grid, _scene.AllGrids);
    }
}
