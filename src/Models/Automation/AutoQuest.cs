/*
 * Declares AutoQuest, a class with no members.
 */
namespace Game.Models.Automation;

public class AutoQuest
{
}
