/*
 * Builds a help window about auto hunting that starts hidden, shows five centred text lines
 * stacked top to bottom, and then sizes itself around them. The first line sets the shared style,
 * and each later line copies it and sits 10 units below the bottom of the line before it. The
 * first line names the first auto-hunting spell found in the game data, and the fifth names the
 * options screen.
 */
using DXLibrary.Controls;
using Shared.DbModels;
using Shared.Enums;
using System.Linq;

namespace Game.Scenes.Game
{
    public class AutoHuntingHelpWindow : DXWindowControl
    {
        public GameScene Scene { get; }
        public AutoHuntingHelpWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.AutoHunting;
            IsVisible = false;
            Footer.IsVisible = false;

            DXLabelControl Line1 = new DXLabelControl(ClientArea)
            {
                Y = 10F,
                XPercent = 0.5F,
                XPivot = 0.5F,
                MaxWidth = 400F,
                TranslationKey = LanguageKey.AutoHuntingHelp1,
                TranslationParameters = new object[]
                {
                    Scene.Envir.Language.GetName(
                        scene.Envir.Context.GetItems<MagicInfo>().FirstOrDefault(x => x.Type == MagicType.AutoHunting))
                },
                TextXPercent = 0.5F,
                TextXPivot = 0.5F
            };

            DXLabelControl Line2 = new DXLabelControl(ClientArea);
            Line2.CopyFrom(Line1);
            // Each line is placed from the previous line's bottom, so the lines must be built in
            // this order.
            Line2.Y = Line1.Area.Bottom + 10F;
            Line2.TranslationKey = LanguageKey.AutoHuntingHelp2;

            DXLabelControl Line3 = new DXLabelControl(ClientArea);
            Line3.CopyFrom(Line1);
            Line3.Y = Line2.Area.Bottom + 10F;
            Line3.TranslationKey = LanguageKey.AutoHuntingHelp3;

            DXLabelControl Line4 = new DXLabelControl(ClientArea);
            Line4.CopyFrom(Line1);
            Line4.Y = Line3.Area.Bottom + 10F;
            Line4.TranslationKey = LanguageKey.AutoHuntingHelp4;

            DXLabelControl Line5 = new DXLabelControl(ClientArea);
            Line5.CopyFrom(Line1);
            Line5.Y = Line4.Area.Bottom + 10F;
            Line5.TranslationKey = LanguageKey.AutoHuntingHelp5;
            // Line5 gets its own parameter array, so it shows the options label instead of the
            // spell name.
            Line5.TranslationParameters = new object[]
            {
                Scene.Envir.Language[LanguageKey.Options]
            };

            // The window is sized only after all five lines are placed, so its size covers every
            // line.
            AutoSetClientWidth(10, 500);
            AutoSetClientHeight(10, 0);
        }
    }
}
