/*
 * Shows one guild skill as a list row with its icon, name, gold and experience costs and a
 * purchase button, and queues an unlock request when the button is clicked. Setting Item leads to
 * UpdateDisplay, which reads the guild window's guild for owned skills, funds and the user's rank.
 * From these it picks the cost text, red or white cost colours and whether the button is enabled.
 * Hovering the icon publishes the skill to the scene's MouseGuildSkill, and wheel events on the
 * icon and button go to the parent so the list still scrolls. The row background is tinted only
 * while the mouse is over it.
 */
using DXLibrary;
using DXLibrary.Controls;
using DXLibrary.Envir;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.FlatDatabase;
using Shared.Network.Game;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Game.Scenes.Game
{
    public class GuildSkillInfoListItem : DXControl, IDXListBoxItem<GuildSkillInfo>
    {
        public GameScene Scene { get; }

        public GuildSkillInfo Item
        {
            get => _Item;
            // OnPropertyChanged matches the literal "Item", so this property's name and that
            // switch case must stay in step.
            set => SetProperty(ref _Item, value);
        }
        private GuildSkillInfo _Item;

        public bool Selected
        {
            get => _Selected;
            set => SetProperty(ref _Selected, value);
        }
        private bool _Selected;

        /// <summary>
        /// When false, UpdateColour keeps the background empty no matter where the mouse is.
        /// </summary>
        public bool CanUpdateColour { get; set; } = true;

        public DXImageControl SkillIcon;
        public DXLabelControl NameLabel;
        public DXLabelControl CostLabel;
        public DXLabelControl GoldCostLabel;
        public DXLabelControl ExperienceCostLabel;
        public DXButtonControl UnlockButton;

        public GuildSkillInfoListItem(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            Height = 60;

            SkillIcon = new DXImageControl(this)
            {
                X = 10,
                Width = 40,
                Height = 40,
                YPivot = 0.5F,
                YPercent = 0.5F,
                Index = 45,
                Library = Scene.Envir.GetLibrary(DXImageFile.FrameControls)
            };

            // Publishes the hovered skill to the scene. The leave handler clears it only if it
            // still holds this row's skill, so a skill set by another row is not wiped.
            SkillIcon.MouseEnter += (_, _) =>
            {
                if (Item != null)
                {
                    Scene.MouseGuildSkill = Item;
                }
            };
            SkillIcon.MouseLeave += (_, _) =>
            {
                if (Item != null && Scene.MouseGuildSkill == Item)
                {
                    Scene.MouseGuildSkill = null;
                }
            };

            // Passes the wheel to the parent list so scrolling still works while the pointer is
            // over the icon.
            SkillIcon.MouseWheel += (_, e) => { parent.OnMouseWheel(e); };

            NameLabel = new DXLabelControl(this)
            {
                X = SkillIcon.Area.Right + 10,
                YPercent = 0.5F,
                YPivot = 0.5F,
                Width = 150,
                Height = 25,
                IsInteractable = false,
                TextXPercent = 0.5F,
                TextXPivot = 0.5F,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
                BackColour = Color.Black,
                BorderColour = Color.Gray
            };

            CostLabel = new DXLabelControl(this)
            {
                X = NameLabel.Area.Right + 10,
                YPercent = 0.5F,
                YPivot = 0.5F,
                TranslationKey = LanguageKey.Cost,
                IsInteractable = false
            };

            // Takes NameLabel's look and then overrides its width and position. Each X here is
            // derived from the previous control's Area.Right, so the controls must be created in
            // this order.
            GoldCostLabel = new DXLabelControl(this);
            GoldCostLabel.CopyFrom(NameLabel);
            GoldCostLabel.Width = 130;
            GoldCostLabel.X = CostLabel.Area.Right + 5;
            // Shows a zero cost until UpdateDisplay writes the skill's real cost. The tag embeds
            // the Id of the guild gold item.
            GoldCostLabel.Text = $"<ITEM={Scene.Envir.GuildGoldItemInfo.Id}> 0";

            ExperienceCostLabel = new DXLabelControl(this);
            ExperienceCostLabel.CopyFrom(GoldCostLabel);
            ExperienceCostLabel.X = GoldCostLabel.Area.Right + 5;
            ExperienceCostLabel.Text = $"<ITEM={Scene.Envir.GuildExperienceItemInfo.Id}> 0";

            UnlockButton = new DXButtonControl(this)
            {
                X = ExperienceCostLabel.Area.Right + 20,
                Width = 80,
                Height = 24,
                YPercent = 0.5F,
                YPivot = 0.5F,
                LabelTranslationKey = LanguageKey.Purchase,
                Index = 13,
                Slice = new DXSlice(10),
            };

            UnlockButton.MouseWheel += (_, e) => { parent.OnMouseWheel(e); };

            // Only queues the request and changes no local state. The purchased look appears only
            // when UpdateDisplay runs with Item present in Guild.Skills.
            UnlockButton.MouseClick += (_, _) =>
            {
                if (Item != null)
                {
                    Scene.Envir.Enqueue(new GuildSkillUnlock { Id = Item.Id });
                }
            };
        }

        public void UpdateDisplay()
        {
            if (Item != null)
            {
                // The skill type's numeric value is used directly as the icon's image index.
                SkillIcon.Index = (int)Item.SkillType;

                NameLabel.Text = Scene.Envir.Language.GetName(Item);

                // A skill counts as owned when the guild's Skills collection Contains this
                // GuildSkillInfo.
                bool unlocked = Scene.GuildWindow.Guild.Skills.Contains(Item);

                if (!unlocked)
                {
                    CostLabel.IsVisible = true;
                    GoldCostLabel.Text = $"<ITEM={Scene.Envir.GuildGoldItemInfo.Id}> {Item.GoldCost:n0}";
                    ExperienceCostLabel.Text = $"<ITEM={Scene.Envir.GuildExperienceItemInfo.Id}> {Item.ExperienceCost:n0}";
                    // Red marks a cost the guild cannot yet pay. For example, GoldCost 5,000
                    // against GuildGold 4,000 turns the gold label red, while the experience label
                    // can stay white.
                    GoldCostLabel.FontColour = Item.GoldCost > Scene.GuildWindow.Guild.GuildGold ? Color.Red : Color.White;
                    ExperienceCostLabel.FontColour = Item.ExperienceCost > Scene.GuildWindow.Guild.GuildExperience ? Color.Red : Color.White;
                }
                else
                {
                    CostLabel.IsVisible = false;
                    GoldCostLabel.Text = Scene.Envir.Language[LanguageKey.Purchased];
                    ExperienceCostLabel.Text = Scene.Envir.Language[LanguageKey.Purchased];
                    GoldCostLabel.FontColour = Color.White;
                    ExperienceCostLabel.FontColour = Color.White;
                }

                // The button needs all four conditions: enough gold, enough experience, Deputy or
                // Leader rank, and the skill not yet owned. For example, a Leader with ample funds
                // still gets a disabled button for an owned skill.
                UnlockButton.IsEnabled = (Item.GoldCost <= Scene.GuildWindow.Guild.GuildGold
                                         && (Item.ExperienceCost <= Scene.GuildWindow.Guild.GuildExperience)
                                         && (Scene.GuildWindow.Rank is MemberRank.Deputy or MemberRank.Leader)
                                         && !unlocked);

                // Interactability follows IsEnabled, so the disabled state also stops the button
                // from being interacted with.
                UnlockButton.IsInteractable = UnlockButton.IsEnabled;

                UpdateColour();
            }
        }

        private void UpdateColour()
        {
            // IsEnabled here is the row's own state, not the button's.
            if (Item == null || !CanUpdateColour || !IsEnabled)
            {
                BackColour = Color.Empty;
                return;
            }

            // Hover is the only state that tints this row; Selected and focus leave it empty.
            if (Manager.MouseControl == this)
            {
                BackColour = Color.FromArgb(64, 32, 32);
                return;
            }

            BackColour = Color.Empty;
        }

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
