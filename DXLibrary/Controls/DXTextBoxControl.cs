/*
 * Draws an edit box whose text, selection, limits and KeyPress handlers belong to a hidden
 * WinForms TextBox. Keys arrive from the manager only while this box is its ActiveTextBox, and
 * they become edits through Insert and Delete. Every text change goes back through the TextBox's
 * TextChanged event, which refreshes the label and raises PropertyChanged for Text. DXNumberBox
 * filters and parses that text into a clamped Value. DXNumberPadControl drives a DXNumberBox<long>
 * with on-screen keys.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DXLibrary.Controls;

/// <summary>
/// An edit box. Its text lives in a WinForms TextBox (TextBox: MaxLength, ReadOnly, selection and
/// its KeyPress handlers all work as usual); the box is drawn by the control itself. It edits with
/// the keys it gets while it is the manager's ActiveTextBox: printable characters, Backspace, Delete, the
/// arrows, Home/End and Ctrl+A/C/X/V. Enter, Escape and Tab go on to the parents.
/// </summary>
public class DXTextBoxControl : DXControl
{
    /// <summary>The WinForms text box that holds the text; its KeyPress runs before the box edits.</summary>
    public InputTextBox TextBox { get; } = new();

    /// <summary>
    /// Shows the text, or stars for a password. It is not interactable, so clicks reach the box.
    /// </summary>
    private readonly DXLabelControl _label;

    public override string Text
    {
        get => TextBox.Text;
        set => TextBox.Text = value ?? string.Empty;
    }

    public bool IsPassword { get => _IsPassword; set { if (SetProperty(ref _IsPassword, value)) UpdateDisplay(); } }
    private bool _IsPassword;

    public bool IsReadOnly
    {
        get => TextBox.ReadOnly;
        set { TextBox.ReadOnly = value; OnPropertyChanged(); }
    }

    public int MaxLength
    {
        get => TextBox.MaxLength;
        set { TextBox.MaxLength = value; OnPropertyChanged(); }
    }

    public bool MultiLine
    {
        get => TextBox.Multiline;
        set { TextBox.Multiline = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// False when there is no manager.
    /// </summary>
    protected bool IsActive => Manager?.ActiveTextBox == this;

    public DXTextBoxControl(DXControl parent) : base(parent)
    {
        BackColour = Color.FromArgb(16, 16, 16);
        BorderColour = DXButtonControl.FrameColour;
        Width = 100;
        Height = 20;

        _label = new DXLabelControl(this)
        {
            X = 3,
            YPercent = 0.5F,
            YPivot = 0.5F,
            IsInteractable = false,
        };

        // This is the one path by which typing, Insert, Delete and the Text setter reach the label
        // and PropertyChanged(Text), and DXNumberBox listens for that change.
        TextBox.TextChanged += (_, _) =>
        {
            UpdateDisplay();
            OnPropertyChanged(nameof(Text));
        };
    }

    private void UpdateDisplay()
    {
        string text = TextBox.Text;
        // A password shows one star per character, so "abc" is shown as "***".
        _label.Text = IsPassword ? new string('*', text.Length) : text;
        // Multi-line text wraps 3 pixels in from each side, to match the label's X of 3.
        _label.MaxWidth = MultiLine ? Area.Width - 6 : 0;
        _label.YPercent = _label.YPivot = MultiLine ? 0 : 0.5F;
    }

    /// <summary>Gives the box the keyboard.</summary>
    public void SetFocus()
    {
        if (Manager == null || Manager.ActiveTextBox == this) return;

        // The box that had focus is redrawn so that its caret goes away.
        Manager.ActiveTextBox?.InvalidateLayers();
        Manager.ActiveTextBox = this;
        InvalidateLayers();
    }

    /// <summary>
    /// The caret state last drawn; Process redraws only when CaretShown differs from it.
    /// </summary>
    private bool _caretShown;

    /// <summary>The caret blinks twice a second while the box has the keyboard.</summary>
    private bool CaretShown => IsActive && Manager != null && Manager.GameTime.Millisecond < 500;

    public override void Process()
    {
        base.Process();
        // The box is redrawn only when the caret changes: it is shown while GameTime's
        // milliseconds are 0 to 499 and hidden from 500 to 999.
        if (CaretShown == _caretShown) return;
        _caretShown = CaretShown;
        InvalidateLayers();
    }

    public override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        SetFocus();
        // A click puts the caret at the end of the text and clears the selection; the click
        // position is not used.
        TextBox.SelectionStart = TextBox.TextLength;
        TextBox.SelectionLength = 0;
    }

    public override void OnKeyPress(KeyPressEventArgs e)
    {
        // The TextBox's own KeyPress handlers run first. One that sets Handled stops both the edit
        // and the parents.
        if (IsActive) TextBox.RaiseKeyPress(e);
        if (e.Handled) return;

        base.OnKeyPress(e);
        // Alt alone blocks typing, but Ctrl+Alt (AltGr) characters still go through.
        if (e.Handled || !FinalEnabled || !IsActive || Manager.Alt && !Manager.Ctrl) return;

        switch (e.KeyChar)
        {
            // These keys return unhandled so that parents can act on them (a window closes on
            // Escape).
            case '\r' when !MultiLine:
            case (char)Keys.Escape:
            case '\t':
                return;
            case '\b':
                // Backspace is marked handled even on a read-only box.
                if (!TextBox.ReadOnly) Delete(-1);
                e.Handled = true;
                return;
        }

        // Other control characters, such as those made by Ctrl+letter, are swallowed here; the
        // shortcuts themselves act in OnKeyDown.
        if (char.IsControl(e.KeyChar) && e.KeyChar != '\r')
        {
            e.Handled = true;
            return;
        }

        Insert(e.KeyChar == '\r' ? Environment.NewLine : e.KeyChar.ToString());
        e.Handled = true;
    }

    public override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Handled || !FinalEnabled || !IsActive) return;

        switch (e.KeyCode)
        {
            case Keys.Enter:
            case Keys.Escape:
            case Keys.Tab:
                return;
            case Keys.Left:
                TextBox.SelectionLength = 0;
                // Left collapses the selection and moves one place left of its start, stopping at
                // 0.
                TextBox.SelectionStart = Math.Max(0, TextBox.SelectionStart - 1);
                break;
            case Keys.Right:
                // Right moves one place past the end of the selection: a start of 2 and a length
                // of 3 give 6, capped at the text length.
                TextBox.SelectionStart = Math.Min(TextBox.TextLength, TextBox.SelectionStart + TextBox.SelectionLength + 1);
                TextBox.SelectionLength = 0;
                break;
            case Keys.Home:
                TextBox.SelectionStart = 0;
                TextBox.SelectionLength = 0;
                break;
            case Keys.End:
                TextBox.SelectionStart = TextBox.TextLength;
                TextBox.SelectionLength = 0;
                break;
            case Keys.Delete:
                if (!TextBox.ReadOnly) Delete(1);
                break;
            case Keys.A when e.Control:
                TextBox.SelectAll();
                break;
            case Keys.C when e.Control:
                // Nothing is copied from a password box.
                if (TextBox.SelectionLength > 0 && !IsPassword) Clipboard.SetText(TextBox.SelectedText);
                break;
            case Keys.X when e.Control:
                if (TextBox.SelectionLength > 0 && !IsPassword && !TextBox.ReadOnly)
                {
                    Clipboard.SetText(TextBox.SelectedText);
                    // With a selection present, direction 0 removes just the selection.
                    Delete(0);
                }
                break;
            case Keys.V when e.Control:
                // Paste goes through Insert, so read-only, newline stripping, MaxLength and
                // DXNumberBox's character filter all apply.
                if (Clipboard.ContainsText()) Insert(Clipboard.GetText());
                break;
            default:
                // Function keys and Alt combinations stay unhandled for the parents; every other
                // key reaches the Handled line below.
                if (e.KeyCode is >= Keys.F1 and <= Keys.F24 || e.Alt) return;
                break;
        }

        e.Handled = true;
        InvalidateLayers();
    }

    /// <summary>Replaces the selection with text, keeping to MaxLength and ReadOnly.</summary>
    protected virtual void Insert(string text)
    {
        if (TextBox.ReadOnly) return;
        // A single-line box strips CR and LF, so a pasted line break vanishes.
        if (!MultiLine) text = text.Replace("\r", string.Empty).Replace("\n", string.Empty);

        string current = TextBox.Text;
        // The selection is clamped to the text before it is used.
        int start = Math.Min(TextBox.SelectionStart, current.Length);
        int length = Math.Min(TextBox.SelectionLength, current.Length - start);

        // The room counts what the selection frees: MaxLength 10, 8 characters with 3 selected
        // gives room 5, so pasting "abcdefg" inserts "abcde".
        int room = TextBox.MaxLength - (current.Length - length);
        // A full box with nothing selected drops the insert.
        if (room <= 0) return;
        if (text.Length > room) text = text.Substring(0, room);

        TextBox.Text = current.Substring(0, start) + text + current.Substring(start + length);
        TextBox.SelectionStart = start + text.Length;
        TextBox.SelectionLength = 0;
    }

    /// <summary>Removes the selection, or one character before (-1) or after (1) the caret.</summary>
    private void Delete(int direction)
    {
        string current = TextBox.Text;
        int start = Math.Min(TextBox.SelectionStart, current.Length);
        int length = Math.Min(TextBox.SelectionLength, current.Length - start);

        if (length == 0)
        {
            // With no selection, Backspace at 0 and Delete at the end do nothing. In "abc" with
            // the caret at 2, Backspace removes 'b' and leaves the caret at 1.
            if (direction < 0 && start > 0) { start--; length = 1; }
            else if (direction > 0 && start < current.Length) length = 1;
            else return;
        }

        TextBox.Text = current.Remove(start, length);
        TextBox.SelectionStart = start;
        TextBox.SelectionLength = 0;
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // The _label check covers property changes made before the constructor has created the
        // label.
        if (propertyName is nameof(Area) or nameof(MultiLine) && _label != null)
            UpdateDisplay();
    }

    public override void Draw()
    {
        base.Draw();

        if (!CaretShown) return;

        string before = TextBox.Text.Substring(0, Math.Min(TextBox.SelectionStart, TextBox.TextLength));
        if (IsPassword) before = new string('*', before.Length);
        // The caret sits after the text before it, measured in the label's font (as stars for a
        // password); a multi-line box puts it at the label's left edge.
        float x = _label.Area.X + (MultiLine ? 0 : MeasureWidth(before));
        // A caret 1 pixel wide, inset 3 pixels from the top and the bottom.
        FillRectangle(new RectangleF(x, 3, 1, Area.Height - 6), _label.FontColour);
    }

    private float MeasureWidth(string text)
    {
        // Empty text returns 0 without creating a font.
        if (text.Length == 0) return 0;
        using Font font = _label.CreateFont();
        using Bitmap bitmap = new(1, 1);
        using Graphics graphics = Graphics.FromImage(bitmap);
        // GenericTypographic is cloned so that the shared instance is not changed.
        // MeasureTrailingSpaces counts spaces before the caret, which MeasureString otherwise
        // ignores.
        StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone();
        format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
        return graphics.MeasureString(text, font, PointF.Empty, format).Width;
    }

    public override void CopyFrom(DXControl control)
    {
        base.CopyFrom(control);

        // Only the box's settings are copied here.
        if (control is not DXTextBoxControl box) return;

        IsPassword = box.IsPassword;
        IsReadOnly = box.IsReadOnly;
        MaxLength = box.MaxLength;
        MultiLine = box.MultiLine;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing) TextBox.Dispose();
    }

    /// <summary>A WinForms TextBox whose KeyPress the DX box raises for the keys it receives.</summary>
    public class InputTextBox : System.Windows.Forms.TextBox
    {
        /// <summary>
        /// Makes the protected OnKeyPress callable from the DX box.
        /// </summary>
        public void RaiseKeyPress(KeyPressEventArgs e) => OnKeyPress(e);
    }
}

/// <summary>A text box for a number of type T between MinValue and MaxValue; typing keeps Value in range.</summary>
public class DXNumberBox<T> : DXTextBoxControl where T : struct, IComparable<T>
{
    public T MinValue { get; set; }
    public T MaxValue { get; set; }

    public T Value
    {
        get => _Value;
        set
        {
            // The value is clamped, and the text is written only if it differs. With a range of 1
            // to 100, setting 250 shows "100" and stores 100.
            value = Clamp(value);
            string text = value.ToString();
            if (Text != text) Text = text;
            SetProperty(ref _Value, value);
        }
    }
    private T _Value;

    /// <summary>False: typing is ignored (the value is set by the owner).</summary>
    public bool IsEditable { get; set; } = true;

    public DXNumberBox(DXControl parent, T minValue, T maxValue) : base(parent)
    {
        MinValue = minValue;
        MaxValue = maxValue;
        // The box starts with its minimum.
        Value = minValue;

        // Every text change, typed or assigned, is parsed back into Value.
        PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Text)) ReadText(); };
    }

    private T Clamp(T value)
    {
        if (value.CompareTo(MinValue) < 0) return MinValue;
        if (value.CompareTo(MaxValue) > 0) return MaxValue;
        return value;
    }

    /// <summary>
    /// Stops the nested call when setting Value rewrites Text, as it does for a number above
    /// MaxValue.
    /// </summary>
    private bool _reading;

    /// <summary>Typed text becomes Value; a number above MaxValue is put back in range, one below MinValue stays as typed (Value keeps the last number in range).</summary>
    private void ReadText()
    {
        if (_reading) return;
        _reading = true;
        try
        {
            // Empty text leaves Value unchanged.
            if (string.IsNullOrEmpty(Text)) return;

            T parsed;
            try
            {
                // Text that does not parse, such as "-" or "1.2" for long, leaves Value unchanged.
                parsed = (T)Convert.ChangeType(Text, typeof(T));
            }
            catch (Exception ex) when (ex is FormatException or OverflowException)
            {
                return;
            }

            // With a range of 10 to 500, typing "5" leaves Value unchanged, "50" sets it to 50,
            // and "5000" sets it to 500 and rewrites the text as "500".
            if (parsed.CompareTo(MinValue) >= 0) Value = parsed;
        }
        finally
        {
            _reading = false;
        }
    }

    protected override void Insert(string text)
    {
        if (!IsEditable) return;

        foreach (char c in text)
            if (!char.IsDigit(c) && c != '-' && c != '.' && c != ',') return;

        base.Insert(text);
    }

    /// <summary>Once the box no longer has the keyboard, its text shows Value again (an emptied box shows the value kept).</summary>
    public override void Process()
    {
        base.Process();
        // Once focus leaves, text below the minimum or empty text is replaced: "5" typed with a
        // minimum of 10 shows the last kept value.
        if (!IsActive && Text != Value.ToString()) Text = Value.ToString();
    }
}

/// <summary>A number box with buttons for the digits, clear, back and the maximum.</summary>
public class DXNumberPadControl : DXControl
{
    public DXNumberBox<long> NumberBox { get; }

    public long Value
    {
        get => NumberBox.Value;
        set => NumberBox.Value = value;
    }

    public DXNumberPadControl(DXControl parent, long minValue, long maxValue) : base(parent)
    {
        const int size = 40, gap = 5;

        NumberBox = new DXNumberBox<long>(this, minValue, maxValue)
        {
            Width = size * 3 + gap * 2,
            Height = 22,
        };
        // Forwards the box's Value change as this control's own Value change.
        NumberBox.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(NumberBox.Value)) OnPropertyChanged(nameof(Value)); };

        string[] keys = { "7", "8", "9", "4", "5", "6", "1", "2", "3", "C", "0", "<" };
        for (int i = 0; i < keys.Length; i++)
        {
            string key = keys[i];
            DXButtonControl button = new(this)
            {
                X = i % 3 * (size + gap),
                Y = NumberBox.Area.Bottom + gap + i / 3 * (size / 2 + gap),
                Width = size,
                Height = size / 2,
                Text = key,
            };
            button.MouseClick += (_, _) => Press(key);
            // A double click presses the key as well.
            button.MouseDoubleClick += (_, _) => Press(key);
        }

        DXButtonControl max = new(this)
        {
            X = 0,
            Y = NumberBox.Area.Bottom + gap + 4 * (size / 2 + gap),
            Width = size * 3 + gap * 2,
            Height = size / 2,
            Text = "Max",
        };
        // _emptied is left as it is, so after Max the next digit appends unless the pad is still
        // in its emptied state.
        max.MouseClick += (_, _) => Value = NumberBox.MaxValue;

        Width = size * 3 + gap * 2;
        Height = max.Area.Bottom;
    }

    /// <summary>At the start, after C, or after < on the last digit, the value shown is the minimum and the next digit replaces it.</summary>
    private bool _emptied = true;

    private void Press(string key)
    {
        string text = NumberBox.Text ?? string.Empty;
        switch (key)
        {
            case "C":
                _emptied = true;
                // Resetting to the minimum rewrites the box's text through the Value setter.
                Value = NumberBox.MinValue;
                return;
            case "<":
                // "123" becomes "12"; removing the last digit shows the minimum.
                text = text.Length > 1 ? text.Substring(0, text.Length - 1) : string.Empty;
                _emptied = text.Length == 0;
                if (text.Length == 0) Value = NumberBox.MinValue;
                else NumberBox.Text = text;
                return;
            default:
                // A digit replaces the text "0" or the emptied state, and otherwise appends. The
                // result passes through ReadText, so "53" then 7 with a maximum of 100 becomes
                // "100".
                NumberBox.Text = text == "0" || _emptied ? key : text + key;
                _emptied = false;
                return;
        }
    }
}
