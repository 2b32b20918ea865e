// Stand-in game server: the character's hero, a companion it summons beside itself, with its own
// bag, gear, spells and automation settings.
using System.Drawing;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Interfaces;
using Shared.Network.Server;

namespace GameServer;

public partial class PlayerConnection
{
    private HeroObject _hero;

    /// <summary>Every character gets a Taoist hero with a potion in its bag, a sword in its hand and its class's spells.</summary>
    private HeroRecord NewHero(CharacterRecord owner)
    {
        HeroRecord hero = new() { Name = owner.Name + "Hero", Class = MirClass.Taoist, Gender = owner.Gender };
        ItemInfo potion = _world.Context.GetItems<ItemInfo>().First(x => x.Effect == ItemEffect.HealthPotion);
        ItemInfo sword = _world.Context.GetItems<ItemInfo>().First(x => x.Type == ItemType.Weapon);
        hero.Items.Add(new UserItem(potion) { Id = _world.NextItemId(), Amount = 3, Grid = GridType.HeroInventory, Slot = 0 });
        hero.Items.Add(new UserItem(sword) { Id = _world.NextItemId(), Grid = GridType.HeroEquipment, Slot = (int)EquipmentSlot.Weapon });
        foreach (MagicInfo magic in _world.Context.GetItems<MagicInfo>().Where(x => Functions.IsCorrectClass(hero.Class, x.RequiredClass)))
            hero.Magics.Add(new UserMagic { Info = magic, Level = 1, Key = -1 });
        return hero;
    }

    private HeroInformation HeroInformation()
    {
        HeroRecord hero = Player.Character.Hero;
        Stats stats = hero.GetStats();
        return new HeroInformation
        {
            HasHero = true, Name = hero.Name, Class = hero.Class, Gender = hero.Gender, Level = hero.Level, Health = stats[StatType.HP],
            MaxHealth = stats[StatType.HP], Mana = stats[StatType.MP], MaxMana = stats[StatType.MP], Experience = hero.Experience,
            MaxExperience = hero.MaxExperience, Summoned = _hero != null, AutoPot = hero.AutoPot, AutoHPPercent = hero.AutoHPPercent,
        };
    }

    /// <summary>The hero's information, spells and bag, as the game starts; a character's first start gives it its hero.</summary>
    private void SendHero()
    {
        HeroRecord hero = Player.Character.Hero ??= NewHero(Player.Character);
        int mana = hero.GetStats()[StatType.MP];
        Send(HeroInformation());
        Send(new HeroMagicList { HasHero = true, Magics = hero.Magics.ToList(), Mana = mana, MaxMana = mana });
        Send(new HeroInventory
        {
            Inventory = hero.Items.Where(x => x.Grid == GridType.HeroInventory).ToList(),
            Equipment = hero.Items.Where(x => x.Grid == GridType.HeroEquipment).ToList(),
            AutoPot = hero.AutoPot, AutoHPPercent = hero.AutoHPPercent,
        });
    }

    /// <summary>Summons the hero onto a free cell beside the user, or dismisses it.</summary>
    public void Process(ToggleHero p)
    {
        if (Player == null) return;

        if (_hero != null)
            DismissHero();
        else
        {
            Point location = _world.FreeCellsAround(Player.Map, Player.Location).FirstOrDefault();
            if (Player.Dead || location.IsEmpty) return;

            _hero = new HeroObject { ObjectId = _world.NextObjectId(), Character = Player.Character.Hero, Map = Player.Map, Location = location, Direction = Player.Direction };
            _world.Objects.Add(_hero);
            _world.Broadcast(_hero.Map, _hero.GetInfoPacket());
        }

        Send(HeroInformation());
    }

    private void DismissHero()
    {
        if (_hero == null) return;

        _world.Objects.Remove(_hero);
        _world.Broadcast(_hero.Map, new ObjectRemove { ObjectId = _hero.ObjectId });
        _hero = null;
    }

    public void Process(SetHeroAutoPot p)
    {
        if (Player == null) return;

        Player.Character.Hero.AutoPot = p.AutoPot;
        Player.Character.Hero.AutoHPPercent = p.AutoHPPercent;
    }

    public void Process(SetHeroMagicAuto p)
    {
        UserMagic magic = Player?.Character.Hero.Magics.FirstOrDefault(x => x.Info.Type == p.MagicType);
        if (magic != null) magic.AutoUse = p.AutoUse;
    }
}

public class HeroRecord : CharacterRecord
{
    public bool AutoPot { get; set; }
    public int AutoHPPercent { get; set; } = 50;
}

/// <summary>A summoned hero, shown to players as a player marked as a hero.</summary>
public class HeroObject : WorldObject
{
    public HeroRecord Character { get; init; }
    public override bool Blocking => true;

    public override IPacket GetInfoPacket()
    {
        int health = Character.GetStats()[StatType.HP];
        return new ObjectPlayer
        {
            Id = ObjectId, MapInfo = Map, Location = Location, Direction = Direction, Name = Character.Name, Level = Character.Level,
            Gender = Character.Gender, Class = Character.Class, Health = health, MaxHealth = health, IsHero = true,
        };
    }
}
