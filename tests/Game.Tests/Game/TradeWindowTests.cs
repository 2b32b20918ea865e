using System.Net.Sockets;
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
public class TradeWindowTests : IDisposable
{
    private readonly StartClientFixture _client;
    private readonly TcpListener _listener;
    private readonly ServerEnd _server;
    private readonly GameScene _scene;

    public TradeWindowTests(StartClientFixture client)
    {
        _client = client;
        client.Reset();
        _listener = ServerEnd.Listen(client.Settings);
        TcpClient socket = new("127.0.0.1", client.Settings.Port);
        _server = new ServerEnd(_listener.AcceptTcpClient());
        client.Envir.Connection = new GConnection(client.Envir, socket);

        _scene = new GameScene(client.Envir);
        client.Envir.DXManager.Scene = _scene;
    }

    public void Dispose()
    {
        _listener.Stop();
        _client.Reset();
        _server.Client.Dispose();
    }

    [Fact]
    public void ClosingAnOpenTradeCancelsItOnceAndClearsBothSides()
    {
        _scene.Process(new TradeOpen { Name = "Bob" });
        UserItem offer = new UserItem(new ItemInfo { ItemName = "Ring", RequiredType = ItemRequirementType.Level }) { Amount = 3 };
        _scene.Process(new TradePartnerItem { Item = offer });
        _scene.Process(new TradePartnerGold { Amount = 1500 });

        Assert.True(_scene.TradeWindow.IsVisible);
        Assert.Equal("Bob", _scene.TradeWindow.PartnerNameLabel.Text);
        Assert.Same(offer, _scene.TradeWindow.PartnerItemGrid[0].Item);
        Assert.Equal("1,500", _scene.TradeWindow.PartnerGoldLabel.Text);

        _scene.TradeWindow.Hide();
        _scene.Process(new TradeClose());
        _scene.Process(new TradeOpen { Name = "Cid" });
        _scene.Process(new TradeClose());
        _scene.Envir.Enqueue(new TradeConfirm());
        _client.PumpUntil(() => _server.Received.OfType<TradeConfirm>().Any(), _server);

        Assert.Single(_server.Received.OfType<TradeClose>());
        Assert.False(_scene.TradeWindow.IsVisible);
        Assert.Empty(_scene.TradeWindow.PartnerItemGrid.Items);
        Assert.Equal("0", _scene.TradeWindow.PartnerGoldLabel.Text);
    }
}
