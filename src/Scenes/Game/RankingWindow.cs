/*
 * Shows a ranking table for one ranking type at a time. Rows come from the per-type arrays cached
 * in RankingCounts, and the window asks the server only for visible rows that are still empty.
 * Choosing a type in the combo box clears any pending request, relabels the value column, scrolls
 * to the top and calls UpdateDisplay, which binds the cached array for that type or an empty one.
 * Process runs every frame. It refreshes the countdown to ServerUpdateTime. While NeedUpdate is
 * set, it waits 200 ms of game time, then scans the displayed index range and enqueues a single
 * RankingGet listing the missing ranks.
 */
using System.Drawing;
using DXLibrary.Controls;
using Shared;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;

namespace Game.Scenes.Game
{
    public class RankingWindow : DXWindowControl
    {
        /// <summary>
        /// Cached rankings per type. UpdateDisplay hands the array to the list box as is, and
        /// Process treats any displayed slot the list box reports as null as a rank still to fetch.
        /// </summary>
        public Dictionary<RankingType, ClientRanking[]> RankingCounts = [];
        public DXComboBoxControl<RankingType> RankingTypeComboBox;
        public DXLabelControl NextUpdateLabel;
        /// <summary>
        /// Compared with GameTime in Process: while it is at or after GameTime the label shows the
        /// remaining span, otherwise a fixed translated message.
        /// </summary>
        public DateTime ServerUpdateTime;

        public GameScene Scene { get; }
        public DXListBoxControl<ClientRanking> RankingsListBox { get; }
        public DXLabelControl ValueLabelHeader;
        /// <summary>
        /// Request flag read by Process. This class only ever clears it, in UpdateDisplay and after
        /// a request is sent.
        /// </summary>
        public bool NeedUpdate;
        /// <summary>
        /// DateTime.MinValue means no delay has started yet. Any other value is the game time at
        /// which the pending request may be sent.
        /// </summary>
        public DateTime UpdateTime;

        public RankingWindow(GameScene scene)
            : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.Rankings;
            Footer.IsVisible = false;

            IsVisible = false;

            DXLabelControl label = new()
            {
                Parent = ClientArea,
                Location = new Point(15, 15),
                Height = 25,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
                TranslationKey = LanguageKey.RankingType,
            };
            RankingTypeComboBox = new DXComboBoxControl<RankingType>
            {
                Parent = ClientArea,
                Location = new Point((int)label.Area.Right + 5, label.Location.Y),
                Height = label.Height,
                Width = 150,
                ExpandLineCount = 8
            };
            // Every enum value is listed except the default one, which is removed so it cannot be
            // chosen.
            RankingTypeComboBox.List.AddItems(Enum.GetValues<RankingType>());
            RankingTypeComboBox.List.RemoveItem(default(RankingType));
            // The selection handler is attached further down, so this initial choice does not run
            // it, and the value header keeps the Level key set below.
            RankingTypeComboBox.SelectedItem = RankingType.Level;


            DXLabelControl rankLabel = new()
            {
                Parent = ClientArea,
                Location = new Point(25, (int)label.Area.Bottom + 5),
                Width = 50,
                Height = 25,
                TextXPivot = 0.5F,
                TextXPercent = 0.5F,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
                FontColour = Color.Cornsilk,
                FontStyle = FontStyle.Bold,
                TranslationKey = LanguageKey.Rank
            };
            DXLabelControl nameLabelHeader = new()
            {
                Parent = ClientArea,
            };
            // The name header copies the rank header's look, then moves right by the rank width
            // plus a 30 px gap.
            nameLabelHeader.CopyFrom(rankLabel);
            nameLabelHeader.X += rankLabel.Width + 30;
            nameLabelHeader.Width = 100;
            nameLabelHeader.TranslationKey = LanguageKey.AccountName;

            ValueLabelHeader = new DXLabelControl
            {
                Parent = ClientArea,
            };
            ValueLabelHeader.CopyFrom(nameLabelHeader);
            ValueLabelHeader.X += nameLabelHeader.Width;
            ValueLabelHeader.Width = 100;
            ValueLabelHeader.TranslationKey = LanguageKey.Level;

