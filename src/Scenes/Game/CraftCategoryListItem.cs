/*
 * A list row that shows one craft category by its enum description, centred, and recolours itself
 * whenever Item, Selected, hover or focus changes.
 */
using System.Drawing;
using DXLibrary.Controls;
using Shared;
using Shared.Enums;

namespace Game.Scenes.Game;

public class CraftCategoryListItem : DXControl, IDXListBoxItem<CraftCategory>
{
    public DXLabelControl NameLabel;

    /// <summary>
    /// Both setters go through SetProperty, and the OnPropertyChanged switch below reacts to their
    /// names.
    /// </summary>
    public CraftCategory Item { get => field; set => SetProperty(ref field, value); }
    public bool Selected { get => field; set => SetProperty(ref field, value); }

    public bool CanUpdateColour { get; set; } = true;

    public CraftCategoryListItem(DXControl parent) : base(parent)
    {
        Height = 35;

        NameLabel = new DXLabelControl(this) { YPercent = 0.5F, YPivot = 0.5F, XPercent = 0.5F, XPivot = 0.5F, IsInteractable = false };
    }

    public void UpdateDisplay()
    {
        NameLabel.Text = Functions.GetEnumDescription(Item);

        UpdateColour();
    }

    /// <summary>
    /// Colours are chosen in priority order. A disabled row, or one with colour updates off, gets
    /// grey text and no background. A selected row gets bold white text on the strongest red.
    /// Otherwise focus gives a darker background than hover, and a row with neither stays clear.
    /// </summary>
    private void UpdateColour()
    {
        if (!CanUpdateColour || !IsEnabled)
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

    /// <summary>
    /// Each mouse and focus override calls the base first, then recolours, so the hover and focus
    /// shading follow the pointer.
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

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        switch (propertyName)
        {
            // A new category refreshes the label text as well as the colours.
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
