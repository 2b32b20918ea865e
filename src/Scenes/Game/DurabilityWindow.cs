using DXLibrary.Controls;
using Shared.Models;
using System.Drawing;
using System.Linq;

namespace Game.Scenes.Game
{
    /// <summary>
    /// A panel at the right edge listing each worn item that wears out, with what is left of its
    /// durability as a percentage: yellow below half, red below a fifth. Shown while the
    /// ShowDurabilityPanel setting is on.
    /// </summary>
    public class DurabilityWindow : DXControl
    {
        private const int RowHeight = 18;

        public GameScene Scene { get; }

        private readonly List<DXLabelControl> Rows = new List<DXLabelControl>();

        public DurabilityWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            XPercent = 1F;
            XPivot = 1F;
            X = -5;
            YPercent = 0.5F;
            YPivot = 0.5F;
            Width = 170;
            BackColour = Color.FromArgb(120, Color.Black);
            IsInteractable = false;
            IsVisible = Scene.Envir.Settings.ShowDurabilityPanel;

            UpdateDisplay();
        }

        public void UpdateDisplay()
        {
            foreach (DXLabelControl row in Rows)
                row.Dispose();
            Rows.Clear();

            foreach (UserItem item in Scene.CharacterWindow.Grid.Items.Where(x => x.Info != null && x.Info.Durability > 0).OrderBy(x => x.Slot))
            {
                int percent = Math.Max(0, Math.Min(100, item.Durability * 100 / item.Info.Durability));

                Rows.Add(new DXLabelControl(this)
                {
                    X = 5,
                    Y = 3 + Rows.Count * RowHeight,
                    Text = $"{Scene.Envir.Language.GetName(item.Info)}  {percent}%",
                    FontColour = percent < 20 ? Color.Red : percent < 50 ? Color.Yellow : Color.White,
                    IsInteractable = false,
                });
            }

            Height = Rows.Count * RowHeight + 6;
        }
    }
}
