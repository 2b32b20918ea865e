/*
 * Draws one row of the mail list: an icon for the attachment state, the sender, and the time left
 * before expiry. The row is redrawn whenever its bound mail changes. A hover tint comes from
 * UpdateColour, which each mouse and focus event calls. Clicking a row with mail hands that mail
 * to the scene's MailMessageWindow and shows it.
 */
using DXLibrary.Controls;
using Shared.Enums;
using Shared;
using Shared.Models;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Game.Scenes.Game;

public class MailListItem : DXControl, IDXListBoxItem<UserMail>
{
    #region Item

    private UserMail _item;
    public UserMail Item
    {
        get => _item;
        // A new value goes through SetProperty, which leads to OnPropertyChanged and so to
        // UpdateDisplay and UpdateColour.
        set => SetProperty(ref _item, value);
    }

    #endregion

    #region Selected

    private bool _selected;
    public bool Selected
    {
        get => _selected;
        set => SetProperty(ref _selected, value);
    }

    #endregion

    #region CanUpdateColour

    /// <summary>
    /// When this is false, the row always keeps an empty background, even under the mouse.
    /// </summary>
    public bool CanUpdateColour { get; set; } = true;

    #endregion

    #region Declarataions
    public GameScene Scene { get; }

    public DXImageControl Icon;
    public DXLabelControl SenderLabel, ExpiryLabel;
    #endregion

    public MailListItem(DXControl parent, GameScene scene)
        : base(parent)
    {
        Scene = scene;

        Height = 25;

        // X of 20 with an X pivot of 0.5 centres the icon 20 pixels from the left edge. Index 270
        // is the starting image until UpdateDisplay sets it again.
        Icon = new DXImageControl(this)
        {
            X = 20,
            YPivot = .5F,
            YPercent = .5F,
            XPivot = .5F,
            IsInteractable = false,
            Index = 270
        };

        SenderLabel = new DXLabelControl(this)
        {
            X = 40,
            Width = 150,
            IsInteractable = false,
            FontColour = Color.Yellow,
            YPivot = .5F,
            YPercent = .5F,
            TextXPivot = .5f,
            TextXPercent = 0.5f
        };

        ExpiryLabel = new DXLabelControl(this);
        // The expiry label copies the sender label's styling and vertical centring. It then sits
        // right after the sender label with its own width of 100.
        ExpiryLabel.CopyFrom(SenderLabel);
        ExpiryLabel.X = SenderLabel.Area.Right;
        ExpiryLabel.Width = 100;
    }

    public void UpdateDisplay()
    {
        if (Item == null) return;

        // There are three icon states. Attachments whose amounts add up to more than zero use 270:
        // for example, amounts 0 and 3 give 3. Attachments that add up to zero use 271. No
        // attachments at all uses 272.
        if (Item.Items.Count > 0)
        {
            //if mail has unclaimed items
            if (Item.Items.Sum(x => x.Amount) > 0)
            {
                Icon.Index = 270;
            }
            else
            {
                Icon.Index = 271;
            }
        }
        else
        {
            Icon.Index = 272;
        }

        SenderLabel.Text = Item.Sender;

        string message = ("<C=RED>" + Scene.Envir.Language[LanguageKey.MessageExpired]);
        // A mail whose expiry equals the server time still counts as live and shows a zero
        // remaining time in white. Only a strictly earlier expiry shows the red expired text.
        if (Item.ExpiryDate >= Scene.Envir.ServerTime)
        {
            message = ("<C=WHITE>" + Functions.GetString(Item.ExpiryDate - Scene.Envir.ServerTime, false, false, false));
        }

        ExpiryLabel.Text = message;
    }

    /// <summary>
    /// The background depends only on whether there is a mail, on CanUpdateColour, and on whether
    /// this row is the manager's mouse control. Selected triggers a recalculation but does not
    /// change the colour.
    /// </summary>
    private void UpdateColour()
    {
        if (Item == null || !CanUpdateColour)
        {
            BackColour = Color.Empty;
            return;
        }

        if (Manager.MouseControl == this)
        {
            BackColour = Color.FromArgb(64, 32, 32);
            return;
        }

        BackColour = Color.Empty;
    }

    #region Overrides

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
    /// No button check is made, so any mouse button opens the message. Setting Mail before Show
    /// lets the message window fill its fields through its own property-change handler.
    /// </summary>
    public override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);

        if (Item != null)
        {
            Scene.MailMessageWindow.Mail = Item;
            Scene.MailMessageWindow.Show();
        }
    }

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


    #endregion
}
