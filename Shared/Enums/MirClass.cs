/*
 * Name the classes by number: None 0, then Warrior 1 to Assassin 4.
 */
namespace Shared.Enums;

public enum MirClass
{
    None,
    Warrior,
    Wizard,
    Taoist,
    Assassin,
}
