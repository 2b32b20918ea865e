/*
 * Shows one guild war as a list row: the enemy guild's name, the time left, and kill and death
 * counts seen from the player's own guild. UpdateDisplay decides which side is the player's by
 * comparing Guild1 with the guild window's guild name, then fills the labels to match. Process
 * re-runs UpdateDisplay about once a second of game time so the countdown keeps moving, and
 * setting Item refreshes the row at once. The background reflects selection, then focus, then
 * hover.
 */
using DXLibrary;
using DXLibrary.Controls;
using Shared;
using Shared.Enums;
using Shared.Models;
using System;
using System.Drawing;

namespace Game.Scenes.Game
{
    public class GuildWarListItem : DXControl, IDXListBoxItem<UserGuildWar>
    {
        public GameScene Scene { get; }

        public UserGuildWar Item
        {
            get => _Item;
            set => SetProperty(ref _Item, value);
        }
        private UserGuildWar _Item;

        public bool Selected
        {
            get => _Selected;
            set => SetProperty(ref _Selected, value);
        }
        private bool _Selected;

        public DXLabelControl EnemyName { get; set; }
        public DXLabelControl TimeLabel { get; set; }
        public DXLabelControl KillLabel { get; set; }
        public DXLabelControl DeathLabel { get; set; }

        /// <summary>
        /// Next game time at which Process refreshes the row. The default DateTime value makes the
        /// first Process call refresh immediately.
        /// </summary>
        public DateTime UpdateTime { get; set; }

        public bool CanUpdateColour { get; set; } = true;

        public GuildWarListItem(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            Height = 45;

            // XPivot 1 puts this caption's right edge at X 100, aligning it against the EnemyName
            // box that starts at X 105.
            DXLabelControl enemyLabelLabel = new DXLabelControl(this)
            {
                X = 100,
                Height = 25,
                XPivot = 1,
                YPercent = 0.5F,
                YPivot = 0.5F,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
                FontColour = Color.Cornsilk,
                TranslationKey = LanguageKey.Enemy,
                IsInteractable = false,
            };

            EnemyName = new DXLabelControl(this)
            {
                X = enemyLabelLabel.X + 5,
                Y = enemyLabelLabel.Y,
                Width = 125,
                Height = enemyLabelLabel.Height,
                YPercent = 0.5F,
                YPivot = 0.5F,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
                FontColour = Color.Red,
                BorderColour = Color.Gray,
                BackColour = Color.Black,
                IsInteractable = false,
            };

            // Each caption copies enemyLabelLabel's style and each value box copies EnemyName's
            // style. Positions chain from the previous Area.Right, so creation order fixes the
            // layout.
            DXLabelControl timeLeftLabel = new DXLabelControl(this);
            timeLeftLabel.CopyFrom(enemyLabelLabel);
            timeLeftLabel.TranslationKey = LanguageKey.TimeLeft;
            timeLeftLabel.X = EnemyName.Area.Right + 80;

            TimeLabel = new DXLabelControl(this);
            TimeLabel.CopyFrom(EnemyName);
            TimeLabel.X = timeLeftLabel.X + 5;
            TimeLabel.FontColour = Color.White;
            TimeLabel.Width = 80;
            TimeLabel.IsInteractable = false;

            DXLabelControl killLabel = new DXLabelControl(this);
            killLabel.CopyFrom(timeLeftLabel);
            killLabel.TranslationKey = LanguageKey.GuildWarKills;
            killLabel.X = TimeLabel.Area.Right + 50;

            KillLabel = new DXLabelControl(this);
            KillLabel.CopyFrom(TimeLabel);
            KillLabel.X = killLabel.X + 5;
            KillLabel.Width = 50;

            DXLabelControl deathLabel = new DXLabelControl(this);
            deathLabel.CopyFrom(killLabel);
            deathLabel.TranslationKey = LanguageKey.GuildWarDeaths;
            deathLabel.X = KillLabel.Area.Right + 60;

            DeathLabel = new DXLabelControl(this);
            DeathLabel.CopyFrom(KillLabel);
            DeathLabel.X = deathLabel.X + 5;
            DeathLabel.Width = 50;
        }

        public void UpdateDisplay()
        {
            // Without a guild in the window no side can be chosen, so the labels keep their
            // previous text.
            if (Item != null && Scene.GuildWindow.Guild != null)
            {
                // Only the name is compared. If the own guild is Guild1 the enemy is Guild2;
                // otherwise the own guild is taken to be Guild2. For example, Guild1Kills 7 and
                // Guild2Kills 3 show as kills 7, deaths 3 for Guild1 and kills 3, deaths 7 for
                // Guild2.
                if (Item.Guild1 == Scene.GuildWindow.Guild.GuildName)
                {
                    EnemyName.Text = Item.Guild2;
                    KillLabel.Text = Item.Guild1Kills.ToString();
                    DeathLabel.Text = Item.Guild2Kills.ToString();
                }
                else
                {
                    EnemyName.Text = Item.Guild1;
                    KillLabel.Text = Item.Guild2Kills.ToString();
                    DeathLabel.Text = Item.Guild1Kills.ToString();
                }

                // A past EndTime shows Finished. Otherwise the remaining span is formatted, so an
                // EndTime 90 seconds after ServerTime shows a 90-second span.
                if (Item.EndTime < Scene.Envir.ServerTime)
                {
                    TimeLabel.Text = "Finished";
                }
                else
                {
                    TimeLabel.Text = Functions.GetString(Item.EndTime - Scene.Envir.ServerTime, false, false, false);
                }
            }
        }

        public override void Process()
        {
            base.Process();

            // Limits the countdown refresh to once per second of Manager.GameTime instead of every
            // frame.
            if (Manager.GameTime >= UpdateTime)
            {
                UpdateDisplay();
                UpdateTime = Manager.GameTime.AddSeconds(1);
            }
        }

        private void UpdateColour()
        {
            if (Item == null || !CanUpdateColour)
            {
                BackColour = Color.Empty;
                return;
            }

            if (Selected)
            {
                BackColour = Color.FromArgb(128, 64, 64);
                return;
            }

            if (Manager.FocusControl == this)
            {
                BackColour = Color.FromArgb(96, 48, 48);
                return;
            }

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
