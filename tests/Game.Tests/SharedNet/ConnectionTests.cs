/*
 * Tests the shared Connection and PacketSerializer over real loopback sockets. Pair opens a
 * listener on a free port, connects a client, accepts it, and wraps both sockets in
 * TestConnection. TestConnection records every packet passed to ProcessPacket and every Ping
 * dispatched to Process(Ping). Connections are driven by calling Process, so PumpUntil keeps
 * calling it on the given ends until a condition holds or five seconds pass. PacketSerializerTests
 * builds every packet type by reflection and checks that writing what was read gives the same
 * bytes.
 */
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using Shared.DbModels;
using Shared.Enums;
using Shared.FlatDatabase;
using Shared.Models;
using Shared.Network;
using Shared.Network.Common;
using Shared.Network.Interfaces;
using Shared.Network.Server;
using Shared.Services;
using Xunit;
using Connection = Shared.Network.Connection;

namespace Game.Tests.SharedNet;

public class ConnectionTests
{
    private class NetworkSettings : INetworkSettings
    {
        public string IPAddress => "127.0.0.1";
        public int Port => 0;
        /// <summary>
        /// Settable so one test can shorten it to one second.
        /// </summary>
        public TimeSpan TimeOutDuration { get; set; } = TimeSpan.FromSeconds(30);
    }

    /// <summary>Keeps what reaches ProcessPacket and handles Ping through the base dispatch.</summary>
    private class TestConnection : Connection
    {
        public readonly List<IPacket> Received = new();
        public readonly List<Ping> Pings = new();
        /// <summary>
        /// Set by the Disconnect override so tests can see that a disconnect happened.
        /// </summary>
        public bool Disconnected;

        public TestConnection(INetworkSettings settings, TcpClient client, DbContext context)
            : base(new TimeService(), new LogService(), new DiagnosticService(), settings, client, context)
        {
        }

        public override void ProcessPacket(IPacket p, bool handled)
        {
            Received.Add(p);
            // The base still runs after recording, so its dispatch reaches Process(Ping) and it
            // can log the packets that nothing handled.
            base.ProcessPacket(p, handled);
        }

        /// <summary>
        /// Reached through the base dispatch by the packet's type, as the dispatch test checks.
        /// </summary>
        public void Process(Ping p) => Pings.Add(p);

        protected override void Disconnect()
        {
            Disconnected = true;
            base.Disconnect();
        }
    }

    /// <summary>
    /// Each end gets its own context, so database objects written by one end are resolved against
    /// the other end's objects.
    /// </summary>
    private static DbContext NewContext() => new(new TimeService(), DbContextMode.LoadSave, null, null);

    /// <summary>
    /// A connected pair on 127.0.0.1; each end reads database objects from its own context. Only A
    /// takes the given settings.
    /// </summary>
    private static (TestConnection A, TestConnection B) Pair(NetworkSettings settings, DbContext contextA, DbContext contextB)
    {
        // Port 0 lets the system choose a free port. The listener is stopped after its single
        // accept.
        TcpListener listener = new(IPAddress.Loopback, 0);
        listener.Start();
        TcpClient client = new();
        client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        TcpClient accepted = listener.AcceptTcpClient();
        listener.Stop();

        // The given settings go only to the client end A; B uses the defaults, with a 30 s
        // timeout.
        return (new TestConnection(settings, client, contextA), new TestConnection(new NetworkSettings(), accepted, contextB));
    }

