/*
 * Tests the DX control library by building controls straight onto a scene and feeding the scene
 * input through its Handle methods, then checking what the controls report. Each test gets a fresh
 * DXManager with fixed 400 by 300 settings and a scene of the same size set as the manager's
 * Scene. The checks cover layout, label sizing, cached layer drawing, state passed down from
 * parents, which control takes mouse and key input, window dragging, number and list boxes,
 * translated text and message boxes. Tests that need translated strings replace the manager's
 * GetText first.
 */
using System.Drawing;
using System.Windows.Forms;
using DXLibrary;
using DXLibrary.Controls;
using DXLibrary.Enums;
using DXLibrary.Envir;
using Shared.Enums;
using Xunit;

namespace Game.Tests.DXControls;

public sealed class DXControlTests : IDisposable
{
    /// <summary>
    /// Fixed settings for every test: a windowed, non-resizable 400 by 300 screen with VSync off,
    /// matching the scene size set in the constructor.
    /// </summary>
    private sealed class TestSettings : IDXSettings
    {
        public ScreenMode ScreenMode => ScreenMode.Windowed_Decorated;
        public bool Resizable => false;
        public bool VSync => false;
        public int ScreenWidth => 400;
        public int ScreenHeight => 300;
        public TimeSpan MemoryCacheDuration => TimeSpan.FromMinutes(1);
        public string DefaultFontName => "Tahoma";
        public float FontScale => 1F;
        public bool UseTextRenderer => false;
        public bool ShowDebugLabel => false;
        public bool ClipMouse => false;
        public bool SoundInBackground => true;
    }

    private readonly DXManager _manager;
    private readonly DXSceneControl _scene;

    public DXControlTests()
    {
        // The manager's three delegates are given lambdas that do nothing; the scene is then sized
        // to the same 400 by 300 and set as the manager's Scene.
        _manager = new DXManager(new TestSettings(), _ => { }, _ => { }, _ => { });
        _scene = new DXSceneControl(_manager) { Size = new Size(400, 300) };
        _manager.Scene = _scene;
    }

    /// <summary>
    /// xUnit makes a new instance of the class for each test and calls Dispose after it, so no
    /// control, handler or GetText replacement carries over between tests.
    /// </summary>
    public void Dispose()
    {
        _scene.Dispose();
        _manager.Dispose();
    }

    /// <summary>
    /// Counts its Draw calls and still runs the base drawing, so a test can see how often a layer
    /// really redraws its content.
    /// </summary>
    private sealed class CountingLayer(DXControl parent) : DXControl(parent)
    {
        public int Draws { get; private set; }

        public override void Draw()
        {
            Draws++;
            base.Draw();
        }
    }

    /// <summary>
    /// Sends move, down, up and click to the centre of the control's DisplayArea, cast down to
    /// whole pixels; an area at (20, 20) sized 60 by 20 gives the point (50, 30).
    /// </summary>
    private void ClickAt(DXControl control)
    {
        RectangleF area = control.DisplayArea;
        MouseEventArgs e = new(MouseButtons.Left, 1, (int)(area.X + area.Width / 2), (int)(area.Y + area.Height / 2), 0);
        _scene.HandleMouseMove(e);
        _scene.HandleMouseDown(e);
        _scene.HandleMouseUp(e);
        _scene.HandleMouseClick(e);
    }

    /// <summary>
    /// Each character goes in as one KeyPress with no KeyDown or KeyUp, so backspace and Enter
    /// arrive as the characters '\b' and '\r'.
    /// </summary>
    private void Type(string text)
    {
        foreach (char c in text)
            _scene.HandleKeyPress(new KeyPressEventArgs(c));
    }

