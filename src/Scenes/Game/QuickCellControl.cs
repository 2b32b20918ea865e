/*
 * Drives a quick-bar slot that shows how many of its item the player holds and uses that item when
 * triggered. UpdateDisplay prefers the matching entry in Scene.QuickItems and otherwise totals
 * every inventory stack of the same item. Items match either by reference or by Id. Hovering sets
 * the scene's mouse item from the quick-item entry, and UseItem draws from the inventory first.
 */
using DXLibrary;
using DXLibrary.Controls;
using Game.Models;
using Shared;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using System.Drawing;
using System.Linq;

namespace Game.Scenes.Game
{
    public class QuickCellControl : ItemCellControl
    {
        public QuickCellControl(ItemGridControl grid) : base(grid)
        {
        }

        public override void UpdateDisplay()
        {
            base.UpdateDisplay();

            if (Item?.Info == null) return;

            // Matching by Id as well as by reference lets separate QuestInfo-style copies of the
            // same item info count as one item.
            UserItem item = Scene.QuickItems.FirstOrDefault(x => x.Info != null && (x.Info == Item.Info || x.Info.Id == Item.Info.Id));

            // This temporary item exists only for the label. For example, inventory stacks of 30
            // and 20 show as 50.
            item ??= new UserItem
            {
                Info = Item.Info,
                Amount = Scene.InventoryWindow.Grid.Items.Where(x => x.Info != null && (x.Info == Item.Info || x.Info.Id == Item.Info.Id)).Sum(x => x.Amount),
            };

            // Amounts up to 1000 print plainly. Above that they are scaled with one decimal, so
            // 1500 shows as "1.5K" and 2,345,000 as "2.3M".
            AmountLabel.Text = item.Amount <= 1000 ? item.Amount.ToString() : item.Amount <= 1000000 ? $"{(item.Amount / 1000D):#,##0.#}K" : item.Amount <= 1000000000 ? $"{(item.Amount / 1000000D):#,##0.#}M" : $"{(item.Amount / 1000000000D):#,##0.#}B";
            // A red count marks an empty or negative amount.
            AmountLabel.FontColour = item.Amount <= 0 ? Color.Red : Color.Yellow;
        }

        public override void OnMouseEnter()
        {
            if (Item?.Info != null)
            {
                UserItem item = Scene.QuickItems.FirstOrDefault(x => x.Info != null && (x.Info == Item.Info || x.Info.Id == Item.Info.Id));

                // The mouse item is only set when a quick-item entry exists; UpdateDisplay below
                // runs either way.
                if (item != null)
                    Scene.MouseItem = new ItemSelection
                    {
                        Item = item,
                        Grid = Grid,
                        Slot = Slot
                    };
            }

            UpdateDisplay();
        }

        public override void UseItem()
        {
            if (Item?.Info == null) return;

            // For a mount, this asks the server to move the equipped mount into this quick slot.
            // The general use path below still runs afterwards.
            if (Item.Info.Type == ItemType.Mount)
            {
                UserItem mount = Scene.CharacterWindow.Grid.Items.FirstOrDefault(x => x.Slot == (int)EquipmentSlot.Mount);

                if (mount != null)
                    Scene.Envir.Enqueue(new ItemMove
                    {
                        ItemId = mount.Id,
                        GridFrom = GridType.Equipment,
                        GridTo = GridType.Quick,
                        SlotTo = Slot
                    });
            }

            UserItem item = Scene.InventoryWindow.Grid.Items.FirstOrDefault(x => x.Info != null && (x.Info == Item.Info || x.Info.Id == Item.Info.Id));

            // With no inventory stack left, the cell's own item is used only if it still has a
            // positive amount; otherwise null is passed to Scene.UseItem.
            if (item == null)
                item = Item.Amount > 0 ? Item : null;

            Scene.UseItem(item);
        }
    }
}
