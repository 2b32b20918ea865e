// Stand-in game server: the world in memory (accounts, characters, map objects), the listener on
// 127.0.0.1 and the loop that runs connections, the monster and the pings.
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.FlatDatabase;
using Shared.Formats;
using Shared.Models;
using Shared.Network.Interfaces;
using Shared.Network.Server;
using Shared.Services;

namespace GameServer;

public class GameWorld
{
    public const int MaxCharacters = 4;
    public static readonly TimeSpan PingInterval = TimeSpan.FromSeconds(5);

    public TimeService Time { get; }
    public LogService Log { get; } = new();
    public DiagnosticService Diagnostics { get; } = new();
    public ServerSettings Settings { get; }
    public DbContext Context { get; }
    public Dictionary<MapInfo, MapFormat> Maps { get; }

    public Dictionary<string, Account> Accounts { get; } = new(StringComparer.OrdinalIgnoreCase);
    public List<WorldObject> Objects { get; } = new();
    public List<PlayerConnection> Connections { get; } = new();
    public Random Random { get; } = new();

    /// <summary>Where new characters and town revivals start: inside the town's safe zone.</summary>
    public MapInfo StartMap { get; }
    public Point StartLocation { get; }

    private long _nextObjectId;
    private int _nextCharacterId, _nextItemId, _nextConnectionId;
    private TcpListener _listener;
    private Thread _thread;
    private volatile bool _stopping;
    private LightSetting _light;

    /// <summary>Builds the world and writes the client's data files into folder (Data/, Maps/).</summary>
    public static GameWorld Create(string folder, int port)
    {
        TimeService time = new();
        var (context, maps) = WorldBuilder.Build(folder, time);
        Console.WriteLine($"Wrote {Path.Combine(folder, "Data")} and {maps.Count} maps in {Path.Combine(folder, "Maps")}");

        return new GameWorld(new ServerSettings { Port = port, DatabasePath = Path.Combine(folder, "Data") }, time, context, maps);
    }

    public GameWorld(ServerSettings settings, TimeService time, DbContext context, Dictionary<MapInfo, MapFormat> maps)
    {
        Settings = settings;
        Time = time;
        Context = context;
        Maps = maps;

        SafeZoneInfo safeZone = Context.GetItems<SafeZoneInfo>().First();
        StartMap = safeZone.Map;
        StartLocation = new Point(safeZone.X + 1, safeZone.Y + 1);

        foreach (NPCRespawnInfo respawn in Context.GetItems<NPCRespawnInfo>())
            Objects.Add(new NPCObject { ObjectId = NextObjectId(), Respawn = respawn, Map = respawn.Map, Location = new Point(respawn.X, respawn.Y) });

        // The monster stands a few steps from the start, outside the safe zone, and one more in the forest.
        MonsterInfo monster = Context.GetItems<MonsterInfo>().First();
        SpawnMonster(monster, StartMap, new Point(StartLocation.X + 5, StartLocation.Y + 3));
        SpawnMonster(monster, Context.GetItems<MapInfo>().Last(), new Point(10, 20));

        // An item on the ground beside the start.
        ItemInfo potion = Context.GetItems<ItemInfo>().First(x => x.Effect == ItemEffect.HealthPotion);
        DropItem(new UserItem(potion) { Id = NextItemId(), Amount = 3 }, StartMap, new Point(StartLocation.X + 1, StartLocation.Y + 1));
    }

    public long NextObjectId() => ++_nextObjectId;
    public int NextCharacterId() => ++_nextCharacterId;
    public int NextItemId() => ++_nextItemId;

    private void SpawnMonster(MonsterInfo info, MapInfo map, Point location)
    {
        MonsterObject monster = new() { ObjectId = NextObjectId(), Info = info, Map = map, Location = location, Home = location };
        monster.Health = monster.MaxHealth;
        Objects.Add(monster);
    }

    public void DropItem(UserItem item, MapInfo map, Point location)
    {
        ItemObject ob = new() { ObjectId = NextObjectId(), Item = item, Map = map, Location = location };
        Objects.Add(ob);
        Broadcast(map, ob.GetInfoPacket());
    }

    #region Queries

    public IEnumerable<CharacterRecord> AllCharacters => Accounts.Values.SelectMany(x => x.Characters);

    public IEnumerable<PlayerObject> PlayersOn(MapInfo map) => Objects.OfType<PlayerObject>().Where(x => x.Map == map).ToList();

    public WorldObject FindObject(long id) => Objects.FirstOrDefault(x => x.ObjectId == id);

