/*
 * A list row for a craft recipe: one read-only item slot showing the recipe's result, with a name
 * label beside it. Setting Item rebuilds both. Selection, hover and focus recolour the row using
 * the same rules as the category rows, except that an empty row is always grey.
 */
using System.Drawing;
using DXLibrary.Controls;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;

namespace Game.Scenes.Game;

public class CraftListItem : DXControl, IDXListBoxItem<CraftInfo>
{
    public ItemGridControl ItemGrid;
    public DXLabelControl NameLabel;

    public CraftInfo Item { get => field; set => SetProperty(ref field, value); }
    public bool Selected { get => field; set => SetProperty(ref field, value); }

    public bool CanUpdateColour { get; set; } = true;

    public GameScene Scene { get; }

    public CraftListItem(DXControl parent, GameScene scene) : base(parent)
    {
        Scene = scene;
        Height = 50;

        // A one-cell grid with no scroll bar and no amount label, used only to show the result's
        // icon.
        ItemGrid = new ItemGridControl(this, scene)
        {
            X = 10F,
            YPercent = 0.5F,
            YPivot = 0.5F,
            GridType = GridType.None,
            GridWidth = 1,
            GridHeight = 1,
            GridLength = 1,
            ReadOnly = true,
        };
        ItemGrid.ScrollBar.IsVisible = false;
        ItemGrid[0].AmountLabel.IsVisible = false;

        NameLabel = new DXLabelControl(this)
        {
            X = ItemGrid.Area.Right + 5F,
            YPercent = 0.5F,
            YPivot = 0.5F,
            FontColour = Color.White,
            IsInteractable = false,
            Width = 165F,
        };
    }

    /// <summary>
    /// Clears the slot whenever there is no result to show. Otherwise it shows the localised result
    /// name and a display-only UserItem that carries the recipe amount and is rebuilt on every
    /// call.
    /// </summary>
    public void UpdateDisplay()
    {
        if (Item?.Result == null)
        {
            // Result is already null inside this branch, so the text depends only on Item: no
            // recipe gives -, and a recipe without a result gives Unknown.
            NameLabel.Text = Item?.Result == null && Item != null ? "Unknown" : "-";
            ItemGrid.Items.Clear();
            ItemGrid.UpdateDisplay();
            return;
        }

        NameLabel.Text = Scene.Envir.Language.GetName(Item.Result);
        ItemGrid.Items.Clear();
        ItemGrid.Items.Add(new UserItem(Item.Result) { Amount = Item.Amount });
        ItemGrid.UpdateDisplay();
    }

    /// <summary>
    /// A row with no recipe is greyed out even if it is selected.
    /// </summary>
    private void UpdateColour()
    {
        if (Item == null || !CanUpdateColour || !IsEnabled)
        {
            NameLabel.FontColour = Color.Gray;
            NameLabel.FontStyle = FontStyle.Regular;
            BackColour = Color.Empty;
        }
        else
        {
            if (Selected)
            {
                NameLabel.FontColour = Color.White;
                NameLabel.FontStyle = FontStyle.Bold;
                BackColour = Color.FromArgb(128, 64, 64);
            }
            else
            {
                NameLabel.FontColour = Color.Cornsilk;
                NameLabel.FontStyle = FontStyle.Regular;

                if (Manager.FocusControl == this)
                    BackColour = Color.FromArgb(96, 48, 48);
                else if (Manager.MouseControl == this)
                    BackColour = Color.FromArgb(64, 32, 32);
                else
                    BackColour = Color.Empty;
            }
        }
    }

    public override void OnMouseEnter()
    {
        base.OnMouseEnter();
        UpdateColour();
    }

    public override void OnMouseLeave()
    {
        base.OnMouseLeave();
        UpdateColour();
    }

    public override void OnFocus()
    {
        base.OnFocus();
        UpdateColour();
    }

    public override void OnLostFocus()
    {
        base.OnLostFocus();
        UpdateColour();
    }

    /// <summary>
    /// A change to Item rebuilds the slot and label before recolouring. A change to Selected only
    /// recolours.
    /// </summary>
    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        switch (propertyName)
        {
            case nameof(Item):
                UpdateDisplay();
                UpdateColour();
                break;
            case nameof(Selected):
                UpdateColour();
                break;
        }
    }
}
