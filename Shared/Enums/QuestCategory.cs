/*
 * Both MainQuest and Main exist, as the values 1 and 3.
 */
using System.ComponentModel;

namespace Shared.Enums;

public enum QuestCategory
{
    None,
    [Description("Main Quest")]
    MainQuest,
    Side,
    Main,
}
