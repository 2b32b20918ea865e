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
    HuntingLog,
    Gem,
    Scroll,
    Ore,
    Hook,
    Flower,
    SubWeapon,
    Light,
    Spectacles,
    PetEgg,
    Mining,
    Reels,
    Book,
    MagicItem,
}
