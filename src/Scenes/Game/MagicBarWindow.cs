/*
 * Draws a row of twelve hotbar slots for the spells bound to F1–F12, or to Ctrl+F1–F12 while Ctrl
 * is held, with keys 12–23 standing for the Ctrl set. The constructor builds each slot's icon, key
 * label and hidden cooldown label once. UpdateDisplay looks up each slot's spell in Scene.Magics
 * by key and restyles the slot, and Process calls it every frame so the Ctrl state, cooldown
 * timers and hovered tooltip stay current.
 */
using DXLibrary.Controls;
using DXLibrary.Envir;
using Shared.Models;
using Shared.Network.Game;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FontStyle = System.Drawing.FontStyle;

namespace Game.Scenes.Game
{
    public class MagicBarWindow : DXWindowControl
    {
        public GameScene Scene { get; set; }

        public bool Ctrl { get; set; }

        /// <summary>
        /// Index i in all three arrays is the same slot; each label is a child of MagicIcons[i].
        /// </summary>
        public DXImageControl[] MagicIcons = new DXImageControl[12];
        public DXLabelControl[] Labels = new DXLabelControl[12];
        public DXLabelControl[] CoolDowns = new DXLabelControl[12];

        public MagicBarWindow(GameScene scene) : base(scene)
        {
            Scene = scene;
            BackColour = Color.FromArgb(100, Color.Black);
            CloseButton.IsVisible = false;
            Header.IsVisible = false;
            Footer.IsVisible = false;
            Border.Index = 3;
            // The bar starts shown or hidden according to the user's settings.
            IsVisible = Scene.Envir.Settings.ShowMagicBar;

            XPivot = 0f;
            XPercent = 0f;

            YPivot = 0F;
            YPercent = 0f;

            int width = 40;
            int height = 40;

            for (int i = 0; i < 12; i++)
            {
                // Each slot is 45 px further right, plus 5 px more per finished group of four. For
                // example, slot 3 sits at X 140 and slot 4 at X 190, which leaves a wider gap
                // between F4 and F5.
                MagicIcons[i] = new DXImageControl(ClientArea)
                {
                    X = 5 + i * (width + 5) + (i / 4 * 5),
                    Y = 5,
                    Width = width,
                    Height = height,
                    BorderColour = Color.Gray,
                    BackColour = Color.FromArgb(100, Color.Black),
                    Library = scene.Envir.GetLibrary(Shared.Enums.DXImageFile.WHH_BagButtons)
                };

                // A per-iteration copy is needed so each lambda keeps its own slot number rather
                // than the loop variable's final value.
                int magicIndex = i;
                MagicIcons[i].MouseEnter += (a, b) =>
                {
                    // The key is chosen from Ctrl's state at the moment the pointer enters, so
                    // slot 2 means key 2 normally and key 14 with Ctrl held.
                    Scene.MouseMagic = Scene.Magics.FirstOrDefault(x => x.Key == (Manager.Ctrl ? magicIndex + 12 : magicIndex))?.Info;
                };
                MagicIcons[i].MouseLeave += (a, b) =>
                {
                    Scene.MouseMagic = null;
                };

                Labels[i] = new DXLabelControl(MagicIcons[i])
                {
                    XPercent = 1,
                    XPivot = 1,
                    YPercent = 1,
                    YPivot = 1,
                    Text = $"F{i + 1}",
                    FontColour = Color.Gray,
                    OutlineColour = Color.Black,
                    Outline = true,
                    FontSize = 12,
                    IsInteractable = false
                };

                CoolDowns[i] = new DXLabelControl(MagicIcons[i])
                {
                    WidthPercent = 1,
                    HeightPercent = 1,
                    FontColour = Color.Red,
                    FontSize = 14,
                    FontStyle = FontStyle.Bold,
                    IsVisible = false,
                    IsInteractable = false,

                    // for centering the text within the control
                    TextXPivot = 0.5f,
                    TextXPercent = 0.5f,

                    TextYPivot = 0.5f,
                    TextYPercent = 0.5f
                };
            }

            AutoSetClientHeight(5, 0);
            AutoSetClientWidth(5, 0);
            UpdateDisplay();
        }

        public void UpdateDisplay()
        {
            // Every label and lookup below reads Manager.Ctrl directly, so holding Ctrl switches
            // the whole bar to keys 12–23 on the next frame.
            Ctrl = Manager.Ctrl;

            for (int i = 0; i < 12; i++)
            {
                int key = i;
                Labels[i].Text = (Manager.Ctrl ? "Ctrl " : "") + $"F{key + 1}";

                if (Manager.Ctrl)
                {
                    key += 12;
                }

                UserMagic magic = Scene.Magics.FirstOrDefault(x => x.Key == key);

                // Refreshes the tooltip spell for the hovered slot, so pressing or releasing Ctrl
                // while hovering updates it without a new MouseEnter.
                if (Manager.MouseControl == MagicIcons[i])
                {
                    Scene.MouseMagic = magic?.Info;
                }

                if (magic?.Info == null)
                {
                    // An index of -1 leaves the slot without a picture.
                    MagicIcons[i].Index = -1;
                    Labels[i].FontColour = Color.Gray;
                    MagicIcons[i].ForeColour = Color.White;
                    CoolDowns[i].IsVisible = false;
                    continue;
                }

                // The icon frame is the numeric MagicType value, looked up in the bag-button
                // library.
                MagicIcons[i].Index = (int)magic.Info.Type;
                Labels[i].FontColour = Color.White;
                
                if (magic.Cost > Scene.User.CurrentMana)
                {
                    MagicIcons[i].ForeColour = Color.IndianRed;
                }
                else
                {
                    MagicIcons[i].ForeColour = Color.White;
                }

                // A spell is ready once its next cast time is not later than the server clock.
                // Otherwise the remaining seconds are shown to one decimal place, so 2.34 s left
                // displays "2.3".
                if (magic.NextCastTime <= Scene.Envir.ServerTime)
                {
                    CoolDowns[i].IsVisible = false;
                    MagicIcons[i].ForeColour = Color.White;
                    continue;
                }

                CoolDowns[i].IsVisible = true;
                MagicIcons[i].ForeColour = Color.Gray;
                CoolDowns[i].Text = $"{(magic.NextCastTime - Scene.Envir.ServerTime).TotalSeconds:0.0}";
            }
        }

        public override void Process()
        {
            base.Process();
            // UpdateDisplay runs on every frame after the base processing.
            UpdateDisplay();
        }
    }
}