    /// <summary>Inside the map, not a wall and not taken by anything that blocks.</summary>
    public bool IsFree(MapInfo map, Point location)
    {
        MapFormat format = Maps[map];
        if (location.X < 0 || location.Y < 0 || location.X >= format.Width || location.Y >= format.Height) return false;
        if (format.Walls[location.X + location.Y * format.Width]) return false;

        return !Objects.Any(x => x.Map == map && x.Location == location && x.Blocking);
    }

    /// <summary>The free cells next to a location, clockwise from the one above it.</summary>
    public IEnumerable<Point> FreeCellsAround(MapInfo map, Point location) =>
        Enum.GetValues(typeof(MirDirection)).Cast<MirDirection>().Select(x => location.Move(x, 1)).Where(x => IsFree(map, x));

    public bool InSafeZone(MapInfo map, Point location) =>
        Context.GetItems<SafeZoneInfo>().Any(x => x.Map == map && location.InRange(new Point(x.X, x.Y), x.Size));

    /// <summary>Daylight from 6:00 to 18:00 server time, dim light otherwise (maps with their own light keep it).</summary>
    public LightSetting Light => Time.CurrentTime.Hour is >= 6 and < 18 ? LightSetting.Light : LightSetting.Normal;

    public MovementInfo FindMovement(MapInfo map, Point location) =>
        Context.GetItems<MovementInfo>().FirstOrDefault(x => x.SourceArea?.Map == map && x.SourceArea.Points.Contains(location));

    #endregion

    /// <summary>Sends the packet to every player on the map, but the one excepted.</summary>
    public void Broadcast(MapInfo map, IPacket packet, PlayerObject except = null)
    {
        foreach (PlayerObject player in PlayersOn(map))
            if (player != except)
                player.Connection.Send(packet);
    }

    /// <summary>Puts a player on its map: it sees what is there, and the others see it.</summary>
    public void Enter(PlayerObject player)
    {
        Broadcast(player.Map, player.GetInfoPacket(), player);
        Objects.Add(player);

        foreach (WorldObject ob in Objects.Where(x => x.Map == player.Map && x != player).ToList())
            player.Connection.Send(ob.GetInfoPacket());
    }

    /// <summary>Takes a player off its map, keeping where it stood on its character.</summary>
    public void Leave(PlayerObject player)
    {
        if (!Objects.Remove(player)) return;

        player.Character.Map = player.Map;
        player.Character.Location = player.Location;
        player.Character.Direction = player.Direction;
        player.Character.Health = player.Health;
        player.Character.Mana = player.Mana;
        player.Character.LastAccess = Time.CurrentTime;

        Broadcast(player.Map, new ObjectRemove { ObjectId = player.ObjectId });

        foreach (MonsterObject monster in Objects.OfType<MonsterObject>().Where(x => x.Target == player))
            monster.Target = null;
    }

    /// <summary>Hurts the monster; at no health it dies, pays the killer experience and drops its loot.</summary>
    public void Damage(MonsterObject monster, int damage, PlayerObject attacker)
    {
        if (monster.Dead) return;

        damage = Math.Min(damage, monster.Health);
        monster.Health -= damage;
        monster.Target = attacker;

        Broadcast(monster.Map, new ObjectStruck { ObjectId = monster.ObjectId, Location = monster.Location, Direction = monster.Direction, AttackerId = attacker.ObjectId });
        Broadcast(monster.Map, new HealthChanged { ObjectId = monster.ObjectId, Change = -damage });
        attacker.Connection.Fought(monster, damage, 0);

        if (!monster.Dead) return;

        monster.Target = null;
        monster.CorpseTime = Time.CurrentTime.AddSeconds(10);
        Broadcast(monster.Map, new ObjectDied { ObjectId = monster.ObjectId, Location = monster.Location, Direction = monster.Direction });

        long experience = monster.Info.Level * 10L, tax = attacker.Connection.GuildTax(experience, false);
        attacker.Connection.GiveExperience(experience - tax, tax);
        attacker.Connection.MonsterKilled(monster);

        // Every drop falls, each one in two times, beside the monster (off its home, where it comes back); gold comes as a
        // handful by the monster's level.
        Point spot = FreeCellsAround(monster.Map, monster.Location).Where(x => x != monster.Home).DefaultIfEmpty(monster.Location).First();
        foreach (DropInfo drop in monster.Info.Drops)
        {
            if (Random.Next(2) == 0) continue;
            int amount = drop.Item.Effect == ItemEffect.Gold ? monster.Info.Level * 10 + Random.Next(monster.Info.Level * 10) : 1;
            DropItem(new UserItem(drop.Item) { Id = NextItemId(), Amount = amount }, monster.Map, spot);
        }
    }

