using System.ComponentModel;

namespace Shared.Enums;

/// <summary>
/// The accessories that can be refined lie after Shield up to and including Amulet.
/// </summary>
public enum ItemType
{
    Nothing,
    Consumable,
    Weapon,
    Armour,
    Torch,
    Helmet,
    Shoes,
    Shield,
    Necklace,
    Bracelet,
    Ring,
    Amulet,
    Poison,
    Belt,
    Mount,
    Potion,
    Format,
    Pets,
    [Description("Hunting Log")]
    HuntingLog,
    Gem,
    Scroll,
    Ore,
    Hook,
    Flower,
    [Description("Sub Weapon")]
    SubWeapon,
    Light,
    Spectacles,
    [Description("Pet Egg")]
    PetEgg,
    Mining,
    Reels,
    Book,
    [Description("Magic Item")]
    MagicItem,
}
