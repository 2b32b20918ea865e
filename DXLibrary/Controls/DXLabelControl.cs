/*
 * Turns marked-up text into placed pieces and draws them into the control's texture. UpdateLabel
 * drives the work: Parse splits the text into runs carrying a colour, button number or item id.
 * Layout measures them with the shared Measure graphics, wraps them and replaces them with
 * per-line pieces. The label resizes, then PlaceRuns puts a DXTextControl child on each button
 * piece and a DXImageControl child on each item icon. CreateTexture later reads the same pieces
 * and TextOrigin to paint them. Setting Width and Height inside UpdateLabel raises Area changes,
 * so the _updating flag keeps that handler from placing the pieces a second time.
 */
using System.Drawing;
using System.Drawing.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DXLibrary.Envir;

namespace DXLibrary.Controls;

/// <summary>
/// Text drawn with System.Drawing into the control's texture. Unless Width/Height are set the label
/// fits its text. The text may hold colour runs (&lt;C=Red&gt;..&lt;/C&gt; or &lt;COLOUR=Red&gt;..&lt;/COLOUR&gt;,
/// a colour name or ARGB number), item icons (&lt;ITEM=id&gt;) and buttons (&lt;B=n&gt;..&lt;/B&gt;, each a DXTextControl in
/// Buttons). TextX/TextY and the Text*Percent/Pivot values place the text inside the label.
/// </summary>
public class DXLabelControl : DXControl
{
    /// <summary>
    /// A 1×1 bitmap's graphics, used only for measuring; MeasureWidth locks it because it is static
    /// and shared by every label.
    /// </summary>
    private static readonly Graphics Measure = Graphics.FromImage(new Bitmap(1, 1));
    /// <summary>
    /// The same format is used for measuring and drawing, so drawn pieces line up with their
    /// measured bounds; measuring trailing spaces makes a word's width include the space after it.
    /// </summary>
    private static readonly StringFormat TextFormat = CreateTextFormat();
    /// <summary>
    /// Groups 1 and 2 are an opening tag and its value; group 3 is a closing tag. ITEM has no
    /// closing form, and matching ignores case.
    /// </summary>
    private static readonly Regex Markup = new(@"<(C|COLOUR|ITEM|B)=([^>]*)>|</(C|COLOUR|B)>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public float FontSize { get => _FontSize; set { if (SetProperty(ref _FontSize, value)) UpdateLabel(); } }
    private float _FontSize = 9F;

    public FontStyle FontStyle { get => _FontStyle; set { if (SetProperty(ref _FontStyle, value)) UpdateLabel(); } }
    private FontStyle _FontStyle;

    public Color FontColour { get => _FontColour; set => SetProperty(ref _FontColour, value); }
    private Color _FontColour = Color.White;

    public bool Outline { get => _Outline; set => SetProperty(ref _Outline, value); }
    private bool _Outline;

    public Color OutlineColour { get => _OutlineColour; set => SetProperty(ref _OutlineColour, value); }
    private Color _OutlineColour = Color.Black;

    /// <summary>Lines wrap at this width (0: only at line breaks, or at a set Width).</summary>
    public float MaxWidth { get => _MaxWidth; set { if (SetProperty(ref _MaxWidth, value)) UpdateLabel(); } }
    private float _MaxWidth;

    /// <summary>The height follows the wrapped text even when Height has been set.</summary>
    public bool AutoHeight { get => _AutoHeight; set { if (SetProperty(ref _AutoHeight, value)) UpdateLabel(); } }
    private bool _AutoHeight;

    public float TextX { get => _TextX; set => SetProperty(ref _TextX, value); }
    private float _TextX;
    public float TextY { get => _TextY; set => SetProperty(ref _TextY, value); }
    private float _TextY;
    public float TextXPercent { get => _TextXPercent; set => SetProperty(ref _TextXPercent, value); }
    private float _TextXPercent;
    public float TextXPivot { get => _TextXPivot; set => SetProperty(ref _TextXPivot, value); }
    private float _TextXPivot;
    public float TextYPercent { get => _TextYPercent; set => SetProperty(ref _TextYPercent, value); }
    private float _TextYPercent;
    public float TextYPivot { get => _TextYPivot; set => SetProperty(ref _TextYPivot, value); }
    private float _TextYPivot;

    /// <summary>Played when the label is clicked.</summary>
    public DXSound Sound { get; set; }

    /// <summary>
    /// One control per button piece, not per tag: a button run wrapped over two lines gets two
    /// controls with the same Button number.
    /// </summary>
    public List<DXTextControl> Buttons { get; } = new();
    /// <summary>
    /// One icon per placed ITEM tag, reused in order by PlaceRuns.
    /// </summary>
    private readonly List<DXImageControl> _itemIcons = new();

    /// <summary>A text set anew, even the same text, gets new buttons: the old ones go with the handlers wired to them.</summary>
    public override string Text
    {
        get => base.Text;
        set
        {
            // When the text is unchanged, PlaceRuns rebuilds the buttons from the current pieces
            // right away. A changed text reaches UpdateLabel through the Text property change
            // instead.
            if (Buttons.Count > 0)
            {
                foreach (DXTextControl button in Buttons) button.Dispose();
                Buttons.Clear();
                if (value == base.Text) PlaceRuns();
            }
            base.Text = value;
        }
    }

    /// <summary>
    /// After UpdateLabel this holds the placed pieces from Layout, not the parsed runs;
    /// _textureSize is the last Area size handled.
    /// </summary>
    private List<Run> _runs = new();
    private SizeF _textSize, _textureSize;
    private bool _updating;

    /// <summary>
    /// Button -1 means not a button and Item -1 means not an icon; Bounds is relative to
    /// TextOrigin.
    /// </summary>
    private class Run
    {
        public string Text;
        public Color? Colour;
        public int Button = -1;
        public long Item = -1;
        public RectangleF Bounds;
    }

    public DXLabelControl()
    {
    }

    public DXLabelControl(DXControl parent) : base(parent)
    {
    }

    /// <summary>The settings' font at FontSize times the settings' FontScale.</summary>
    internal Font CreateFont()
    {
        string name = Manager?.Settings?.DefaultFontName;
        float scale = Manager?.Settings?.FontScale ?? 1F;
        // An empty font name falls back to the generic sans-serif family, and a scale of zero or
        // less counts as 1; FontSize 9 at scale 1.5 gives a 13.5 font.
        return new Font(string.IsNullOrEmpty(name) ? FontFamily.GenericSansSerif.Name : name, FontSize * (scale > 0 ? scale : 1F), FontStyle);
    }

    public override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);
        // The click sound plays only after base handling and only while the label is enabled.
        if (FinalEnabled) Sound?.Play();
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            // Text or parent changes re-parse and re-measure everything.
            case nameof(Text):
            case nameof(Parent):
                UpdateLabel();
                break;
            case nameof(Area):
                // A size change re-places the children and redraws. During UpdateLabel the
                // re-placing is skipped, because UpdateLabel calls PlaceRuns itself once both
                // sizes are set.
                if (Area.Size == _textureSize) break;
                _textureSize = Area.Size;
                if (!_updating) PlaceRuns();
                TextureValid = false;
                break;
            case nameof(TextX):
            case nameof(TextY):
            case nameof(TextXPercent):
            case nameof(TextXPivot):
            case nameof(TextYPercent):
            case nameof(TextYPivot):
            case nameof(FontColour):
            case nameof(Outline):
            case nameof(OutlineColour):
                // These values move or recolour the text but do not change its measured size, so
                // the pieces are only re-placed and the texture redrawn.
                if (!_updating) PlaceRuns();
                TextureValid = false;
                break;
        }
    }

    /// <summary>The width text wraps at: MaxWidth, else a set width, else none.</summary>
    private float WrapWidth => MaxWidth > 0 ? MaxWidth : WidthSet ? Area.Width - TextX : 0;

    /// <summary>Re-measures the text, re-sizes an auto-sized label and redraws.</summary>
    public void UpdateLabel()
    {
        // Returns at once when called again from inside the resize below.
        if (_updating) return;
        _updating = true;
        try
        {
            _runs = Parse(Text ?? string.Empty);
            _textSize = Layout(_runs, WrapWidth);

            // Only runs when a dimension is auto-sized or AutoHeight is on; a label with both
            // sizes set keeps them.
            if (!WidthSet || AutoHeight || !HeightSet)
            {
                // The Set flags are saved and restored, so sizing from the text does not count as
                // a set size and the next text resizes again. Example: text 40.3 wide with TextX 2
                // gives Width 43.
                bool widthSet = WidthSet, heightSet = HeightSet;
                if (!widthSet) Width = (float)Math.Ceiling(_textSize.Width + TextX);
                if (!heightSet || AutoHeight) Height = (float)Math.Ceiling(_textSize.Height + TextY);
                WidthSet = widthSet;
                HeightSet = heightSet;
            }

            PlaceRuns();
            TextureValid = false;
        }
        finally
        {
            _updating = false;
        }
    }

    /// <summary>The height the text needs at the label's width.</summary>
    public int GetAutoHeight()
    {
        // Measures a fresh parse of the text without touching _runs or the label's size.
        return (int)Math.Ceiling(Layout(Parse(Text ?? string.Empty), WrapWidth).Height + TextY);
    }

    public override void CopyFrom(DXControl control)
    {
        base.CopyFrom(control);

        if (control is not DXLabelControl label) return;

        // Fields are written directly, so none of the setters' relayouts run; the one UpdateLabel
        // at the end measures once for all of them.
        _FontSize = label.FontSize;
        _FontStyle = label.FontStyle;
        _FontColour = label.FontColour;
        _Outline = label.Outline;
        _OutlineColour = label.OutlineColour;
        _MaxWidth = label.MaxWidth;
        _AutoHeight = label.AutoHeight;
        _TextX = label.TextX;
        _TextY = label.TextY;
        _TextXPercent = label.TextXPercent;
        _TextXPivot = label.TextXPivot;
        _TextYPercent = label.TextYPercent;
        _TextYPivot = label.TextYPivot;
        Sound = label.Sound;

        UpdateLabel();
    }

    #region Text layout

    private static List<Run> Parse(string text)
    {
        List<Run> runs = new();
        Stack<Color?> colours = new();
        Color? colour = null;
        int button = -1;
        int index = 0;

        foreach (Match match in Markup.Matches(text))
        {
            // Text before a tag becomes a run with the colour and button in effect at that point.
            if (match.Index > index)
                runs.Add(new Run { Text = text.Substring(index, match.Index - index), Colour = colour, Button = button });
            index = match.Index + match.Length;

            if (match.Groups[3].Success)
            {
                // Both /C and /COLOUR pop the colour stack; with an empty stack the colour returns
                // to default. /B just ends the button, because buttons do not nest.
                if (!match.Groups[3].Value.Equals("B", StringComparison.OrdinalIgnoreCase))
                    colour = colours.Count > 0 ? colours.Pop() : null;
                else
                    button = -1;
                continue;
            }

            string value = match.Groups[2].Value.Trim();
            switch (match.Groups[1].Value.ToUpperInvariant())
            {
                case "C":
                case "COLOUR":
                    // The previous colour is pushed so nesting restores it. In
                    // "<C=Red>a<C=Blue>b</C>c</C>", a is Red, b Blue, c Red, and text after the
                    // tags is default.
                    colours.Push(colour);
                    colour = ParseColour(value);
                    break;
                case "B":
                    // A non-numeric button value becomes button 0.
                    button = int.TryParse(value, out int b) ? b : 0;
                    break;
                case "ITEM":
                    // An icon run has empty text. An id that is not a number gives Item -1, so
                    // Layout treats it as empty text and no icon appears.
                    runs.Add(new Run { Text = string.Empty, Item = long.TryParse(value, out long id) ? id : -1, Colour = colour });
                    break;
            }
        }

        if (index < text.Length)
            runs.Add(new Run { Text = text.Substring(index), Colour = colour, Button = button });

        return runs;
    }

    private static Color? ParseColour(string value)
    {
        // An integer value is read as ARGB, for example -65536 is opaque red. An unknown name
        // gives null, which means the default colour.
        if (int.TryParse(value, out int argb)) return Color.FromArgb(argb);
        Color colour = Color.FromName(value);
        return colour.IsKnownColor ? colour : null;
    }

    private const int ItemIconSize = 24;

    /// <summary>Splits the runs into placed pieces (one per word group on a line) and returns the text's size.</summary>
    private SizeF Layout(List<Run> runs, float wrapWidth)
    {
        List<Run> placed = new();
        using Font font = CreateFont();
        // line is the current line's height; it starts at the font height and grows to the icon
        // size when an icon sits on the line.
        float lineHeight = font.GetHeight(Measure);
        float x = 0, y = 0, width = 0, height = 0, line = lineHeight;

        foreach (Run run in runs)
        {
            if (run.Item >= 0)
            {
                // An icon wraps when it would pass the wrap width, but never at the start of a
                // line.
                if (wrapWidth > 0 && x > 0 && x + ItemIconSize > wrapWidth) { y += line; x = 0; line = lineHeight; }
                run.Bounds = new RectangleF(x, y, ItemIconSize, ItemIconSize);
                placed.Add(run);
                x += ItemIconSize;
                line = Math.Max(line, ItemIconSize);
                width = Math.Max(width, x);
                height = Math.Max(height, y + line);
                continue;
            }

            // Explicit line breaks always start a new line, and CRLF is treated as one break.
            string[] lines = run.Text.Replace("\r\n", "\n").Split('\n');
            for (int l = 0; l < lines.Length; l++)
            {
                if (l > 0) { y += line; x = 0; line = lineHeight; }

                Run piece = null;
                // Splitting after whitespace keeps each space with its word: "go to town" yields
                // "go ", "to ", "town".
                foreach (string word in Regex.Split(lines[l], @"(?<=\s)"))
                {
                    if (word.Length == 0) continue;

                    // The wrap test ignores trailing spaces, so a space may hang past the edge.
                    // Because x > 0 is required, a single word wider than the wrap width still
                    // goes at the line start and overflows.
                    if (wrapWidth > 0 && x > 0 && x + MeasureWidth(word.TrimEnd(), font) > wrapWidth)
                    {
                        y += line; x = 0; line = lineHeight;
                        piece = null;
                    }

                    float w = MeasureWidth(word, font);
                    if (piece == null)
                    {
                        // Consecutive words on one line from the same run merge into one piece. A
                        // piece is always lineHeight tall, even on a line an icon made taller.
                        piece = new Run { Text = word, Colour = run.Colour, Button = run.Button, Bounds = new RectangleF(x, y, w, lineHeight) };
                        placed.Add(piece);
                    }
                    else
                    {
                        piece.Text += word;
                        piece.Bounds.Width += w;
                    }
                    x += w;
                    width = Math.Max(width, x);
                }
                // Empty lines still count toward the height.
                height = Math.Max(height, y + line);
            }
        }

        // The caller's list is overwritten with the placed pieces.
        runs.Clear();
        runs.AddRange(placed);
        return new SizeF(width, height);
    }

    private static float MeasureWidth(string text, Font font)
    {
        if (string.IsNullOrEmpty(text)) return 0;
        // Measure is static, so measuring is serialised across labels.
        lock (Measure)
            return Measure.MeasureString(text, font, PointF.Empty, TextFormat).Width;
    }

    private static StringFormat CreateTextFormat()
    {
        StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone();
        format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
        return format;
    }

    /// <summary>
    /// With TextXPercent and TextXPivot at 0.5, Area width 100 and text width 60, the origin X is
    /// 50 - 30 = 20 plus TextX, which centres the text.
    /// </summary>
    private PointF TextOrigin => new(
        TextX + TextXPercent * Area.Width - TextXPivot * _textSize.Width,
        TextY + TextYPercent * Area.Height - TextYPivot * _textSize.Height);

    /// <summary>Keeps the button and item-icon children on their runs.</summary>
    private void PlaceRuns()
    {
        PointF origin = TextOrigin;

        List<Run> buttons = _runs.Where(r => r.Button >= 0 && r.Text != null).ToList();
        List<Run> items = _runs.Where(r => r.Item >= 0).ToList();

        // Surplus children are disposed from the end; the rest are reused in order, and new ones
        // are added as needed.
        while (Buttons.Count > buttons.Count) { Buttons[^1].Dispose(); Buttons.RemoveAt(Buttons.Count - 1); }
        while (_itemIcons.Count > items.Count) { _itemIcons[^1].Dispose(); _itemIcons.RemoveAt(_itemIcons.Count - 1); }

        for (int i = 0; i < buttons.Count; i++)
        {
            if (i >= Buttons.Count) Buttons.Add(new DXTextControl(this));
            DXTextControl button = Buttons[i];
            button.Button = buttons[i].Button;
            // Position is truncated to whole pixels, and size is rounded up so the clickable area
            // covers the whole piece.
            button.Location = new Point((int)(origin.X + buttons[i].Bounds.X), (int)(origin.Y + buttons[i].Bounds.Y));
            button.Size = new Size((int)Math.Ceiling(buttons[i].Bounds.Width), (int)Math.Ceiling(buttons[i].Bounds.Height));
        }

        for (int i = 0; i < items.Count; i++)
        {
            if (i >= _itemIcons.Count)
                _itemIcons.Add(new DXImageControl(this) { IsInteractable = true });
            DXImageControl icon = _itemIcons[i];
            // The manager's callback fills the icon for the item id on every placement. The pivot,
            // percent, location and size set after it overwrite any values it gave for those.
            Manager?.CreateItemLabel?.Invoke(icon, items[i].Item);
            icon.YPivot = 0;
            icon.YPercent = 0;
            icon.Location = new Point((int)(origin.X + items[i].Bounds.X), (int)(origin.Y + items[i].Bounds.Y));
            icon.Size = new Size(ItemIconSize, ItemIconSize);
        }
    }

    #endregion

    #region Drawing

    protected override void CreateTexture()
    {
        // With no pieces nothing is drawn, and the texture is marked valid so it is not rebuilt
        // every frame.
        if (_runs.Count == 0)
        {
            TextureValid = true;
            return;
        }

        PointF origin = TextOrigin;
        float right = 0, bottom = 0;
        foreach (Run run in _runs)
        {
            right = Math.Max(right, origin.X + run.Bounds.Right);
            bottom = Math.Max(bottom, origin.Y + run.Bounds.Bottom);
        }
        // The bitmap covers the larger of the control and the text extent, plus 2 pixels for the
        // one-pixel outline offsets.
        int width = (int)Math.Ceiling(Math.Max(Area.Width, right)) + 2;
        int height = (int)Math.Ceiling(Math.Max(Area.Height, bottom)) + 2;

        CreateBitmapTexture(width, height, graphics =>
        {
            graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            using Font font = CreateFont();
            using Font underline = new(font, font.Style | FontStyle.Underline);

            foreach (Run run in _runs)
            {
                if (string.IsNullOrEmpty(run.Text)) continue;

                // A run's own colour wins; otherwise button pieces are yellow and other text uses
                // FontColour.
                Color colour = run.Colour ?? (run.Button >= 0 ? Color.Yellow : FontColour);
                // A disabled label halves each colour channel and keeps alpha: (255, 200, 100)
                // becomes (127, 100, 50).
                if (!FinalEnabled) colour = Color.FromArgb(colour.A, colour.R / 2, colour.G / 2, colour.B / 2);
                Font f = run.Button >= 0 ? underline : font;
                float x = origin.X + run.Bounds.X, y = origin.Y + run.Bounds.Y;

                // The outline is the text drawn four times, shifted one pixel each way, under the
                // fill.
                if (Outline && OutlineColour.A > 0)
                {
                    using Brush outline = new SolidBrush(OutlineColour);
                    graphics.DrawString(run.Text, f, outline, x + 1, y, TextFormat);
                    graphics.DrawString(run.Text, f, outline, x - 1, y, TextFormat);
                    graphics.DrawString(run.Text, f, outline, x, y + 1, TextFormat);
                    graphics.DrawString(run.Text, f, outline, x, y - 1, TextFormat);
                }

                using Brush brush = new SolidBrush(colour);
                graphics.DrawString(run.Text, f, brush, x, y, TextFormat);
            }
        });
    }

    #endregion
}

/// <summary>A clickable piece of a label's text (an NPC answer): Button is the number written in its &lt;B=n&gt; tag.</summary>
public class DXTextControl : DXControl
{
    /// <summary>
    /// The number from the piece's &lt;B=n&gt; tag, so a handler can tell which answer was clicked.
    /// </summary>
    public int Button { get; set; }
    public DXSound Sound { get; set; }

    public DXTextControl(DXControl parent) : base(parent)
    {
    }

    public override void OnMouseClick(MouseEventArgs e)
    {
        // A disabled button ignores the click completely, and the base handler does not run.
        if (!FinalEnabled) return;
        (Sound ?? Manager?.DefaultButtonSound)?.Play();
        base.OnMouseClick(e);
    }
}
