// Stand-in game server: what stands on its maps (players, the monster, the NPC, items on the
// ground) and the character and account records it keeps in memory.
using System.Drawing;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Interfaces;
using Shared.Network.Server;

namespace GameServer;

public class Account
{
    public string EMailAddress { get; init; }
    public string Password { get; set; }
    public string ResetKey { get; set; }
    public DateTime ResetKeyExpiry { get; set; }
    public List<CharacterRecord> Characters { get; } = new();
    public PlayerConnection Connection { get; set; }
}

public class CharacterRecord
{
    public int Id { get; init; }
    public Account Account { get; init; }
    public string Name { get; init; }
    public MirClass Class { get; init; }
    public MirGender Gender { get; init; }
    public int Level { get; set; } = 1;
    public long Experience { get; set; }
    public long Gold { get; set; }
    public MapInfo Map { get; set; }
    public Point Location { get; set; }
    public MirDirection Direction { get; set; } = MirDirection.Down;
    public AttackMode AttackMode { get; set; }
    public PetMode PetMode { get; set; } = PetMode.Both;
    public int Health { get; set; } = -1;
    public int Mana { get; set; } = -1;
    public DateTime LastAccess { get; set; }
    public List<UserItem> Items { get; } = new();
    public List<UserMagic> Magics { get; } = new();
    public List<DropFilter> Filters { get; } = new();
    /// <summary>How many of each NPC good the character tops its bag up to.</summary>
    public Dictionary<NPCGoodInfo, int> AutoBuyAmounts { get; } = new();
    public HeroRecord Hero { get; set; }

    public UserItem FindItem(GridType grid, long id) => Items.FirstOrDefault(x => x.Grid == grid && x.Id == id);

    /// <summary>The experience that passes the current level, as the client's level table has it (100 × level²).</summary>
    public long MaxExperience => 100L * Level * Level;

    /// <summary>Adds experience and levels up as the client's level table asks; true when a level was gained.</summary>
    public bool GainExperience(long amount)
    {
        int level = Level;
        for (Experience += amount; Experience >= MaxExperience; Level++) Experience -= MaxExperience;
        return Level > level;
    }

    public SelectCharacterInfo ToSelectInfo(bool online) => new()
    {
        Id = Id, Name = Name, Class = Class, Gender = Gender, Level = Level, Location = Map, LastAccess = LastAccess, IsOnline = online,
    };

    /// <summary>The character's stats from its class and level, with what it wears.</summary>
    public Stats GetStats()
    {
        Stats stats = new();
        stats.Set(StatType.HP, 50 + Level * (Class == MirClass.Warrior ? 15 : 8));
        stats.Set(StatType.MP, 20 + Level * (Class is MirClass.Wizard or MirClass.Taoist ? 12 : 4));
        stats.Set(StatType.MinDC, 1);
        stats.Set(StatType.MaxDC, 3 + Level / 2 + (Class is MirClass.Warrior or MirClass.Assassin ? 2 : 0));
        stats.Set(StatType.MinMC, Class == MirClass.Wizard ? 1 : 0);
        stats.Set(StatType.MaxMC, Class == MirClass.Wizard ? 2 + Level / 2 : 0);
        stats.Set(StatType.MinSC, Class == MirClass.Taoist ? 1 : 0);
        stats.Set(StatType.MaxSC, Class == MirClass.Taoist ? 2 + Level / 2 : 0);
        stats.Set(StatType.MaxAC, Level / 3);
        stats.Set(StatType.WeaponWeight, 10 + Level);
        stats.Set(StatType.BagWeight, 40 + Level * 2);
        // The bag's cells, as many as the inventory window's grid holds (auto town reads a full bag from it).
        stats.Set(StatType.Slot, 40);
        stats.Set(StatType.MarketSellLimit, 10);
        stats.Set(StatType.MarketBuyLimit, 10);
        foreach (UserItem item in Items.Where(x => x.Grid == GridType.Equipment))
        {
            stats.Add(item.Info.GetStats(Class, Level));
            stats.Add(item.Stats);
        }
        stats.Set(StatType.MaxHP, stats[StatType.HP]);
        stats.Set(StatType.MaxMP, stats[StatType.MP]);
        return stats;
    }
}

public abstract class WorldObject
{
    public long ObjectId { get; init; }
    public MapInfo Map { get; set; }
    public Point Location { get; set; }
    public MirDirection Direction { get; set; } = MirDirection.Down;

    /// <summary>Whether nothing else may stand on this object's cell.</summary>
    public abstract bool Blocking { get; }

    /// <summary>The packet that shows this object to a player who sees it.</summary>
    public abstract IPacket GetInfoPacket();
}

public class PlayerObject : WorldObject
{
    public CharacterRecord Character { get; init; }
    public PlayerConnection Connection { get; init; }
    public int Health { get; set; }
    public int Mana { get; set; }
    public bool Dead => Health <= 0;
    public override bool Blocking => !Dead;

    public override IPacket GetInfoPacket() => new ObjectPlayer
    {
        Id = ObjectId, MapInfo = Map, Location = Location, Direction = Direction, Name = Character.Name, Level = Character.Level,
        Gender = Character.Gender, Class = Character.Class, Health = Health, MaxHealth = Character.GetStats()[StatType.HP], Dead = Dead,
    };
}

public class MonsterObject : WorldObject
{
    public MonsterInfo Info { get; init; }
    public Point Home { get; init; }
    public int Health { get; set; }
    public int MaxHealth => 15 + Info.Level * 10;
    public bool Dead => Health <= 0;
    public PlayerObject Target { get; set; }
    public DateTime NextActionTime { get; set; }
    /// <summary>When a dead monster's corpse goes and it comes back at home.</summary>
    public DateTime CorpseTime { get; set; }
    public override bool Blocking => !Dead;

    public override IPacket GetInfoPacket() => new ObjectMonster
    {
        Id = ObjectId, Info = Info, MapInfo = Map, Location = Location, Direction = Direction, Dead = Dead, Health = Health,
        MaxHealth = MaxHealth, TargetId = Target?.ObjectId ?? 0,
    };
}

public class NPCObject : WorldObject
{
    public NPCRespawnInfo Respawn { get; init; }
    public override bool Blocking => true;

    public override IPacket GetInfoPacket() => new ObjectNPC
    {
        Id = ObjectId, NPCRespawnInfo = Respawn,
        Spawn = new NPCSpawn
        {
            RespawnId = Respawn.Index, MapId = Respawn.Map.Index, NPCInfoId = Respawn.NPC.Index, X = Respawn.X, Y = Respawn.Y,
            NPCName = Respawn.NPCName, Image = Respawn.Image,
        },
    };
}

public class ItemObject : WorldObject
{
    public UserItem Item { get; init; }
    public override bool Blocking => false;

    public override IPacket GetInfoPacket() => new ObjectItem { Id = ObjectId, Item = Item, MapInfo = Map, Location = Location };
}
