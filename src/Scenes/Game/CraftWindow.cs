/*
 * Drives crafting. Choosing a category rebuilds the recipe list. Selecting a recipe fills the
 * result and material grids and, with auto-select on, picks matching inventory items into the
 * chosen-materials grid. The craft button then sends a CraftItem built from those picks. The
 * chosen-materials grid is the state shared by the recipe display, AutoSelect and the craft
 * request; each entry's Slot is the index of the recipe material it covers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DXLibrary.Controls;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;

namespace Game.Scenes.Game;

public class CraftWindow : DXWindowControl
{
    public DXListBoxControl<CraftCategory> CategoryBox { get; set; }

    public DXListBoxControl<CraftInfo> CraftingListBox { get; set; }

    public DXLabelControl ItemNameLabel;

    public ItemGridControl ResultItemGrid;
    public ItemGridControl MaterialsGrid;
    public ItemGridControl SelectedMaterialsGrid;

    public DXCheckControl AutoSelectCheck;
    public DXButtonControl CraftButton;

    public DXControl RecipePanel;
    public DXCheckControl ShowCraftableCheck;

    public GameScene Scene { get; }

    /// <summary>
    /// Categories and their recipes on the left; on the right the chosen recipe's result, the
    /// materials it needs (drop inventory items onto them) and the materials chosen so far
    /// (click one to take it back), with auto-select, show-craftable and the craft button.
    /// </summary>
    public CraftWindow(GameScene scene) : base(scene)
    {
        Scene = scene;

        Title.TranslationKey = LanguageKey.Craft;
        Footer.IsVisible = false;
        IsVisible = false;

        CategoryBox = new DXListBoxControl<CraftCategory>(ClientArea, p => new CraftCategoryListItem(p))
        {
            X = 10,
            Y = 10,
            Width = 130,
            Height = 330,
            FullItemWidth = true,
        };
        CategoryBox.AddItems(Enum.GetValues(typeof(CraftCategory)).Cast<CraftCategory>());
        CategoryBox.PropertyChanged += (o, e) =>
        {
            if (e.PropertyName == nameof(CategoryBox.SelectedItem)) UpdateDisplay();
        };

        CraftingListBox = new DXListBoxControl<CraftInfo>(ClientArea, p => new CraftListItem(p, Scene))
        {
            X = CategoryBox.Area.Right + 5,
            Y = 10,
            Width = 230,
            Height = CategoryBox.Height,
            FullItemWidth = true,
        };
        // The order matters: UpdateRecipeDisplay empties the chosen materials, then AutoSelect
        // refills them for the new recipe.
        CraftingListBox.PropertyChanged += (o, e) =>
        {
            if (e.PropertyName != nameof(CraftingListBox.SelectedItem)) return;

            UpdateRecipeDisplay();
            AutoSelect();
        };

        // The panel stays disabled until a recipe with a result is selected.
        RecipePanel = new DXControl(ClientArea)
        {
            X = CraftingListBox.Area.Right + 10,
            Y = 10,
            Width = 230,
            Height = CategoryBox.Height,
            IsEnabled = false,
        };

        ItemNameLabel = new DXLabelControl(RecipePanel) { X = 5, Y = 0, Text = "-" };

        ResultItemGrid = new ItemGridControl(RecipePanel, Scene)
        {
            X = 5,
            Y = 25,
            GridType = GridType.None,
            GridWidth = 1,
            GridHeight = 1,
            GridLength = 1,
            ReadOnly = true,
        };

        MaterialsGrid = new ItemGridControl(RecipePanel, Scene)
        {
            X = 5,
            Y = ResultItemGrid.Area.Bottom + 15,
            GridType = GridType.CraftMaterial,
            GridWidth = 5,
            GridHeight = 2,
            GridLength = 10,
        };

        SelectedMaterialsGrid = new ItemGridControl(RecipePanel, Scene)
        {
            X = 5,
            Y = MaterialsGrid.Area.Bottom + 15,
            GridType = GridType.None,
            GridWidth = 5,
            GridHeight = 2,
            GridLength = 10,
            LinkedGrid = true,
        };

        AutoSelectCheck = new DXCheckControl(RecipePanel)
        {
            X = 5,
            Y = SelectedMaterialsGrid.Area.Bottom + 10,
            Text = "Auto Select",
            Checked = true,
        };
        AutoSelectCheck.PropertyChanged += (o, e) =>
        {
            if (e.PropertyName == nameof(AutoSelectCheck.Checked)) AutoSelect();
        };

        ShowCraftableCheck = new DXCheckControl(ClientArea)
        {
            X = CraftingListBox.X,
            Y = CraftingListBox.Area.Bottom + 10,
            Text = "Craftable Only",
            Checked = Scene.Envir.Settings.ShowCraftableOnly,
        };
        ShowCraftableCheck.PropertyChanged += (o, e) =>
        {
            if (e.PropertyName != nameof(ShowCraftableCheck.Checked)) return;

            // The choice is saved in the settings before the recipe list is rebuilt with or
            // without the inventory check.
            Scene.Envir.Settings.ShowCraftableOnly = ShowCraftableCheck.Checked;
            UpdateDisplay();
        };

        CraftButton = new DXButtonControl(RecipePanel)
        {
            X = 5,
            Y = AutoSelectCheck.Area.Bottom + 10,
            Width = 100,
            Height = 25,
            LabelTranslationKey = LanguageKey.Craft,
        };
        CraftButton.MouseClick += CraftButtonOnMouseClick;

        // Picks the first category, then fills the recipe list explicitly so the window has
        // recipes when construction ends.
        CategoryBox.SelectedItem = CategoryBox.Items.FirstOrDefault();
        UpdateDisplay();

        SetClientSize(RecipePanel.Area.Right + 10, ShowCraftableCheck.Area.Bottom + 10);
    }

    /// <summary>
    /// Sends nothing until every recipe material has a chosen item. For example, a recipe with 3
    /// materials and only 2 picks compares 2 against 3 and shows the not-all-materials message
    /// instead. Listed recipes have no undefined materials, so this count lines up with the slots
    /// AutoSelect can fill.
    /// </summary>
    private void CraftButtonOnMouseClick(object sender, MouseEventArgs e)
    {
        if (CraftingListBox.SelectedItem == null) return;

        if (SelectedMaterialsGrid.Items.Count != CraftingListBox.SelectedItem.Materials.Count)
        {
            Scene.ReceiveMessage(new ChatMessage { Message = Scene.Envir.Language[LanguageKey.CraftNotAllMaterials], Type = MessageType.System });
            return;
        }

        // Sorting by Slot puts the materials in recipe order. Each entry carries the inventory
        // item's Id and the amount picked.
        var p = new CraftItem
        {
            Id = CraftingListBox.SelectedItem.Id,
            Materials = SelectedMaterialsGrid.Items.OrderBy(x => x.Slot).Select(x => new ItemAmount { Id = x.Id, Amount = x.Amount }).ToList(),
        };

        Scene.Envir.Enqueue(p);
    }

    /// <summary>
    /// With no recipe or no result, every grid is cleared and the panel is disabled. Otherwise the
    /// result is shown with the recipe amount and a copy of its stats, each defined material
    /// becomes a display item, and the chosen grid is emptied for AutoSelect or manual picks to
    /// fill.
    /// </summary>
    private void UpdateRecipeDisplay()
    {
        if (CraftingListBox.SelectedItem?.Result == null)
        {
            ItemNameLabel.Text = "-";
            ResultItemGrid.Items.Clear();
            MaterialsGrid.Items.Clear();
            SelectedMaterialsGrid.Items.Clear();
            ResultItemGrid.UpdateDisplay();
            MaterialsGrid.UpdateDisplay();
            SelectedMaterialsGrid.UpdateDisplay();
            RecipePanel.IsEnabled = false;
            Scene.UpdateDisplays();
            return;
        }

        RecipePanel.IsEnabled = true;
        ItemNameLabel.Text = Scene.Envir.Language.GetName(CraftingListBox.SelectedItem.Result);

        ResultItemGrid.Items.Clear();
        ResultItemGrid.Items.Add(new UserItem(CraftingListBox.SelectedItem.Result) { Amount = CraftingListBox.SelectedItem.Amount, Stats = new Stats(CraftingListBox.SelectedItem.Stats) });
        ResultItemGrid.UpdateDisplay();

        MaterialsGrid.Items.Clear();
        // Slots are numbered only over defined materials, so they have no gaps.
        var i = 0;
        foreach (var mat in CraftingListBox.SelectedItem.Materials)
        {
            if (mat?.Item == null)
                continue;
            MaterialsGrid.Items.Add(new UserItem(mat.Item) { Amount = mat.Amount, Stats = new Stats(mat.Stats), Durability = mat.Durability, Slot = i++ });
        }

        MaterialsGrid.UpdateDisplay();

        SelectedMaterialsGrid.Items.Clear();
        SelectedMaterialsGrid.UpdateDisplay();
        Scene.UpdateDisplays();
    }

    /// <summary>
    /// Keeps recipes that have a result, only defined materials and the selected category. When
    /// craftable-only is on, the inventory must also hold their materials. The list is sorted by
    /// Order. Selecting the first recipe, or null for an empty list, drives the recipe panel
    /// through the list's handler.
    /// </summary>
    private void UpdateDisplay()
    {
        CraftingListBox.ClearItems();
        var elements = Scene.Envir.Context.GetItems<CraftInfo>().Where(x => x.Result != null && HasValidMaterials(x) && x.Category == CategoryBox.SelectedItem && (!ShowCraftableCheck.Checked || HaveMaterterials(x)))
                     .OrderBy(x => x.Order).ToList();

        CraftingListBox.AddItems(elements);
        CraftingListBox.SelectedItem = elements.FirstOrDefault();
    }

    /// <summary>
    /// Returns false for a missing or empty material list, or for any entry without an item, so
    /// such recipes never reach the list.
    /// </summary>
    private bool HasValidMaterials(CraftInfo craft)
    {
        if (craft.Materials == null || craft.Materials.Count == 0)
            return false;

        var materials = craft.Materials;

        var count = materials.Count;

        for (var i = 0; i < count; i++)
        {
            var material = materials[i];

            if (material?.Item == null)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Each material must claim its own inventory item. That item needs at least the required
    /// amount, must be a material and unlocked, must match the stats, must have enough durability,
    /// and must have the same info as the material. usedItems stops one stack from counting twice:
    /// a recipe needing the same item twice at 5 each needs two stacks, even if one stack holds 10.
    /// </summary>
    private bool HaveMaterterials(CraftInfo craft)
    {
        List<UserItem> usedItems = new List<UserItem>();
        var materials = craft.Materials;

        var count = materials.Count;

        for (var i = 0; i < count; i++)
        {
            var material = materials[i];

            if (material?.Item == null)
                return false;

            var item = Scene.InventoryWindow.Grid.Items.FirstOrDefault(x =>
            {
                if (x.Info != material.Item)
                {
                    switch (material.Item.Effect)
                    {
                        case ItemEffect.RefineItem when x.Info.Type > ItemType.Shield && x.Info.Type <= ItemType.Amulet:
                        case ItemEffect.GenerateFood when x.Info.Type == ItemType.Format:
                            break;
                        default:
                            return false;
                    }
                }

                if (x.Amount < material.Amount)
                    return false;

                if (!x.IsMaterial || x.IsLocked)
                    return false;

                if (!x.Stats.IsMatch(material.Stats))
                    return false;

                if (x.Durability < material.Durability)
                    return false;

                if (usedItems.Contains(x))
                    return false;

                return x.Info == material.Item;
            });

            if (item == null)
                return false;

            usedItems.Add(item);
        }

        return true;
    }

    /// <summary>
    /// Refreshes the picks on opening, because AutoSelect skips its work while the window is
    /// hidden.
    /// </summary>
    public override void Show()
    {
        base.Show();
        AutoSelect();

        Scene.WindowOpened(WindowType.CraftWindow);
    }

    /// <summary>
    /// Refills the chosen grid for the current recipe, but only while auto-select is on and the
    /// window is visible. For material i, it scans the inventory largest stack first and takes the
    /// first item that is not already picked, is an unlocked material, matches the stats and has
    /// enough durability. Materials with the RefineItem or GenerateFood effect also accept Common
    /// items of the listed types. The picked amount is capped at the recipe's need: needing 10 from
    /// a stack of 7 gives 7, and from a stack of 12 gives 10.
    /// </summary>
    public void AutoSelect()
    {
        if (!AutoSelectCheck.Checked || !IsVisible)
            return;

        SelectedMaterialsGrid.Items.Clear();

        if (CraftingListBox.SelectedItem == null)
            return;

        for (var i = 0; i < CraftingListBox.SelectedItem.Materials.Count; i++)
        {
            var material = CraftingListBox.SelectedItem.Materials[i];
            var item = Scene.InventoryWindow.Grid.Items.OrderByDescending(x => x.Amount).FirstOrDefault(x =>
            {
                if (x.Info != material.Item)
                {
                    switch (material.Item.Effect)
                    {
                        case ItemEffect.RefineItem when x.Info.Type > ItemType.Shield && x.Info.Type <= ItemType.Amulet && x.Info.Rarity == ItemRarity.Common:
                        case ItemEffect.GenerateFood when x.Info != null && x.Info.Type == ItemType.Format && x.Info.Rarity == ItemRarity.Common:
                            break;
                        default:
                            return false;
                    }
                }

                if (SelectedMaterialsGrid.Items.Any(s => s.Id == x.Id))
                    return false;

                if (!x.IsMaterial || x.IsLocked)
                    return false;

                if (!x.Stats.IsMatch(material.Stats))
                    return false;

                if (x.Durability < material.Durability)
                    return false;

                return true;
            });

            // A material with no candidate leaves slot i empty, and the craft button then rejects
            // the request by its count.
            if (item != null)
                SelectedMaterialsGrid.Items.Add(new UserItem(item) { Amount = Math.Min(item.Amount, material.Amount), Slot = i });
        }

        SelectedMaterialsGrid.UpdateDisplay();
        Scene.UpdateDisplays();
    }
}
