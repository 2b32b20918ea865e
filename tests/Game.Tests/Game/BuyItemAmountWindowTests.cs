using System.Drawing;
using Game.Scenes;
using Game.Scenes.Game;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Xunit;

namespace Game.Tests.Game;

/// <summary>
/// The buy amount window: the amount follows the number pad, and the cost turns red once the
/// user cannot pay it in the item's currency.
/// </summary>
[Collection("Client")]
public class BuyItemAmountWindowTests : IDisposable
{
    private readonly StartClientFixture _client;
    private readonly GameScene _scene;

    public BuyItemAmountWindowTests(StartClientFixture client)
    {
        _client = client;
        client.Reset();
        _scene = new GameScene(client.Envir);
        client.Envir.DXManager.Scene = _scene;
    }

    public void Dispose() => _client.Reset();

    [Fact]
    public void CostFollowsTheAmountAndTurnsRedBeyondTheUsersGold()
    {
        _scene.Gold = 100;
        ItemInfo ring = new ItemInfo { ItemName = "Ring", RequiredType = ItemRequirementType.Level };
        BuyItemAmountWindow window = new BuyItemAmountWindow(_scene, new UserItem(ring), _client.Envir.GoldItemInfo, 30, 1, 10);

        window.NumberPad.Value = 3;
        Assert.Equal(3, window.Amount);
        Assert.Contains("90", window.CostLabel.Text);
        Assert.Equal(Color.White, window.CostLabel.FontColour);

        window.NumberPad.Value = 4;
        Assert.Contains("120", window.CostLabel.Text);
        Assert.Equal(Color.Red, window.CostLabel.FontColour);
    }
}
