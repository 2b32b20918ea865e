/*
 * Name an NPC's flag; Repair is 0 and ExpertSmith 1.
 */
namespace Shared.Enums;

public enum NPCFlag
{
    Repair,
    ExpertSmith,
}
