// Stand-in game server: the small world it builds in code, saved as the client's encrypted
// Data/SystemData.bin (with Data/SystemData.key), one Maps/<FileName>.MMap per map and the mini map
// libraries drawn from those maps.
using System.Drawing;
using Shared.DbModels;
using Shared.Enums;
using Shared.FlatDatabase;
using Shared.Formats;
using Shared.Models;
using Shared.Services;

namespace GameServer;

public static class WorldBuilder
{
    public const int MapWidth = 40, MapHeight = 40;

    /// <summary>Fills a new database with the world, saves it under folder/Data and writes folder/Maps.</summary>
    public static (DbContext Context, Dictionary<MapInfo, MapFormat> Maps) Build(string folder, TimeService time)
    {
        ServerSettings settings = new() { DatabasePath = Path.Combine(folder, "Data") };

        // A key already there is kept, so a client holding it still reads the new data.
        if (File.Exists(Path.Combine(settings.DatabasePath, SystemDataEncryption.KeyFileName)))
            SystemDataEncryption.ConfigureFromDatabaseFolder(settings.DatabasePath);
        else
            SystemDataEncryption.CreateKey(settings.DatabasePath);

        DbContext db = new(time, DbContextMode.LoadSave, settings, "UserData.bin");

        // Maps, joined both ways by a movement; the town has a safe zone round the start.
        MapInfo town = Map(db, "0", "Riverside Town", LightSetting.Light);
        MapInfo forest = Map(db, "1", "Old Forest", LightSetting.Normal);
        Movement(db, town, new Point(36, 20), forest, new Point(4, 20));
        Movement(db, forest, new Point(2, 20), town, new Point(34, 20));

        SafeZoneInfo safeZone = db.CreateObject<SafeZoneInfo>();
        safeZone.Map = town;
        safeZone.X = 10;
        safeZone.Y = 10;
        safeZone.Size = 3;

        // Items: the currencies the client looks up by effect, and a few of each kind the windows show.
        ItemInfo gold = Item(db, "Gold", ItemType.Nothing, 0, 0, stackSize: int.MaxValue, effect: ItemEffect.Gold);
        Item(db, "Fame", ItemType.Nothing, 0, 0, stackSize: int.MaxValue, effect: ItemEffect.Fame);
        Item(db, "Experience", ItemType.Nothing, 0, 0, stackSize: int.MaxValue, effect: ItemEffect.Experience);
        Item(db, "Game Gold", ItemType.Nothing, 0, 0, stackSize: int.MaxValue, effect: ItemEffect.GameGold);
        Item(db, "Guild Funds", ItemType.Nothing, 0, 0, stackSize: int.MaxValue, effect: ItemEffect.GuildGold);
        Item(db, "Guild Experience", ItemType.Nothing, 0, 0, stackSize: int.MaxValue, effect: ItemEffect.GuildExperience);
        ItemInfo sword = Item(db, "Wooden Sword", ItemType.Weapon, 30, 2000, stat: (StatType.MaxDC, 4));
        ItemInfo robe = Item(db, "Cloth Robe", ItemType.Armour, 40, 5000, stat: (StatType.MaxAC, 2));
        ItemInfo helmet = Item(db, "Leather Cap", ItemType.Helmet, 25, 3000, stat: (StatType.MaxAC, 1));
        ItemInfo necklace = Item(db, "Copper Necklace", ItemType.Necklace, 60, 2000, stat: (StatType.MaxDC, 1));
        ItemInfo bracelet = Item(db, "Iron Bracelet", ItemType.Bracelet, 50, 2000, stat: (StatType.MaxAC, 1));
        ItemInfo ring = Item(db, "Silver Ring", ItemType.Ring, 70, 2000, stat: (StatType.MaxMC, 1));
        ItemInfo shoes = Item(db, "Straw Shoes", ItemType.Shoes, 20, 2000, stat: (StatType.MaxAC, 1));
        ItemInfo healthPotion = Item(db, "Health Potion", ItemType.Potion, 10, 0, stackSize: 100, effect: ItemEffect.HealthPotion, stat: (StatType.HP, 30));
        ItemInfo manaPotion = Item(db, "Mana Potion", ItemType.Potion, 10, 0, stackSize: 100, effect: ItemEffect.ManaPotion, stat: (StatType.MP, 30));
        // The kind the client's auto potion drinks.
        ItemInfo sunPotion = Item(db, "Sun Potion", ItemType.Potion, 25, 0, stackSize: 100, effect: ItemEffect.Health, stat: (StatType.HP, 50));
        ItemInfo scroll = Item(db, "Town Return Scroll", ItemType.Scroll, 50, 0, stackSize: 20, effect: ItemEffect.TownReturnScroll);
        ItemInfo book = Item(db, "Spell Book", ItemType.Book, 100, 0, effect: ItemEffect.SkillBook);
        ItemInfo ore = Item(db, "Iron Ore", ItemType.Ore, 15, 0, stackSize: 50);
        ItemInfo gem = Item(db, "Ruby", ItemType.Gem, 200, 0, stackSize: 10);

        SetInfo set = db.CreateObject<SetInfo>();
        set.SetName = "Novice Set";
        set.Stats.Set(StatType.MaxAC, 1);
        SetPartInfo part = db.CreateObject<SetPartInfo>();
        part.Item = robe;
        part.Item2 = helmet;
        part.Item3 = shoes;
        set.Parts.Add(part);

        // A monster that drops gold and ore.
        MonsterInfo boar = db.CreateObject<MonsterInfo>();
        boar.MonsterName = "Forest Boar";
        boar.AI = MonsterAI.Mob;
        boar.Level = 3;
        boar.ViewRange = 7;
        boar.MoveSpeed = 1500;
        boar.HuntingLogExperience = 100;
        boar.HuntingLogOrder = 1;
        Drop(db, boar, gold);
        Drop(db, boar, ore);

        // An NPC in town with goods to buy, who buys and repairs.
        NPCInfo merchant = db.CreateObject<NPCInfo>();
        merchant.Description = "Merchant";
        merchant.FileName = "Merchant";
        merchant.Flag = NPCFlag.Repair;
        NPCRespawnInfo stall = db.CreateObject<NPCRespawnInfo>();
        stall.NPC = merchant;
        stall.Map = town;
        stall.X = 14;
        stall.Y = 10;
        merchant.Respawns.Add(stall);
        int order = 0;
        foreach (ItemInfo good in new[] { healthPotion, manaPotion, sunPotion, scroll, sword, robe, helmet })
        {
            NPCGoodInfo sale = db.CreateObject<NPCGoodInfo>();
            sale.NPC = merchant;
            sale.Item = good;
            sale.Currency = gold;
            sale.Price = good.Price;
            sale.Order = order++;
            sale.CanAutoBuy = good.Type == ItemType.Potion;
            // No stock limit on an NPC's goods.
            sale.Restock = RestockType.None;
            merchant.Sales.Add(sale);
        }

        // The basic attack every class strikes with (no extra power), and a spell per class.
        Magic(db, "Basic Attack", MagicType.TwoHandSword, RequiredMirClass.All, 0, 0, 0, 0, 0).CanAutoUse = true;
        Magic(db, "Slaying", MagicType.Slaying, RequiredMirClass.Warrior, 0, 0, 2, 4);
        Magic(db, "Fire Ball", MagicType.FireBall, RequiredMirClass.Wizard, 1, 3, 6, 10);
        Magic(db, "Heal", MagicType.Heal, RequiredMirClass.Taoist, 1, 4, 8, 12);
        Magic(db, "Dragon Wheel", MagicType.DragonWheel, RequiredMirClass.Assassin, 1, 3, 5, 9);

        // A quest: hunt boars for the merchant.
        QuestInfo quest = db.CreateObject<QuestInfo>();
        quest.QuestName = "Boar Trouble";
        quest.Description = "The merchant asks you to hunt the boars of the Old Forest.";
        quest.Category = QuestCategory.Side;
        quest.QuestType = QuestType.KillMonster;
        quest.TaskCount = 3;
        QuestTargetInfo target = db.CreateObject<QuestTargetInfo>();
        target.Map = forest;
        target.Monster = boar;
        target.NPCRespawn = stall;
        quest.Targets.Add(target);
        QuestRewardInfo questReward = db.CreateObject<QuestRewardInfo>();
        questReward.Item = healthPotion;
        questReward.Amount = 5;
        quest.Rewards.Add(questReward);

        // A craft: ore into a ring.
        CraftInfo craft = db.CreateObject<CraftInfo>();
        craft.Result = ring;
        CraftMaterialInfo material = db.CreateObject<CraftMaterialInfo>();
        material.Item = ore;
        material.Amount = 5;
        craft.Materials.Add(material);

        // A collection of the town armour.
        CollectionInfo collection = db.CreateObject<CollectionInfo>();
        collection.CollectionName = "Town Outfit";
        collection.StatType = StatType.MaxAC;
        collection.Value = 1;
        foreach (ItemInfo piece in new[] { robe, helmet })
        {
            CollectionTargetInfo collectionTarget = db.CreateObject<CollectionTargetInfo>();
            collectionTarget.Collection = collection;
            collectionTarget.Item = piece;
            collection.Targets.Add(collectionTarget);
            piece.CollectionTargets.Add(collectionTarget);
        }

        // An achievement with a reward.
        AchievementInfo achievement = db.CreateObject<AchievementInfo>();
        achievement.Title = "First Hunt";
        achievement.AchievementType = AchievementType.Kill_Counter;
        achievement.TargetAmount = 1;
        AchievementRewardInfo achievementReward = db.CreateObject<AchievementRewardInfo>();
        achievementReward.Item = gem;
        achievement.Rewards.Add(achievementReward);

        // A store item and a guild skill.
        GameStoreInfo store = db.CreateObject<GameStoreInfo>();
        store.Item = book;
        store.Currency = gold;
        store.Price = 50;
        store.Category = StoreCategory.All;

        GuildSkillInfo guildSkill = db.CreateObject<GuildSkillInfo>();
        guildSkill.SkillType = MagicType.BattleCry;
        guildSkill.GoldCost = 100000;
        guildSkill.ExperienceCost = 1000;

        db.Save();

        // The map files: open ground inside a wall, with a few rocks; movement cells stay open.
        string mapFolder = Path.Combine(folder, "Maps");
        Directory.CreateDirectory(mapFolder);
        Dictionary<MapInfo, MapFormat> maps = new();
        foreach (MapInfo map in db.GetItems<MapInfo>())
        {
            MapFormat format = new(MapWidth, MapHeight);
            for (int x = 0; x < MapWidth; x++)
                for (int y = 0; y < MapHeight; y++)
                    format.Walls[x + y * MapWidth] = x == 0 || y == 0 || x == MapWidth - 1 || y == MapHeight - 1
                                                     || (x % 9 == 4 && y % 7 == 3);
            format.Save(Path.Combine(mapFolder, map.FileName + ".MMap"));
            maps[map] = format;
        }

        MiniMapLibraries(settings.DatabasePath, maps);

        return (db, maps);
    }