    private static void PumpUntil(Func<bool> condition, params Connection[] connections)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            // Fails instead of hanging; the 5 ms sleep gives socket data time to arrive between
            // passes.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), "timed out waiting for the connection");
            foreach (Connection connection in connections)
                connection.Process();
            Thread.Sleep(5);
        }
    }

    [Fact]
    public void PacketsRoundTripWithNestedModelsNullsAndDatabaseObjects()
    {
        DbContext contextA = NewContext(), contextB = NewContext();
        // Each context creates an ItemInfo and a MapInfo in the same order. The receiver must end
        // up with its own instances, localInfo and localMap, as the Assert.Same checks require.
        ItemInfo sentInfo = contextA.CreateObject<ItemInfo>();
        ItemInfo localInfo = contextB.CreateObject<ItemInfo>();
        MapInfo sentMap = contextA.CreateObject<MapInfo>();
        MapInfo localMap = contextB.CreateObject<MapInfo>();

        (TestConnection a, TestConnection b) = Pair(new NetworkSettings(), contextA, contextB);

        UserItem item = new(sentInfo) { Id = 7, Amount = 3, Grid = GridType.Inventory };
        item.Stats.Set(StatType.MaxDC, 5);
        DateTime now = new(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);

        // Together the five packets carry several hard cases. These are a list holding null, a
        // null model, a null string, a negative coordinate and a UTC DateTime. They also include a
        // dictionary, float, double, bool and TimeSpan fields, plus long.MaxValue with lists of
        // ids and points.
        a.Enqueue(new CharacterItems { Inventory = [item, null], AutoPotion = null });
        a.Enqueue(new GroupMember { CharacterId = 4, Name = null, Class = MirClass.Wizard, MapInfo = sentMap, Location = new Point(12, -3) });
        a.Enqueue(new RankingInformation { NextUpdate = now, RankingCounts = { [RankingType.Level] = 20 } });
        a.Enqueue(new SharedSettings { TimeOutDuration = TimeSpan.FromSeconds(15), SystemSpeed = 1.5F, MarketTax = 0.07, Launched = true });
        a.Enqueue(new ObjectMagic { ObjectId = long.MaxValue, Targets = [1, 2], Locations = [new Point(1, 2)], Direction = MirDirection.UpLeft });

        // The packets are checked by index, so they must arrive in the order they were queued.
        PumpUntil(() => b.Received.Count == 5, b);

        CharacterItems items = Assert.IsType<CharacterItems>(b.Received[0]);
        Assert.Null(items.AutoPotion);
        Assert.Null(items.Inventory[1]);
        UserItem got = items.Inventory[0];
        Assert.Same(localInfo, got.Info);
        Assert.Equal((7L, 3, GridType.Inventory, 5), (got.Id, got.Amount, got.Grid, got.Stats[StatType.MaxDC]));
        // Equipment was never set, yet it reads back as an empty list rather than null.
        Assert.Empty(items.Equipment);

        GroupMember member = Assert.IsType<GroupMember>(b.Received[1]);
        Assert.Same(localMap, member.MapInfo);
        Assert.Null(member.Name);
        Assert.Equal((4, MirClass.Wizard, new Point(12, -3)), (member.CharacterId, member.Class, member.Location));

        RankingInformation rankings = Assert.IsType<RankingInformation>(b.Received[2]);
        Assert.Equal(now, rankings.NextUpdate);
        Assert.Equal(20, rankings.RankingCounts[RankingType.Level]);

        SharedSettings settings = Assert.IsType<SharedSettings>(b.Received[3]);
        Assert.Equal((TimeSpan.FromSeconds(15), 1.5F, 0.07, true), (settings.TimeOutDuration, settings.SystemSpeed, settings.MarketTax, settings.Launched));

        ObjectMagic magic = Assert.IsType<ObjectMagic>(b.Received[4]);
        Assert.Equal((long.MaxValue, MirDirection.UpLeft), (magic.ObjectId, magic.Direction));
        Assert.Equal(new List<long> { 1, 2 }, magic.Targets);
        Assert.Equal(new List<Point> { new(1, 2) }, magic.Locations);
    }

    [Fact]
    public void DispatchReachesTheConnectionsProcessMethodAndLogsOnlyUnhandledPackets()
    {
        (TestConnection a, TestConnection b) = Pair(new NetworkSettings(), NewContext(), NewContext());
        DateTime time = new(2020, 1, 2);

        // Ping is dispatched to Process(Ping). VersionGood has no such method here, so the base
        // logs it as unhandled.
        a.Enqueue(new Ping { Time = time });
        a.Enqueue(new VersionGood());
        PumpUntil(() => b.Received.Count == 2, b);

        Assert.Equal(time, Assert.Single(b.Pings).Time);
        Assert.True(b.LogService.TryGetLog(out var log));
        Assert.Contains(nameof(VersionGood), log.Message);

        // A packet the scene takes (handled) is not reported.
        b.ProcessPacket(new VersionGood(), true);
        Assert.Equal(0, b.LogService.LogCount);
    }

    [Fact]
    public void SilencePastTheTimeOutDisconnectsAndTellsThePeerWhy()
    {
        (TestConnection a, TestConnection b) = Pair(new NetworkSettings { TimeOutDuration = TimeSpan.FromSeconds(1) }, NewContext(), NewContext());

        // A first Process right after connecting keeps the connection up. After 1.3 s of silence
        // against the 1 s timeout, the next Process disconnects A.
        a.Process();
        Assert.True(a.IsConnected);

        Thread.Sleep(1300);
        a.Process();

        Assert.True(a.Disconnected);
        Assert.False(a.IsConnected);
        // A tells its peer the reason: B's only packet is a Disconnect with NoActivity.
        PumpUntil(() => b.Received.Count == 1, b);
        Assert.Equal(DisconnectReason.NoActivity, Assert.IsType<Disconnect>(b.Received[0]).Reason);
    }

    [Fact]
    public void APeerThatClosesIsDisconnectedOnTheNextProcess()
    {
        (TestConnection a, TestConnection b) = Pair(new NetworkSettings(), NewContext(), NewContext());

        // The socket is closed directly, without a Disconnect packet, and B notices on a later
        // Process.
        a.Client.Close();
        PumpUntil(() => b.Disconnected, b);

        Assert.False(b.IsConnected);
        // Queueing on a disconnected connection must not throw.
        b.Enqueue(new Ping());
    }
}

