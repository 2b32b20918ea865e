/*
 * One row of the character list shows a character's class icon, name, level, location and online
 * state, and tints its background to show selection, focus and hover. Item and Selected are the
 * IDXListBoxItem members, and both are set through SetProperty, which leads to OnPropertyChanged.
 * A new Item redraws the text and icon through UpdateDisplay. A new Selected value, and the mouse
 * and focus hooks, recolour the row through UpdateColour.
 */
using System.Drawing;
using DXLibrary.Controls;
using Shared.Enums;
using Shared.Models;

namespace Game.Scenes.Select;

public class CharacterSelectListItem : DXControl, IDXListBoxItem<SelectCharacterInfo>
{
    private SelectCharacterInfo _Item;
    private bool _Selected;
    
    public DXImageControl ClassImage;
    public DXLabelControl NameLabel, LevelLabel, LocationLabel, OnlineLabel;
    
    /// <summary>
    /// When false, UpdateColour clears the background whatever the selection, focus or hover state.
    /// </summary>
    public bool CanUpdateColour { get; set; } = true;

    public SelectScene Scene { get; }
    
    public SelectCharacterInfo Item
    {
        get => _Item;
        set => SetProperty(ref _Item, value);
    }
    
    public bool Selected
    {
        get => _Selected;
        set => SetProperty(ref _Selected, value);
    }

    public CharacterSelectListItem(DXControl parent, SelectScene scene) : base(parent)
    {
        Scene = scene;
        
        Height = 115;
        WidthPercent = 1;
        // Full width less the scrollbar's default size, so the row never runs under the list's
        // scrollbar.
        Width = -DXScrollBarControl.DefaultSize;

        ClassImage = new DXImageControl(this)
        {
            X = 15,
            Y = 15,
            Height = 55,
            Width = 55,
            IsInteractable = false
        };

        #region NameLabels

        // With XPivot 1 the header's right edge sits at X = 140. That right-aligns every header
        // against the value boxes, which start 5 pixels further right at 145.
        DXLabelControl nameHeaderLabel = new DXLabelControl(this)
        {
            X = 140,
            XPivot = 1,
            Y = ClassImage.Y,
            
            Height = 25,
            
            IsInteractable = false,
            
            FontColour = Color.Cornsilk,
            OutlineColour = Color.Black,
            
            TextYPercent = 0.5f,
            TextYPivot = 0.5f,
            
            TranslationKey = LanguageKey.Name,
        };

        NameLabel = new DXLabelControl(this)
        {
            X = nameHeaderLabel.X + 5,
            Y = nameHeaderLabel.Y,
            Width = 100,
            Height = 25,
            
            IsInteractable = false,
            
            BorderColour = Color.Gray,
            OutlineColour = Color.Black,
            
            TextYPercent = 0.5f,
            TextYPivot = 0.5f,
            
            TextX = 5
        };

        #endregion

        #region LevelLabels

        // The level header takes its font, colours and height from the name header, then moves its
        // right edge to 295. The level box therefore starts at 300.
        DXLabelControl levelHeaderLabel = new DXLabelControl(this);
        levelHeaderLabel.CopyFrom(nameHeaderLabel);
        levelHeaderLabel.X = 295;
        
        levelHeaderLabel.TranslationKey = LanguageKey.Level;

        LevelLabel = new DXLabelControl(this);
        LevelLabel.CopyFrom(NameLabel);
        LevelLabel.X = levelHeaderLabel.X + 5;
        LevelLabel.Width = 50;
        LevelLabel.TextXPercent = 0.5f;
        LevelLabel.TextXPivot = 0.5f;
        LevelLabel.TextX = 0;

        #endregion

        #region LocationLabels

        // Same X as the name header, one row lower: 15 + 25 + 5 = 45.
        DXLabelControl locationHeaderLabel = new DXLabelControl(this);
        locationHeaderLabel.CopyFrom(nameHeaderLabel);
        locationHeaderLabel.Y = nameHeaderLabel.Y + nameHeaderLabel.Height + 5;
        
        locationHeaderLabel.TranslationKey = LanguageKey.Location;

        LocationLabel = new DXLabelControl(this);
        LocationLabel.CopyFrom(NameLabel);
        LocationLabel.Y = locationHeaderLabel.Y;
        // The location box spans from the name box's left edge to the level box's right edge: 300
        // + 50 - 145 = 205, so it lines up under both.
        LocationLabel.Width = (int)(LevelLabel.X + LevelLabel.Width - NameLabel.X);
        
        #endregion

        OnlineLabel = new DXLabelControl(this);
        OnlineLabel.CopyFrom(NameLabel);
        // The location box ends at 45 + 25 = 70, which puts the online label at 75.
        OnlineLabel.Y = LocationLabel.Area.Bottom + 5;
        OnlineLabel.Width = 80;
    }

    private void UpdateColour()
    {
        // Colours are checked in priority order: selected, then focused, then hovered, then none.
        // A row with no item is never tinted.
        if (Item == null || !CanUpdateColour)
        {
            BackColour = Color.Empty;
            return;
        }

        if (Selected)
        {
            BackColour = Color.FromArgb(128, 64, 64);
            return;
        }

        if (Manager.FocusControl == this)
        {
            BackColour = Color.FromArgb(96, 48, 48);
            return;
        }

        if (Manager.MouseControl == this)
        {
            BackColour = Color.FromArgb(64, 32, 32);
            return;
        }

        BackColour = Color.Empty;
    }

    public void UpdateDisplay()
    {
        // With no item, the labels keep whatever text they last showed.
        if (Item == null) return;

        // The icon indexes 45 to 48 are the same numbers the class buttons in the create window
        // use. Any other class gets -1.
        ClassImage.Index = Item.Class switch
        {
            MirClass.Warrior => 45,
            MirClass.Wizard => 46,
            MirClass.Taoist => 47,
            MirClass.Assassin => 48,
            _ => -1,
        };
        
        NameLabel.Text = Item.Name;
        LevelLabel.Text = Item.Level.ToString();
        // A null location shows an empty string instead of a name lookup.
        LocationLabel.Text = Item.Location != null ? Scene.Envir.Language.GetName(Item.Location) : "";

        // Online state sets both the translation key and the colour: lime for online, red for
        // offline.
        OnlineLabel.TranslationKey = Item.IsOnline ? LanguageKey.IsOnline : LanguageKey.NotOnline;
        OnlineLabel.FontColour = Item.IsOnline ? Color.Lime : Color.Red;
    }

    public override void OnMouseEnter()
    {
        base.OnMouseEnter();
        // Hover and focus changes don't pass through a property, so each of these hooks calls
        // UpdateColour itself after the base handler runs.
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
        // Only Item and Selected trigger a refresh; other properties go only to the base handler.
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
