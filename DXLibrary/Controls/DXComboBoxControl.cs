using System.Drawing;
using System.Windows.Forms;

namespace DXLibrary.Controls;

/// <summary>
/// Shows the selected entry; a click drops List down below it (ExpandLineCount rows high) and
/// picking an entry there selects it and closes the list.
/// </summary>
public class DXComboBoxControl<T> : DXControl
{
    public DXListBoxControl<T> List { get; }
    private readonly DXLabelControl _label;

    public int ExpandLineCount { get; set; } = 5;

    /// <summary>Shown in the box whenever the list holds it, also when it equals default(T) (an enum's first value).</summary>
    public T SelectedItem
    {
        get => List.SelectedItem;
        set
        {
            List.SelectedItem = value;
            ShowSelected();
        }
    }

    private bool IsExpanded => List.IsVisible;

    public DXComboBoxControl()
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

        List = new DXListBoxControl<T>(this)
        {
            YPercent = 1F,
            WidthPercent = 1F,
            BackColour = Color.FromArgb(16, 16, 16),
            FullItemWidth = true,
            IsVisible = false,
        };
        List.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(List.SelectedItem)) return;

            ShowSelected();
            List.IsVisible = false;
            OnPropertyChanged(nameof(SelectedItem));
        };
    }

    private void ShowSelected()
    {
        T item = List.SelectedItem;
        _label.Text = !List.Items.Contains(item) ? string.Empty
            : item is Enum e && Manager?.GetEnumDescription != null ? Manager.GetEnumDescription(e) : item?.ToString() ?? string.Empty;
    }

    public DXComboBoxControl(DXControl parent) : this()
    {
        Parent = parent;
    }

    public override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);
        if (!FinalEnabled) return;

        if (IsExpanded)
        {
            List.IsVisible = false;
            return;
        }

        List.Height = Math.Max(1, Math.Min(ExpandLineCount, Math.Max(1, List.Count))) * 18 + 2;
        List.IsVisible = true;
        List.UpdateScrollBar();
        BringToFront();
    }

    /// <summary>Pressing the mouse anywhere else closes the open list.</summary>
    public override void Process()
    {
        base.Process();

        DXControl pressed = Manager?.FocusControl;
        if (IsExpanded && pressed != null && pressed != this && !IsParentOf(pressed))
            List.IsVisible = false;
    }
}