public class PacketSerializerTests
{
    /// <summary>An instance with every string, list and nested model filled, two levels down.</summary>
    private static object Fill(Type type, int depth)
    {
        // Strings become "x" and arrays become empty. Value types, database objects and anything
        // deeper than 2 give null, so those properties keep their defaults.
        if (type == typeof(string)) return "x";
        if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
        if (type.IsValueType || typeof(DbObject).IsAssignableFrom(type) || depth > 2) return null;

        object value = Activator.CreateInstance(type);
        if (value is System.Collections.IList list && type.IsGenericType)
        {
            Type itemType = type.GetGenericArguments()[0];
            // A generic list gets one element: a filled item, or the type's default for value
            // types, so a list of ints holds a 0.
            list.Add(Fill(itemType, depth + 1) ?? (itemType.IsValueType ? Activator.CreateInstance(itemType) : null));
            return value;
        }
        // Dictionaries are left empty.
        if (value is System.Collections.IDictionary) return value;

        // Only public properties with a public setter and no index parameters are filled.
        foreach (var property in type.GetProperties().Where(p => p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0))
        {
            object filled = Fill(property.PropertyType, depth + 1);
            if (filled != null) property.SetValue(value, filled);
        }
        return value;
    }

    [Fact]
    public void EveryPacketTypeReadsBackWhatWasWritten()
    {
        DbContext context = new(new TimeService(), DbContextMode.LoadSave, null, null);
        Type[] packets = typeof(IPacket).Assembly.GetTypes().Where(t => typeof(IPacket).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract).ToArray();
        // The type scan must find more than 200 packet types, so an empty scan cannot pass with no
        // loop passes.
        Assert.True(packets.Length > 200);

        foreach (Type type in packets)
        {
            byte[] frame = PacketSerializer.Serialize((IPacket)Fill(type, 0));
            // Deserialize is given the frame without its first four bytes. Serializing the packet
            // that was read must reproduce the whole frame byte for byte.
            IPacket read = PacketSerializer.Deserialize(frame.Skip(4).ToArray(), context);

            Assert.IsType(type, read);
            Assert.Equal(frame, PacketSerializer.Serialize(read));
        }
    }
}
