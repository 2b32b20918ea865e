// Stand-in game server: one client's link. Each Process(X) answers a request the client sends,
// from the request and the world's state; every packet in and out is printed as one line.
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Net.Sockets;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network;
using Shared.Network.Common;
using Shared.Network.Game;
using Shared.Network.Interfaces;
using Shared.Network.Server;

namespace GameServer;

public partial class PlayerConnection : Connection
{
    private readonly GameWorld _world;
    private readonly Stopwatch _pingTimer = new();
    private DateTime _nextPingTime;
    private bool _closed;

    public int Number { get; }
    public string DeviceId { get; private set; }
    public string Language { get; private set; }
    public Account Account { get; private set; }
    public PlayerObject Player { get; private set; }

    public PlayerConnection(GameWorld world, TcpClient client, int number)
        : base(world.Time, world.Log, world.Diagnostics, world.Settings, client, world.Context)
    {
        _world = world;
        Number = number;
    }

    /// <summary>Greets the client; it answers with its device id.</summary>
    public void Begin()
    {
        Console.WriteLine($"[{Number}] connected from {Client.Client.RemoteEndPoint}");
        Send(new Connected());
    }

    public void Send(IPacket packet)
    {
        Console.WriteLine($"[{Number}] OUT {Describe(packet)}");
        Enqueue(packet);
    }

    public override void ProcessPacket(IPacket p, bool handled)
    {
        Console.WriteLine($"[{Number}] IN  {Describe(p)}");
        base.ProcessPacket(p, handled);
    }

    protected override void Disconnect()
    {
        if (_closed) return;
        _closed = true;

        base.Disconnect();
        Console.WriteLine($"[{Number}] disconnected");

        EndTrade();
        if (Player != null)
        {
            LeaveGame();
            _world.Leave(Player);
        }
        Player = null;
        if (Account?.Connection == this) Account.Connection = null;
        Account = null;
    }

    /// <summary>Sends the server's clock every few seconds; the echo gives the round trip.</summary>
    public void ProcessPing()
    {
        if (!IsConnected || _world.Time.CurrentTime < _nextPingTime) return;

        _nextPingTime = _world.Time.CurrentTime + GameWorld.PingInterval;
        _pingTimer.Restart();
        Send(new Ping { Time = _world.Time.CurrentTime });
    }

    #region Handshake

    public void Process(Connected p)
    {
        DeviceId = p.DeviceId;
        Send(new VersionGood());
        Send(new SharedSettings
        {
            ServerTime = _world.Time.CurrentTime,
            TimeOutDuration = Settings.TimeOutDuration,
            SystemSpeed = _world.Time.GameRate,
            ViewRange = 18,
            GroupMemberLimit = GroupMemberLimit,
            MarketTax = MarketTax,
            MarketDuration = MarketDuration,
            GuildCreationCost = GuildCreationCost,
            GuildCreationLevel = GuildCreationLevel,
            GuildMemberLimit = GuildMemberLimit,
            GuildNoticeLength = GuildNoticeLength,
            GuildWarGoldCost = GuildWarGoldCost,
            GuildWarExperienceCost = GuildWarExperienceCost,
            ProtectionExperienceRate = 1,
            ProtectionDropRate = 1,
            Launched = true,
        });
    }

    public void Process(LanguageSelected p) => Language = p.LanguageName;

    public void Process(Ping p) => Send(new PingResponse { Ping = (int)_pingTimer.ElapsedMilliseconds });

    #endregion

    #region Login

    /// <summary>An unknown address makes its account with this password (the stand-in has no sign-up).</summary>
    public void Process(Login p)
    {
        if (Account != null || string.IsNullOrWhiteSpace(p.EMailAddress)) return;

        if (!_world.Accounts.TryGetValue(p.EMailAddress, out Account account))
        {
            account = new Account { EMailAddress = p.EMailAddress, Password = p.Password };
            _world.Accounts[account.EMailAddress] = account;
            Console.WriteLine($"[{Number}] account made for {account.EMailAddress}");
        }

        if (account.Password != p.Password)
        {
            Send(new LoginResponse { Result = LoginResult.WrongPassword });
            return;
        }

        if (account.Connection != null && account.Connection.IsConnected)
        {
            Send(new LoginResponse { Result = LoginResult.AlreadyLoggedIn });
            return;
        }

        Account = account;
        account.Connection = this;
        SendCharacterList();
        Send(new LoginResponse { Result = LoginResult.Success });
    }

