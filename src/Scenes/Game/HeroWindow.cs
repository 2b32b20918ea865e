/*
 * Shows the hero's stats, a Summon/Dismiss button, a Gear button, an auto-potion toggle and a
 * scrolling list of learned and learnable skills. Apply stores the server's HeroInformation in
 * Info and fills the labels. ApplyMagicList replaces Magics. Both then call RebuildSkills, which
 * throws away and rebuilds every row inside a clipped panel, sized for the scroll bar. The buttons
 * and checkboxes enqueue ToggleHero, SetHeroAutoPot and SetHeroMagicAuto requests.
 * HeroInventoryWindow reads Info for the hero's gender.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DXLibrary.Controls;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;

namespace Game.Scenes.Game
{
    public sealed class HeroWindow : DXWindowControl
    {
        private const float ClientW = 400f;
        private const float ClientH = 620f;
        /// <summary>
        /// ContentW works out to 380: the client width less a 10-pixel margin on each side.
        /// </summary>
        private const float ContentW = ClientW - 20f;
        private const float SkillsPanelH = 340f;
        /// <summary>
        /// LineStep is 4 pixels taller than RowH, which leaves a gap between stacked rows.
        /// </summary>
        private const float LineStep = 26f;
        private const float RowH = 22f;

        private readonly DXLabelControl _nameLabel;
        private readonly DXLabelControl _classLabel;
        private readonly DXLabelControl _levelLabel;
        private readonly DXLabelControl _healthLabel;
        private readonly DXLabelControl _manaLabel;
        private readonly DXLabelControl _experienceLabel;
        private readonly DXLabelControl _statusLabel;
        private readonly DXButtonControl _summonButton;
        private readonly DXButtonControl _inventoryButton;
        private readonly DXCheckControl _autoPotCheck;
        private readonly DXControl _skillsPanel;
        private readonly DXControl _skillsContent;
        private readonly DXScrollBarControl _skillsScrollBar;

        public GameScene Scene { get; }
        public HeroInformation? Info { get; private set; }
        /// <summary>
        /// Learned magics from the last HeroMagicList. RebuildSkills reads this list, and the
        /// per-skill checkboxes change AutoUse on its entries.
        /// </summary>
        public List<UserMagic> Magics { get; } = new();

        public HeroWindow(GameScene scene) : base(scene)
        {
            Scene = scene;
            Title.Text = "Hero";
            Footer.IsVisible = false;
            IsVisible = false;
            XPivot = 0.5F;
            XPercent = 0.5F;
            YPivot = 0.5F;
            YPercent = 0.5F;
            CanMove = true;
            AutoSetClientWidth(20, ClientW);
            AutoSetClientHeight(20, ClientH);

            // The seven AddLine calls each add 26, so y goes from 12 to 194. The controls below
            // are placed relative to that final value: buttons at 204, the auto-potion row at 238,
            // the skills panel at 314.
            float y = 12F;
            _nameLabel = AddLine(ref y, "Name:");
            _classLabel = AddLine(ref y, "Class:");
            _levelLabel = AddLine(ref y, "Level:");
            _healthLabel = AddLine(ref y, "Health:");
            _manaLabel = AddLine(ref y, "Mana:");
            _experienceLabel = AddLine(ref y, "Experience:");
            _statusLabel = AddLine(ref y, "Status:");

            _summonButton = new DXButtonControl(ClientArea)
            {
                X = 10,
                Y = y + 10,
                Width = 175,
                Height = 28,
                Text = "Summon / Dismiss",
            };
            // Sends a toggle with no local state. The server's reply through Apply sets the button
            // text and status.
            _summonButton.MouseClick += (_, _) => Scene.Envir.Enqueue(new ToggleHero());

            _inventoryButton = new DXButtonControl(ClientArea)
            {
                X = 195,
                Y = y + 10,
                Width = 175,
                Height = 28,
                Text = "Gear",
            };
            // Opens the player's own inventory if it is hidden but never closes it, and toggles
            // the hero gear window on or off.
            _inventoryButton.MouseClick += (_, _) =>
            {
                if (!Scene.InventoryWindow.IsVisible)
                    Scene.InventoryWindow.IsVisible = true;
                if (!Scene.HeroInventoryWindow.IsVisible)
                    Scene.HeroInventoryWindow.IsVisible = true;
                else
                    Scene.HeroInventoryWindow.IsVisible = false;
            };

            _autoPotCheck = new DXCheckControl(ClientArea)
            {
                X = 10,
                Y = y + 44,
                Height = RowH,
            };

            DXLabelControl autoPotLabel = new DXLabelControl(ClientArea)
            {
                X = 34,
                Y = y + 44,
                Width = 200,
                Height = RowH,
                Text = "Auto HP potions",
                FontColour = Color.LightGray,
            };

            // Sends only while Info holds a hero. A stored percent of 0 or less is replaced by 50.
            // Apply assigns Info before setting Checked, so a change made in Apply also sends a
            // request.
            _autoPotCheck.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(DXCheckControl.Checked) && (Info?.HasHero ?? false))
                {
                    Scene.Envir.Enqueue(new SetHeroAutoPot
                    {
                        AutoPot = _autoPotCheck.Checked,
                        AutoHPPercent = Info!.AutoHPPercent > 0 ? Info.AutoHPPercent : 50,
                    });
                }
            };

            DXLabelControl skillsTitle = new DXLabelControl(ClientArea)
            {
                X = 10,
                Y = y + 74,
                Width = ContentW,
                Height = RowH,
                Text = "Hero Skills",
                FontColour = Color.Gold,
            };

            DXLabelControl skillsHint = new DXLabelControl(ClientArea)
            {
                X = 10,
                Y = y + 98,
                Width = ContentW,
                Height = 18,
                Text = "Put skill books in the hero bag to teach your hero.",
                FontColour = Color.DarkGray,
                FontSize = 9F,
            };

            // ClipControls hides rows that fall outside the 340-pixel panel. The content is 20
            // pixels narrower to leave room for the scroll bar.
            _skillsPanel = new DXControl(ClientArea)
            {
                X = 10,
                Y = y + 120,
                Width = ContentW,
                Height = SkillsPanelH,
                ClipControls = true,
            };

            _skillsContent = new DXControl(_skillsPanel)
            {
                X = 0,
                Y = 0,
                Width = ContentW - 20,
                Height = SkillsPanelH,
            };

            _skillsScrollBar = new DXScrollBarControl(_skillsPanel, Orientation.Vertical);
            // Scrolling moves the content up by the scroll value: a value of 100 puts the content
            // at Y = -100.
            _skillsScrollBar.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == "Value")
                    _skillsContent.Y = -_skillsScrollBar.Value;
            };
        }

        /// <summary>
        /// Adds a grey caption and, to its right, a white value label that starts as "-". Returns
        /// the value label for later updates and moves y down by one LineStep.
        /// </summary>
        private DXLabelControl AddLine(ref float y, string caption)
        {
            DXLabelControl label = new DXLabelControl(ClientArea)
            {
                X = 10,
                Y = y,
                Width = 100,
                Height = RowH,
                Text = caption,
                FontColour = Color.LightGray,
            };

            DXLabelControl value = new DXLabelControl(ClientArea)
            {
                X = label.Area.Right + 6,
                Y = y,
                Width = ContentW - 116,
                Height = RowH,
                Text = "-",
                FontColour = Color.White,
            };

            y += LineStep;
            return value;
        }

        /// <summary>
        /// Info is stored before any early return, so RebuildSkills and the auto-potion handler
        /// always see the latest record.
        /// </summary>
        public void Apply(HeroInformation info)
        {
            Info = info;

            // With no hero, every control that would send a request is disabled and the skill list
            // is emptied. The summon button's text is left as it was.
            if (!info.HasHero)
            {
                _nameLabel.Text = "No hero yet";
                _classLabel.Text = "-";
                _levelLabel.Text = "-";
                _healthLabel.Text = "-";
                _manaLabel.Text = "-";
                _experienceLabel.Text = "-";
                _statusLabel.Text = "Create one at a sign post (level 40+)";
                _summonButton.IsEnabled = false;
                _inventoryButton.IsEnabled = false;
                _autoPotCheck.IsEnabled = false;
                Magics.Clear();
                RebuildSkills();
                return;
            }

            // A sealed hero keeps its stats on show but cannot open gear or change auto-potion.
            _inventoryButton.IsEnabled = !info.Sealed;
            _autoPotCheck.IsEnabled = !info.Sealed;
            _autoPotCheck.Checked = info.AutoPot;

            _nameLabel.Text = info.Name;
            _classLabel.Text = info.Class.ToString();
            _levelLabel.Text = info.Level.ToString();
            _healthLabel.Text = $"{info.Health:n0} / {info.MaxHealth:n0}";
            _manaLabel.Text = $"{info.Mana:n0} / {info.MaxMana:n0}";
            _experienceLabel.Text = $"{info.Experience:n0} / {info.MaxExperience:n0}";
            // Status is checked in order: sealed, then dead, then summoned, else ready. A sealed
            // hero that is also dead shows "Sealed".
            _statusLabel.Text = info.Sealed ? "Sealed" : (info.Dead ? "Dead" : (info.Summoned ? "Summoned" : "Ready"));
            _summonButton.IsEnabled = !info.Sealed && !info.Dead;
            _summonButton.Text = info.Summoned ? "Dismiss Hero" : "Summon Hero";

            RebuildSkills();
        }

        /// <summary>
        /// Does not touch Info. If the last Apply reported no hero, RebuildSkills still shows an
        /// empty list even though Magics has been filled here.
        /// </summary>
        public void ApplyMagicList(HeroMagicList info)
        {
            if (!info.HasHero)
            {
                Magics.Clear();
                RebuildSkills();
                return;
            }

            Magics.Clear();
            Magics.AddRange(info.Magics);
            // Mana also arrives with the magic list, so the mana label is refreshed from this
            // message.
            _manaLabel.Text = $"{info.Mana:n0} / {info.MaxMana:n0}";
            RebuildSkills();
        }

        /// <summary>
        /// Every skill usable by the class except the None and Empty types, sorted by required
        /// level and then by localized name.
        /// </summary>
        private IEnumerable<MagicInfo> GetHeroClassMagics(MirClass heroClass)
        {
            return Scene.Envir.Context.GetItems<MagicInfo>()
                .Where(m => m.Type != MagicType.None && m.Type != MagicType.Empty && Functions.IsCorrectClass(heroClass, m.RequiredClass))
                .OrderBy(m => m.RequiredLevel)
                .ThenBy(m => Scene.Envir.Language.GetName(m));
        }

        private void RebuildSkills()
        {
            // Walks the children backward by index, so the loop stays correct if disposing a child
            // removes it from Children.
            for (int i = _skillsContent.Children.Count - 1; i >= 0; i--)
                _skillsContent.Children[i].Dispose();

            if (Info == null || !Info.HasHero)
            {
                _skillsContent.Height = SkillsPanelH;
                _skillsScrollBar.MaxValue = 0;
                _skillsScrollBar.IsVisible = false;
                return;
            }

            float y = 0f;
            // Learned entries of type None are skipped, and the rest are sorted by required level.
            List<UserMagic> learned = Magics
                .Where(m => m.Info.Type != MagicType.None)
                .OrderBy(m => m.Info.RequiredLevel)
                .ToList();
            // A skill counts as learned by its MagicType, so the learnable list leaves out any
            // type the hero already knows.
            HashSet<MagicType> knownTypes = learned.Select(m => m.Info.Type).ToHashSet();
            List<MagicInfo> canLearn = GetHeroClassMagics(Info.Class)
                .Where(m => !knownTypes.Contains(m.Type))
                .ToList();

            y = AddSectionHeader("Learned", y, Color.Gold);
            if (learned.Count == 0)
            {
                y = AddSkillLine("(none yet)", y, Color.DarkGray, null);
            }
            else
            {
                foreach (UserMagic magic in learned)
                    y = AddKnownSkill(magic, y);
            }

            y += 8f;
            y = AddSectionHeader("Can learn", y, Color.Silver);
            if (canLearn.Count == 0)
            {
                y = AddSkillLine("All class skills learned.", y, Color.DarkGray, null);
            }
            else
            {
                foreach (MagicInfo info in canLearn)
                    y = AddLearnableSkill(info, y);
            }

            // Content is at least as tall as the panel. For example, rows ending at y = 500 give a
            // height of 508 and a maximum scroll of 508 - 340 = 168. Rows ending at 200 give a
            // height of 340 and no scrolling.
            _skillsContent.Height = Math.Max(SkillsPanelH, y + 8f);
            float maxScroll = _skillsContent.Height - _skillsPanel.Height;
            if (maxScroll > 0)
            {
                _skillsScrollBar.MaxValue = maxScroll;
                _skillsScrollBar.IsVisible = true;
            }
            else
            {
                // Resets the scroll value and the content offset, so a shorter list is not left
                // scrolled out of view.
                _skillsScrollBar.Value = 0;
                _skillsScrollBar.MaxValue = 0;
                _skillsScrollBar.IsVisible = false;
                _skillsContent.Y = 0;
            }
        }

        private float AddSectionHeader(string text, float y, Color color)
        {
            DXLabelControl label = new DXLabelControl(_skillsContent)
            {
                X = 0,
                Y = y,
                Width = _skillsContent.Width - 4,
                Height = RowH,
                Text = text,
                FontColour = color,
            };
            y += LineStep;
            return y;
        }

        /// <summary>
        /// With a non-empty hint, a smaller second label goes 18 pixels below and the row takes 36
        /// pixels. Otherwise the row takes one LineStep of 26. The font drops to 9.5 whenever hint
        /// is non-null, even if it is empty.
        /// </summary>
        private float AddSkillLine(string text, float y, Color color, string? hint)
        {
            DXLabelControl label = new DXLabelControl(_skillsContent)
            {
                X = 4,
                Y = y,
                Width = _skillsContent.Width - 12,
                Height = RowH,
                Text = text,
                FontColour = color,
                FontSize = hint == null ? 10F : 9.5F,
            };

            if (!string.IsNullOrEmpty(hint))
            {
                DXLabelControl hintLabel = new DXLabelControl(_skillsContent)
                {
                    X = 4,
                    Y = y + 18,
                    Width = _skillsContent.Width - 12,
                    Height = 16,
                    Text = hint,
                    FontColour = Color.DimGray,
                    FontSize = 8.5F,
                };
                return y + 36f;
            }

            return y + LineStep;
        }

        /// <summary>
        /// Shows the stored level plus one, so a magic at level 0 reads "Lv 1". Each row advances
        /// 28 pixels.
        /// </summary>
        private float AddKnownSkill(UserMagic magic, float y)
        {
            DXLabelControl nameLabel = new DXLabelControl(_skillsContent)
            {
                X = 4,
                Y = y,
                Width = _skillsContent.Width - 52,
                Height = RowH,
                Text = $"{Scene.Envir.Language.GetName(magic.Info)} (Lv {magic.Level + 1})",
                FontColour = Color.Cornsilk,
            };

            // The handler updates AutoUse on the same UserMagic held in Magics before sending, so
            // a rebuild shows the new state. Checked is set in the initializer before the handler
            // is attached, so building the row sends nothing.
            UserMagic captured = magic;
            // The checkbox is disabled for magics whose Info.CanAutoUse is false.
            DXCheckControl autoBox = new DXCheckControl(_skillsContent)
            {
                X = _skillsContent.Width - 28,
                Y = y,
                Height = RowH,
                Checked = captured.AutoUse,
                IsEnabled = captured.Info.CanAutoUse,
            };
            autoBox.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(DXCheckControl.Checked))
                    return;
                captured.AutoUse = autoBox.Checked;
                Scene.Envir.Enqueue(new SetHeroMagicAuto
                {
                    MagicType = captured.Info.Type,
                    AutoUse = captured.AutoUse,
                });
            };

            return y + LineStep + 2;
        }

        private float AddLearnableSkill(MagicInfo info, float y)
        {
            // With no Info, the hero is treated as level 1. A level 20 hero and a skill needing 22
            // gives the hint "Need hero Lv 22" in the brown colour. Every row here has a hint, so
            // each takes 36 pixels.
            bool canLearn = (Info?.Level ?? 1) >= info.RequiredLevel;
            string name = Scene.Envir.Language.GetName(info);
            string hint = canLearn ? "Put book in hero bag" : $"Need hero Lv {info.RequiredLevel}";
            return AddSkillLine(
                $"{name}  (req Lv {info.RequiredLevel})",
                y,
                canLearn ? Color.Gray : Color.FromArgb(180, 120, 80),
                hint);
        }
    }
}
