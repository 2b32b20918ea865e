using DXLibrary.Controls.HUD;
using DXLibrary.Envir;
using System.Drawing;
using System.Windows.Forms;

namespace DXLibrary.Controls;

/// <summary>
/// The root of a screen. The manager hands it the window's input (Handle*) and draws it; it finds
/// the control under the mouse, keeps Manager.MouseControl and FocusControl, and shows the hint of
/// the control under the mouse.
/// </summary>
public class DXSceneControl : DXControl
{
    public DateTime GameTime => Manager.GameTime;

    private readonly DXHintControl HintLabel;

    public DXSceneControl(DXManager manager) : base(manager)
    {
        Size = manager.RenderControl?.ClientSize ?? new Size(1024, 768);

        HintLabel = new DXHintControl(this);
    }

    public override void ResolutionChanged()
    {
        Size renderSize = Manager.RenderControl?.ClientSize ?? Size;
        if (Area.Width > 0 && Area.Height > 0)
            Scale = new SizeF(renderSize.Width / Area.Width, renderSize.Height / Area.Height);

        base.ResolutionChanged();
    }

    public virtual string UpdateDebugLabel()
    {
        return $"Mouse: {Manager.MouseControl?.GetType().Name ?? "-"}\nFocus: {Manager.FocusControl?.GetType().Name ?? "-"}";
    }

    public virtual string GetScreenshotText()
    {
        return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }

    public override void Process()
    {
        base.Process();
        // A scene disposed by one of its own controls (the reconnect countdown) stops here.
        if (!IsDisposed && !HintLabel.IsVisible) HintLabel.Process();
    }

    #region Input routing

    /// <summary>The topmost modal control that is showing: while there is one, only it takes input.</summary>
    private DXControl InputRoot
    {
        get
        {
            for (int i = Children.Count - 1; i >= 0; i--)
                if (Children[i] is DXWindowControl { Modal: true, IsVisible: true } window && !window.IsDisposed)
                    return window;
            return this;
        }
    }

    private DXControl ControlAt(Point location) => InputRoot.GetControl(location) ?? (InputRoot == this ? null : InputRoot);

    public void HandleMouseMove(MouseEventArgs e)
    {
        DXControl moving = Manager.FocusControl is { IsMoving: true } ? Manager.FocusControl : null;
        SetMouseControl(moving ?? ControlAt(e.Location));

        moving?.OnMouseMove(e);
        if (Manager.MouseControl != null && Manager.MouseControl != moving)
            Manager.MouseControl.OnMouseMove(e);
    }

    private void SetMouseControl(DXControl control)
    {
        if (Manager.MouseControl == control) return;

        DXControl old = Manager.MouseControl;
        Manager.MouseControl = control;
        old?.InvalidateLayers();
        control?.InvalidateLayers();
        old?.OnMouseLeave();
        control?.OnMouseEnter();
    }

    private void SetFocus(DXControl control)
    {
        if (Manager.FocusControl == control) return;

        DXControl old = Manager.FocusControl;
        Manager.FocusControl = control;
        old?.InvalidateLayers();
        control?.InvalidateLayers();
        old?.OnLostFocus();
        control?.OnFocus();
    }

    /// <summary>The control a mouse down or up goes to once it has passed through the scene's OnMouseDown/OnMouseUp.</summary>
    private DXControl _mouseTarget;

    /// <summary>The control the button went down on: only it can be clicked.</summary>
    private DXControl _pressed;

    /// <summary>
    /// FocusControl is the control the mouse button is held on, from mouse down to mouse up.
    /// Pressing anything but the active text box takes the keyboard from it.
    /// </summary>
    public void HandleMouseDown(MouseEventArgs e)
    {
        DXControl control = ControlAt(e.Location) ?? this;
        SetMouseControl(control == this ? null : control);
        if (Manager.ActiveTextBox != null && control != Manager.ActiveTextBox)
        {
            Manager.ActiveTextBox.InvalidateLayers();
            Manager.ActiveTextBox = null;
        }
        SetFocus(control);
        _pressed = control;

        for (DXControl c = control.Parent; c != null; c = c.Parent)
            if (c.CanSort) c.BringToFront();

        _mouseTarget = control;
        control.InvalidateLayers();
        OnMouseDown(e);
    }

    public void HandleMouseUp(MouseEventArgs e)
    {
        DXControl focus = Manager.FocusControl;
        _mouseTarget = focus is { IsMoving: true } ? focus : ControlAt(e.Location) ?? this;
        focus?.InvalidateLayers();
        OnMouseUp(e);
        SetFocus(null);
    }

    /// <summary>Mouse downs enter here first (a scene may take them) and go on to the control under the mouse.</summary>
    public override void OnMouseDown(MouseEventArgs e)
    {
        DXControl target = _mouseTarget;
        _mouseTarget = null;
        if (target != null && target != this) target.OnMouseDown(e);
        else base.OnMouseDown(e);
    }

    public override void OnMouseUp(MouseEventArgs e)
    {
        DXControl target = _mouseTarget;
        _mouseTarget = null;
        if (target != null && target != this) target.OnMouseUp(e);
        else base.OnMouseUp(e);
    }

    /// <summary>A click reaches the control under the mouse if the press started on it too.</summary>
    public void HandleMouseClick(MouseEventArgs e)
    {
        DXControl control = ControlAt(e.Location) ?? this;
        DXControl pressed = _pressed;
        _pressed = null;
        if (control != pressed) return;
        control.OnMouseClick(e);
    }

    public void HandleMouseDoubleClick(MouseEventArgs e)
    {
        (ControlAt(e.Location) ?? this).OnMouseDoubleClick(e);
    }

    /// <summary>The wheel goes to the first control from the mouse up that uses it.</summary>
    public void HandleMouseWheel(MouseEventArgs e)
    {
        for (DXControl c = ControlAt(e.Location) ?? this; c != null; c = c.Parent)
        {
            if (!c.HasMouseWheel()) continue;
            c.OnMouseWheel(e);
            return;
        }
    }

    /// <summary>
    /// Keys enter the scene's OnKeyDown/OnKeyUp/OnKeyPress, whose base gives them first to the
    /// control the mouse is held on, then through the shown controls (only the modal window while
    /// one is open), before the scene's own handling.
    /// </summary>
    public void HandleKeyDown(KeyEventArgs e) => OnKeyDown(e);
    public void HandleKeyUp(KeyEventArgs e) => OnKeyUp(e);
    public void HandleKeyPress(KeyPressEventArgs e) => OnKeyPress(e);

    public override void OnKeyDown(KeyEventArgs e) => RouteKey(c => c.OnKeyDown(e), () => base.OnKeyDown(e), () => e.Handled);

    public override void OnKeyUp(KeyEventArgs e) => RouteKey(c => c.OnKeyUp(e), () => base.OnKeyUp(e), () => e.Handled);

    public override void OnKeyPress(KeyPressEventArgs e) => RouteKey(c => c.OnKeyPress(e), () => base.OnKeyPress(e), () => e.Handled);

    private void RouteKey(Action<DXControl> give, Action sceneBase, Func<bool> handled)
    {
        DXControl root = InputRoot;
        DXControl held = Manager.FocusControl;
        if (held == this || held == root || held is not { IsDisposed: false } || !held.FinalVisible || !root.IsParentOf(held)) held = null;

        try
        {
            if (held != null)
            {
                give(held);
                if (handled()) return;
                DXControl.KeyGivenFirst = held;
            }

            if (root == this) sceneBase();
            else give(root);
        }
        finally
        {
            DXControl.KeyGivenFirst = null;
        }
    }

    #endregion
}
