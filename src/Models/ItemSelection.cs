/*
 * Records which item was picked from which slot of which grid control.
 */
using Game.Scenes.Game;
using Shared.Models;

namespace Game.Models
{
    public class ItemSelection
    {
        public required ItemGridControl Grid { get; init; }
        public required UserItem Item { get; init; }
        public required int Slot { get; init; }
    }
}
