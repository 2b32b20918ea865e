/*
 * Displays a single mail in detail: sender, time until expiry, message text, and a read-only grid
 * of attachments, with a Collect All button. Setting Mail triggers UpdateDisplay. UpdateDisplay
 * fills the fields, grows the message box to fit the text, and then moves every control below it
 * down the same chain. A click on Collect All sends a MailCollect request for the shown mail, but
 * only if it still has attachment amounts left.
 */
using DXLibrary.Controls;
using DXLibrary.Envir;
using Shared;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using System;
using System.Drawing;
using System.Linq;
using static System.Math;
using System.Windows.Forms;

namespace Game.Scenes.Game;

public class MailMessageWindow : DXWindowControl
{
    #region Declarations

    public GameScene Scene { get; }

    public DXLabelControl SenderBox { get; set; }
    public DXLabelControl MessageBox { get; set; }
    public DXLabelControl ExpiryBox { get; set; }
    public DXLabelControl ItemsLabel { get; set; }
    public ItemGridControl Grid { get; set; }

    public DXButtonControl CollectAll { get; set; }

    #endregion

    #region Mail

    private UserMail _mail;
    public UserMail Mail
    {
        get => _mail;
        set => SetProperty(ref _mail, value);
    }

    #endregion

    public MailMessageWindow(GameScene scene)
        : base(scene)
    {
        Scene = scene;

        Title.TranslationKey = LanguageKey.MessageWindowTitle;


        Footer.IsVisible = false;
        IsVisible = false;

        // An X pivot of 1 makes X the label's right edge, so the label text ends at 80 pixels and
        // the value box starts 5 pixels after it.
        DXLabelControl senderLabel = new DXLabelControl(ClientArea)
        {
            X = 80,
            XPivot = 1,
            Y = 15,
            Height = 30,
            TranslationKey = LanguageKey.Sender,
            TextYPivot = .5f,
            TextYPercent = .5f
        };

        SenderBox = new DXLabelControl(ClientArea)
        {
            X = senderLabel.Area.Right + 5,
            Y = senderLabel.Area.Top,
            Width = 150,
            Height = senderLabel.Height,
            TextYPivot = .5f,
            TextYPercent = .5f,
            BackColour = Color.Black,
            BorderColour = Color.Gray
        };

        // The expiry row copies the sender row's label and box, shifted down. Only Y and the
        // translation key differ.
        DXLabelControl expiryLabel = new DXLabelControl(ClientArea);
        expiryLabel.CopyFrom(senderLabel);
        expiryLabel.Y = senderLabel.Area.Bottom + 5;
        expiryLabel.TranslationKey = LanguageKey.Expires;

        ExpiryBox = new DXLabelControl(ClientArea);
        ExpiryBox.CopyFrom(SenderBox);
        ExpiryBox.Y = expiryLabel.Area.Top;

        // Each control below is placed from the bottom of the one above it. UpdateDisplay repeats
        // this chain after the message box changes height.
        DXLabelControl messageLabel = new DXLabelControl(ClientArea)
        {
            X = 15,
            Y = expiryLabel.Area.Bottom,
            Height = 30,
            TranslationKey = LanguageKey.Message,
            TextYPivot = .5f,
            TextYPercent = .5f
        };

        MessageBox = new DXLabelControl(ClientArea)
        {
            X = 15,
            Y = messageLabel.Area.Bottom,
            Width = 300,
            Height = 150,
            BackColour = Color.Black,
            BorderColour = Color.Gray
        };

        ItemsLabel = new DXLabelControl(ClientArea);
        ItemsLabel.CopyFrom(messageLabel);
        ItemsLabel.Y = MessageBox.Area.Bottom;
        ItemsLabel.TranslationKey = LanguageKey.Attachments;

        // The grid is a single row of 5 slots and is read-only, with its scrollbar hidden.
        // Attachments are only shown here and are taken through the button.
        Grid = new ItemGridControl(ClientArea, scene)
        {
            GridType = GridType.None,
            X = 15,
            Y = ItemsLabel.Area.Bottom,
            GridWidth = 5,
            GridLength = 5,
            GridHeight = 1,
            ReadOnly = true
        };
        Grid.ScrollBar.IsVisible = false;

        CollectAll = new DXButtonControl(ClientArea)
        {
            X = -15,
            XPivot = 1,
            XPercent = 1,
            Y = Grid.Area.Bottom + 15,
            Width = 120,
            Height = 25,

            Index = 13,
            Slice = new DXSlice(10),

            LabelTranslationKey = LanguageKey.CollectAll
        };
        CollectAll.MouseClick += CollectAll_MouseClick;


        AutoSetClientHeight();
        AutoSetClientWidth();
    }

    /// <summary>
    /// Any mouse button triggers this. Nothing is sent when no mail is shown or when every
    /// attachment amount is zero, which also covers a mail with no attachments.
    /// </summary>
    private void CollectAll_MouseClick(object sender, MouseEventArgs e)
    {
        if (this.Mail == null)
            return;

        if (this.Mail.Items.Sum(x => x.Amount) == 0)
            return;

        // Only the mail Id is sent. The window's own fields are not changed here.
        Scene.Envir.Enqueue(new MailCollect { Id = this.Mail.Id });
    }

    #region Public Methods
    /// <summary>
    /// Does nothing while Mail is null, so the previous contents stay on screen.
    /// </summary>
    public void UpdateDisplay()
    {
        if (Mail == null) return;

        SenderBox.Text = Mail.Sender;

        string expires = ("<C=RED>Expired");
        if (Mail.ExpiryDate >= Scene.Envir.ServerTime)
            expires = ("<C=WHITE>" + Functions.GetString(Mail.ExpiryDate - Scene.Envir.ServerTime, false, false, false));

        ExpiryBox.Text = expires;

        MessageBox.Text = Mail.Message;
        // The box is never shorter than 150. For example, text needing 220 pixels makes it 220
        // high, and the attachments label, grid and button each move down by 70.
        MessageBox.Height = Max(150, MessageBox.GetAutoHeight());
        ItemsLabel.Y = MessageBox.Area.Bottom;
        Grid.Y = ItemsLabel.Area.Bottom;
        CollectAll.Y = Grid.Area.Bottom + 15;

        // The grid is cleared before the new mail's items are added, so attachments from an
        // earlier mail do not remain.
        Grid.Items.Clear();
        Grid.Items.AddRange(Mail.Items);

        Grid.UpdateDisplay();

        // The client height is recalculated last, after every Y has moved, so the window fits the
        // reflowed layout.
        AutoSetClientHeight();
    }

    #endregion

    #region Overrides
    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            case nameof(Mail):
                UpdateDisplay();
                break;
        }
    }

    #endregion
}
