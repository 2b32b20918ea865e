/*
 * Shows the player's achievement list in a game window and lets them claim the reward for a
 * finished achievement. AchievementWindow reads every AchievementInfo from the environment context
 * and keeps the entries that are unlocked and, unless the check box is ticked, not yet achieved.
 * It sorts them by progress against target and gives them to a list box, which builds one
 * AchievementInfoListItem per entry. Each row redraws itself whenever its Item property changes.
 * Its claim button queues an AchievementComplete message carrying the achievement's Id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DXLibrary.Controls;
using DXLibrary.Envir;
using Shared;
using Shared.Enums;
using Shared.Models;
using Color = System.Drawing.Color;

namespace Game.Scenes.Game
{
    /// <summary>
    /// Starts hidden; its content is rebuilt from the context each time the check box changes or
    /// UpdateDisplay is called from outside.
    /// </summary>
    public class AchievementWindow : DXWindowControl
    {
        public GameScene Scene { get; }

        public DXListBoxControl<Shared.DbModels.AchievementInfo> AchievementList { get; set; }
        /// <summary>
        /// When ticked, achieved entries are listed too; when clear, only unachieved ones are.
        /// </summary>
        public DXCheckControl ShowCompletedCheck;

        public AchievementWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.Achievements_Title;

            Footer.IsVisible = false;

            IsVisible = false;

            ShowCompletedCheck = new DXCheckControl(ClientArea)
            {
                X = -15,
                Y = 15,
                XPercent = 1F,
                XPivot = 1F,
                LabelTranslationKey = LanguageKey.ShowCompleted
            };
            
            // Only a change of Checked rebuilds the list, so other property notifications from the
            // check box do not clear and refill it.
            ShowCompletedCheck.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(DXCheckControl.Checked))
                {
                    return;
                }
                
                UpdateDisplay();
            };
            
            // The factory lambda makes one row per achievement, each sharing the scene. The list's
            // Y reads the check box's Area, so the check box must be created first.
            AchievementList = new DXListBoxControl<Shared.DbModels.AchievementInfo>(ClientArea, p => new AchievementInfoListItem(p, Scene))
            {
                X = 15,
                Y = ShowCompletedCheck.Area.Bottom + 10,
                Width = 500,
                Height = 400,
                FullItemWidth = true
            };

            // Runs after every child exists, so the automatic client size takes the check box and
            // list into account.
            AutoSetClientWidth();
            AutoSetClientHeight();
            
            // Fills the list once at construction, so it already has content the first time the
            // window is shown.
            UpdateDisplay();
        }

        /// <summary>
        /// Rebuilds the list from scratch; clearing first keeps rows from being added twice. An
        /// entry whose PreviousAchievement is set but not achieved is left out. A chain therefore
        /// shows one step at a time: a follow-up appears only after the achievement before it is
        /// achieved.
        /// </summary>
        public void UpdateDisplay()
        {
            AchievementList.ClearItems();

            List<Shared.DbModels.AchievementInfo> items = Scene.Envir.Context.GetItems<Shared.DbModels.AchievementInfo>().Where(x => (ShowCompletedCheck.Checked || !x.Achieved) &&
                                                                                                                                      (x.PreviousAchievement == null || x.PreviousAchievement.Achieved)).ToList();
            // Sorting happens before AddItems, so the rows appear in sorted order.
            SortAchievementList(items);
            
            AchievementList.AddItems(items);
            
            // The null-conditional call skips the menu refresh when the scene has no menu window.
            Scene.MenuWindow?.UpdateDisplay();
        }

        /// <summary>
        /// Sorts in place. If either target is zero, the order comes from Order alone, which also
        /// avoids dividing by zero. Otherwise the higher progress-to-target ratio comes first,
        /// because x2's ratio is compared against x1's. For example, an entry at 200 of 100 sorts
        /// ahead of one at 50 of 100. Equal ratios fall back to Order.
        /// </summary>
        public void SortAchievementList(List<Shared.DbModels.AchievementInfo> list)
        {
            list.Sort((x1, x2) =>
            {
                if (x1.TargetAmount == 0 || x2.TargetAmount == 0)
                {
                    return x1.Order.CompareTo(x2.Order);
                }

                double progress1 = Functions.GetProgress(x1, Scene.AchievementStats) / x1.TargetAmount;
                
                int comparison = (Functions.GetProgress(x2, Scene.AchievementStats) / x2.TargetAmount).CompareTo(progress1);
                
                if (comparison != 0)
                {
                    return comparison;
                }

                return x1.Order.CompareTo(x2.Order);
            });
        }

        /// <summary>
        /// After the base Show, the scene is told which window type opened.
        /// </summary>
        public override void Show()
        {
            base.Show();

            Scene.WindowOpened(WindowType.Achievements_Window);
        }
    }

    /// <summary>
    /// One row of the achievement list. Item and Selected are set through SetProperty, and the
    /// OnPropertyChanged override responds to them: a new Item redraws the whole row and refreshes
    /// its colour.
    /// </summary>
    public class AchievementInfoListItem : DXControl, IDXListBoxItem<Shared.DbModels.AchievementInfo>
    {
        public GameScene Scene { get; }

        private Shared.DbModels.AchievementInfo _item;
        private bool _selected;

        public Shared.DbModels.AchievementInfo Item
        {
            get => _item;
            set => SetProperty(ref _item, value);
        }
        
        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        /// <summary>
        /// When false, the background stays empty even while the mouse is over the row.
        /// </summary>
        public bool CanUpdateColour { get; set; } = true;
        
        public ItemGridControl ItemGrid;
        public DXLabelControl NameLabel;
        public DXLabelControl DescriptionLabel;
        public DXCroppedImageControl ProgressBar;
        public DXAnimatedControl Icon;
        public DXButtonControl ActionButton;
        
        public AchievementInfoListItem(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            Height = 90;

            // A two-frame looping icon. UpdateDisplay changes StartIndex to show whether the
            // achievement is pending, ready to claim or achieved.
            Icon = new DXAnimatedControl(this)
            {
                X = 10,
                YPercent = 0.5F,
                YPivot = 0.5F,
                FrameCount = 2,
                StartIndex = 240,
                FrameInterval = TimeSpan.FromMilliseconds(400),
                Loop = true,
                IsInteractable = false
            };
            
            NameLabel = new DXLabelControl(this)
            {
                X = Icon.Area.Right + 10,
                Y = 5,
                Height = 20,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
                FontColour = Color.Yellow,
                IsInteractable = false,
            };

            // Copies the name label's layout, then switches to white text placed directly under
            // the name.
            DescriptionLabel = new DXLabelControl(this);
            DescriptionLabel.CopyFrom(NameLabel);
            DescriptionLabel.FontColour = Color.White;
            DescriptionLabel.Y = NameLabel.Area.Bottom;

            // Anchored to the top-right corner. UpdateDisplay decides whether it is visible.
            ActionButton = new DXButtonControl(this)
            {
                X = -10,
                Y = 10,
                XPercent = 1F,
                XPivot = 1F,
                Width = 120,
                Height = 24,
                Index = 13,
                Slice = new DXSlice(10),
                LabelTranslationKey = LanguageKey.ClaimReward,
            };
            
            ActionButton.MouseClick += ActionButtonOnMouseClick;
            
            // A read-only strip of three reward slots, anchored to the bottom-right corner, with
            // its scroll bar hidden.
            ItemGrid = new ItemGridControl(this, Scene)
            {
                X = -10,
                Y = -10,
                XPercent = 1F,
                XPivot = 1F,
                YPercent = 1F,
                YPivot = 1F,
                GridType = GridType.None,
                GridWidth = 3,
                GridHeight = 1,
                GridLength = 3,
                ReadOnly = true,
                ScrollBar =
                {
                    IsVisible = false
                },
                ListMode = true,
            };
            
            // This frame stays a local; the progress bar is its child and fills it.
            var barBorder = new DXImageControl(this)
            {
                X = Icon.Area.Right + 10, 
                Y = -10,
                YPercent = 1F,
                YPivot = 1F,
                Width = 200,
                Index = 58, 
                Slice = new DXSlice(10, 5, 10, 5),
                IsInteractable = false
            };
            
            // Width and Height of -2 with percent 1 give the frame's size minus 2 pixels; with X
            // and Y at 1, the bar sits inside a one-pixel margin.
            ProgressBar = new DXCroppedImageControl(barBorder)
            {
                X = 1,
                Y = 1,
                Width = -2,
                Height = -2,
                WidthPercent = 1F,
                HeightPercent = 1F,
                Index = 59,
                Slice = new DXSlice(10, 5, 10, 5),
                IsInteractable = false,
                Format = "{2:p2}"
            };
        }

        /// <summary>
        /// Does nothing while the row has no item. Otherwise it queues the claim for this
        /// achievement.
        /// </summary>
        private void ActionButtonOnMouseClick(object sender, MouseEventArgs e)
        {
            if (Item == null)
            {
                return;
            }
            
            Scene.Envir.Enqueue(new Shared.Network.Game.AchievementComplete
            {
                AchievementId = Item.Id
            });
        }

        /// <summary>
        /// Redraws the row from Item and the scene's AchievementStats. It returns early while Item
        /// is null.
        /// </summary>
        public void UpdateDisplay()
        {
            if (Item == null)
            {
                return;
            }

            double progress = Functions.GetProgress(Item, Scene.AchievementStats);

            NameLabel.Text = Scene.Envir.Language.GetName(Item);

            // Cleared first so rewards from the previous Item do not stay when the row is given a
            // new one.
            ItemGrid.Items.Clear();
            
            foreach (var reward in Item.Rewards)
            {
                // Skips rewards that have no item, and rewards whose RequiredClass does not fit
                // the player's class.
                if (reward.Item == null || !Functions.IsCorrectClass(Scene.User.Class, reward.RequiredClass))
                {
                    continue;
                }

                // Each reward is shown as a bound UserItem built from the reward's item, amount
                // and stats.
                ItemGrid.Items.Add(new UserItem(reward.Item)
                {
                    Amount = reward.Amount,
                    IsBound = true,
                    Stats = new Stats(reward.Stats)
                });
            }
            
            ItemGrid.UpdateDisplay();
            
            ProgressBar.MaxValue = Item.TargetAmount;
            // Clamped so the bar cannot go past full. For example, progress 150 against a target
            // of 100 sets Value to 100.
            ProgressBar.Value = Math.Min(progress, Item.TargetAmount);

            // Picks the description text for the achievement type. Any type not listed gets
            // LanguageKey.None.
            switch (Item.AchievementType)
            {
                case AchievementType.Introduction:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Introduction;
                    break;
                case AchievementType.Text_Message_Counter:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Text_Message_Counter;
                    break;
                case AchievementType.Shout_Counter:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Shout_Counter;
                    break;
                case AchievementType.Collect_Gold:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Collect_Gold;
                    break;
                case AchievementType.Spend_Gold:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Spend_Gold;
                    break;
                case AchievementType.Level_Counter:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Level_Counter;
                    break;
                case AchievementType.Map_Won_Row_Counter:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Map_Won_Row_Counter;
                    break;
                case AchievementType.Map_Participate_Counter:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Map_Participate_Counter;
                    break;
                case AchievementType.Map_Won_Counter:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Map_Won_Counter;
                    break;
                case AchievementType.Map_Died_Counter:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Map_Died_Counter;
                    break;
                case AchievementType.Kill_Counter:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Kill_Counter;
                    break;
                case AchievementType.Item_Weight_Counter:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Item_Weight_Counter;
                    break;
                case AchievementType.Inventory_Counter:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Inventory_Counter;
                    break;
                case AchievementType.Items_Seen_Counter:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Items_Seen_Counter;
                    break;
                case AchievementType.Monsters_Seen_Counter:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Monsters_Seen_Counter;
                    break;
                case AchievementType.Online_Time_Counter:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Online_Time_Counter;
                    break;
                case AchievementType.Yer_Archer:
                    DescriptionLabel.TranslationKey = LanguageKey.Achievement_Type_Yer_Archer;
                    break;
                default:
                    DescriptionLabel.TranslationKey = LanguageKey.None;
                    break;
            }

            // For online time, the target is read as seconds and passed as a formatted TimeSpan; a
            // target of 3600 becomes a one-hour span. Every other type passes the raw target
            // number.
            if (Item.AchievementType == AchievementType.Online_Time_Counter)
            {
                DescriptionLabel.TranslationParameters = [Functions.GetString(TimeSpan.FromSeconds(Item.TargetAmount), false, false)];
            }
            else
            {
                DescriptionLabel.TranslationParameters = [Item.TargetAmount];
            }
            
            // An achieved entry hides the button and uses the achieved icon. Otherwise the button
            // shows once progress reaches the target: at 100 of 100 it is visible and the icon
            // starts at 262, while at 99 it is hidden and the icon starts at 240.
            if (Item.Achieved)
            {
                ActionButton.IsVisible = false;
                
                Icon.StartIndex = 260;
            }
            else
            {
                ActionButton.IsVisible = progress >= Item.TargetAmount;
                
                Icon.StartIndex = progress >= Item.TargetAmount ? 262 : 240;
            }
        }
        
        /// <summary>
        /// Highlights the row only while the mouse is over it, it has an item and CanUpdateColour
        /// is true. Selection changes call this too, but they do not change the colour.
        /// </summary>
        private void UpdateColour()
        {
            if (Item == null || !CanUpdateColour)
            {
                BackColour = Color.Empty;
                
                return;
            }
            
            if (Manager.MouseControl == this)
            {
                BackColour = Color.FromArgb(64, 32, 32);
                
                return;
            }

            BackColour = Color.Empty;
        }

        /// <summary>
        /// Each mouse and focus hook runs the base behaviour first, then re-evaluates the
        /// highlight.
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

        /// <summary>
        /// A new Item redraws the whole row and its colour; a Selected change only re-evaluates the
        /// colour.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            
            switch (propertyName)
            {
                case nameof(Item):
                    UpdateDisplay();
                    UpdateColour();
                    break;
                case nameof(Selected):
                    UpdateColour();
                    break;
            }
        }
    }
}
