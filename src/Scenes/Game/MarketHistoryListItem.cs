/*
 * Shows one row of market history: whether it was a purchase or a sale, the item in a one-cell
 * grid, its name, the total gold and how long ago it happened. The constructor lays the controls
 * out left to right, and each control's X is taken from the right edge of the one before it.
 * UpdateDisplay fills the controls from Item. It runs when Item changes, and Process runs it again
 * at most once a second so the elapsed-time text keeps moving. UpdateColour tints the row only
 * while it is hovered or selected, and it is rerun on every mouse, focus and selection change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DXLibrary;
using DXLibrary.Controls;
using Game.Enums;
using Shared;
using Shared.Enums;
using Shared.Models;

namespace Game.Scenes.Game;

public class MarketHistoryListItem : DXControl, IDXListBoxItem<MarketHistory>
{
    private MarketHistory _item;
    public MarketHistory Item
    {
        get => _item;
        set => SetProperty(ref _item, value);
    }

    private bool _selected;
    public bool Selected
    {
        get => _selected;
        set => SetProperty(ref _selected, value);
    }

    public GameScene Scene { get; }

    public DXLabelControl PurchasedLabel;
    public ItemGridControl ItemGrid;
    public DXLabelControl NameBox;
    public DXLabelControl TotalBox;
    public DXLabelControl TimeBox;

    public DXLabelControl TotalLabel;
    public DXLabelControl TimeLabel;

    /// <summary>
    /// Earliest game time at which Process may refresh the row; the default DateTime.MinValue lets
    /// the first visible Process refresh at once.
    /// </summary>
    public DateTime UpdateTime { get; set; }

    /// <summary>
    /// When false, UpdateColour always clears the background, whatever the hover or selection
    /// state.
    /// </summary>
    public bool CanUpdateColour { get; set; } = true;

    public MarketHistoryListItem(DXControl parent, GameScene scene)
        : base(parent)
    {
        Scene = scene;

        Height = 50;

        PurchasedLabel = new DXLabelControl(this)
                         {
                             X = 10, Width = 60,
                             Text = "-", YPivot = .5F, YPercent = .5F,
                             FontSize = 20, FontStyle = FontStyle.Bold, FontColour = Color.Cornsilk,
                             TextXPercent = .5F, TextXPivot = .5F,
                             IsInteractable = false,
                         };

        // The grid is placed from PurchasedLabel's right edge, so PurchasedLabel must be built and
        // sized first.
        ItemGrid = new ItemGridControl(this, scene)
                   {
                       X = PurchasedLabel.Area.Right + 5,
                       YPercent = .5F,
                       YPivot = .5F,
                       GridType = GridType.None,
                       GridWidth = 1,
                       GridHeight = 1,
                       GridLength = 1,
                       ReadOnly = true
                   };
        ItemGrid.ScrollBar.IsVisible = false;

        NameBox = new DXLabelControl(this)
                  {
                      X = ItemGrid.Area.Right + 5,
                      Height = 25,
                      YPercent = .5F,
                      YPivot = .5F,
                      FontColour = Color.White,
                      IsInteractable = false,
                      Width = 165,
                      TextYPivot = .5F,
                      TextYPercent = .5F
                  };

        TotalLabel = new DXLabelControl(this)
                          {
                              X = NameBox.Area.Right + 10,
                              Y = NameBox.Y,
                              YPercent = .5F,
                              YPivot = .5F,
                              IsInteractable = false,
                              TranslationKey = LanguageKey.Total
                          };

        TotalBox = new DXLabelControl(this);
        // CopyFrom takes NameBox's look and vertical placement, and the next lines then override X
        // and Width; TotalLabel must already exist because X is read from its edge.
        TotalBox.CopyFrom(NameBox);
        TotalBox.X = TotalLabel.Area.Right + 5;
        TotalBox.Width = 85;

        TimeLabel = new DXLabelControl(this);
        TimeLabel.CopyFrom(TotalLabel);
        TimeLabel.X = TotalBox.Area.Right + 10;
        TimeLabel.TranslationKey = LanguageKey.Time;

        TimeBox = new DXLabelControl(this);
        TimeBox.CopyFrom(TotalBox);
        TimeBox.X = TimeLabel.Area.Right + 5;
        TimeBox.Width = 115;
    }

    public void UpdateDisplay()
    {
        // With no record the previous text stays on screen; the tint is cleared separately by
        // UpdateColour.
        if (Item == null) return;

        PurchasedLabel.TranslationKey = Item.Purchased
                                            ? LanguageKey.MarketPurchased
                                            : LanguageKey.MarketSold;

        NameBox.Text = Scene.Envir.Language.GetName(Item.Item.Info);
        // The total is quantity times unit price, shown with thousands grouping: for example, 3
        // items at 1,500 show 4,500.
        TotalBox.Text = $"<ITEM={Scene.Envir.GoldItemInfo.Id}> {Item.Amount * Item.Price:n0}";
        // Elapsed time is measured against server time, not local time, so the text stays
        // consistent with the record's server-side timestamp.
        TimeBox.Text = Functions.GetString(Scene.Envir.ServerTime - Item.DateTime, false, false, false) + " ago";

        // The grid is rebuilt on each refresh with a fresh UserItem carrying the record's amount,
        // so the cell shows how many were traded.
        ItemGrid.Items.Clear();
        ItemGrid.Items.Add(new UserItem(Item.Item.Info) { Amount = Item.Amount });

        ItemGrid.UpdateDisplay();
    }
    private void UpdateColour()
    {
        // The background is kept empty unless there is a record, tinting is allowed, and the row
        // is either under the mouse or selected.
        if (Item == null || !CanUpdateColour || (Manager.MouseControl != this && !Selected))
        {
            BackColour = Color.Empty;
            return;
        }

        // Alpha 25 gives a faint cyan tint for purchases and a faint pink tint for sales.
        BackColour = Color.FromArgb(25, Item.Purchased ? Color.Cyan : Color.HotPink);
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

    public override void Process()
    {
        base.Process();

        if (!IsVisible) return;

        if (Item == null) return;

        // Throttles refreshes to one per second of game time; hidden or empty rows skip the
        // refresh and leave UpdateTime unchanged.
        if (Manager.GameTime < UpdateTime) return;

        UpdateDisplay();
        UpdateTime = Manager.GameTime.AddSeconds(1);
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            // A new record redraws both the content and the tint; a selection change only affects
            // the tint.
            case "Item":
                UpdateDisplay();
                UpdateColour();
                break;
            case "Selected":
                UpdateColour();
                break;
        }
    }
}