    /// <summary>Hurts the player; at no health it dies where it stands.</summary>
    public void Damage(PlayerObject player, int damage, WorldObject attacker)
    {
        if (player.Dead) return;

        damage = Math.Min(damage, player.Health);
        player.Health -= damage;

        Broadcast(player.Map, new ObjectStruck { ObjectId = player.ObjectId, Location = player.Location, Direction = player.Direction, AttackerId = attacker.ObjectId });
        Broadcast(player.Map, new HealthChanged { ObjectId = player.ObjectId, Change = -damage });
        player.Connection.Wear(EquipmentSlot.Armour);
        if (attacker is MonsterObject monster) player.Connection.Fought(monster, 0, damage);

        if (player.Dead)
            Broadcast(player.Map, new ObjectDied { ObjectId = player.ObjectId, Location = player.Location, Direction = player.Direction });
    }

    /// <summary>Listens on 127.0.0.1 and runs the world on its own thread until Stop.</summary>
    public void Start()
    {
        _listener = new TcpListener(IPAddress.Loopback, Settings.Port);
        _listener.Start();
        Console.WriteLine($"Listening on 127.0.0.1:{Settings.Port}");

        _thread = new Thread(Loop) { Name = "Game server" };
        _thread.Start();
    }

    /// <summary>Closes every link and the listener, and waits for the world's thread to end.</summary>
    public void Stop()
    {
        _stopping = true;
        _thread?.Join();
        _listener?.Stop();
    }

    private void Loop()
    {
        while (!_stopping)
        {
            while (_listener.Pending())
            {
                PlayerConnection connection = new(this, _listener.AcceptTcpClient(), ++_nextConnectionId);
                Connections.Add(connection);
                connection.Begin();
            }

            Process();
            Thread.Sleep(10);
        }

        foreach (PlayerConnection connection in Connections.ToList())
            connection.SendDisconnect(new Shared.Network.Common.Disconnect { Reason = DisconnectReason.ServerShuttingDown });
        Connections.Clear();
    }

    public void Process()
    {
        foreach (PlayerConnection connection in Connections.ToList())
        {
            try
            {
                connection.Process();
                connection.ProcessPing();
            }
            catch (Exception ex)
            {
                // A request that fails is reported and skipped; the link stays up.
                Console.WriteLine($"[{connection.Number}] error: {ex}");
            }

            if (!connection.IsConnected) Connections.Remove(connection);
        }

        foreach (MonsterObject monster in Objects.OfType<MonsterObject>().ToList())
            ProcessMonster(monster);

        if (_light == Light) return;
        _light = Light;
        foreach (PlayerObject player in Objects.OfType<PlayerObject>().ToList())
            player.Connection.Send(new LightChanged { Light = _light });
    }

    /// <summary>
    /// A dead monster's corpse goes after a while and it comes back at home; a live one with a
    /// target steps towards it and hits it once beside it, until the target leaves, dies or
    /// reaches a safe zone.
    /// </summary>
    private void ProcessMonster(MonsterObject monster)
    {
        DateTime now = Time.CurrentTime;

        if (monster.Dead)
        {
            if (now < monster.CorpseTime) return;

            Broadcast(monster.Map, new ObjectRemove { ObjectId = monster.ObjectId });
            monster.Health = monster.MaxHealth;
            if (IsFree(monster.Map, monster.Home)) monster.Location = monster.Home;
            Broadcast(monster.Map, monster.GetInfoPacket());
            return;
        }

        PlayerObject target = monster.Target;
        if (target == null) return;

        if (target.Dead || target.Map != monster.Map || !Objects.Contains(target) || InSafeZone(target.Map, target.Location) ||
            !monster.Location.InRange(target.Location, monster.Info.ViewRange))
        {
            monster.Target = null;
            return;
        }

        if (now < monster.NextActionTime) return;

        monster.Direction = monster.Location.DirectionFromPoint(target.Location);

        if (monster.Location.Distance(target.Location) <= 1)
        {
            monster.NextActionTime = now.AddSeconds(2);
            Broadcast(monster.Map, new ObjectAttack { ObjectId = monster.ObjectId, Location = monster.Location, Direction = monster.Direction, Action = MirAction.Attack, TargetId = target.ObjectId });

            int defence = target.Character.GetStats()[StatType.MaxAC];
            Damage(target, Math.Max(1, 1 + Random.Next(monster.Info.Level + 2) - defence), monster);
            return;
        }

        monster.NextActionTime = now.AddMilliseconds(Math.Max(500, monster.Info.MoveSpeed));
        Point next = monster.Location.Move(monster.Direction, 1);
        if (!IsFree(monster.Map, next)) return;

        monster.Location = next;
        Broadcast(monster.Map, new ObjectMove { ObjectId = monster.ObjectId, Location = next, Direction = monster.Direction, Distance = 1 });
    }
}
