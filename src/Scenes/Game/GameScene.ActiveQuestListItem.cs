/*
 * Draws one row of the active quest list for a UserQuest: a yellow name line, a white task
 * description under it, a right-aligned completion percentage and a looping two-frame icon. When
 * Item or Selected is assigned, OnPropertyChanged runs. It rebuilds the text through UpdateDisplay
 * and resets the background through UpdateColour. UpdateDisplay looks up names through
 * Scene.Envir.Language and picks a translation key for each quest type. Once Progress reaches
 * TaskCount the row becomes interactable, and a click queues a QuestComplete message carrying the
 * quest's Id on Scene.Envir.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DXLibrary.Controls;
using Shared.Enums;
using Shared.FlatDatabase;
using Shared.Models;
using Shared.Network.Game;

namespace Game.Scenes.Game
{
    /// <summary>
    /// Implements IDXListBoxItem&lt;UserQuest&gt;, so a list box can give it a quest through Item
    /// and mark it through Selected. The row starts non-interactable and turns interactive only for
    /// quests that are ready to hand in.
    /// </summary>
    public class ActiveQuestListItem : DXControl, IDXListBoxItem<UserQuest>
    {
        /// <summary>
        /// The game scene that owns this row. Only its Envir is used here, for language lookups and
        /// for queuing the completion message.
        /// </summary>
        public GameScene Scene { get; }

        public UserQuest Item
        {
            get => _Item;
            // Goes through SetProperty so the change can reach OnPropertyChanged under the name
            // "Item", which rebuilds the labels and the background.
            set => SetProperty(ref _Item, value);
        }
        private UserQuest _Item;

        public bool Selected
        {
            get => _Selected;
            // Goes through SetProperty so OnPropertyChanged sees "Selected" and re-applies the
            // background.
            set => SetProperty(ref _Selected, value);
        }
        private bool _Selected;
        public bool CanUpdateColour { get; set; }

        /// <summary>
        /// Created in the constructor and not reassigned in this class, so UpdateDisplay uses them
        /// directly without null checks.
        /// </summary>
        public DXLabelControl? NameLabel, DescriptionLabel, ProgressLabel;
        public DXAnimatedControl? QuestIcon;

        public ActiveQuestListItem(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            // Fixed 50-pixel row height; the name and description labels split it at the vertical
            // midpoint.
            Height = 50;

            // YPercent 0.5 with YPivot 1 anchors the label's bottom edge at the row's middle, so
            // the name sits in the upper half. X 20 leaves room for the icon placed at X 5.
            NameLabel = new DXLabelControl(this)
            {
                X = 20,
                YPercent = 0.5f,
                YPivot = 1f,
                TextYPercent = 0.5f,
                TextYPivot = 0.5f,
                FontColour = Color.Yellow,
                IsInteractable = false
            };

            // Alternates two frames from StartIndex every 400 ms at half scale. UpdateDisplay
            // replaces StartIndex according to the quest's state, so the 240 set here shows only
            // until an Item is assigned.
            QuestIcon = new DXAnimatedControl(this)
            {
                X = 5,
                YPercent = 0.5f,
                YPivot = 1f,
                FrameCount = 2,
                StartIndex = 240,
                FrameInterval = TimeSpan.FromMilliseconds(400),
                Scale = new SizeF(0.5f, 0.5f),
                Loop = true,
                IsInteractable = false
            };

            // Built from NameLabel's settings through CopyFrom, then changed to white with YPivot
            // 0, so its top edge sits at the middle and the description fills the lower half,
            // lined up with the icon's X.
            DescriptionLabel = new DXLabelControl(this);
            DescriptionLabel.CopyFrom(NameLabel);
            DescriptionLabel.FontColour = Color.White;
            DescriptionLabel.YPivot = 0f;
            DescriptionLabel.X = 5;

            // Right-aligned: XPercent 1 with XPivot 1 pins the label's right edge to the row's
            // right edge, and X -10 pulls it 10 pixels inward. It keeps NameLabel's placement in
            // the upper half.
            ProgressLabel = new DXLabelControl(this);
            ProgressLabel.CopyFrom(NameLabel);
            ProgressLabel.X = -10;
            ProgressLabel.XPercent = 1f;
            ProgressLabel.XPivot = 1f;
            
            DescriptionLabel.FontColour = Color.White;

            // Rows start inert; UpdateDisplay enables interaction only once the quest's progress
            // reaches its task count.
            IsInteractable = false;
        }

        /// <summary>
        /// Rebuilds the name, description, percentage and icon frame from Item and Item.Info, and
        /// does nothing while Item is null. OnPropertyChanged calls it whenever a new Item is
        /// assigned.
        /// </summary>
        public void UpdateDisplay()
        {
            if (Item == null) return;

            NameLabel.Text = Scene.Envir.Language.GetName(Item.Info);
            
            // A quest counts as ready to hand in when Progress is at or above TaskCount, so with a
            // TaskCount of 0 it is ready from the start. Ready rows show one fixed message
            // whatever the quest type and accept clicks.
            if (Item.Progress >= Item.Info.TaskCount)
            {
                IsInteractable = true;
                DescriptionLabel.TranslationKey = LanguageKey.QuestCompleteReady;
            }
            else
            {
                IsInteractable = false;

                // Each task type takes the first target holding the relevant reference (monster,
                // item, NPC respawn, map or window). The task count and that target's localized
                // name go to the type's key. If no target has the reference, the matching Invalid
                // key is used and receives the count alone.
                switch (Item.Info.QuestType)
                {
                    case QuestType.TaskKillMonster:
                        // FirstOrDefault returns null on an empty Targets list or when no target
                        // has a monster, and ?. turns that into a null monsterInfo, which selects
                        // the Invalid branch instead of throwing.
                        var monsterInfo = Item.Info.Targets.FirstOrDefault(x => x.Monster != null)?.Monster;
                        if (monsterInfo != null)
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionKillCount;
                            // The parameter order is count first, then name. For example, a
                            // TaskCount of 10 against a monster target passes 10 and that
                            // monster's localized name.
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount, Scene.Envir.Language.GetName(monsterInfo) };
                        }
                        else
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionKillInvalid;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount };
                        }
                        break;
                    case QuestType.TaskCollectItem:
                        var itemCollectInfo = Item.Info.Targets.FirstOrDefault(x => x.Item != null)?.Item;
                        if (itemCollectInfo != null)
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionCollectItem;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount, Scene.Envir.Language.GetName(itemCollectInfo) };
                        }
                        else
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionCollectItemInvalid;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount };
                        }
                        break;
                    case QuestType.TaskDropItem:
                        var itemDropInfo = Item.Info.Targets.FirstOrDefault(x => x.Item != null)?.Item;
                        if (itemDropInfo != null)
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionDropItem;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount, Scene.Envir.Language.GetName(itemDropInfo) };
                        }
                        else
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionDropItemInvalid;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount };
                        }
                        break;
                    case QuestType.TaskEquipItem:
                        var equipItemInfo = Item.Info.Targets.FirstOrDefault(x => x.Item != null)?.Item;
                        if (equipItemInfo != null)
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionEquipItem;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount, Scene.Envir.Language.GetName(equipItemInfo) };
                        }
                        else
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionEquipItemInvalid;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount };
                        }
                        break;
                    // Gold and credit tasks also read an item target, so their text names that
                    // item next to the task count.
                    case QuestType.TaskChangeGold:
                        var changeGoldInfo = Item.Info.Targets.FirstOrDefault(x => x.Item != null)?.Item;
                        if (changeGoldInfo != null)
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionChangeGold;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount, Scene.Envir.Language.GetName(changeGoldInfo) };
                        }
                        else
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionChangeGoldInvalid;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount };
                        }
                        break;
                    case QuestType.TaskChangeCredit:
                        var changeCreditInfo = Item.Info.Targets.FirstOrDefault(x => x.Item != null)?.Item;
                        if (changeCreditInfo != null)
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionChangeCredit;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount, Scene.Envir.Language.GetName(changeCreditInfo) };
                        }
                        else
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionChangeCreditInvalid;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount };
                        }
                        break;
                    case QuestType.TaskWearItem:
                        var wearItemInfo = Item.Info.Targets.FirstOrDefault(x => x.Item != null)?.Item;
                        if (wearItemInfo != null)
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionWearItem;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount, Scene.Envir.Language.GetName(wearItemInfo) };
                        }
                        else
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionWearItemInvalid;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount };
                        }
                        break;
                    case QuestType.TaskFullyWearItemSet:
                        var fullyWearItemSetInfo = Item.Info.Targets.FirstOrDefault(x => x.Item != null)?.Item;
                        if (fullyWearItemSetInfo != null)
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionFullyWearItemSet;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount, Scene.Envir.Language.GetName(fullyWearItemSetInfo) };
                        }
                        else
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionFullyWearItemSetInvalid;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount };
                        }
                        break;
                    case QuestType.TaskConsumeItem:
                        var consumeItemInfo = Item.Info.Targets.FirstOrDefault(x => x.Item != null)?.Item;
                        if (consumeItemInfo != null)
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionConsumeItem;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount, Scene.Envir.Language.GetName(consumeItemInfo) };
                        }
                        else
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionConsumeItemInvalid;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount };
                        }
                        break;
                    case QuestType.TaskEnergyItem:
                        var energyItemInfo = Item.Info.Targets.FirstOrDefault(x => x.Item != null)?.Item;
                        if (energyItemInfo != null)
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionEnergyItem;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount, Scene.Envir.Language.GetName(energyItemInfo) };
                        }
                        else
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionEnergyItemInvalid;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount };
                        }
                        break;
                    case QuestType.TaskInspectItem:
                        var inspectItemInfo = Item.Info.Targets.FirstOrDefault(x => x.Item != null)?.Item;
                        if (inspectItemInfo != null)
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionInspectItem;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount, Scene.Envir.Language.GetName(inspectItemInfo) };
                        }
                        else
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionInspectItemInvalid;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount };
                        }
                        break;
                    case QuestType.TaskKillNPC:
                        // This is the only case that reads NPCRespawn; its name comes from the
                        // same GetName call used for monsters and items.
                        var killNPCInfo = Item.Info.Targets.FirstOrDefault(x => x.NPCRespawn != null)?.NPCRespawn;
                        if (killNPCInfo != null)
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionKillNPC;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount, Scene.Envir.Language.GetName(killNPCInfo) };
                        }
                        else
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionKillNPCInvalid;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount };
                        }
                        break;
                    case QuestType.TaskOpenHorse:
                        var openHorseInfo = Item.Info.Targets.FirstOrDefault(x => x.Item != null)?.Item;
                        if (openHorseInfo != null)
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionOpenHorse;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount, Scene.Envir.Language.GetName(openHorseInfo) };
                        }
                        else
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionOpenHorseInvalid;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount };
                        }
                        break;
                    case QuestType.TaskSpendGold:
                        var spendGoldInfo = Item.Info.Targets.FirstOrDefault(x => x.Item != null)?.Item;
                        if (spendGoldInfo != null)
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionSpendGold;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount, Scene.Envir.Language.GetName(spendGoldInfo) };
                        }
                        else
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionSpendGoldInvalid;
                            DescriptionLabel.TranslationParameters = new object[] { Item.Info.TaskCount };
                        }
                        break;
                    // Map tasks take no count: the valid key receives only the map name, and the
                    // invalid key receives an empty parameter array.
                    case QuestType.TaskOpenMap:
                        var openMapInfo = Item.Info.Targets.FirstOrDefault(x => x.Map != null)?.Map;
                        if (openMapInfo != null)
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionOpenMap;
                            DescriptionLabel.TranslationParameters = new object[] { Scene.Envir.Language.GetName(openMapInfo) };
                        }
                        else
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionOpenMapInvalid;
                            DescriptionLabel.TranslationParameters = Array.Empty<object>();
                        }
                        break;
                    case QuestType.TaskOpenWindow:
                        // Targets whose Window is None are skipped. Because ?.Window yields a
                        // nullable WindowType, null here means no target named a window, not the
                        // None value itself.
                        var windowType = Item.Info.Targets.FirstOrDefault(x => x.Window != WindowType.None)?.Window;
                        if (windowType != null)
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionOpenWindow;
                            // The window is described through GetEnumDescription rather than
                            // GetName, because it is an enum value and not a database record.
                            DescriptionLabel.TranslationParameters = new object[] { Scene.Envir.Language.GetEnumDescription(windowType) };
                        }
                        else
                        {
                            DescriptionLabel.TranslationKey = LanguageKey.QuestDescriptionOpenWindowInvalid;
                            DescriptionLabel.TranslationParameters = Array.Empty<object>();
                        }
                        break;
                    // Quest types not listed above set the key to LanguageKey.None.
                    default:
                        DescriptionLabel.TranslationKey = LanguageKey.None;
                        break;
                }
            }
            
            // The double cast avoids integer division, and the fraction is capped at 1 before
            // being formatted as a whole percent inside a PaleGreen colour tag. Progress 3 of
            // TaskCount 4 gives 0.75 and shows 75%. Progress 6 of 4 is capped at 100%, and a
            // TaskCount of 0 skips the division and shows 100%.
            ProgressLabel.Text = $"<C={"PaleGreen"}>{((Item.Info.TaskCount > 0) ? Math.Min(1, (double)Item.Progress / Item.Info.TaskCount) : 1):p0}</C>";

            // The icon frame depends on two things. Repeatability takes precedence over category,
            // then main quests, then all others; each of these has one index for ready quests and
            // another for quests in progress. For example, a repeatable main quest still in
            // progress uses 252, and a finished non-repeatable side quest uses 245.
            if (Item.Progress >= Item.Info.TaskCount)
            {
                QuestIcon.StartIndex = Item.Info.Repeatable != QuestRepeat.None ? 250 : Item.Info.Category == QuestCategory.MainQuest ? 255 : 245;
            }
            else
            {
                QuestIcon.StartIndex = Item.Info.Repeatable != QuestRepeat.None ? 252 : Item.Info.Category == QuestCategory.MainQuest ? 257 : 247;
            }
        }

        /// <summary>
        /// Applies the same half-transparent black background whatever the hover, focus or
        /// selection state.
        /// </summary>
        private void UpdateColour()
        {
            BackColour = Color.FromArgb(125, 0, 0, 0);
        }

        /// <summary>
        /// Hover and focus changes all run the base handling first and then UpdateColour.
        /// </summary>
        public override void OnMouseEnter()
        {
            base.OnMouseEnter();

            UpdateColour();
        }

        public override void OnMouseLeave()
        {
            base.OnMouseLeave();

            UpdateColour();
        }

        public override void OnFocus()
        {
            base.OnFocus();

            UpdateColour();
        }

        public override void OnLostFocus()
        {
            base.OnLostFocus();

            UpdateColour();
        }

        public override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            
            // Repeats the ready test against the current Item instead of relying on
            // IsInteractable, so a QuestComplete carrying Info.Id is queued only when Progress has
            // reached TaskCount.
            if (Item != null && Item.Progress >= Item.Info.TaskCount)
            {
                Scene.Envir.Enqueue(new QuestComplete { QuestId = Item.Info.Id });
            }
        }

        /// <summary>
        /// Dispatches on the property name. A new Item rebuilds both the text and the background, a
        /// Selected change only the background, and other names only reach the base handler.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case "Item":
                    UpdateDisplay();
                    UpdateColour();
                    break;
                case "Selected":
                    UpdateColour();
                    break;
            }
        }
    }
}
