/*
 * A list-box row for one ItemInfo. Setting Item redraws the icon and the localised name. Setting
 * Selected, or the mouse entering or leaving, only recolours the row. A selected row keeps its
 * highlight even while hovered, and a row that is neither selected nor hovered has no background.
 */
using System.Drawing;
using DXLibrary.Controls;
using Shared.DbModels;
using Shared.Enums;

namespace Game.Scenes.Game;

/// <summary>
/// List row for an item kind: its icon and its name in the current language, coloured by
/// selection and hover state.
/// </summary>
public class ItemInfoListItem : DXControl, IDXListBoxItem<ItemInfo>
{
    public GameScene Scene { get; }

    public DXImageControl Icon;
    public DXLabelControl NameLabel;

    public ItemInfo Item { get => field; set => SetProperty(ref field, value); }
    public bool Selected { get => field; set => SetProperty(ref field, value); }

    public ItemInfoListItem(DXControl parent, GameScene scene) : base(parent)
    {
        Scene = scene;
        Height = 30;

        Icon = new DXImageControl(this)
        {
            X = 3,
            YPercent = 0.5F,
            YPivot = 0.5F,
            Library = Scene.Envir.GetLibrary(DXImageFile.Items),
            UseOffSet = false,
            IsInteractable = false,
        };

        NameLabel = new DXLabelControl(this) { X = 35, YPercent = 0.5F, YPivot = 0.5F, IsInteractable = false };
    }

    public void UpdateDisplay()
    {
        // With no item, the index is -1, so no icon is drawn.
        Icon.Index = Item?.DefaultImage ?? -1;
        NameLabel.Text = Scene.Envir.Language.GetName(Item);

        UpdateColour();
    }

    private void UpdateColour()
    {
        NameLabel.FontColour = Selected ? Color.White : Color.Cornsilk;

        // Selected is checked before hover, so hovering never dims a selected row.
        if (Selected)
            BackColour = Color.FromArgb(128, 64, 64);
        else if (Manager.MouseControl == this)
            BackColour = Color.FromArgb(64, 32, 32);
        else
            BackColour = Color.Empty;
    }

    /// <summary>
    /// The hover colour is decided from Manager.MouseControl, so it is worked out again on entry
    /// and exit after the base handlers have run.
    /// </summary>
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

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            // Only a new Item changes the icon and text; a change of Selected leaves them as they
            // are.
            case nameof(Item):
                UpdateDisplay();
                break;
            case nameof(Selected):
                UpdateColour();
                break;
        }
    }
}
