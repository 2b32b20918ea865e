/*
 * Builds a modal list of class buttons under a prompt, where each button leads through a Yes/No
 * box to a class change request. The constructor stacks the buttons downward from the label's
 * bottom edge, and each button's click passes its class to Choose. Only Choose's Yes action talks
 * to the server, and it then disposes this window.
 */
using DXLibrary.Controls;
using DXLibrary.Enums;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using System.Linq;

namespace Game.Scenes.Game
{
    /// <summary>
    /// Opened by using a class change scroll: one button per class other than the user's own. A
    /// confirmed choice sends the change with the first class change scroll in the inventory and
    /// closes the window; with no scroll left nothing is sent.
    /// </summary>
    public class ChangeClassWindow : DXWindowControl
    {
        public GameScene Scene { get; }

        public ChangeClassWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.SingleChangeClassWindowText;
            Footer.IsVisible = false;
            Modal = true;

            // Closing disposes the window instead of hiding it, as the Yes action also does.
            CloseButton.MouseClick += (o, e) => Dispose();

            DXLabelControl label = new DXLabelControl(ClientArea)
            {
                X = 15,
                Y = 15,
                TranslationKey = LanguageKey.ChangeClassWindowText,
            };

            float y = label.Area.Bottom + 10;
            // Each iteration gets its own mirClass, so every button's handler keeps the class it
            // was built for. With no user loaded, the comparison below is never true and all four
            // classes appear.
            foreach (MirClass mirClass in new[] { MirClass.Warrior, MirClass.Wizard, MirClass.Taoist, MirClass.Assassin })
            {
                if (mirClass == Scene.User?.Class) continue;

                DXButtonControl button = new DXButtonControl(ClientArea)
                {
                    X = 15,
                    Y = y,
                    Width = 200,
                    Height = 25,
                    Label = { Text = Scene.Envir.Language.GetEnumDescription(mirClass) },
                };
                button.MouseClick += (o, e) => Choose(mirClass);

                y = button.Area.Bottom + 5;
            }

            AutoSetClientWidth();
            AutoSetClientHeight();
        }

        private void Choose(MirClass mirClass)
        {
            DXMessageBoxControl box = new DXMessageBoxControl(Scene, LanguageKey.SingleChangeClassWindowText, LanguageKey.Class, DXMessageButton.YesNo);
            box.Message.Text = $"{Scene.Envir.Language[LanguageKey.Class]}: {Scene.Envir.Language.GetEnumDescription(mirClass)}";

            box.YesAction = () =>
            {
                // The scroll is looked up when Yes is pressed, not when the window opened, so the
                // grid and id sent are the item's current ones.
                UserItem scroll = Scene.InventoryWindow.Grid.Items.FirstOrDefault(x => x.Info?.Effect == ItemEffect.ClassChangeScroll);

                if (scroll != null)
                    Scene.Envir.Enqueue(new ClassChange { Grid = scroll.Grid, Id = scroll.Id, ClassToChange = mirClass });

                Dispose();
            };
        }
    }
}
