using System.Drawing;
using DXLibrary.Controls;
using Shared.Enums;

namespace Game.Scenes.Game;

/// <summary>
/// Market list row for an item type, showing its description in the current language and
/// coloured by selection and hover state.
/// </summary>
public class ItemTypeListItem : DXControl, IDXListBoxItem<ItemType>
{
    public GameScene Scene { get; }

    public DXLabelControl NameLabel;

    public ItemType Item { get => field; set => SetProperty(ref field, value); }
    public bool Selected { get => field; set => SetProperty(ref field, value); }

    public ItemTypeListItem(DXControl parent, GameScene scene) : base(parent)
    {
        Scene = scene;
        Height = 25;

        NameLabel = new DXLabelControl(this) { X = 5, YPercent = 0.5F, YPivot = 0.5F, IsInteractable = false };

        // A row given the first type (the default value) sees no change of Item, so it shows it now.
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        NameLabel.Text = Scene.Envir.Language.GetEnumDescription(Item);

        UpdateColour();
    }

    private void UpdateColour()
    {
        NameLabel.FontColour = Selected ? Color.White : Color.Cornsilk;
        NameLabel.FontStyle = Selected ? FontStyle.Bold : FontStyle.Regular;

        if (Selected)
            BackColour = Color.FromArgb(128, 64, 64);
        else if (Manager.MouseControl == this)
            BackColour = Color.FromArgb(64, 32, 32);
        else
            BackColour = Color.Empty;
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

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            case nameof(Item):
                UpdateDisplay();
                break;
            case nameof(Selected):
                UpdateColour();
                break;
        }
    }
}
