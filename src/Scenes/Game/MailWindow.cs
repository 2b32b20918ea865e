/*
 * Lists the player's mail, one MailListItem per mail, under sender and expiry headers, with
 * buttons to collect or delete everything. Both buttons only enqueue a request to the server and
 * respond to left clicks only, and only while the list has at least one entry. Show reports the
 * window's opening to the scene.
 */
using DXLibrary.Controls;
using DXLibrary.Envir;
using Shared;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using System.Drawing;
using System.Windows.Forms;

namespace Game.Scenes.Game;

public class MailWindow : DXWindowControl
{
    #region Declarations

    public GameScene Scene { get; }
    public DXListBoxControl<UserMail> MailListBox { get; set; }

    public DXButtonControl CollectAllButton { get; set; }
    public DXButtonControl DeleteAllButton { get; set; }

    #endregion


    public MailWindow(GameScene scene)
        : base(scene)
    {
        Scene = scene;

        Footer.IsVisible = false;
        Title.TranslationKey = LanguageKey.MailWindowTitle;
        IsVisible = false;

        DXLabelControl senderLabel = new DXLabelControl(ClientArea)
        {
            Y = 10,
            X = 55,
            Width = 150,
            Height = 25,
            TextXPivot = 0.5F,
            TextXPercent = 0.5F,
            TextYPivot = 0.5F,
            TextYPercent = 0.5F,
            FontColour = Color.Cornsilk,
            FontStyle = FontStyle.Bold,
            TranslationKey = LanguageKey.Sender
        };

        // The expiry header copies the sender header's styling and sits directly to its right. Its
        // width of 100 matches the expiry column in each MailListItem.
        DXControl expiryLabel = new DXLabelControl(ClientArea);
        expiryLabel.CopyFrom(senderLabel);
        expiryLabel.X = senderLabel.Area.Right;
        expiryLabel.Width = 100;
        expiryLabel.TranslationKey = LanguageKey.Expires;

        // The 305-pixel width spans the list rows, and FullItemWidth stretches each row to that
        // width.
        MailListBox = new DXListBoxControl<UserMail>(ClientArea, item => new MailListItem(item, Scene))
        {
            X = 15,
            Y = senderLabel.Area.Bottom + 5,
            Width = 305,
            Height = 300,
            FullItemWidth = true
        };



        // An X of -15, with an X pivot and percent of 1, aligns the button's right edge 15 pixels
        // inside the client area's right edge.
        CollectAllButton = new DXButtonControl(ClientArea)
        {
            X = -15,
            XPercent = 1F,
            XPivot = 1,
            Y = MailListBox.Area.Bottom + 10,
            Width = 120,

            Index = 13,
            Slice = new DXSlice(10),
            LabelTranslationKey = LanguageKey.CollectAll
        };
        CollectAllButton.MouseClick += CollectAllButtonMouseClick;

        DeleteAllButton = new DXButtonControl(ClientArea);
        DeleteAllButton.CopyFrom(CollectAllButton);
        // Moving 125 to the left leaves the copied 120-wide button a 5-pixel gap from Collect All.
        DeleteAllButton.X -= 125;
        DeleteAllButton.LabelTranslationKey = LanguageKey.DeleteAll;
        DeleteAllButton.MouseClick += DeleteAllButtonMouseClick;

        AutoSetClientWidth();
        AutoSetClientHeight();
    }

    private void CollectAllButtonMouseClick(object sender, MouseEventArgs e)
    {
        // Right clicks and clicks on an empty list send nothing.
        if (e.Button != MouseButtons.Left || MailListBox.Count == 0)
            return;

        Scene.Envir.Enqueue(new MailCollectAll());
    }

    private void DeleteAllButtonMouseClick(object sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left || MailListBox.Count == 0)
            return;

        // The request carries no mail ids, so the server decides which mail it covers.
        Scene.Envir.Enqueue(new MailDeleteAll());
    }

    #region Overrides

    public override void Show()
    {
        base.Show();

        Scene.WindowOpened(WindowType.MailWindow);
    }

    #endregion
}