    /// <summary>
    /// Writes the mini map and big map libraries (.Dxl) that are missing from the data folder: each
    /// map's image at its MiniMap index, a few pixels per cell (the mini map's fits its window), open
    /// cells light and walls dark.
    /// </summary>
    private static void MiniMapLibraries(string dataFolder, Dictionary<MapInfo, MapFormat> maps)
    {
        foreach (var (file, cell) in new[] { (DXImageFile.MiniMap, 4), (DXImageFile.MiniMaps, 8) })
        {
            string path = Path.Combine(dataFolder, Shared.Globals.LibraryPaths[file]);
            if (File.Exists(path)) continue;

            using BinaryWriter writer = new(File.Create(path));
            writer.Write("DXL1".ToCharArray());
            int[] positions = new int[maps.Keys.Max(x => x.MiniMap) + 1];
            int position = 4 + 4 + positions.Length * 4;
            foreach (KeyValuePair<MapInfo, MapFormat> map in maps)
            {
                positions[map.Key.MiniMap] = position;
                position += 8 + map.Value.Width * cell * map.Value.Height * cell * 4;
            }
            writer.Write(positions.Length);
            foreach (int p in positions) writer.Write(p);

            foreach (MapFormat format in maps.Values)
            {
                writer.Write((short)(format.Width * cell)); writer.Write((short)(format.Height * cell));
                writer.Write((short)0); writer.Write((short)0);
                for (int y = 0; y < format.Height * cell; y++)
                    for (int x = 0; x < format.Width * cell; x++)
                        writer.Write(format.Walls[x / cell + y / cell * format.Width] ? unchecked((int)0xFF303030) : unchecked((int)0xFF7A8A68));
            }
        }
    }

