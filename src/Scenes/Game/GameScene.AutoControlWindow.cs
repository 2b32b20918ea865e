/*
 * A small floating bar at the bottom centre of the game scene holds three buttons for automatic
 * play. One toggles Scene.AutoPlay and resets the auto-attack, auto-move and auto-town state. One
 * hides or shows MapControl, and one toggles AutoSettingsWindow. UpdateDisplay chooses the button
 * images from AutoPlay and map visibility and runs after each toggle.
 */
using System.Drawing;
using System.Windows.Forms;
using DXLibrary.Controls;
using Game.Models;
using Shared.Enums;
using Shared.FlatDatabase;
using Shared.Network.Game;

namespace Game.Scenes.Game
{
    public class AutoControlWindow : DXWindowControl
    {
        public GameScene Scene { get; }
        public DXButtonControl FightButton { get; set; }
        public DXButtonControl SleepButton { get; set; }
        public DXButtonControl SettingsButton { get; set; }

        public AutoControlWindow(GameScene scene) : base(scene)
        {
            Scene = scene;
            BackColour = Color.FromArgb(100, Color.Black);
            CloseButton.IsVisible = false;
            Header.IsVisible = false;
            Footer.IsVisible = false;
            Border.Index = 3;
            // XPivot 0 at XPercent 0.5 puts the window's left edge at screen centre. X -500 and Y
            // -155 then shift it left and up from the bottom edge set by YPivot 1 and YPercent 1.
            XPivot = 0; 
            XPercent = 0.5f;
            YPivot = 1;
            YPercent = 1;
            X = -500;
            Y = -155;

            FightButton = new DXButtonControl(ClientArea)
            {
                X = 5,
                Y = 5,
                Index = 171,
                TranslationKey = LanguageKey.Start
            };
            // All three attack targets are cleared and map auto-run is switched off, whichever way
            // AutoPlay flips.
            FightButton.MouseClick += (a, b) =>
            {
                Scene.AutoAttack.Target = null;
                Scene.AutoAttack.MagicTarget = null;
                Scene.AutoAttack.UserTarget = null;

                Scene.AutoPlay = !Scene.AutoPlay;
                Scene.MapControl.AutoRun = false;
                if (scene.AutoPlay)
                { 
                    // ??= keeps an exploration map that is already chosen, so the current map is
                    // used only when none is set. Stopping auto play clears it.
                    Scene.AutoMove.ExploreMapInfo ??= Scene.MapControl.MapInfo;
                }
                else Scene.AutoMove.ExploreMapInfo = null;

                // NeedTown takes the current safe-zone result, and any town trip in progress is
                // cancelled.
                Scene.AutoTown.NeedTown = scene.AutoTown.InSafeZone();

                Scene.AutoTown.DoingTown = false;

                UpdateDisplay();
            };

            SleepButton = new DXButtonControl(ClientArea)
            {
                X = FightButton.X + FightButton.Width + 5,
                Y = 5,
                Index = 174,
                Hint = "Sleep Mode"
            };
            SleepButton.MouseClick += (a, b) =>
            {
                scene.MapControl.IsVisible = !scene.MapControl.IsVisible;

                UpdateDisplay();
            };

            SettingsButton = new DXButtonControl(ClientArea)
            {
                X = SleepButton.X + SleepButton.Width + 5,
                Y = 5,
                Index = 175,
                TranslationKey = LanguageKey.Settings
            };
            SettingsButton.MouseClick += (a, b) =>
            {
                scene.AutoSettingsWindow.Toggle();
            };
            // Each button's X depends on the width of the one before it, so the images are set and
            // the window is sized only after all three buttons exist.
            UpdateDisplay();
            AutoSetClientHeight();
            AutoSetClientWidth();
        }

        /// <summary>
        /// Must run after AutoPlay or map visibility changes. AutoPlay on shows image 171 and off
        /// shows 181; a visible map shows 184 and a hidden one 174.
        /// </summary>
        public void UpdateDisplay()
        {
            if (Scene.AutoPlay)
            {
                FightButton.Index = 171;
            }
            else
            {
                FightButton.Index = 181; 
            }

            if (Scene.MapControl.IsVisible)
            {
                SleepButton.Index = 184;
            }
            else
            {
                SleepButton.Index = 174;
            }
        }
    }
}
