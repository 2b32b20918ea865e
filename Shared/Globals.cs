using System.Drawing;
using System.Text.RegularExpressions;
using Shared.Enums;
using Shared.Helpers;

namespace Shared;

public static class Globals
{
    /// <summary>
    /// Letters and digits, 3 to 15 of them.
    /// </summary>
    public static readonly Regex CharacterRegex = new Regex(@"^[A-Za-z0-9]{3,15}$", RegexOptions.Compiled);

    /// <summary>
    /// Letters and digits, 5 to 15 of them.
    /// </summary>
    public static readonly Regex PasswordRegex = new Regex(@"^[A-Za-z0-9]{5,15}$", RegexOptions.Compiled);

    /// <summary>
    /// English is built in; any other name is read from its text file in the language folder.
    /// </summary>
    public static readonly string[] Languages = ["English"];

    public static readonly Size[] Resolutions =
    [
        new Size(1024, 768),
        new Size(1280, 720),
        new Size(1280, 800),
        new Size(1280, 1024),
        new Size(1366, 768),
        new Size(1600, 900),
        new Size(1920, 1080),
    ];

    public static readonly Dictionary<ItemRarity, Color> RarityColours = new()
    {
        [ItemRarity.Common] = Color.White,
    };

    /// <summary>
    /// Each image library's place under the data folder: a ".Dxl" file for a single library, a
    /// folder of numbered ".Dxl" files for a set.
    /// </summary>
    public static readonly Dictionary<DXImageFile, string> LibraryPaths = new()
    {
        [DXImageFile.Interface] = "Interface.Dxl",
        [DXImageFile.Item] = "Item.Dxl",
        [DXImageFile.Sin_Weapon] = "Sin_Weapon",
        [DXImageFile.Sin_WeaponEffect] = "Sin_WeaponEffect",
        [DXImageFile.Sin_FemaleHair] = "Sin_FemaleHair",
        [DXImageFile.Sin_Hum] = "Sin_Hum",
        [DXImageFile.Sin_FemaleEffect] = "Sin_FemaleEffect",
        [DXImageFile.ItemEffect] = "ItemEffect",
        [DXImageFile.ShieldEffect] = "ShieldEffect",
        [DXImageFile.GeneralEffect] = "GeneralEffect",
        [DXImageFile.ItemNew] = "ItemNew.Dxl",
        [DXImageFile.Monster] = "Monster",
        [DXImageFile.NPC1] = "NPC1",
        [DXImageFile.Humanfemale2] = "Humanfemale2",
        [DXImageFile.Hair_Assassin] = "Hair_Assassin",
        [DXImageFile.AssassinWeapons] = "AssassinWeapons",
        [DXImageFile.AssassinWeapons2] = "AssassinWeapons2",
        [DXImageFile.AssassinEffects] = "AssassinEffects",
        [DXImageFile.Humanmale1] = "Humanmale1",
        [DXImageFile.Hair] = "Hair",
        [DXImageFile.Weapon] = "Weapon",
        [DXImageFile.HumanmaleEffects] = "HumanmaleEffects",
        [DXImageFile.Humanfemale1] = "Humanfemale1",
        [DXImageFile.Hair_Female] = "Hair_Female",
        [DXImageFile.FemaleWeapon] = "FemaleWeapon",
        [DXImageFile.HumanfemaleEffects] = "HumanfemaleEffects",
        [DXImageFile.Magic] = "Magic",
        [DXImageFile.Magic2] = "Magic2",
        [DXImageFile.Effect] = "Effect",
        [DXImageFile.Mon3] = "Mon3.Dxl",
        [DXImageFile.MiniMaps] = "MiniMaps.Dxl",
        [DXImageFile.EquipmentEffect] = "EquipmentEffect.Dxl",
        [DXImageFile.Equipment] = "Equipment.Dxl",
        [DXImageFile.Items] = "Items.Dxl",
        [DXImageFile.FrameControls] = "FrameControls.Dxl",
        [DXImageFile.Component] = "Component.Dxl",
        [DXImageFile.MixedGood] = "MixedGood.Dxl",
        [DXImageFile.MixedEquipment] = "MixedEquipment.Dxl",
        [DXImageFile.MixedItems] = "MixedItems.Dxl",
        [DXImageFile.WHH_BagButtons] = "WHH_BagButtons.Dxl",
        [DXImageFile.Tilesc] = "Tilesc",
        [DXImageFile.MiniMap] = "MiniMap.Dxl",
        [DXImageFile.Interface1] = "Interface1.Dxl",
        [DXImageFile.Inventory] = "Inventory.Dxl",
        [DXImageFile.CharacterSelect] = "CharacterSelect.Dxl",
        [DXImageFile.Interface3] = "Interface3.Dxl",
    };

    /// <summary>
    /// Sound ids from here on are a monster's own sounds: 200000 + image * 50 + the sound's value.
    /// </summary>
    public const int MonsterSoundBase = 200000;

    public static readonly SoundPathTable SoundPaths = new SoundPathTable();
}