    private static MapInfo Map(DbContext db, string fileName, string name, LightSetting light)
    {
        MapInfo map = db.CreateObject<MapInfo>();
        map.FileName = fileName;
        map.MapName = name;
        map.Light = light;
        // Its image in the mini map libraries, which Build writes from the map's cells.
        map.MiniMap = map.Index;
        return map;
    }

    private static void Movement(DbContext db, MapInfo from, Point source, MapInfo to, Point destination)
    {
        MapRegion sourceArea = db.CreateObject<MapRegion>();
        sourceArea.Map = from;
        sourceArea.Points = [source];
        MapRegion destinationArea = db.CreateObject<MapRegion>();
        destinationArea.Map = to;
        destinationArea.Points = [destination];

        MovementInfo movement = db.CreateObject<MovementInfo>();
        movement.SourceArea = sourceArea;
        movement.DestinationArea = destinationArea;
        movement.Icon = MapIcon.Regular;
    }

    private static ItemInfo Item(DbContext db, string name, ItemType type, int price, int durability, int stackSize = 1,
        ItemEffect effect = ItemEffect.None, (StatType Stat, int Amount)? stat = null)
    {
        ItemInfo item = db.CreateObject<ItemInfo>();
        item.ItemName = name;
        item.Type = type;
        item.Price = price;
        item.Durability = durability;
        item.StackSize = stackSize;
        item.Effect = effect;
        item.Weight = type == ItemType.Nothing ? 0 : 1;
        // No requirement: level 0 and up.
        item.RequiredType = ItemRequirementType.Level;
        item.RequiredAmount = 0;
        if (stat != null)
            item.ItemStats.Add(new ItemInfoStat { Stat = stat.Value.Stat, Amount = stat.Value.Amount });
        return item;
    }

    private static void Drop(DbContext db, MonsterInfo monster, ItemInfo item)
    {
        DropInfo drop = db.CreateObject<DropInfo>();
        drop.Item = item;
        monster.Drops.Add(drop);
    }

    private static MagicInfo Magic(DbContext db, string name, MagicType type, RequiredMirClass job, int baseCost, int levelCost, int minPower, int maxPower,
        int levelPower = 1)
    {
        MagicInfo magic = db.CreateObject<MagicInfo>();
        magic.Name = name;
        magic.Type = type;
        magic.RequiredClass = job;
        magic.BaseCost = baseCost;
        magic.LevelCost = levelCost;
        magic.MinBasePower = minPower;
        magic.MaxBasePower = maxPower;
        magic.MinLevelPower = levelPower;
        magic.MaxLevelPower = levelPower * 2;
        return magic;
    }
}
