/*
 * Each frame, finds the manager's MouseControl and hides the tooltip when that control has no hint
 * or is hidden or disposed. Otherwise it shows the hint text, brings the tooltip to the front and
 * places it 15 pixels right of and below the cursor, staying inside its parent.
 */
using System.Drawing;

namespace DXLibrary.Controls.HUD;

/// <summary>The tooltip of a scene: shows the Hint of the control under the mouse beside the cursor, kept inside the scene.</summary>
public class DXHintControl : DXLabelControl
{
    public DXHintControl(DXSceneControl scene) : base(scene)
    {
        BackColour = Color.FromArgb(200, 0, 0, 0);
        BorderColour = Color.FromArgb(200, 198, 166, 99);
        IsVisible = false;
        IsInteractable = false;
        MaxWidth = 300;
        TextX = 3;
        TextY = 2;
    }

    public override void Process()
    {
        base.Process();

        DXControl control = Manager.MouseControl;
        string hint = control?.Hint;
        if (string.IsNullOrEmpty(hint) || !control.FinalVisible || control.IsDisposed)
        {
            IsVisible = false;
            return;
        }

        Text = hint;
        BringToFront();

        SizeF scale = Parent.DisplayScale;
        // Mouse pixels are divided by DisplayScale to give scene units: at scale 2, a mouse X of
        // 400 gives 215.
        float x = Manager.MouseLocation.X / scale.Width + 15, y = Manager.MouseLocation.Y / scale.Height + 15;
        // A tooltip 120 wide at x 750 in an 800 wide scene moves to 680; Math.Max keeps an
        // oversized tooltip at 0.
        if (x + Area.Width > Parent.Area.Width) x = Parent.Area.Width - Area.Width;
        if (y + Area.Height > Parent.Area.Height) y = Parent.Area.Height - Area.Height;
        Location = new Point((int)Math.Max(0, x), (int)Math.Max(0, y));
        IsVisible = true;
    }
}