    [Fact]
    public void AnchoredLayout_FollowsParentSizeAndScale()
    {
        DXControl panel = new(_scene) { Width = 200, Height = 100 };
        DXControl child = new(panel) { XPercent = 1, XPivot = 1, X = -10, YPercent = 0.5F, YPivot = 0.5F, Height = 20, WidthPercent = 0.5F, Width = -4 };

        // The expected numbers work out as: width 200 * 0.5 - 4 = 96; x = 200 * 1 - 10 - 96 * 1
        // for the pivot = 94; y = 100 * 0.5 - 20 * 0.5 = 40.
        Assert.Equal(new RectangleF(94, 40, 96, 20), child.Area);

        // At 400 wide the same rules give width 400 * 0.5 - 4 = 196 and x = 400 - 10 - 196 = 194,
        // while y and height stay as they were.
        panel.Width = 400;
        Assert.Equal(new RectangleF(194, 40, 196, 20), child.Area);

        // With scale 2 the child's offset and size double but the panel's own X does not: 10 + 194
        // * 2 across, 40 * 2 = 80 down, 196 * 2 by 20 * 2.
        panel.X = 10;
        panel.Scale = new SizeF(2F, 2F);
        Assert.Equal(new RectangleF(10 + 194 * 2, 80, 392, 40), child.DisplayArea);

        // Fitting a window counts centred children whole and leaves out those that follow its width.
        DXWindowControl window = new(_scene);
        new DXControl(window.ClientArea) { X = 10, Width = 100, Height = 20 };
        new DXControl(window.ClientArea) { XPercent = 0.5F, XPivot = 0.5F, Width = 200, Height = 20 };
        new DXControl(window.ClientArea) { WidthPercent = 1F, Width = 500, Height = 20 };
        // The expected 220 is wider than the left child reaches (10 + 100) and far below the 500
        // the stretched child asks for, so that child's width plays no part.
        window.AutoSetClientWidth(10);
        Assert.Equal(220, window.ClientArea.Area.Width);
    }

    [Fact]
    public void Label_FitsItsTextUntilGivenAWidth()
    {
        // With no Width set, the label's width follows its text, so the longer text must make it
        // wider than the first.
        DXLabelControl label = new(_scene) { Text = "Hello" };
        float shortWidth = label.Width;
        label.Text = "Hello there, a much longer text";
        Assert.True(shortWidth > 0 && label.Width > shortWidth);

        // Once Width is set by hand, later text no longer resizes the label.
        label.Width = 50;
        label.Text = "Another rather long text for the label";
        Assert.Equal(50, label.Width);

        // Colour runs, written either way, take no room of their own.
        float plain = new DXLabelControl(_scene) { Text = "Durability 2/2" }.Width;
        Assert.Equal(plain, new DXLabelControl(_scene) { Text = "Durability <C=Red>2/2</C>" }.Width);
        Assert.Equal(plain, new DXLabelControl(_scene) { Text = "Durability <COLOUR=WHITE>2/2</COLOUR>" }.Width);
    }

    [Fact]
    public void Layer_DrawsItsContentAgainOnlyWhenSomethingInItChanged()
    {
        // IsLayer makes the control draw its content once and reuse it, so two renders in a row
        // give one Draw.
        CountingLayer layer = new(_scene) { Width = 100, Height = 50, IsLayer = true };
        DXLabelControl label = new(layer) { Text = "a" };

        layer.Render();
        layer.Render();
        Assert.Equal(1, layer.Draws);

        // A change inside a child, here the label's text, is enough to make the layer draw again
        // on the next Render.
        label.Text = "b";
        layer.Render();
        Assert.Equal(2, layer.Draws);

        // DirtyTexture forces exactly one more draw: of the two renders after it only the first
        // draws, taking the count from 2 to 3.
        layer.DirtyTexture();
        layer.Render();
        layer.Render();
        Assert.Equal(3, layer.Draws);
    }

    [Fact]
    public void VisibleAndEnabled_ComeThroughTheParents()
    {
        DXControl window = new(_scene) { Width = 100, Height = 100 };
        DXButtonControl button = new(window) { Width = 50, Height = 20 };
        List<string> changes = new();
        button.PropertyChanged += (_, e) => changes.Add(e.PropertyName);
        int clicks = 0;
        button.MouseClick += (_, _) => clicks++;

        // Disabling the parent leaves the button's own IsEnabled true while FinalEnabled, which
        // takes the parents in, turns false; InvokeMouseClick then raises no MouseClick.
        window.IsEnabled = false;
        Assert.True(button.IsEnabled);
        Assert.False(button.FinalEnabled);
        button.InvokeMouseClick();
        Assert.Equal(0, clicks);

        window.IsEnabled = true;
        button.InvokeMouseClick();
        Assert.Equal(1, clicks);

        // Hiding the parent raises PropertyChanged for FinalVisible on the child, and the point
        // (10, 10), inside the button's 50 by 20 area at the parent's corner, no longer finds it.
        window.IsVisible = false;
        Assert.False(button.FinalVisible);
        Assert.Contains(nameof(DXControl.FinalVisible), changes);
        Assert.NotSame(button, _scene.GetControl(new Point(10, 10)));
    }

