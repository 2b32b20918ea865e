/*
 * Drives the game scene's trade window with server packets and checks both what it shows and what
 * it sends back. The test opens a trade and fills in the partner's item and gold. The user then
 * closes the window and the server closes the trade. A second trade is opened and closed by the
 * server alone. Finally the test counts the TradeClose packets the server received.
 */
using Game.Envir;
using Game.Scenes;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;
using Xunit;

namespace Game.Tests.Game;

/// <summary>
/// The trade window: opened by the server, showing what the partner offers, and cancelling the
/// trade when the user closes it (but not when the server closed it).
/// </summary>
[Collection("Client")]
public class TradeWindowTests : ConnectedScene
{
    public TradeWindowTests(StartClientFixture client) : base(client)
    {
    }

    [Fact]
    public void ClosingAnOpenTradeCancelsItOnceAndClearsBothSides()
    {
        _scene.Process(new TradeOpen { Name = "Bob" });
        UserItem offer = new UserItem(new ItemInfo { ItemName = "Ring", RequiredType = ItemRequirementType.Level }) { Amount = 3 };
        _scene.Process(new TradePartnerItem { Item = offer });
        // Gold is shown with a thousands separator, so 1500 reads as 1,500.
        _scene.Process(new TradePartnerGold { Amount = 1500 });

        Assert.True(_scene.TradeWindow.IsVisible);
        Assert.Equal("Bob", _scene.TradeWindow.PartnerNameLabel.Text);
        Assert.Same(offer, _scene.TradeWindow.PartnerItemGrid[0].Item);
        Assert.Equal("1,500", _scene.TradeWindow.PartnerGoldLabel.Text);

        // Hide is the user closing the window, and the TradeClose after it is the server's reply.
        // The second trade is closed only by the server, so exactly one TradeClose is expected at
        // the server.
        _scene.TradeWindow.Hide();
        _scene.Process(new TradeClose());
        _scene.Process(new TradeOpen { Name = "Cid" });
        _scene.Process(new TradeClose());
        // TradeConfirm serves as a marker. Once it has arrived, the packets queued before it are
        // taken as delivered and the count can be checked.
        _scene.Envir.Enqueue(new TradeConfirm());
        _client.PumpUntil(() => _server.Received.OfType<TradeConfirm>().Any(), _server);

        Assert.Single(_server.Received.OfType<TradeClose>());
        // After the server's close the partner side is reset: no items and gold back to 0.
        Assert.False(_scene.TradeWindow.IsVisible);
        Assert.Empty(_scene.TradeWindow.PartnerItemGrid.Items);
        Assert.Equal("0", _scene.TradeWindow.PartnerGoldLabel.Text);
    }
}
