/*
 * Builds two modal dialogs on the window control: a message box whose visible buttons come from
 * flags or from the actions given to it, and a one-line text prompt. In the message box each
 * button looks up its action only when clicked, runs it, then disposes the box. Showing a button
 * reruns the layout, which centres the visible buttons and resizes the window to fit. Both dialogs
 * let the base key handling go first, then treat Enter and Escape as default buttons. The text
 * prompt places its controls once, in the constructor, below the message as it is sized at that
 * moment.
 */
using System.Drawing;
using System.Windows.Forms;
using DXLibrary.Enums;

namespace DXLibrary.Controls;

/// <summary>
/// A modal question: Title and Message from language keys, and the OK/Yes/No/Cancel buttons the
/// flags ask for (setting an action also shows its button; a box made without flags shows OK, or
/// Yes and No once it is given a YesAction). A button runs its action and closes the box; Enter
/// answers OK or Yes, Escape answers Cancel or No. ProcessAction runs every frame while the box is
/// open.
/// </summary>
public class DXMessageBoxControl : DXWindowControl
{
    public DXLabelControl Message { get; }
    public DXButtonControl OKButton { get; }
    public DXButtonControl YesButton { get; }
    public DXButtonControl NoButton { get; }
    public DXButtonControl CancelButton { get; }

    /// <summary>
    /// Setting a non-null action shows its button; setting null leaves the button as it is.
    /// </summary>
    public Action OKAction { get => _OKAction; set { _OKAction = value; if (value != null) ShowButton(OKButton); } }
    private Action _OKAction;
    public Action YesAction
    {
        get => _YesAction;
        set
        {
            _YesAction = value;
            if (value == null) return;

            // In a box made without flags the default OK gives way to a Yes/No pair, unless an OK
            // action is already set; a later OKAction shows OK again beside them.
            if (_buttonsFromActions && OKAction == null)
            {
                OKButton.IsVisible = false;
                NoButton.IsVisible = true;
            }
            ShowButton(YesButton);
        }
    }
    private Action _YesAction;
    public Action NoAction { get => _NoAction; set { _NoAction = value; if (value != null) ShowButton(NoButton); } }
    private Action _NoAction;

    /// <summary>True for a box made without button flags: its actions choose the buttons.</summary>
    private readonly bool _buttonsFromActions;

    /// <summary>
    /// The flag is set only after the chained constructor has shown OK and laid it out.
    /// </summary>
    public DXMessageBoxControl(DXControl parent, Enum titleKey, Enum messageKey) : this(parent, titleKey, messageKey, DXMessageButton.Ok)
    {
        _buttonsFromActions = true;
    }

    public DXMessageBoxControl(DXControl parent, Enum titleKey, Enum messageKey, DXMessageButton buttons) : base(parent)
    {
        Modal = true;
        Footer.IsVisible = false;

        Title.TranslationKey = titleKey;

        Message = new DXLabelControl(ClientArea)
        {
            Y = 15,
            XPercent = 0.5F,
            XPivot = 0.5F,
            MaxWidth = 330,
            TextXPercent = 0.5F,
            TextXPivot = 0.5F,
        };
        Message.TranslationKey = messageKey;
        // When the message wraps or is translated again, its area changes, and the buttons and
        // window size follow it.
        Message.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Area)) LayoutButtons(); };

        // Each button gets a getter rather than the action itself, so the action assigned after
        // construction is the one that runs; Cancel has none and only closes.
        OKButton = CreateButton("OK", () => OKAction);
        YesButton = CreateButton("Yes", () => YesAction);
        NoButton = CreateButton("No", () => NoAction);
        CancelButton = CreateButton("Cancel", () => null);

        OKButton.IsVisible = buttons.HasFlag(DXMessageButton.Ok);
        YesButton.IsVisible = buttons.HasFlag(DXMessageButton.Yes);
        NoButton.IsVisible = buttons.HasFlag(DXMessageButton.No);
        CancelButton.IsVisible = buttons.HasFlag(DXMessageButton.Cancel);

        // Closing from the title bar disposes the box without running any action.
        CloseButton.MouseClick += (_, _) => Dispose();

        LayoutButtons();
        BringToFront();
    }

    private DXButtonControl CreateButton(string text, Func<Action> action)
    {
        DXButtonControl button = new(ClientArea)
        {
            Width = 80,
            Height = 24,
            Text = text,
            IsVisible = false,
        };
        button.MouseClick += (_, _) =>
        {
            // Clicks that arrive after the box is disposed do nothing.
            if (IsDisposed) return;
            action()?.Invoke();
            Dispose();
        };
        return button;
    }

    private void ShowButton(DXButtonControl button)
    {
        button.IsVisible = true;
        LayoutButtons();
    }

    /// <summary>
    /// The fixed order OK, Yes, No, Cancel is the left-to-right order; the null check covers calls
    /// made before all four exist.
    /// </summary>
    private IEnumerable<DXButtonControl> Buttons => new[] { OKButton, YesButton, NoButton, CancelButton }.Where(x => x != null && x.IsVisible);

    /// <summary>Centres the shown buttons under the message and fits the window around them.</summary>
    private void LayoutButtons()
    {
        // CancelButton is assigned last of the four, so layout waits until every button exists;
        // message area changes before then are skipped, and the constructor's own call does the
        // first layout.
        if (CancelButton == null) return;

        List<DXButtonControl> buttons = Buttons.ToList();
        // Buttons are 80 wide at a 90 pitch, so a row of n spans n*90-10. For example, two buttons
        // under a 200-wide message: width = max(360, 230, 200) = 360, x = (360-170)/2 = 95, and
        // the buttons sit at 95 and 185.
        float width = Math.Max(360, Math.Max(Message.Area.Width + 30, buttons.Count * 90 + 20));
        float x = (width - (buttons.Count * 90 - 10)) / 2;
        float y = Message.Area.Bottom + 20;
        foreach (DXButtonControl button in buttons)
        {
            button.X = x;
            button.Y = y;
            x += 90;
        }

        // 24 is the button height and 15 the bottom margin.
        SetClientSize(width, y + 24 + 15);
    }

    public override void OnKeyPress(KeyPressEventArgs e)
    {
        base.OnKeyPress(e);
        if (e.Handled) return;

        // Enter prefers OK over Yes and Escape prefers Cancel over No, so a Yes/No box answers No
        // on Escape.
        DXButtonControl button = e.KeyChar switch
        {
            '\r' => OKButton.IsVisible ? OKButton : YesButton.IsVisible ? YesButton : null,
            (char)Keys.Escape => CancelButton.IsVisible ? CancelButton : NoButton.IsVisible ? NoButton : null,
            _ => null,
        };
        // A disabled or hidden default leaves the key unhandled.
        if (button == null || !button.FinalEnabled) return;

        button.InvokeMouseClick();
        e.Handled = true;
    }
}

