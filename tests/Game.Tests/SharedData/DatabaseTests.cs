/*
 * Round-trips the flat database through a temporary folder that Dispose removes. SaveSmallWorld
 * creates a key and builds a world with two maps, an item, and an NPC with a respawn. It also adds
 * a movement between two regions and a quest with a reward, then saves it encrypted. The first
 * test reloads in load-only mode and checks that links come back as the same loaded instances.
 * Other tests cover missing system data, plain JSON data, and loading after the key file is
 * removed.
 */
using System.Drawing;
using Shared.DbModels;
using Shared.Enums;
using Shared.FlatDatabase;
using Shared.FlatDatabase.Interfaces;
using Shared.Models;
using Shared.Services;
using Xunit;

namespace Game.Tests.SharedData;

/// <summary>SystemDataEncryption holds one key for the process, so these run one at a time.</summary>
[Collection(nameof(DatabaseTests))]
public class DatabaseTests : IDisposable
{
    private class Settings : IDbContextSettings
    {
        public string DatabasePath { get; set; }
    }

    /// <summary>
    /// Each test instance gets its own GUID-named folder under the temp path.
    /// </summary>
    private readonly Settings Folder = new() { DatabasePath = Path.Combine(Path.GetTempPath(), "sd-" + Guid.NewGuid().ToString("N")) };

    public void Dispose()
    {
        if (Directory.Exists(Folder.DatabasePath))
            Directory.Delete(Folder.DatabasePath, true);
    }

    /// <summary>
    /// All contexts point at the same folder, so a later context reads what an earlier one saved.
    /// </summary>
    private DbContext NewContext(DbContextMode mode) => new(new TimeService(), mode, Folder, "UserData.bin");

    private string SystemDataPath => Path.Combine(Folder.DatabasePath, "SystemData.bin");

    private DbContext SaveSmallWorld()
    {
        // The key is created before the context, so the save writes encrypted system data.
        SystemDataEncryption.CreateKey(Folder.DatabasePath);
        DbContext world = NewContext(DbContextMode.LoadSave);

        MapInfo town = world.CreateObject<MapInfo>();
        town.FileName = "0";
        town.MapName = "Town";
        MapInfo cave = world.CreateObject<MapInfo>();
        cave.FileName = "1";

        ItemInfo sword = world.CreateObject<ItemInfo>();
        sword.ItemName = "Sword";
        sword.Type = ItemType.Weapon;
        // This MaxDC bonus of 5 is for Warriors; the load test reads it through GetStats for a
        // level 1 Warrior.
        sword.ItemStats.Add(new ItemInfoStat { Stat = StatType.MaxDC, Amount = 5, RequiredClass = RequiredMirClass.Warrior });

        NPCInfo npc = world.CreateObject<NPCInfo>();
        NPCRespawnInfo spawn = world.CreateObject<NPCRespawnInfo>();
        spawn.NPC = npc;
        spawn.Map = town;
        // The link is set both ways, from respawn to NPC and map and from NPC to respawn. After
        // loading, each side must resolve to the loaded instances.
        npc.Respawns.Add(spawn);

        MovementInfo movement = world.CreateObject<MovementInfo>();
        movement.SourceArea = world.CreateObject<MapRegion>();
        movement.SourceArea.Map = town;
        movement.SourceArea.Points = new[] { new Point(3, 4) };
        movement.DestinationArea = world.CreateObject<MapRegion>();
        movement.DestinationArea.Map = cave;

        QuestInfo quest = world.CreateObject<QuestInfo>();
        QuestRewardInfo reward = world.CreateObject<QuestRewardInfo>();
        reward.Item = sword;
        reward.Stats.Add(StatType.Luck, 2);
        quest.Rewards.Add(reward);
        // Set before saving but read back as null, so ClientQuest is not kept by the save.
        quest.ClientQuest = new UserQuest { Progress = 3 };

        world.Save();
        return world;
    }

    [Fact]
    public void SavedWorldLoadsBackEncryptedWithItsLinks()
    {
        SaveSmallWorld();
        Assert.True(SystemDataEncryption.IsEncryptedFile(SystemDataPath));

        // Reads the key from the folder before the load-only context opens the encrypted data.
        SystemDataEncryption.ConfigureFromDatabaseFolder(Folder.DatabasePath);
        DbContext context = NewContext(DbContextMode.LoadOnly);
        context.Load();

        // Maps are numbered in creation order from 1: the town is 1 and the cave is 2. Ids 3 and 0
        // find nothing.
        MapInfo town = context.FindObject<MapInfo>(1);
        NPCRespawnInfo spawn = context.GetItems<NPCInfo>().Single().Respawns.Single();
        Assert.Equal("Town", town.MapName);
        Assert.Same(town, spawn.Map);
        Assert.Same(spawn.NPC, context.GetItems<NPCInfo>().Single());

        MovementInfo movement = context.GetItems<MovementInfo>().Single();
        Assert.Same(town, movement.SourceArea.Map);
        Assert.Same(context.FindObject<MapInfo>(2), movement.DestinationArea.Map);
        Assert.Equal(new[] { new Point(3, 4) }, movement.SourceArea.Points);

        QuestInfo quest = context.GetItems<QuestInfo>().Single();
        QuestRewardInfo reward = quest.Rewards.Single();
        Assert.Same(context.GetItems<ItemInfo>().Single(), reward.Item);
        Assert.Equal(2, reward.Stats[StatType.Luck]);
        Assert.Equal(5, reward.Item.GetStats(MirClass.Warrior, 1)[StatType.MaxDC]);
        Assert.Null(quest.ClientQuest);

        Assert.Null(context.FindObject<MapInfo>(3));
        Assert.Null(context.FindObject<MapInfo>(0));
        // A load-only context refuses to save.
        Assert.Throws<InvalidOperationException>(() => context.Save());
    }

    [Fact]
    public void MissingSystemDataCannotLoad()
    {
        SystemDataEncryption.CreateKey(Folder.DatabasePath);

        // A key with no saved data makes Load throw FileNotFoundException rather than start empty.
        Assert.Throws<FileNotFoundException>(() => NewContext(DbContextMode.LoadOnly).Load());
    }

    [Fact]
    public void PlainSystemDataIsNotTakenForEncrypted()
    {
        Directory.CreateDirectory(Folder.DatabasePath);
        // A plain JSON file in place of the system data is not detected as encrypted.
        File.WriteAllText(SystemDataPath, "{\"MapInfo\":[]}");

        Assert.False(SystemDataEncryption.IsEncryptedFile(SystemDataPath));
    }

    [Fact]
    public void WithoutTheKeyFileEncryptionIsOffAndAnotherKeyCannotOpenTheData()
    {
        SaveSmallWorld();
        // With the key file gone, reading the folder again turns encryption off and leaves no key.
        File.Delete(Path.Combine(Folder.DatabasePath, SystemDataEncryption.KeyFileName));

        SystemDataEncryption.ConfigureFromDatabaseFolder(Folder.DatabasePath);
        Assert.False(SystemDataEncryption.Enabled);
        Assert.Null(SystemDataEncryption.Key);

        // A key made in a different folder cannot read data saved under the first one, so Load
        // throws InvalidDataException.
        SystemDataEncryption.CreateKey(Path.Combine(Folder.DatabasePath, "other"));
        Assert.Throws<InvalidDataException>(() => NewContext(DbContextMode.LoadOnly).Load());
    }
}