    [Fact]
    public void Click_ReachesTheTopmostControlThatTakesTheMouse()
    {
        DXButtonControl button = new(_scene) { X = 20, Y = 20, Width = 60, Height = 20 };
        int clicks = 0;
        button.MouseClick += (_, _) => clicks++;

        // This label lies exactly over the button, but with IsInteractable false it lets the click
        // through.
        new DXLabelControl(_scene) { X = 20, Y = 20, Width = 60, Height = 20, IsInteractable = false };
        ClickAt(button);
        Assert.Equal(1, clicks);

        // A scene-wide control with PassThrough lets the click through as well.
        new DXControl(_scene) { Width = 200, Height = 200, PassThrough = true };
        ClickAt(button);
        Assert.Equal(2, clicks);

        // Made last and with neither flag, this cover lies on top and takes the click itself;
        // clicking it leaves no control focused.
        DXControl cover = new(_scene) { Width = 200, Height = 200 };
        int coverClicks = 0;
        cover.MouseClick += (_, _) => coverClicks++;
        ClickAt(button);
        Assert.Equal((2, 1), (clicks, coverClicks));
        Assert.Null(_manager.FocusControl);

        // A press that starts on one control and ends on another clicks neither.
        cover.Dispose();
        DXButtonControl other = new(_scene) { X = 120, Y = 20, Width = 60, Height = 20 };
        // The press starts on the other button at (130, 25) and the click comes over the first at
        // (30, 25), so the first button's count stays at 2.
        _scene.HandleMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 130, 25, 0));
        _scene.HandleMouseClick(new MouseEventArgs(MouseButtons.Left, 1, 30, 25, 0));
        Assert.Equal(2, clicks);
    }

    [Fact]
    public void Window_ComesToTheFrontWhenClickedAndIsDraggedByItsTitleBar()
    {
        DXWindowControl back = new(_scene) { Location = new Point(10, 10) };
        DXWindowControl front = new(_scene) { Location = new Point(200, 10) };

        // (20, 15) lies in the title bar of the window at (10, 10), which was made first; pressing
        // there moves it to the end of the scene's Children, the front.
        Point title = new(20, 15);
        _scene.HandleMouseDown(new MouseEventArgs(MouseButtons.Left, 1, title.X, title.Y, 0));
        Assert.Same(back, _scene.Children.Last());

        // Moving by (30, 20) with the left button held drags the window from (10, 10) to (40, 30);
        // the move after the release, with no button down, leaves it there, and the other window
        // never moves.
        _scene.HandleMouseMove(new MouseEventArgs(MouseButtons.Left, 0, title.X + 30, title.Y + 20, 0));
        _scene.HandleMouseUp(new MouseEventArgs(MouseButtons.Left, 1, title.X + 30, title.Y + 20, 0));
        _scene.HandleMouseMove(new MouseEventArgs(MouseButtons.None, 0, title.X + 60, title.Y + 60, 0));
        Assert.Equal(new Point(40, 30), back.Location);
        Assert.Equal(new Point(200, 10), front.Location);
    }

    [Fact]
    public void Keys_GoThroughTheShownControlsUntilOneTakesThem()
    {
        DXControl panel = new(_scene) { Width = 200, Height = 100 };
        DXTextBoxControl box = new(panel) { MaxLength = 5 };
        List<char> reachedPanel = new();
        panel.KeyPress += (_, e) => reachedPanel.Add(e.KeyChar);
        bool sceneKey = false;
        _scene.KeyDown += (_, _) => sceneKey = true;
        DXControl hidden = new(_scene) { IsVisible = false };
        int hiddenKeys = 0;
        hidden.KeyPress += (_, _) => hiddenKeys++;

        box.SetFocus();
        // MaxLength 5 drops the last two of the seven letters.
        Type("abcdefg");
        Assert.Equal("abcde", box.Text);

        // Backspace removes one character, while Enter is passed on to the text box's parent
        // panel; the hidden control gets no key at all.
        Type("\b\r");
        Assert.Equal("abcd", box.Text);
        Assert.Equal(new[] { '\r' }, reachedPanel);
        Assert.Equal(0, hiddenKeys);

        // With the text box focused, a key down does not reach the scene's KeyDown handlers.
        _scene.HandleKeyDown(new KeyEventArgs(Keys.I));
        Assert.False(sceneKey);

        // A read-only box takes no typed text.
        box.IsReadOnly = true;
        Type("x");
        Assert.Equal("abcd", box.Text);
    }

    [Fact]
    public void NumberBox_KeepsTypedValuesInRange()
    {
        DXNumberBox<int> box = new(_scene, 1, 100);
        List<int> values = new();
        box.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(box.Value)) values.Add(box.Value); };

        box.SetFocus();
        // SelectAll lets the typing replace whatever the box held; 'x' is not a digit and is
        // dropped, leaving 25.
        box.TextBox.SelectAll();
        Type("2x5");
        Assert.Equal(25, box.Value);

        // A further 0 would make 250, above the maximum of 100, so Value and Text both become 100;
        // Value changes after each accepted digit, which gives 2, 25 and then 100.
        Type("0");
        Assert.Equal(100, box.Value);
        Assert.Equal("100", box.Text);
        Assert.Equal(new[] { 2, 25, 100 }, values);
    }

    [Fact]
    public void NumberBox_KeepsANumberBelowItsMinimumWhileItIsTyped()
    {
        DXNumberBox<int> box = new(_scene, 50, 90);

        box.SetFocus();
        box.TextBox.SelectAll();
        // 7 is below the minimum of 50, yet the text keeps it while typing goes on, so the next
        // digit can make 70, inside 50 to 90.
        Type("7");
        Assert.Equal("7", box.Text);

        Type("0");
        Assert.Equal(70, box.Value);
    }

    [Fact]
    public void ListBox_SelectsClickedRowsAndScrolls()
    {
        // A height of 18 * 3 holds three rows, so five items need the scroll bar.
        DXListBoxControl<string> list = new(_scene) { Width = 100, Height = 18 * 3 };
        list.AddItems(new[] { "a", "b", "c", "d", "e" });

        // The shown rows from top to bottom, ordered by Y.
        List<DXListBoxLabelItem<string>> Rows() => list.Children.OfType<DXListBoxLabelItem<string>>().Where(x => x.IsVisible).OrderBy(x => x.Y).ToList();

        Assert.Equal(3, list.DisplayCount);
        Assert.True(list.ScrollBar.IsVisible);
        Assert.Equal(new[] { "a", "b", "c" }, Rows().Select(x => x.Item));

        RectangleF area = list.DisplayArea;
        // One wheel notch down (delta -120) over the list scrolls it by one row.
        _scene.HandleMouseWheel(new MouseEventArgs(MouseButtons.None, 0, (int)area.X + 5, (int)area.Y + 5, -120));
        Assert.Equal(1, list.CurrentIndex);
        Assert.Equal(new[] { "b", "c", "d" }, Rows().Select(x => x.Item));

        DXListBoxLabelItem<string> row = Rows().Single(x => x.Item == "c");
        ClickAt(row);
        Assert.Equal("c", list.SelectedItem);
        Assert.True(row.Selected);

        // Removing the selected item also clears SelectedItem.
        list.RemoveItem("c");
        Assert.Null(list.SelectedItem);

        // Four items with three shown leave 1 as the last first row there is, so a scroll value of
        // 10 ends at index 1.
        list.ScrollBar.Value = 10;
        Assert.Equal(1, list.CurrentIndex);
        Assert.Equal(new[] { "b", "d", "e" }, Rows().Select(x => x.Item));
    }

    /// <summary>
    /// Its shown text comes from a field that can change after the item is added, so the test can
    /// check that a row picks up the new text.
    /// </summary>
    private sealed class Entry
    {
        public string State = "new";
        public override string ToString() => State;
    }

    [Fact]
    public void RowsAndLabels_ShowTheNewStateOfWhatTheyHold()
    {
        Entry entry = new();
        DXListBoxControl<Entry> list = new(_scene) { Width = 100, Height = 18 * 3 };
        list.AddItem(entry);
        DXListBoxLabelItem<Entry> row = list.Children.OfType<DXListBoxLabelItem<Entry>>().Single();

        // The row's text follows the item's ToString once UpdateDisplay is called.
        entry.State = "accepted";
        list.UpdateDisplay();
        Assert.Equal("accepted", row.Text);

        // A key set back to None drops the text the old key gave, and keeps a text set by hand.
        _manager.GetText = key => LanguageKey.QuestStatus.Equals(key) ? "Status: {0}" : key.ToString();
        DXLabelControl label = new(_scene) { TranslationKey = LanguageKey.QuestStatus };
        label.TranslationKey = LanguageKey.None;
        Assert.Equal(string.Empty, label.Text);

        // A text set by hand after the key replaces what the key gave, and stays when the key is
        // cleared.
        label.TranslationKey = LanguageKey.QuestStatus;
        label.Text = "Offline";
        label.TranslationKey = LanguageKey.None;
        Assert.Equal("Offline", label.Text);
    }

    [Fact]
    public void MessageBox_ButtonsRunTheirActionsAndTakeInputWhileOpen()
    {
        // Only DeleteCharacter maps to a pattern; its {0} is filled from the message's
        // TranslationParameters, giving "Delete Bob?".
        _manager.GetText = key => LanguageKey.DeleteCharacter.Equals(key) ? "Delete {0}?" : key.ToString();
        // This button covers the whole 400 by 300 scene, so any click that got past the open box
        // would land on it.
        DXButtonControl behind = new(_scene) { Width = 400, Height = 300 };
        int behindClicks = 0;
        behind.MouseClick += (_, _) => behindClicks++;

        int yes = 0, no = 0, ticks = 0;
        DXMessageBoxControl box = new(_scene, LanguageKey.DeleteCharacterSelection, LanguageKey.DeleteCharacter, DXMessageButton.YesNo)
        {
            YesAction = () => yes++,
            NoAction = () => no++,
            ProcessAction = () => ticks++,
        };
        box.Message.TranslationParameters = ["Bob"];

        Assert.Equal("Delete Bob?", box.Message.Text);
        // YesNo shows Yes and No and hides OK.
        Assert.False(box.OKButton.IsVisible);
        Assert.True(box.YesButton.IsVisible && box.NoButton.IsVisible);

        // One Process on the scene runs the box's ProcessAction once.
        _scene.Process();
        Assert.Equal(1, ticks);

        // (2, 2) lies on the button behind, yet it counts no click while the box is open.
        MouseEventArgs corner = new(MouseButtons.Left, 1, 2, 2, 0);
        _scene.HandleMouseDown(corner);
        _scene.HandleMouseUp(corner);
        _scene.HandleMouseClick(corner);
        Assert.Equal(0, behindClicks);

        // Yes runs only YesAction, and then the box is disposed.
        ClickAt(box.YesButton);
        Assert.Equal((1, 0), (yes, no));
        Assert.True(box.IsDisposed);

        int ok = 0;
        // With no button flags and only an OKAction, Enter typed into the scene presses OK and
        // closes the box.
        DXMessageBoxControl notice = new(_scene, LanguageKey.StartGame, LanguageKey.NotConnected) { OKAction = () => ok++ };
        Type("\r");
        Assert.Equal(1, ok);
        Assert.True(notice.IsDisposed);

        // Made without button flags, a box given a YesAction asks Yes or No.
        DXMessageBoxControl question = new(_scene, LanguageKey.StartGame, LanguageKey.NotConnected) { YesAction = () => yes++ };
        Assert.Equal((false, true, true), (question.OKButton.IsVisible, question.YesButton.IsVisible, question.NoButton.IsVisible));
    }
}