/// <summary>A modal box asking for one line of text: Confirm closes it after its handlers have read InputBox.</summary>
public class DXTextInputWindow : DXWindowControl
{
    public DXLabelControl Message { get; }
    public DXTextBoxControl InputBox { get; }
    /// <summary>
    /// A second name for the same text box.
    /// </summary>
    public DXTextBoxControl InputTextBox => InputBox;
    public DXButtonControl ConfirmButton { get; }
    public DXButtonControl CancelButton { get; }

    public DXTextInputWindow(DXControl parent, Enum titleKey, Enum messageKey) : base(parent)
    {
        Modal = true;
        Footer.IsVisible = false;
        Title.TranslationKey = titleKey;

        Message = new DXLabelControl(ClientArea)
        {
            X = 15,
            Y = 15,
            MaxWidth = 300,
        };
        Message.TranslationKey = messageKey;

        // Placed from the message's area at this moment; a later change in the message's size does
        // not move it.
        InputBox = new DXTextBoxControl(ClientArea)
        {
            X = 15,
            Y = Message.Area.Bottom + 10,
            Width = 300,
        };

        // X 145 ends Confirm 10 short of Cancel at 235, and Cancel ends at 315, the text box's
        // right edge.
        ConfirmButton = new ClosingButton(ClientArea, this)
        {
            X = 15 + 300 - 170,
            Y = InputBox.Area.Bottom + 15,
            Width = 80,
            Height = 24,
            Text = "OK",
        };

        CancelButton = new DXButtonControl(ClientArea)
        {
            X = 15 + 300 - 80,
            Y = ConfirmButton.Y,
            Width = 80,
            Height = 24,
            Text = "Cancel",
        };
        CancelButton.MouseClick += (_, _) => Dispose();
        CloseButton.MouseClick += (_, _) => Dispose();

        AutoSetClientWidth(15);
        AutoSetClientHeight(15);
        BringToFront();
        InputBox.SetFocus();
    }

    public override void OnKeyPress(KeyPressEventArgs e)
    {
        base.OnKeyPress(e);
        if (e.Handled) return;

        switch (e.KeyChar)
        {
            case '\r':
                ConfirmButton.InvokeMouseClick();
                e.Handled = true;
                break;
            // Escape closes without running Confirm's handlers, so nothing is read from the box.
            case (char)Keys.Escape:
                Dispose();
                e.Handled = true;
                break;
        }
    }

    /// <summary>Runs the click handlers first, then closes the window.</summary>
    private class ClosingButton(DXControl parent, DXWindowControl window) : DXButtonControl(parent)
    {
        public override void OnMouseClick(MouseEventArgs e)
        {
            // A disabled button neither runs its handlers nor closes the window.
            if (!FinalEnabled) return;
            base.OnMouseClick(e);
            // A handler may already have closed the window, so it is disposed only if still open.
            if (!window.IsDisposed) window.Dispose();
        }
    }
}
