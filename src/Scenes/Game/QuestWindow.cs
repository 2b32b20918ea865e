/*
 * Builds the quest journal window. It has a category list, a tab control with a mission tab for
 * non-repeatable quests and a general-tasks tab for repeatable ones, a show-completed checkbox, a
 * checkbox that shows or hides the scene's tracker, and the label the tracker fills with its
 * count. UpdateDisplay is the single refresh path: it rebuilds the categories, keeps the selection
 * if that category survives, then fills and sorts both lists, sets the tab alert icons and hides
 * empty tabs. Changing the category or the show-completed box reruns it.
 */
using DXLibrary;
using DXLibrary.Controls;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Game.Scenes.Game
{
    public class QuestWindow : DXWindowControl
    {
        #region Properties

        public GameScene Scene { get; }
        public DXListBoxControl<QuestCategory> CategoryList { get; set; }
        public DXTabControl TabControl { get; set; }
        public DXTabPageControl MissionPage { get; set; }
        public DXTabPageControl RepeatablePage { get; set; }
        public DXImageControl MissionAlertIcon;
        public DXImageControl RepeatableAlertIcon;
        public DXListBoxControl<QuestInfo> MissionList { get; set; }
        public DXListBoxControl<QuestInfo> RepeatableList { get; set; }
        public DXCheckControl ShowCompletedCheck;
        public DXCheckControl ShowTrackerWindowCheck;
        public DXLabelControl ActiveQuestsLabel;
        /// <summary>
        /// Set for the whole of UpdateDisplay. Setting SelectedItem inside the rebuild fires the
        /// category handler, and this flag makes that nested UpdateDisplay call return at once
        /// instead of recursing.
        /// </summary>
        private bool Updating;


        #endregion

        public QuestWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.Quests;
            Footer.IsVisible = false;

            IsVisible = false;

            CategoryList = new DXListBoxControl<QuestCategory>(ClientArea, parent => new QuestCategoryListItem(parent, Scene))
            {
                X = 15, Y = 15, Width = 180, Height = 475, FullItemWidth = true
            };

            // These are only starting entries; the first UpdateDisplay clears them and replaces
            // them with categories that actually have quests.
            CategoryList.AddItems(Enum.GetValues<QuestCategory>());
            CategoryList.RemoveItem(QuestCategory.None);

            // The selection is set before the handler below is attached, because the handler calls
            // UpdateDisplay and MissionList does not exist yet at this point.
            CategoryList.SelectedItem = CategoryList.Items.FirstOrDefault();
            CategoryList.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName != nameof(DXListBoxControl<QuestCategory>.SelectedItem)) return;

                UpdateDisplay();

                // When the player picks a category, UpdateDisplay restores the old scroll values,
                // so these lines then return both lists to the top for the new category.
                MissionList.ScrollBar.Value = 0;
                RepeatableList.ScrollBar.Value = 0;
            };

            TabControl = new DXTabControl(ClientArea)
            {
                X = CategoryList.Area.Right + 10,
                Y = CategoryList.Y,
                Width = 450,
                Height = CategoryList.Height + 2 - 25,
            };
          
            // With XPivot and XPercent at 1 and X at -15, the checkbox is right-aligned 15 px from
            // the client area's right edge.
            ShowCompletedCheck = new DXCheckControl(ClientArea)
            {
                X = -15,
                Y = CategoryList.Y,
                XPercent = 1,
                XPivot = 1,
                LabelTranslationKey = LanguageKey.ShowCompleted
            };
            // The filters below hide completed quests until this box is checked.
            ShowCompletedCheck.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName != nameof(DXCheckControl.Checked)) return;

                UpdateDisplay();
            };


            ShowTrackerWindowCheck = new DXCheckControl(ClientArea)
            {
                X = -15,
                Y = TabControl.Area.Bottom + 5,
                XPercent = 1,
                XPivot = 1,
                LabelTranslationKey = LanguageKey.ShowPinnedQuests,
                Checked = true
            };
            ShowTrackerWindowCheck.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(DXCheckControl.Checked)) return;

                if (ShowTrackerWindowCheck.Checked)
                {
                    scene.QuestTrackerWindow.Show();
                }
                else
                    scene.QuestTrackerWindow.Hide();
            };


            // Its TranslationParameters are written by QuestTrackerWindow.UpdateDisplay, not by
            // this class.
            ActiveQuestsLabel = new DXLabelControl(ClientArea)
            {
                X = CategoryList.Area.Right + 10,
                Y = ShowTrackerWindowCheck.Y,

                TranslationKey = LanguageKey.ActiveQuests,
            };

            MissionPage = new DXTabPageControl(TabControl)
            {
                ButtonTranslationKey = LanguageKey.Mission,
            };

            RepeatablePage = new DXTabPageControl(TabControl)
            {
                ButtonTranslationKey = LanguageKey.GeneralTasks
            };

            // Pinned to the top-right of the tab button and hidden until UpdateDisplay finds a
            // quest that needs an alert. IsInteractable is false so the icon does not take clicks
            // meant for the tab.
            MissionAlertIcon = new DXImageControl(MissionPage.TabButton)
            {
                Y = 2,
                XPercent = 1,
                XPivot = 1,
                Index = 73,
                IsVisible = false,
                IsInteractable = false,
            };

            RepeatableAlertIcon = new DXImageControl(RepeatablePage.TabButton);
            // Gives the repeatable tab's icon the same placement and image as the mission icon.
            RepeatableAlertIcon.CopyFrom(MissionAlertIcon);

            MissionList = new DXListBoxControl<QuestInfo>(MissionPage, parent => new QuestInfoListItem(parent, Scene))
            {
                WidthPercent = 1, HeightPercent = 1, FullItemWidth = true
            };

            RepeatableList = new DXListBoxControl<QuestInfo>(RepeatablePage, parent => new QuestInfoListItem(parent, Scene))
            {
                WidthPercent = 1, HeightPercent = 1, FullItemWidth = true
            };

            // Runs after all child controls exist so the window is sized to fit them.
            AutoSetClientWidth();
            AutoSetClientHeight();

            UpdateDisplay();
        }

        public void UpdateDisplay()
        {
            if (Updating) return;

            Updating = true;
            // Captured before the category list is cleared, so the same category can be reselected
            // if it still has quests.
            QuestCategory category = CategoryList.SelectedItem;

            float scroll = CategoryList.ScrollBar.Value;
            float missionScroll = MissionList.ScrollBar.Value;
            float repeatableScroll = RepeatableList.ScrollBar.Value;

            CategoryList.ClearItems();
            // Lists each category, once, that has at least one quest the player meets the
            // requirements for. Completed quests are left out unless ShowCompletedCheck is ticked.
            CategoryList.AddItems(Scene.Envir.Context.GetItems<QuestInfo>()
                .Where(x =>
                {
                    if (!Scene.MeetRequirement(x)) return false;

                    if (x.ClientQuest is { IsCompleted: true } && !ShowCompletedCheck.Checked)
                        return false;

                    return true;
                })
                .Select(x => x.Category)
                .Distinct());

            // If the old category vanished, the first one is chosen instead. An empty list yields
            // the enum's default value.
            if (CategoryList.Items.Contains(category))
                CategoryList.SelectedItem = category;
            else
                CategoryList.SelectedItem = CategoryList.Items.FirstOrDefault();


            MissionList.ClearItems();
            RepeatableList.ClearItems();

            // Mission tab: non-repeatable quests in the selected category that the player meets
            // the requirements for.
            List<QuestInfo> filtered = Scene.Envir.Context.GetItems<QuestInfo>().Where(x =>
            {
                if (!ShowCompletedCheck.Checked)
                {
                    if (x.ClientQuest is { IsCompleted: true })
                        return false;
                }

                return x.Category == CategoryList.SelectedItem && x.Repeatable == QuestRepeat.None && Scene.MeetRequirement(x);
            }).ToList();

            SortList(filtered);

            MissionList.AddItems(filtered);
            // The tab shows an alert when any listed quest passes Scene.ShowQuestAlert.
            MissionAlertIcon.IsVisible = MissionList.Items.Any(Scene.ShowQuestAlert);
            // A tab with no quests has its button hidden rather than showing an empty page.
            MissionPage.TabButton.IsVisible = filtered.Count > 0;

            // Same filter as above, but for repeatable quests.
            filtered = Scene.Envir.Context.GetItems<QuestInfo>().Where(x =>
            {
                if (!ShowCompletedCheck.Checked)
                {
                    if (x.ClientQuest is { IsCompleted: true })
                        return false;
                }

                return x.Category == CategoryList.SelectedItem && x.Repeatable != QuestRepeat.None && Scene.MeetRequirement(x);
            }).ToList();

            SortList(filtered);

            RepeatableList.AddItems(filtered);
            RepeatableAlertIcon.IsVisible = RepeatableList.Items.Any(Scene.ShowQuestAlert);

            RepeatablePage.TabButton.IsVisible = filtered.Count > 0;

            // Called after the button visibility changes above, so the tab control reflects which
            // tabs remain.
            TabControl.UpdateButtons();

            // Restoring these here undoes the reset to zero that the nested selection change made
            // during this rebuild.
            CategoryList.ScrollBar.Value = scroll;
            MissionList.ScrollBar.Value = missionScroll;
            RepeatableList.ScrollBar.Value = repeatableScroll;

            Updating = false;
        }

        /// <summary>
        /// Puts completed quests last. Among the rest, quests whose progress has reached TaskCount
        /// come first, by Order; then quests not yet accepted come before accepted ones. Remaining
        /// ties fall back to Order. For example, an untaken quest sorts ahead of an accepted one
        /// still in progress.
        /// </summary>
        public void SortList(List<QuestInfo> list)
        {
            list.Sort((x1, x2) =>
            {
                // A null ClientQuest means the quest was never taken, so progress, accepted and
                // completed all read as false.
                var progress1 = x1.ClientQuest != null && x1.ClientQuest.Progress >= x1.TaskCount;
                var accepted1 = x1.ClientQuest?.IsAccepted ?? false;
                var completed1 = x1.ClientQuest?.IsCompleted ?? false;

                var progress2 = x2.ClientQuest != null && x2.ClientQuest.Progress >= x2.TaskCount;
                var accepted2 = x2.ClientQuest?.IsAccepted ?? false;
                var completed2 = x2.ClientQuest?.IsCompleted ?? false;

                // When both quests are completed, neither test here returns, and the pair is
                // ordered by the progress and Order checks below.
                if (completed1 && !completed2)
                    return 1;

                if (!completed1 && completed2)
                    return -1;

                if (progress1 && progress2)
                    return x1.Order.CompareTo(x2.Order);

                if (progress1 && !progress2)
                    return -1;

                if (!progress1 && progress2)
                    return 1;

                if (accepted1 && accepted2)
                    return x1.Order.CompareTo(x2.Order);

                if (accepted1 && !accepted2)
                    return 1;

                if (!accepted1 && accepted2)
                    return -1;

                return x1.Order.CompareTo(x2.Order);
            });
        }
    }
}
