namespace Shared.Enums;

/// <summary>
/// CatTree to DuGlobe run from 8 in a row: their frame is 64 + (int)image - 8.
/// </summary>
public enum SpellImage
{
    PoisonCloud,
    RedFog,
    ChillFog,
    SnakeWhirlWind,
    FuryWhirlWind,
    NapalmBomb,
    Invisibility,
    VampireShot,
    CatTree = 8,
    SplitTree,
    SummonTree,
    BurnTree,
    DuGlobe,
    SoulFireField,
}
