/*
 * Shows a hidden-by-default skills window that splits every MagicInfo in the game data into five
 * tabbed lists: class-free skills, then one list for each of the four classes. The constructor
 * builds the tabs and lists, sizes the window to fit them, and fills each list once with its
 * filtered, level-sorted skills. Show makes the window visible and reports the opening to the
 * scene. UpdateDisplay only redraws the rows that already exist; it never filters or fills the
 * lists again.
 */
using DXLibrary.Controls;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using System.Linq;
using System.Windows.Forms;

namespace Game.Scenes.Game
{
    public class MagicWindow : DXWindowControl
    {
        #region Declarations

        public GameScene Scene { get; }

        public DXTabPageControl CommonPage { get; set; }
        public DXTabPageControl WarriorTab { get; set; }
        public DXTabPageControl WizardTab { get; set; }
        public DXTabPageControl TaoistTab { get; set; }
        public DXTabPageControl AssassinTab { get; set; }
        public DXListBoxControl<MagicInfo> CommonList { get; set; }
        public DXListBoxControl<MagicInfo> WarriorList { get; set; }
        public DXListBoxControl<MagicInfo> WizardList { get; set; }
        public DXListBoxControl<MagicInfo> TaoistList { get; set; }
        public DXListBoxControl<MagicInfo> AssassinList { get; set; }

        #endregion

        public MagicWindow(GameScene scene)
           : base(scene)
        {
            Scene = scene;

            // Pivot and percent of 1 on X, with 0 on Y, pin the window's top-right corner to the
            // top-right corner of the scene.
            XPivot = 1F;
            XPercent = 1F;

            YPivot = 0F;
            YPercent = 0F;

            // The window starts hidden and only appears when Show is called.
            Footer.IsVisible = false;
            IsVisible = false;

            #region TabViewer

            Title.TranslationKey = LanguageKey.SkillsWindowTitle;
            // The tab control is inset 15 pixels within the client area. AutoSetClientWidth and
            // AutoSetClientHeight later size the client area around it.
            DXTabControl tabViewer = new DXTabControl(ClientArea)
            {
                X = 15,
                Y = 15,
                Width = 410,
                Height = 440
            };

            CommonPage = new DXTabPageControl(tabViewer)
            {
                TabButton =
                {
                    Width = 80,
                },
                ButtonTranslationKey = LanguageKey.Basic
            };
            // Each row is built by the factory as a MagicInfoListItem bound to the scene.
            // CanSelect is false, so clicking a row never marks it as selected.
            CommonList = new DXListBoxControl<MagicInfo>(CommonPage, item => new MagicInfoListItem(item, scene))
            {
                WidthPercent = 1f,
                HeightPercent = 1f,
                CanSelect = false,
                FullItemWidth = true
            };

            WarriorTab = new DXTabPageControl(tabViewer)
            {
                TabButton =
                {
                    Width = 80,
                },
                ButtonTranslationKey = LanguageKey.Warrior
            };
            WarriorList = new DXListBoxControl<MagicInfo>(WarriorTab, item => new MagicInfoListItem(item, scene))
            {
                WidthPercent = 1f,
                HeightPercent = 1f,
                CanSelect = false,
                FullItemWidth = true
            };

            WizardTab = new DXTabPageControl(tabViewer)
            {
                TabButton =
                {
                    Width = 80,
                },
                ButtonTranslationKey = LanguageKey.Wizard
            };
            WizardList = new DXListBoxControl<MagicInfo>(WizardTab, item => new MagicInfoListItem(item, scene))
            {
                WidthPercent = 1f,
                HeightPercent = 1f,
                CanSelect = false,
                FullItemWidth = true
            };

            TaoistTab = new DXTabPageControl(tabViewer)
            {
                TabButton =
                {
                    Width = 72,
                },
                ButtonTranslationKey = LanguageKey.Taoist
            };
            TaoistList = new DXListBoxControl<MagicInfo>(TaoistTab, item => new MagicInfoListItem(item, scene))
            {
                WidthPercent = 1f,
                HeightPercent = 1f,
                CanSelect = false,
                FullItemWidth = true
            };            

            AssassinTab = new DXTabPageControl(tabViewer)
            {
                TabButton =
                {
                    Width = 72,
                },
                ButtonTranslationKey = LanguageKey.Assassin
            };
            AssassinList = new DXListBoxControl<MagicInfo>(AssassinTab, item => new MagicInfoListItem(item, scene))
            {
                WidthPercent = 1f,
                HeightPercent = 1f,
                CanSelect = false,
                FullItemWidth = true
            };

            // The first three tabs were created with 80-wide buttons. These lines bring them down
            // to 72, so all five tab buttons end up the same width.
            CommonPage.TabButton.Width = 72;
            WarriorTab.TabButton.Width = 72;
            WizardTab.TabButton.Width = 72;

            // This runs after every child is placed, so the client area wraps the 410x440 tab
            // control and its 15-pixel offset.
            AutoSetClientWidth();
            AutoSetClientHeight();

            // Each list reads every MagicInfo from the context, keeps one RequiredClass value, and
            // sorts by RequiredLevel in ascending order. Because OrderBy is stable, skills with
            // the same level keep their order from the context.
            CommonList.AddItems(Scene.Envir.Context.GetItems<MagicInfo>().Where(x => x.RequiredClass == RequiredMirClass.All).OrderBy(x => x.RequiredLevel));
            WarriorList.AddItems(Scene.Envir.Context.GetItems<MagicInfo>().Where(x => x.RequiredClass == RequiredMirClass.Warrior).OrderBy(x => x.RequiredLevel));
            WizardList.AddItems(Scene.Envir.Context.GetItems<MagicInfo>().Where(x => x.RequiredClass == RequiredMirClass.Wizard).OrderBy(x => x.RequiredLevel));
            TaoistList.AddItems(Scene.Envir.Context.GetItems<MagicInfo>().Where(x => x.RequiredClass == RequiredMirClass.Taoist).OrderBy(x => x.RequiredLevel));
            // Unlike the other lists, which need an exact class match, this list also takes any
            // entry whose class value has the Assassin flag set. A combined class value that
            // includes Assassin therefore shows up here.
            AssassinList.AddItems(Scene.Envir.Context.GetItems<MagicInfo>().Where(x => x.RequiredClass == RequiredMirClass.Assassin || x.RequiredClass.HasFlag(RequiredMirClass.Assassin)).OrderBy(x => x.RequiredLevel));

            #endregion
        }

        public override void Show()
        {
            base.Show();

            // The base Show runs first, so the window is already visible when the scene is told it
            // opened.
            Scene.WindowOpened(WindowType.MagicWindow);
        }

        /// <summary>
        /// The lists are filled only in the constructor. This refreshes the rows that already exist
        /// and adds no skills that appear later.
        /// </summary>
        public void UpdateDisplay()
        {
            CommonList.UpdateDisplay();
            WarriorList.UpdateDisplay();
            WizardList.UpdateDisplay();
            TaoistList.UpdateDisplay();
            AssassinList.UpdateDisplay();
        }
    }
}
