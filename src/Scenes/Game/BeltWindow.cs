/*
 * Shows a small translucent window with the six-slot belt grid. Each cell gets a non-interactive
 * italic label numbered 1 to 6, and the window is then sized to fit the grid.
 */
using System.Drawing;
using DXLibrary;
using DXLibrary.Controls;
using Shared.Enums;

namespace Game.Scenes.Game
{
    public class BeltWindow: DXWindowControl
    {
        public GameScene Scene { get; }
        
        public ItemGridControl Grid { get; }

        public BeltWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            // An alpha of 100 out of 255 makes the black background partly see-through.
            BackColour = Color.FromArgb(100, Color.Black);

            CloseButton.IsVisible = false;
            Header.IsVisible = false;
            Footer.IsVisible = false;
            Border.Index = 3;

            XPivot = 0F;
            YPivot = 1F;

            YPercent = 1F;
            X = 75;
            Y = -175;

            Grid = new ItemGridControl(ClientArea, Scene)
            {
                GridType = GridType.Belt,
                X = 5,
                Y = 5,
                GridWidth = 6,
                GridHeight = 1,
                GridLength = 6,
                GridBorder =
                {
                    BorderColour = Color.Empty,
                },
            };
            Grid.ScrollBar.IsVisible = false;

            // The labels are only children of the cells and are never stored, so cell i shows i +
            // 1 for as long as the cell exists.
            for (int i = 0; i < Grid.Cells.Count; i++)
            {
                var label = new DXLabelControl(Grid.Cells[i])
                {
                    IsInteractable = false,
                    FontStyle = FontStyle.Italic,
                    FontSize = 14F,
                    Text = (i + 1).ToString(),
                };
            }

            // Runs after the grid is built, so the client area fits it with a 5-pixel margin.
            AutoSetClientHeight(5, 0);
            AutoSetClientWidth(5, 0);
        }
    }
}
