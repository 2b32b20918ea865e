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
}