            // The list spans from the rank column's left edge to the value column's right edge,
            // plus 10. Rows are RankingListItem controls and cannot be selected.
            RankingsListBox = new DXListBoxControl<ClientRanking>(ClientArea, p => new RankingListItem(p, Scene))
            {
                Location = new Point(label.Location.X, (int)nameLabelHeader.Area.Bottom),
                Width = (int)ValueLabelHeader.Area.Right - rankLabel.Location.X + 10,
                Height = 300,
                CanSelect = false,
                FullItemWidth = true,
                ArrayMode = true,
            };


            label = new DXLabelControl
            {
                Parent = ClientArea,
                Location = new Point(RankingsListBox.Location.X, (int)RankingsListBox.Area.Bottom + 5),
                TranslationKey = LanguageKey.NextUpdate
            };
            NextUpdateLabel = new DXLabelControl
            {
                Parent = ClientArea,
                Location = new Point((int)label.Area.Right + 5, label.Location.Y),
                Text = "-"
            };

            RankingTypeComboBox.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(RankingTypeComboBox.SelectedItem)) return;

                NeedUpdate = false;
                UpdateTime = DateTime.MinValue;

                // Types whose numeric value is 1 to 5 keep the header Level; any other type uses
                // its translated enum description. The selected item is read through
                // Scene.RankingWindow, not through this instance.
                ValueLabelHeader.Text = (int)Scene.RankingWindow.RankingTypeComboBox.SelectedItem is >= 1 and <= 5 ? scene.Envir.Language[LanguageKey.Level] : scene.Envir.Language.GetEnumDescription(RankingTypeComboBox.SelectedItem);
                // Scrolling back to 0 makes a new type start at its first rank.
                RankingsListBox.ScrollBar.Value = 0;
                UpdateDisplay();
            };

            AutoSetClientWidth(15, 0);
            AutoSetClientHeight(15, 0);
        }

        public void UpdateDisplay()
        {
            NeedUpdate = false;
            UpdateTime = DateTime.MinValue;
            // With no cached array for the selected type, an empty array is bound and redrawn,
            // leaving the list blank.
            if (!RankingCounts.TryGetValue(RankingTypeComboBox.SelectedItem, out var rankings))
            {
                RankingsListBox.ItemsArray = Array.Empty<ClientRanking>();
                RankingsListBox.UpdateDisplay();
                return;
            }
            RankingsListBox.ItemsArray = rankings;
            RankingsListBox.UpdateScrollBar();
            RankingsListBox.UpdateDisplay();
        }
        public override void Process()
        {
            base.Process();

            if (ServerUpdateTime >= GameTime)
                NextUpdateLabel.Text = Functions.GetString(ServerUpdateTime - GameTime);
            else
                NextUpdateLabel.Text = Scene.Envir.Language[LanguageKey.NextRankingUpdate];

            if (!NeedUpdate)
                return;

            // The first frame after NeedUpdate is raised only starts a 200 ms wait. Further
            // triggers during that wait do not restart it, so they all lead to one request.
            if (UpdateTime == DateTime.MinValue)
            {
                UpdateTime = Manager.GameTime.AddMilliseconds(200);
                return;
            }

            if (Manager.GameTime < UpdateTime)
                return;

            UpdateTime = DateTime.MinValue;
            NeedUpdate = false;

            // Only the visible window is checked. For example, CurrentIndex 10 and DisplayCount 12
            // test indices 10 to 21, and the loop stops early once it reaches Count.
            var min = RankingsListBox.CurrentIndex;
            List<int> ranks = [];
            for (var i = min; i < min + RankingsListBox.DisplayCount; i++)
            {
                if (i < 0) continue;

                if (i >= RankingsListBox.Count)
                    break;

                if (RankingsListBox[i] == null) ranks.Add(i);
            }

            // Nothing is sent when every visible row is already filled.
            if (ranks.Count > 0)
                Scene.Envir.Enqueue(new RankingGet { RankingType = RankingTypeComboBox.SelectedItem, Ranks = ranks });
        }

        public override void Show()
        {
            base.Show();
            // Tells the scene the ranking box was opened, after the base class has shown it.
            Scene.WindowOpened(WindowType.RankingBox);
        }
    }
}
