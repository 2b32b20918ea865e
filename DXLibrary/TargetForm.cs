using System.Windows.Forms;

namespace DXLibrary;

/// <summary>
/// The game window. The device presents into it, so it paints no background of its own.
/// </summary>
public class TargetForm : Form
{
    public TargetForm()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque | ControlStyles.UserPaint, true);
        StartPosition = FormStartPosition.CenterScreen;
    }

    /// <summary>
    /// Every key reaches KeyDown, so arrows and Tab go to the game instead of moving focus between
    /// the window's text boxes.
    /// </summary>
    protected override bool IsInputKey(Keys keyData) => true;
}