    /// <summary>The key is printed here, as if mailed; it lasts ten minutes.</summary>
    public void Process(RequestPasswordReset p)
    {
        if (string.IsNullOrWhiteSpace(p.EMailAddress) || !_world.Accounts.TryGetValue(p.EMailAddress, out Account account))
        {
            Send(new RequestPasswordResetResponse { Result = PasswordResetResult.AccountNotExists });
            return;
        }

        account.ResetKey = Functions.RandomString(10);
        account.ResetKeyExpiry = _world.Time.CurrentTime.AddMinutes(10);
        Console.WriteLine($"[{Number}] MAIL to {account.EMailAddress}: your password reset key is {account.ResetKey}");
        Send(new RequestPasswordResetResponse { Result = PasswordResetResult.Success });
    }

    public void Process(ResetPassword p)
    {
        Account account = string.IsNullOrEmpty(p.ResetKey) ? null
            : _world.Accounts.Values.FirstOrDefault(x => x.ResetKey == p.ResetKey && x.ResetKeyExpiry > _world.Time.CurrentTime);

        if (account == null || string.IsNullOrEmpty(p.NewPassword))
        {
            Send(new ResetPasswordResponse { Result = PasswordResetResult.KeyNotValid });
            return;
        }

        account.Password = p.NewPassword;
        account.ResetKey = null;
        Send(new ResetPasswordResponse { Result = PasswordResetResult.Success });
    }

    #endregion

    #region Select

    private void SendCharacterList() => Send(new CharacterList
    {
        Characters = Account.Characters.Select(x => x.ToSelectInfo(Player?.Character == x)).ToList(),
        MaxCharacters = GameWorld.MaxCharacters,
    });

    /// <summary>The name is checked as the client checks it (Globals.CharacterRegex), then for duplicates.</summary>
    public void Process(CreateCharacter p)
    {
        if (Account == null || Player != null) return;

        string name = p.Name ?? string.Empty;
        CreateCharacterResult result;

        if (!Globals.CharacterRegex.IsMatch(name))
            result = name.Any(x => !char.IsLetterOrDigit(x) || x > 'z') ? CreateCharacterResult.InvalidInput
                : name.Length < 3 ? CreateCharacterResult.TooShort
                : CreateCharacterResult.TooLong;
        else if (!Enum.IsDefined(typeof(MirClass), p.Class) || p.Class == MirClass.None ||
                 !Enum.IsDefined(typeof(MirGender), p.Gender) || p.Gender == MirGender.None)
            result = CreateCharacterResult.InvalidCharacter;
        else if (_world.AllCharacters.Any(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)))
            result = CreateCharacterResult.AlreadyExists;
        else if (Account.Characters.Count >= GameWorld.MaxCharacters)
            result = CreateCharacterResult.MaxCharacters;
        else
            result = CreateCharacterResult.Success;

        Send(new CreateCharacterResponse { Result = result });
        if (result != CreateCharacterResult.Success) return;

        CharacterRecord character = new()
        {
            Id = _world.NextCharacterId(), Account = Account, Name = name, Class = p.Class, Gender = p.Gender,
            Map = _world.StartMap, Location = _world.StartLocation, LastAccess = _world.Time.CurrentTime, Gold = 100,
        };

        ItemInfo potion = _world.Context.GetItems<ItemInfo>().First(x => x.Effect == ItemEffect.HealthPotion);
        character.Items.Add(new UserItem(potion) { Id = _world.NextItemId(), Amount = 5, Grid = GridType.Inventory, Slot = 0 });

        // The basic attack and the class's own spell, which goes on F1.
        foreach (MagicInfo magic in _world.Context.GetItems<MagicInfo>().Where(x => Functions.IsCorrectClass(p.Class, x.RequiredClass)))
            character.Magics.Add(new UserMagic { Info = magic, Level = 1, Key = magic.RequiredClass == RequiredMirClass.All ? -1 : 0 });

