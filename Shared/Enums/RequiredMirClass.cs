/*
 * Class flags: Common is 7 (Warrior, Wizard, Taoist) and All is 15.
 */
namespace Shared.Enums;

[Flags]
public enum RequiredMirClass
{
    None = 0,
    Warrior = 1,
    Wizard = 2,
    Taoist = 4,
    Assassin = 8,
    Common = Warrior | Wizard | Taoist,
    All = Common | Assassin,
}
