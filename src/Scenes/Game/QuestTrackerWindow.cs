/*
 * Shows a borderless, click-through list of the quests the player has accepted, not yet completed
 * and marked for tracking. UpdateDisplay rebuilds that list from every QuestInfo in the client
 * context, orders it with SortQuestList, and writes the tracked count and the QuestLimit stat into
 * the quest window's active-quests label. The constructor calls UpdateDisplay, so
 * Scene.QuestWindow must already exist when the tracker is built. The list's scroll position is
 * saved before each rebuild and restored after, so a refresh keeps the player's place.
 */
using DXLibrary;
using DXLibrary.Controls;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Game.Scenes.Game
{
    public class QuestTrackerWindow : DXControl
    {
        #region Properties

        public GameScene Scene { get; }


        public DXListBoxControl<UserQuest> ActiveQuests;

        #endregion

        public QuestTrackerWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Width = 260;
            Height = 300;
            // With XPercent = 1, X is taken from the parent's right edge, so the 260-wide panel
            // starts 270 px in and leaves a 10 px margin.
            X = -270;
            Y = 300;
            XPercent = 1;

            PassThrough = true;

            ActiveQuests = new DXListBoxControl<UserQuest>(this, parent => new ActiveQuestListItem(parent, Scene))
            {
                WidthPercent = 1, HeightPercent = 1, FullItemWidth = true,
                ScrollBar =
                {
                    IsVisible = false
                },
                BorderColour = Color.Empty,
                PassThrough = true,
            };

            UpdateDisplay();
        }

        public void UpdateDisplay()
        {
            // Read before ClearItems so the position can be put back at the end of the rebuild.
            float scrollValue = ActiveQuests.ScrollBar.Value;
            ActiveQuests.ClearItems();

            List<UserQuest> activeQuests = Scene.Envir.Context.GetItems<QuestInfo>()
                .Where(x =>
                {
                    // The property pattern also rejects quests whose ClientQuest is null, meaning
                    // quests never started.
                    return x.ClientQuest is { IsAccepted: true, IsCompleted: false, Track: true };
                })
                .Select(x => x.ClientQuest).ToList();

            SortQuestList(activeQuests);
            ActiveQuests.AddItems(activeQuests);

            // The count covers tracked quests only. For example, a QuestLimit of 5 with 5 tracked
            // quests turns the text red.
            Color textColor = ActiveQuests.Count >= Scene.User.Stats[StatType.QuestLimit] ? Color.Red : Color.White;

            // The parameter order is colour as ARGB, then count, then limit, matching the
            // translated label's format.
            Scene.QuestWindow.ActiveQuestsLabel.TranslationParameters = new object[] { textColor.ToArgb(), ActiveQuests.Count, Scene.User.Stats[StatType.QuestLimit] };

            ActiveQuests.ScrollBar.Value = scrollValue;
        }

        /// <summary>
        /// Orders quests finished on progress first, then non-repeatable before repeatable.
        /// Non-repeatable quests sort by Category in descending order, since the comparison is
        /// swapped. Repeatable quests sort by Order, because every quest from UpdateDisplay is
        /// accepted.
        /// </summary>
        private void SortQuestList(List<UserQuest> list)
        {
            list.Sort((x1, x2) =>
            {
                // A quest counts as finished here once Progress reaches TaskCount, even while
                // IsCompleted is still false. For example, 3 of 3 sorts ahead of 1 of 3.
                bool completed1 = x1.Progress >= x1.Info.TaskCount,
                    completed2 = x2.Progress >= x2.Info.TaskCount;

                if (completed1 && completed2)
                    return x1.Info.Order.CompareTo(x2.Info.Order);

                if (completed1 && !completed2)
                    return -1;

                if (!completed1 && completed2)
                    return 1;

                // Not completed quests
                if (x1.Info.Repeatable == QuestRepeat.None && x2.Info.Repeatable != QuestRepeat.None)
                    return -1;

                if (x1.Info.Repeatable != QuestRepeat.None && x2.Info.Repeatable == QuestRepeat.None)
                    return 1;

                if (x1.Info.Repeatable == QuestRepeat.None)
                    return x2.Info.Category.CompareTo(x1.Info.Category);

                bool accepted1 = x1.IsAccepted,
                    accepted2 = x2.IsAccepted;

                if (accepted1 && accepted2)
                    return x1.Info.Order.CompareTo(x2.Info.Order);

                if (accepted1 && !accepted2)
                    return 1;

                if (!accepted1 && accepted2)
                    return -1;

                return x1.Info.Order.CompareTo(x2.Info.Order);
            });

        }
    }
}