        Account.Characters.Add(character);
        SendCharacterList();
    }

    public void Process(DeleteCharacter p)
    {
        if (Account == null || Player != null) return;

        CharacterRecord character = Account.Characters.FirstOrDefault(x => x.Id == p.Id);
        if (character == null)
        {
            Send(new DeleteCharacterResponse { Result = DeleteCharacterResult.DoesNotExist });
            return;
        }

        Account.Characters.Remove(character);
        Send(new DeleteCharacterResponse { Result = DeleteCharacterResult.Success });
        SendCharacterList();
    }

    /// <summary>Puts the character on its map: its start information, items and spells, then what is there.</summary>
    public void Process(StartGame p)
    {
        if (Account == null || Player != null) return;

        CharacterRecord character = Account.Characters.FirstOrDefault(x => x.Id == p.Id);
        if (character == null)
        {
            Send(new StartGameResponse { Result = StartGameResult.NoCharacter });
            return;
        }

        Send(new StartGameResponse { Result = StartGameResult.Success, Time = _world.Time.CurrentTime });

        Stats stats = character.GetStats();
        if (character.Health <= 0) character.Health = stats[StatType.HP];
        if (character.Mana < 0) character.Mana = stats[StatType.MP];

        // A cell taken meanwhile puts the character on the nearest free one.
        Point location = character.Location;
        for (int range = 1; !_world.IsFree(character.Map, location) && range < 10; range++)
            location = Enumerable.Range(-range, range * 2 + 1).SelectMany(x => Enumerable.Range(-range, range * 2 + 1).Select(y => new Point(character.Location.X + x, character.Location.Y + y)))
                .FirstOrDefault(x => _world.IsFree(character.Map, x));

        Player = new PlayerObject
        {
            ObjectId = _world.NextObjectId(), Character = character, Connection = this, Map = character.Map, Location = location,
            Direction = character.Direction, Health = character.Health, Mana = character.Mana,
        };
        character.LastAccess = _world.Time.CurrentTime;

        Send(new StartInformation
        {
            ObjectId = Player.ObjectId, CharacterId = character.Id, Name = character.Name, Level = character.Level, Class = character.Class,
            Gender = character.Gender, MapInfo = Player.Map, Location = Player.Location, Direction = Player.Direction, Health = Player.Health,
            BindPoint = _world.Context.GetItems<SafeZoneInfo>().First(x => x.Map == _world.StartMap),
            Mana = Player.Mana, Stats = stats, Experience = character.Experience, Gold = character.Gold, Dead = Player.Dead,
            AttackMode = character.AttackMode, PetMode = character.PetMode,
        });
        Send(new CharacterItems
        {
            Inventory = character.Items.Where(x => x.Grid == GridType.Inventory).ToList(),
            Equipment = character.Items.Where(x => x.Grid == GridType.Equipment).ToList(),
        });
        Send(new MagicList { Magics = character.Magics.ToList() });
        SendHero();
        Send(new LightChanged { Light = _world.Light });

        _world.Enter(Player);
        EnterGame();
        SendTradeJobs();
    }

    /// <summary>From the game back to the character list; from the list back to the login.</summary>
    public void Process(Logout p)
    {
        if (Player != null)
        {
            EndTrade();
            LeaveGame();
            _world.Leave(Player);
            Player = null;
            Send(new GameLogout());
            SendCharacterList();
            return;
        }

        if (Account == null) return;

        Account.Connection = null;
        Account = null;
        Send(new SelectLogout());
    }

    #endregion

    #region In game

    /// <summary>Every move or action is answered with where the user really is.</summary>
    private void SendLocation() => Send(new UserLocation { Location = Player.Location, Direction = Player.Direction });

    public void Process(Turn p)
    {
        if (Player == null) return;

        if (!Player.Dead && Enum.IsDefined(typeof(MirDirection), p.Direction))
        {
            Player.Direction = p.Direction;
            _world.Broadcast(Player.Map, new ObjectTurn { ObjectId = Player.ObjectId, Location = Player.Location, Direction = Player.Direction }, Player);
        }

        SendLocation();
    }

    public void Process(Walk p) => Move(p.Direction, 1);

    public void Process(Run p) => Move(p.Direction, 2);

    /// <summary>Steps while every cell on the way is free; a movement cell carries the user to the other map.</summary>
    private void Move(MirDirection direction, int distance)
    {
        if (Player == null) return;

        if (Player.Dead || !Enum.IsDefined(typeof(MirDirection), direction) ||
            Enumerable.Range(1, distance).Any(step => !_world.IsFree(Player.Map, Player.Location.Move(direction, step))))
        {
            SendLocation();
            return;
        }

        Player.Direction = direction;
        Player.Location = Player.Location.Move(direction, distance);
        SendLocation();
        _world.Broadcast(Player.Map, new ObjectMove { ObjectId = Player.ObjectId, Location = Player.Location, Direction = direction, Distance = distance }, Player);

        MovementInfo movement = _world.FindMovement(Player.Map, Player.Location);
        Point destination = movement?.DestinationArea?.Points.FirstOrDefault(x => _world.IsFree(movement.DestinationArea.Map, x)) ?? Point.Empty;

        if (!destination.IsEmpty)
        {
            _world.Leave(Player);
            Player.Map = movement.DestinationArea.Map;
            Player.Location = destination;
            Send(new MapChanged { MapInfo = Player.Map, Location = Player.Location, Direction = Player.Direction });
            _world.Enter(Player);
        }

        Moved();
    }

    /// <summary>Hits the monster on the cell in front, outside safe zones.</summary>
    public void Process(Attack p)
    {
        if (Player == null) return;

        if (Player.Dead || !Enum.IsDefined(typeof(MirDirection), p.Direction))
        {
            SendLocation();
            return;
        }

        Player.Direction = p.Direction;
        SendLocation();

        Point front = Player.Location.Move(p.Direction, 1);
        MonsterObject target = _world.Objects.OfType<MonsterObject>().FirstOrDefault(x => x.Map == Player.Map && x.Location == front && !x.Dead);

        _world.Broadcast(Player.Map, new ObjectAttack
        {
            ObjectId = Player.ObjectId, Location = Player.Location, Direction = Player.Direction, Action = p.Action, AttackMagic = p.AttackMagic,
            TargetId = target?.ObjectId ?? 0,
        }, Player);

        if (target == null || _world.InSafeZone(Player.Map, Player.Location)) return;

        Stats stats = Player.Character.GetStats();
        int damage = stats[StatType.MinDC] + _world.Random.Next(stats[StatType.MaxDC] - stats[StatType.MinDC] + 1);

        // A known attack spell (such as Slaying) adds its power.
        UserMagic magic = Player.Character.Magics.FirstOrDefault(x => x.Info.Type == p.AttackMagic && p.AttackMagic != MagicType.None);
        if (magic != null)
            damage += magic.Info.GetMinPower(magic.Level) + _world.Random.Next(magic.Info.GetMaxPower(magic.Level) - magic.Info.GetMinPower(magic.Level) + 1);

        Wear(EquipmentSlot.Weapon);
        _world.Damage(target, damage, Player);
    }

    /// <summary>A hit wears the item worn in the slot by a point of its durability panel (a hundredth of its kind's durability), down to 0.</summary>
    public void Wear(EquipmentSlot slot)
    {
        UserItem item = Player.Character.Items.FirstOrDefault(x => x.Grid == GridType.Equipment && x.Slot == (int)slot);
        if (item == null || item.Durability <= 0) return;

        item.Durability = Math.Max(0, item.Durability - item.Info.Durability / 100);
        Send(new ItemDurabilityChanged { Grid = item.Grid, Id = item.Id, Durability = item.Durability });
    }

    /// <summary>
    /// Casts a spell the character knows if it has the mana: a healing spell heals its player target
    /// (or the caster), any other hurts the monster aimed at or standing on the cast location.
    /// </summary>
    public void Process(Magic p)
    {
        if (Player == null) return;

        UserMagic magic = Player.Character.Magics.FirstOrDefault(x => x.Info.Type == p.Type);
        if (Player.Dead || magic == null || Player.Mana < magic.Cost || !Enum.IsDefined(typeof(MirDirection), p.Direction))
        {
            SendLocation();
            return;
        }

        Player.Direction = p.Direction;
        Player.Mana -= magic.Cost;
        SendLocation();
        if (magic.Cost > 0) Send(new ManaChanged { Change = -magic.Cost });

        WorldObject target = _world.FindObject(p.Target) ?? _world.Objects.FirstOrDefault(x => x.Map == Player.Map && x.Location == p.Location && x.Blocking);
        if (target != null && (target.Map != Player.Map || !target.Location.InRange(Player.Location, 10))) target = null;

        ObjectMagic cast = new() { ObjectId = Player.ObjectId, Location = Player.Location, Direction = Player.Direction, Type = p.Type, Locations = [p.Location] };
        if (target != null) cast.Targets.Add(target.ObjectId);
        _world.Broadcast(Player.Map, cast, Player);

        int power = magic.Info.GetMinPower(magic.Level) + _world.Random.Next(magic.Info.GetMaxPower(magic.Level) - magic.Info.GetMinPower(magic.Level) + 1);

        if (p.Type == MagicType.Heal)
        {
            PlayerObject patient = target as PlayerObject ?? Player;
            if (patient.Dead) return;

            int heal = Math.Min(power, patient.Character.GetStats()[StatType.HP] - patient.Health);
            if (heal <= 0) return;

            patient.Health += heal;
            _world.Broadcast(patient.Map, new HealthChanged { ObjectId = patient.ObjectId, Change = heal });
            return;
        }

        if (target is MonsterObject monster && !_world.InSafeZone(Player.Map, Player.Location))
            _world.Damage(monster, power, Player);
    }

    /// <summary>
    /// Picks up the item with that id (any, with id 0) from the user's own cell: gold goes to the
    /// purse, the rest to the bag.
    /// </summary>
    public void Process(PickUp p)
    {
        if (Player == null) return;

        ItemObject ob = _world.Objects.OfType<ItemObject>()
            .FirstOrDefault(x => (p.Id == 0 || x.ObjectId == p.Id) && x.Map == Player.Map && x.Location == Player.Location);
        if (ob == null || Player.Dead)
        {
            Send(new PickUpFailed { Id = p.Id });
            return;
        }

        _world.Objects.Remove(ob);
        _world.Broadcast(Player.Map, new ObjectRemove { ObjectId = ob.ObjectId });

        if (ob.Item.Info.Effect == ItemEffect.Gold)
        {
            long tax = GuildTax(ob.Item.Amount, true);
            ChangeGold(ob.Item.Amount - tax, tax);
            return;
        }

        GiveItem(ob.Item, true);
    }

    /// <summary>
    /// A chat line as the client writes it: "/Name text" whispers, "!text" shouts and "!@text" goes to
    /// everyone online, "!#text" to the map, "!!" and "!~" to the user's group and guild,
    /// "@" starts a command (none here); anything else is said to the sender and everyone on its map.
    /// </summary>
    public void Process(Chat p)
    {
        if (Player == null || string.IsNullOrWhiteSpace(p.Message)) return;

        string name = Player.Character.Name, text = p.Message;
        IEnumerable<PlayerObject> everyone = _world.Objects.OfType<PlayerObject>().ToList();

        if (text.StartsWith("/"))
        {
            int space = text.IndexOf(' ');
            string target = space < 0 ? text.Substring(1) : text.Substring(1, space - 1);
            string message = space < 0 ? string.Empty : text.Substring(space + 1);
            PlayerObject receiver = everyone.FirstOrDefault(x => string.Equals(x.Character.Name, target, StringComparison.OrdinalIgnoreCase));

            if (receiver == null)
            {
                SystemMessage($"{target} is not online.");
                return;
            }

            // The client puts the sender before the text ("Name: " in, "Name=> " out).
            receiver.Connection.Send(new Chat { Message = message, Sender = name, Type = MessageType.WhisperIn, Id = Player.ObjectId });
            Send(new Chat { Message = message, Sender = receiver.Character.Name, Type = MessageType.WhisperOut, Id = Player.ObjectId });
            return;
        }

        if (text.StartsWith("!!"))
        {
            if (!GroupChat(text.Substring(2))) SystemMessage("You are not in a group.");
            return;
        }

        if (text.StartsWith("!~"))
        {
            if (!GuildChat(text.Substring(2))) SystemMessage("You are not in a guild.");
            return;
        }

        if (text.StartsWith("@"))
        {
            SystemMessage($"Unknown command: {text.Substring(1).Split(' ')[0]}");
            return;
        }

        (MessageType type, IEnumerable<PlayerObject> listeners, string said) = text switch
        {
            _ when text.StartsWith("!@") => (MessageType.Global, everyone, text.Substring(2)),
            _ when text.StartsWith("!#") => (MessageType.Map, _world.PlayersOn(Player.Map), text.Substring(2)),
            _ when text.StartsWith("!") => (MessageType.Shout, _world.PlayersOn(Player.Map), text.Substring(1)),
            _ => (MessageType.Normal, _world.PlayersOn(Player.Map), text),
        };

        Chat chat = new() { Message = said, Sender = name, Type = type, Id = Player.ObjectId };
        foreach (PlayerObject listener in listeners)
            listener.Connection.Send(chat);
    }

    private void SystemMessage(string text) => Send(new Chat { Message = text, Type = MessageType.System });

    public void Process(ChangeAttackMode p)
    {
        if (Player == null || !Enum.IsDefined(typeof(AttackMode), p.Mode)) return;

        Player.Character.AttackMode = p.Mode;
        Send(new AttackModeChanged { Mode = p.Mode });
    }

    public void Process(ChangePetMode p)
    {
        if (Player == null || !Enum.IsDefined(typeof(PetMode), p.Mode)) return;

        Player.Character.PetMode = p.Mode;
        Send(new PetModeChanged { Mode = p.Mode });
    }

    /// <summary>Puts a known spell on a bar key, taking the key from any spell that had it.</summary>
    public void Process(MagicKeyBind p)
    {
        UserMagic magic = Player?.Character.Magics.FirstOrDefault(x => x.Info.Type == p.MagicType);
        if (magic == null) return;

        foreach (UserMagic other in Player.Character.Magics.Where(x => x.Key == p.Key))
            other.Key = -1;
        magic.Key = p.Key;
    }

    /// <summary>A dead user comes back to life at the town's start (beside it where the start is taken).</summary>
    public void Process(TownRevive p)
    {
        if (Player == null || !Player.Dead) return;

        _world.Leave(Player);
        int health = Player.Character.GetStats()[StatType.HP];
        Player.Health = health;
        Player.Map = _world.StartMap;
        Player.Location = new[] { _world.StartLocation }.Where(x => _world.IsFree(Player.Map, x))
            .Concat(_world.FreeCellsAround(Player.Map, _world.StartLocation)).DefaultIfEmpty(_world.StartLocation).First();
        Send(new MapChanged { MapInfo = Player.Map, Location = Player.Location, Direction = Player.Direction });
        Send(new ObjectRevive { ObjectId = Player.ObjectId, Location = Player.Location });
        Send(new HealthChanged { ObjectId = Player.ObjectId, Change = health });
        _world.Enter(Player);
        Moved();
    }

    #endregion

    /// <summary>The packet's name and values on one line; passwords hidden.</summary>
    private static string Describe(IPacket packet)
    {
        IEnumerable<string> values = packet.GetType().GetProperties()
            .OrderBy(x => x.Name, StringComparer.Ordinal)
            .Select(x => $"{x.Name}={(x.Name.Contains("Password") ? "***" : Format(x.GetValue(packet)))}");

        string line = $"{packet.GetType().Name} {string.Join(" ", values)}";
        return line.Length > 240 ? line.Substring(0, 240) + "..." : line;
    }

    private static string Format(object value) => value switch
    {
        null => "null",
        string text => $"\"{text.Replace("\n", "\\n")}\"",
        DbObject row => $"#{row.Index}({row})",
        UserItem item => $"{item.Info?.ItemName}x{item.Amount}",
        SelectCharacterInfo character => character.Name,
        ClientSale sale => sale.Info?.Item?.ItemName,
        UserMagic magic => magic.Info?.Name,
        ItemAmount amount => $"{amount.Id}x{amount.Amount}",
        Stats stats => $"{{{string.Join(",", stats.Values.Select(x => $"{x.Key}:{x.Value}"))}}}",
        DateTime time => time.ToString("HH:mm:ss"),
        Point point => $"{point.X}:{point.Y}",
        IEnumerable list => $"[{string.Join(",", list.Cast<object>().Select(Format))}]",
        _ when value.GetType().IsPrimitive || value is Enum || value is TimeSpan || value is decimal => value.ToString(),
        _ => value.GetType().Name,
    };
}
