/*
 * Shows one page at a time under a shared row of tab buttons. Each DXTabPageControl registers
 * itself through AddPage when it is constructed, and calls RemovePage when it is disposed. The
 * ActivePage setter hides every page but the chosen one and marks only that page's button as
 * selected. UpdateButtons packs the visible buttons from the left; it runs after adds and removes,
 * when a button's visibility changes and when a button widens for its label.
 */
using System.Drawing;

namespace DXLibrary.Controls;

/// <summary>Pages under a row of tab buttons (ButtonContainer); the active page is the one shown.</summary>
public class DXTabControl : DXControl
{
    /// <summary>
    /// Shared by the button row and by each page's Y offset and negative height, so the pages start
    /// just below the buttons.
    /// </summary>
    internal const int ButtonHeight = 22;

    public DXControl ButtonContainer { get; }
    public List<DXTabPageControl> Pages { get; } = new();

    public DXTabPageControl ActivePage
    {
        get => _ActivePage;
        set
        {
            // The pages are refreshed only when SetProperty returns true; setting null hides every
            // page.
            if (!SetProperty(ref _ActivePage, value)) return;
            foreach (DXTabPageControl page in Pages)
            {
                page.IsVisible = page == value;
                page.TabButton.IsSelected = page == value;
            }
        }
    }
    private DXTabPageControl _ActivePage;

    public DXTabControl(DXControl parent) : base(parent)
    {
        ButtonContainer = new DXControl(this)
        {
            WidthPercent = 1F,
            Height = ButtonHeight,
            PassThrough = true,
        };
    }

    /// <summary>Lines up the visible tab buttons from the left.</summary>
    public void UpdateButtons()
    {
        float x = 0;
        foreach (DXTabPageControl page in Pages)
        {
            if (!page.TabButton.IsVisible) continue;
            page.TabButton.X = x;
            // Buttons are placed with a 1 pixel gap: widths 70 and 90 give X 0 and 71, and the
            // next button goes at 162.
            x += page.TabButton.Area.Width + 1;
        }
    }

    internal void AddPage(DXTabPageControl page)
    {
        Pages.Add(page);
        // The first page added becomes the active, visible page; later pages start hidden.
        page.IsVisible = ActivePage == null;
        if (ActivePage == null) ActivePage = page;
        // The buttons stay in front of the pages, so a page whose content spills past its top leaves them clickable.
        ButtonContainer.BringToFront();
        UpdateButtons();
    }

    internal void RemovePage(DXTabPageControl page)
    {
        Pages.Remove(page);
        // The next active page is the first remaining page whose button is visible, or null when
        // there is none.
        if (ActivePage == page) ActivePage = Pages.FirstOrDefault(x => x.TabButton.IsVisible);
        UpdateButtons();
    }
}

/// <summary>A page of a DXTabControl, filling it below the buttons; its TabButton shows it.</summary>
public class DXTabPageControl : DXControl
{
    public DXTabControl TabControl { get; }
    public DXButtonControl TabButton { get; }

    public Enum ButtonTranslationKey
    {
        get => TabButton.LabelTranslationKey;
        set => TabButton.LabelTranslationKey = value;
    }

    /// <summary>The page's text is its tab's caption.</summary>
    public override string Text
    {
        get => TabButton.Text;
        set => TabButton.Text = value;
    }

    public DXTabPageControl(DXTabControl tabControl) : base(tabControl)
    {
        TabControl = tabControl;

        Y = DXTabControl.ButtonHeight;
        WidthPercent = 1F;
        HeightPercent = 1F;
        // With HeightPercent 1, the negative height leaves room for the button row: a tab control
        // 200 tall gives a page 178 tall.
        Height = -DXTabControl.ButtonHeight;
        BackColour = Color.FromArgb(100, 0, 0, 0);

        TabButton = new DXButtonControl(tabControl.ButtonContainer)
        {
            Height = DXTabControl.ButtonHeight,
            Width = 70,
        };
        TabButton.Label.PropertyChanged += (_, e) =>
        {
            // Buttons only grow, to the label's width plus 16 (an 80 wide label gives 96), and
            // then the row is laid out again.
            if (e.PropertyName == nameof(Area) && TabButton.Label.Area.Width + 16 > TabButton.Width)
            {
                TabButton.Width = TabButton.Label.Area.Width + 16;
                TabControl.UpdateButtons();
            }
        };
        TabButton.MouseClick += (_, _) => TabControl.ActivePage = this;
        TabButton.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(IsVisible)) TabControl.UpdateButtons(); };

        // This comes last because AddPage and the ActivePage setter use TabButton, which must
        // already exist.
        tabControl.AddPage(this);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The page leaves Pages before its button is disposed, so the relayout and the choice
            // of the next active page skip it.
            TabControl.RemovePage(this);
            TabButton.Dispose();
        }
        base.Dispose(disposing);
    }
}
