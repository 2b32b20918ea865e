/*
 * Builds and runs the guild window. It is a tab control with pages for creating a guild, guild
 * information and notice, members, guild skills, guild storage and guild wars. Player actions on
 * these pages become packets queued on Scene.Envir. UpdateDisplay pulls the state of Guild and the
 * environment values back into the pages. It decides which tabs are visible, works out the
 * player's Rank, and rebuilds the member, skill, storage-request, war and storage lists from
 * scratch. Edit mode for the notice and the state of the guild-switch button are driven by
 * property changes handled in OnPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DXLibrary.Controls;
using DXLibrary.Envir;
using DXLibrary.Enums;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network;
using Shared.Network.Game;

namespace Game.Scenes.Game
{
    /// <summary>
    /// The constructor builds every page once; after that, controls are only shown, hidden, enabled
    /// or refilled, never recreated.
    /// </summary>
    public class GuildWindow : DXWindowControl
    {
        /// <summary>
        /// Owning scene, which supplies the environment (Envir), the player's gold, level and name,
        /// and the parent for the message and input boxes this window opens.
        /// </summary>
        public GameScene Scene { get; }
        public DXTabControl TabControl { get; }

        public DXTabPageControl CreatePage;
        public DXTextBoxControl CreateGuildNameTextBox;
        public DXLabelControl GuildCostTextBox;
        public DXLabelControl GuildLevelTextBox;
        public DXButtonControl CreateGuildButton;
        public DXButtonControl CreateSwitchButton;

        public DXTabPageControl InfoPage;
        public DXLabelControl InfoGuildNameTextBox;
        public DXButtonControl InfoEditNoticeButton;
        public DXButtonControl InfoCancelNoticeButton;
        public DXButtonControl InfoSaveNoticeButton;
        public DXTextBoxControl InfoGuildNoticeTextBox;
        public DXLabelControl InfoNoticeLengthLabel;
        public DXLabelControl InfoMemberLabel;
        public DXLabelControl InfoGoldLabel;
        public DXLabelControl InfoExperienceLabel;
        public DXNumberBox<int> InfoGoldTaxBox, InfoExperienceTaxBox;

        /// <summary>
        /// Backing field for EditingNotice; it is written only through SetProperty so that
        /// OnPropertyChanged sees the change.
        /// </summary>
        private bool _EditingNotice;
        /// <summary>
        /// Edit mode for the Info page. When it changes, OnPropertyChanged flips the notice box,
        /// both tax boxes and the Edit/Save/Cancel buttons together.
        /// </summary>
        public bool EditingNotice
        {
            get { return _EditingNotice; }
            set { SetProperty(ref _EditingNotice, value); }
        }

        public DXTabPageControl MembersPage;
        public DXButtonControl MemberInviteButton;
        public DXButtonControl MemberLeaveButton;
        public DXListBoxControl<UserGuildMember> MemberList;

        public DXTabPageControl SkillsPage;
        public DXListBoxControl<GuildSkillInfo> SkillsList;

        public DXTabPageControl StoragePage;
        public ItemGridControl StorageGrid;
        public DXImageControl StorageSpaceBackground { get; set; }
        public DXCroppedImageControl StorageSpaceBar { get; set; }
        public DXListBoxControl<UserStorageRequest> StorageRequestList;
        public DXCheckControl AutoSort { get; set; }

        public DXTabPageControl WarPage;
        public DXTextBoxControl WarGuildNameTextBox;
        public DXButtonControl WarButton;
        public DXLabelControl WarGoldCostLabel;
        public DXLabelControl WarExperienceCostLabel;
        public DXListBoxControl<UserGuildWar> GuildWarList;

        /// <summary>
        /// Current guild data. Null means the player has no guild: UpdateDisplay then shows only
        /// the Create tab, and several click handlers return early.
        /// </summary>
        public UserGuild Guild { get; set; }
        /// <summary>
        /// Player's rank inside Guild, recomputed on each UpdateDisplay. It decides who may invite,
        /// edit the notice and change storage.
        /// </summary>
        public GuildRank Rank { get; set; }

        private bool _AllowGuild;
        /// <summary>
        /// Whether guild actions are switched on for the player. The switch button sends the
        /// opposite of this value but does not change it, so the button's look only updates when
        /// AllowGuild itself is assigned.
        /// </summary>
        public bool AllowGuild
        {
            get { return _AllowGuild; }
            set
            {
                SetProperty(ref _AllowGuild, value);
            }
        }

        /// <summary>
        /// The pages must all exist before UpdateDisplay runs, because it writes to controls on
        /// every page. The window starts hidden.
        /// </summary>
        public GuildWindow(GameScene scene)
            : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.Guild;
            Footer.IsVisible = false;

            IsVisible = false;

            TabControl = new DXTabControl(ClientArea)
            {
                X = 10,
                Y = 10,
                Width = 670,
                Height = 500
            };

            // Creation order here is the tab order, and it decides which page is first when
            // UpdateDisplay falls back to the first visible tab.
            CreateCreatePage();
            CreateInfoPage();
            CreateMembersPage();
            CreateSkillsPage();
            CreateStoragePage();
            CreateWarPage();

            AutoSetClientWidth(10);
            AutoSetClientHeight(10);

            UpdateDisplay();
            // Replaces the "Disabled" parameter set on the switch button at creation with the real
            // AllowGuild state.
            UpdateSwitchButton();
        }

        #region Create Page

        private void CreateCreatePage()
        {
            CreatePage = new DXTabPageControl(TabControl) { ButtonTranslationKey = LanguageKey.Create };


            // Centred container. Its size is set by AutoSetSize at the end of this method, once
            // all its children exist.
            DXControl page = new DXControl(CreatePage)
            {
                XPivot = 0.5f,
                YPivot = 0.5f,
                YPercent = 0.5f,
                XPercent = 0.5f,
            };

            // With XPivot 1 at X 100, the label's X acts as its right edge. The cost and level
            // labels copied from it therefore form one right-aligned column, and the values start
            // 5 pixels after it.
            DXLabelControl nameLabel = new DXLabelControl(page)
            {
                X = 100,
                XPivot = 1F,
                Height = 25,
                TranslationKey = LanguageKey.GuildName,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
            };
            CreateGuildNameTextBox = new DXTextBoxControl(page)
            {
                X = nameLabel.Area.Right + 5,
                Y = nameLabel.Y,
                Width = 200,
                Height = nameLabel.Height,
            };

            DXLabelControl costLabel = new DXLabelControl(page);
            costLabel.CopyFrom(nameLabel);
            costLabel.TranslationKey = LanguageKey.GuildCost;
            costLabel.Y = nameLabel.Area.Bottom + 5;
            // Shows the creation cost. UpdateDisplay fills in its text and turns it red when the
            // player's gold is too low.
            GuildCostTextBox = new DXLabelControl(page)
            {
                X = costLabel.Area.Right + 5,
                Y = costLabel.Y,
                Width = 120,
                Height = costLabel.Height,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
            };
            DXLabelControl levelLabel = new DXLabelControl(page);
            levelLabel.CopyFrom(nameLabel);
            levelLabel.TranslationKey = LanguageKey.GuildLevel;
            levelLabel.Y = costLabel.Area.Bottom + 5;
            // Shows the required level. UpdateDisplay turns it red when the player's level is
            // below the requirement.
            GuildLevelTextBox = new DXLabelControl(page)
            {
                X = levelLabel.Area.Right + 5,
                Y = levelLabel.Y,
                Width = 120,
                Height = levelLabel.Height,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
            };
            CreateGuildButton = new DXButtonControl(page)
            {
                X = GuildCostTextBox.Area.Left,
                Y = levelLabel.Area.Bottom + 5,
                Width = 120,
                Height = GuildCostTextBox.Height,
                LabelTranslationKey = LanguageKey.Create,
                Index = 13,
                Slice = new DXSlice(10),
            };
            // Sends the typed name unchanged, even when empty. The window itself changes nothing
            // until a later UpdateDisplay with a non-null Guild.
            CreateGuildButton.MouseClick += (a, b) =>
            {
                Scene.Envir.Enqueue(new GuildCreate
                {
                    GuildName = CreateGuildNameTextBox.Text
                });
            };

            // Pinned 10 pixels from the page's right edge. Its label and image index are rewritten
            // by UpdateSwitchButton.
            CreateSwitchButton = new DXButtonControl(CreatePage)
            {
                X = -10,
                XPercent = 1,
                XPivot = 1,
                Y = 10,
                Index = 191,
                TranslationKey = LanguageKey.GuildDisabled,
                TranslationParameters = new object[] { "Disabled" },
            };
            // Asks for the opposite of the current AllowGuild value; the local flag stays as it is
            // until it is assigned.
            CreateSwitchButton.MouseClick += (a, b) =>
            {
                Scene.Envir.Enqueue(new GuildSwitch
                {
                    Allowed = !AllowGuild
                });
            };

            page.AutoSetSize();
        }

        #endregion

        #region Info Page

        private void CreateInfoPage()
        {
            // Info page: guild name, member count, gold and experience totals, the two tax rates
            // and the notice board.
            InfoPage = new DXTabPageControl(TabControl) { ButtonTranslationKey = LanguageKey.GuildInformation };

            InfoGuildNameTextBox = new DXLabelControl(InfoPage)
            {
                X = 10,
                Y = 10,
                Width = 205,
                Height = 25,
                BorderColour = System.Drawing.Color.Gray,
                BackColour = System.Drawing.Color.Black,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
            };

            // Panel holding the member, gold and experience rows and both tax boxes. AutoSetHeight
            // runs after all rows exist, and the notice label is then placed from the panel's
            // bottom.
            DXControl infoPanel = new DXControl(InfoPage)
            {
                Y = InfoGuildNameTextBox.Area.Bottom + 10,
                X = InfoGuildNameTextBox.X,
                WidthPercent = 1
            };

            DXLabelControl membersLabel = new DXLabelControl(infoPanel)
            {
                X = 100,
                XPivot = 1,
                Height = 25,
                TranslationKey = LanguageKey.Members,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
            };

            // Because membersLabel is right-pivoted, its X is its right edge, so X + 5 starts the
            // value box just past the label column.
            InfoMemberLabel = new DXLabelControl(infoPanel)
            {
                X = membersLabel.X + 5,
                Y = membersLabel.Y,
                Width = 100,
                Height = 25,
                BorderColour = System.Drawing.Color.Gray,
                BackColour = System.Drawing.Color.Black,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
            };

            DXLabelControl goldLabel = new DXLabelControl(infoPanel);
            goldLabel.CopyFrom(membersLabel);
            goldLabel.TranslationKey = LanguageKey.Gold;
            goldLabel.Y = membersLabel.Area.Bottom + 5;

            // The gold and experience value boxes copy the member box's style and are widened to
            // 150, then set to their own rows.
            InfoGoldLabel = new DXLabelControl(infoPanel);
            InfoGoldLabel.CopyFrom(InfoMemberLabel);
            InfoGoldLabel.Width = 150;
            InfoGoldLabel.Y = goldLabel.Y;

            DXLabelControl expLabel = new DXLabelControl(infoPanel);
            expLabel.CopyFrom(goldLabel);
            expLabel.TranslationKey = LanguageKey.Experience;
            expLabel.Y = goldLabel.Area.Bottom + 5;

            InfoExperienceLabel = new DXLabelControl(infoPanel);
            InfoExperienceLabel.CopyFrom(InfoGoldLabel);
            InfoExperienceLabel.Y = expLabel.Y;

            DXLabelControl goldTaxLabel = new DXLabelControl(infoPanel);
            goldTaxLabel.CopyFrom(goldLabel);
            goldTaxLabel.TranslationKey = LanguageKey.Tax;
            // The tax label is placed 40 pixels to the right of the gold value box. It copies
            // goldLabel, so it sits on the gold row.
            goldTaxLabel.X = InfoGoldLabel.Area.Right + 40;

            // Tax boxes accept 0 to 100. They stay read-only and non-editable until EditingNotice
            // turns them on.
            InfoGoldTaxBox = new DXNumberBox<int>(infoPanel, 0, 100);
            InfoGoldTaxBox.CopyFrom(InfoGoldLabel);
            InfoGoldTaxBox.Width = 70;
            InfoGoldTaxBox.X = goldTaxLabel.X + 5;
            InfoGoldTaxBox.Text = "0";
            InfoGoldTaxBox.IsReadOnly = true;
            InfoGoldTaxBox.IsEditable = false;

            DXLabelControl goldPercent = new DXLabelControl(infoPanel);
            goldPercent.CopyFrom(goldTaxLabel);
            goldPercent.Text = "%";
            // The percent sign is left-pivoted (XPivot 0) so it starts 5 pixels after the tax box
            // instead of ending there.
            goldPercent.X = InfoGoldTaxBox.Area.Right + 5;
            goldPercent.XPivot = 0F;

            DXLabelControl expTaxLabel = new DXLabelControl(infoPanel);
            expTaxLabel.CopyFrom(expLabel);
            expTaxLabel.TranslationKey = LanguageKey.Tax;
            expTaxLabel.X = InfoExperienceLabel.Area.Right + 40;

            InfoExperienceTaxBox = new DXNumberBox<int>(infoPanel, 0, 100);
            InfoExperienceTaxBox.CopyFrom(InfoExperienceLabel);
            InfoExperienceTaxBox.Width = 70;
            InfoExperienceTaxBox.X = expTaxLabel.X + 5;
            InfoExperienceTaxBox.Text = "0";
            InfoExperienceTaxBox.IsReadOnly = true;
            InfoExperienceTaxBox.IsEditable = false;

            DXLabelControl expPercent = new DXLabelControl(infoPanel);
            expPercent.CopyFrom(expTaxLabel);
            expPercent.Text = "%";
            expPercent.X = InfoExperienceTaxBox.Area.Right + 5;
            expPercent.XPivot = 0F;

            infoPanel.AutoSetHeight();

            DXLabelControl noticeLabel = new DXLabelControl(InfoPage)
            {
                X = InfoGuildNameTextBox.X,
                Y = infoPanel.Area.Bottom + 15,
                TranslationKey = LanguageKey.NoticeBoard,
                FontColour = System.Drawing.Color.Cornsilk,
                FontStyle = System.Drawing.FontStyle.Bold
            };

            // Width -20 with WidthPercent 1 fills the page width less 20 pixels. The negative
            // Height with HeightPercent 1 stretches the box from its top (label bottom plus 5) to
            // 10 pixels above the page bottom.
            InfoGuildNoticeTextBox = new DXTextBoxControl(InfoPage)
            {
                X = InfoGuildNameTextBox.X,
                Y = noticeLabel.Area.Bottom + 5,
                Width = -20,
                WidthPercent = 1,
                Height = -noticeLabel.Area.Bottom - 5 - 10,
                HeightPercent = 1,
                MultiLine = true,
                IsReadOnly = true,
            };
            // Character counter, visible only in edit mode. Its parameters are the current notice
            // length and Scene.Envir.GuildNoticeLength, refreshed on every text change.
            InfoNoticeLengthLabel = new DXLabelControl(InfoPage)
            {
                X = -10,
                Y = InfoGuildNoticeTextBox.Area.Top - 10,
                XPivot = 1,
                XPercent = 1,
                YPivot = 1,
                BackColour = System.Drawing.Color.DimGray,
                FontColour = System.Drawing.Color.Cornsilk,
                BorderColour = System.Drawing.Color.Cornsilk,
                IsVisible = false,
                TranslationKey = LanguageKey.NoticeLengthText,
            };

            // Edit is enabled only for ranks allowed to invite, as set in UpdateDisplay.
            InfoEditNoticeButton = new DXButtonControl(InfoPage)
            {
                X = -10,
                Y = 10,
                XPivot = 1,
                XPercent = 1,
                Height = 25,
                Width = 100,
                LabelTranslationKey = LanguageKey.Edit,
                Index = 13,
                Slice = new DXSlice(10),
            };
            // Save sits one button width plus 5 pixels to the left of Edit. Cancel takes Edit's
            // exact place, which is free while editing because Edit is hidden then.
            InfoSaveNoticeButton = new DXButtonControl(InfoPage);
            InfoSaveNoticeButton.CopyFrom(InfoEditNoticeButton);
            InfoSaveNoticeButton.X -= InfoSaveNoticeButton.Width + 5;
            InfoSaveNoticeButton.LabelTranslationKey = LanguageKey.Save;
            InfoSaveNoticeButton.IsVisible = false;
            InfoCancelNoticeButton = new DXButtonControl(InfoPage);
            InfoCancelNoticeButton.CopyFrom(InfoEditNoticeButton);
            InfoCancelNoticeButton.LabelTranslationKey = LanguageKey.Cancel;
            InfoCancelNoticeButton.IsVisible = false;

            InfoEditNoticeButton.MouseClick += (a, b) =>
            {
                EditingNotice = !EditingNotice;
            };
            // Sends the notice and both tax values, then writes the same values into the local
            // Guild. A later Cancel or refresh therefore shows what was saved, without a round
            // trip.
            InfoSaveNoticeButton.MouseClick += (a, b) =>
            {
                if (Guild == null) return;
                Scene.Envir.Enqueue(new GuildEditNotice()
                {
                    Notice = InfoGuildNoticeTextBox.Text,
                    GoldTax = InfoGoldTaxBox.Value,
                    ExperienceTax = InfoExperienceTaxBox.Value,
                });

                Guild.GuildNotice = InfoGuildNoticeTextBox.Text;
                Guild.GoldTax = InfoGoldTaxBox.Value;
                Guild.ExperienceTax = InfoExperienceTaxBox.Value;
                EditingNotice = false;
            };

            // Leaves edit mode and restores the text and both taxes from Guild, dropping any
            // unsaved changes.
            InfoCancelNoticeButton.MouseClick += (a, b) =>
            {
                if (Guild == null) return;
                EditingNotice = false;
                InfoGuildNoticeTextBox.Text = Guild.GuildNotice;
                InfoGoldTaxBox.Value = Guild.GoldTax;
                InfoExperienceTaxBox.Value = Guild.ExperienceTax;
            };

            InfoGuildNoticeTextBox.PropertyChanged += (_, e) =>
            {
                // Only Text changes matter; other property notifications from the box are ignored.
                if (e.PropertyName != nameof(InfoGuildNoticeTextBox.Text)) return;

                InfoNoticeLengthLabel.TranslationParameters = new object[] { InfoGuildNoticeTextBox.Text.Length, Scene.Envir.GuildNoticeLength };
            };
        }
        #endregion

        #region Members Page

        private void CreateMembersPage()
        {
            MembersPage = new DXTabPageControl(TabControl) { ButtonTranslationKey = LanguageKey.Members };

            MemberInviteButton = new DXButtonControl(MembersPage)
            {
                X = -10,
                Y = 10,
                XPivot = 1,
                XPercent = 1,
                Width = 150,
                Height = 25,
                LabelTranslationKey = LanguageKey.GuildInvite,
                Index = 13,
                Slice = new DXSlice(10),
            };

            // Opens a name prompt. Confirming sends the entered character name as a GuildInvite
            // and disposes the prompt.
            MemberInviteButton.MouseClick += (a, b) =>
            {
                DXTextInputWindow box;
                box = new DXTextInputWindow(Scene, LanguageKey.InviteTitle, LanguageKey.CharacterName);

                box.ConfirmButton.MouseClick += (c, e) =>
                {
                    Scene.Envir.Enqueue(new GuildInvite()
                    {
                        Name = box.InputBox.Text
                    });

                    box.Dispose();
                };
            };

            // Column headers. Each later header copies the previous one and moves right by that
            // one's width: Name at 55, Rank at 175, Last Seen at 295 (width 170), GP at 465.
            DXLabelControl nameLabel = new DXLabelControl(MembersPage)
            {
                X = 55,
                Y = MemberInviteButton.Area.Bottom + 5,
                Height = 25,
                Width = 120,
                TranslationKey = LanguageKey.Name,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
                TextXPercent = 0.5F,
                TextXPivot = 0.5F,
                FontColour = System.Drawing.Color.Cornsilk,
                FontStyle = System.Drawing.FontStyle.Bold,
            };

            DXLabelControl rankLabel = new DXLabelControl(MembersPage);
            rankLabel.CopyFrom(nameLabel);
            rankLabel.X += nameLabel.Width;
            rankLabel.TranslationKey = LanguageKey.Rank;

            DXLabelControl lastOn = new DXLabelControl(MembersPage);
            lastOn.CopyFrom(rankLabel);
            lastOn.Width = 170;
            lastOn.X += rankLabel.Width;
            lastOn.TranslationKey = LanguageKey.Last_Seen;

            DXLabelControl skillLabel = new DXLabelControl(MembersPage);
            skillLabel.CopyFrom(lastOn);
            skillLabel.Width = 100;
            skillLabel.X += lastOn.Width;
            skillLabel.TranslationKey = LanguageKey.GP;

            // The negative height reserves the header rows above it. Below, it leaves a 5-pixel
            // gap, the 25-pixel leave button and that button's 10-pixel bottom margin.
            MemberList = new DXListBoxControl<UserGuildMember>(MembersPage, (p) => new GuildMemberListItem(p, Scene))
            {
                X = 10,
                Y = nameLabel.Area.Bottom + 5,
                Width = -20,
                WidthPercent = 1,
                Height = -10 - nameLabel.Area.Bottom - 5 - 25 - 5,
                HeightPercent = 1,
                FullItemWidth = true,
                CanSelect = false,
            };

            MemberLeaveButton = new DXButtonControl(MembersPage)
            {
                X = -10,
                Y = -10,
                XPivot = 1,
                XPercent = 1,
                YPivot = 1,
                YPercent = 1,
                Width = 150,
                Height = 25,
                LabelTranslationKey = LanguageKey.LeaveGuild,
                Index = 13,
                Slice = new DXSlice(10),
            };

            // Leave confirmation with a 5-second lockout. Yes starts disabled, and the message
            // starts with a countdown parameter of 5. Leaving is queued only from YesAction.
            MemberLeaveButton.MouseClick += (a, b) =>
            {

                DXMessageBoxControl box = new DXMessageBoxControl(Scene, LanguageKey.LeaveGuildBanner, LanguageKey.LeaveGuildWarning, DXMessageButton.Yes | DXMessageButton.No);
                box.YesAction = () =>
                {
                    Scene.Envir.Enqueue(new GuildLeave());
                };
                box.Message.TranslationParameters = new object[] { 5 };

                box.YesButton.IsEnabled = false;
                // The expiry is taken from server time. Each run of ProcessAction checks it; once
                // it has passed, ProcessAction enables Yes, detaches itself and swaps in the
                // confirm text, so this branch runs once.
                DateTime expiry = Scene.Envir.ServerTime.AddSeconds(5);
                box.ProcessAction = () =>
                {
                    if (Scene.Envir.ServerTime > expiry)
                    {
                        box.YesButton.IsEnabled = true;
                        box.ProcessAction = null;
                        box.Message.TranslationKey = LanguageKey.LeaveGuildConfirm;
                        return;
                    }

                    // Remaining time is cut to whole seconds, so 3.7 seconds left shows as 3.
                    TimeSpan time = expiry - Manager.GameTime;
                    box.Message.TranslationParameters = new object[] { (int)time.TotalSeconds };
                };
            };
        }
        #endregion

        #region SkillsPage

        private void CreateSkillsPage()
        {
            SkillsPage = new DXTabPageControl(TabControl) { ButtonTranslationKey = LanguageKey.GuildSkills };

            // Filled by UpdateDisplay with at most one tier per skill type, as decided by the
            // skill-chain filter there.
            SkillsList = new DXListBoxControl<GuildSkillInfo>(SkillsPage, (p) => new GuildSkillInfoListItem(p, Scene))
            {
                X = 10,
                Y = 10,
                Width = -20,
                WidthPercent = 1,
                Height = -20,
                HeightPercent = 1,
                FullItemWidth = true,
                CanSelect = false,
                ScrollBar = { Change = 20 }
            };
        }
        #endregion

        #region Storage Page

        private void CreateStoragePage()
        {
            StoragePage = new DXTabPageControl(TabControl) { ButtonTranslationKey = LanguageKey.GuildStorage };

            // Guild storage grid. Its items, its read-only state and its auto-sort are set by
            // UpdateDisplay and the AutoSort check box.
            StorageGrid = new ItemGridControl(StoragePage, Scene)
            {
                GridType = GridType.GuildStorage,
                X = 10,
                Y = 45,
                GridWidth = 9,
                GridHeight = 9,
                GridLength = 150
            };

            // Request list placed 5 pixels right of the grid, with the same height and top, so the
            // two line up.
            StorageRequestList = new DXListBoxControl<UserStorageRequest>(StoragePage, (p) => new GuildStorageRequestListItem(p, Scene))
            {
                X = StorageGrid.Area.Right + 5,
                Width = 250,
                Height = StorageGrid.Height,
                Y = 45,
                FullItemWidth = true,
                CanSelect = false,
                ScrollBar = { Change = 20 }
            };

            // Header centred over the request list: its X is the list's horizontal midpoint with
            // XPivot 0.5, and YPivot 1 puts its bottom 5 pixels above the list.
            DXLabelControl requestLabel = new DXLabelControl(StoragePage)
            {
                X = StorageRequestList.Area.X + (StorageRequestList.Area.Width / 2),
                Y = StorageRequestList.Area.Top - 5,
                YPivot = 1F,
                XPivot = .5F,
                TranslationKey = LanguageKey.GuildStorageRequests,
                FontSize = 15F,
                FontColour = System.Drawing.Color.Cornsilk,
            };

            // Background for the storage usage bar; its right edge lines up with the grid's right
            // edge.
            StorageSpaceBackground = new DXImageControl(StoragePage)
            {
                XPivot = 1F,
                X = StorageGrid.Area.Right,
                Y = 15,
                Index = 56,
            };

            // Usage bar drawn inside the background. UpdateDisplay sets MaxValue to the storage
            // limit and Value to the number of stored items.
            StorageSpaceBar = new DXCroppedImageControl(StorageSpaceBackground, System.Windows.Forms.Orientation.Horizontal)
            {
                X = 23,
                Y = 3,
                Index = 57,
                Format = "{3:n0}",
            };


            DXLabelControl itemsLabel = new DXLabelControl(StoragePage)
            {
                X = StorageGrid.Area.Left,
                Y = StorageGrid.Area.Bottom + 5,
                TranslationKey = LanguageKey.GuildStorageItems,
                FontColour = Title.FontColour,
            };

            // Initial state comes from the saved setting. Later changes are written back to
            // Settings and also pushed to the grid.
            AutoSort = new DXCheckControl(StoragePage)
            {
                X = StorageSpaceBackground.Area.Left - 15,
                Y = 12,
                XPivot = 1,
                LabelTranslationKey = LanguageKey.AutoSort,
                Checked = Scene.Envir.Settings.AutoSortGuildStorage
            };
            AutoSort.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName != nameof(AutoSort.Checked)) return;
                Scene.Envir.Settings.AutoSortGuildStorage = AutoSort.Checked;
                StorageGrid.AutoSort = AutoSort.Checked;
            };
            // Applies the saved setting to the grid once here, because the PropertyChanged handler
            // only covers later changes.
            StorageGrid.AutoSort = AutoSort.Checked;
        }
        #endregion

        #region War Page

        private void CreateWarPage()
        {
            WarPage = new DXTabPageControl(TabControl) { ButtonTranslationKey = LanguageKey.GuildWars };

            DXLabelControl nameLabel = new DXLabelControl(WarPage)
            {
                X = 100,
                Y = 10,
                XPivot = 1F,
                TranslationKey = LanguageKey.WarGuildName,
                Height = 25,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
            };
            WarGuildNameTextBox = new DXTextBoxControl(WarPage)
            {
                X = nameLabel.X + 5,
                Y = nameLabel.Y,
                Width = 245,
                Height = nameLabel.Height,
            };

            DXLabelControl costLabel = new DXLabelControl(WarPage);
            costLabel.CopyFrom(nameLabel);
            costLabel.TranslationKey = LanguageKey.GuildCost;
            costLabel.Y = nameLabel.Area.Bottom + 5;
            // The cost text puts the amount, grouped with n0 (for example 1,500,000), after an
            // ITEM tag holding the guild gold item's Id. The text is set here and again in
            // UpdateDisplay.
            WarGoldCostLabel = new DXLabelControl(WarPage)
            {
                X = costLabel.X + 5,
                Y = costLabel.Y,
                Width = 120,
                Height = 25,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
                BackColour = System.Drawing.Color.Black,
                BorderColour = System.Drawing.Color.Gray,
                Text = $"<ITEM={Scene.Envir.GuildGoldItemInfo.Id}> {Scene.Envir.GuildWarGoldCost:n0}",
            };

            // Copies the gold cost box and sits 5 pixels to its right, with the experience item's
            // tag and cost.
            WarExperienceCostLabel = new DXLabelControl(WarPage);
            WarExperienceCostLabel.CopyFrom(WarGoldCostLabel);
            WarExperienceCostLabel.X = WarGoldCostLabel.Area.Right + 5;
            WarExperienceCostLabel.Text = $"<ITEM={Scene.Envir.GuildExperienceItemInfo.Id}> {Scene.Envir.GuildWarExperienceCost:n0}";

            WarButton = new DXButtonControl(WarPage)
            {
                X = WarGoldCostLabel.X,
                Y = WarGoldCostLabel.Area.Bottom + 5,
                Width = WarGoldCostLabel.Width,
                Height = WarGuildNameTextBox.Height,
                LabelTranslationKey = LanguageKey.GuildWars,
                Index = 13,
                Slice = new DXSlice(10),
            };
            // Does nothing without a guild; otherwise sends the typed target guild name unchanged.
            WarButton.MouseClick += (a, b) =>
            {
                if (Guild == null) return;
                Scene.Envir.Enqueue(new GuildWarStart
                {
                    GuildName = WarGuildNameTextBox.Text
                });
            };

            DXLabelControl warsLabel = new DXLabelControl(WarPage)
            {
                X = 10,
                Height = 25,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
                TranslationKey = LanguageKey.CurrentWars,
                Y = WarButton.Area.Bottom + 5,
            };

            // The negative height with HeightPercent 1 fills from below the "current wars" label
            // to 10 pixels above the page bottom.
            GuildWarList = new DXListBoxControl<UserGuildWar>(WarPage, (p) => new GuildWarListItem(p, Scene))
            {
                X = 10,
                Width = -20,
                Y = warsLabel.Area.Bottom + 5,
                Height = -warsLabel.Area.Bottom - 15,
                WidthPercent = 1,
                HeightPercent = 1,
                FullItemWidth = true,
                CanSelect = false,
                ScrollBar = { Change = 20 }
            };
        }
        #endregion

        /// <summary>
        /// Full refresh, safe to call repeatedly because every list is cleared before it is
        /// refilled. It first updates the creation requirements and tab visibility, and keeps the
        /// active tab if possible. Everything after the null check runs only for a guild member.
        /// </summary>
        public void UpdateDisplay()
        {
            // The "###,###,##0" format groups thousands and always shows at least one digit:
            // 1000000 becomes "1,000,000" and 0 becomes "0".
            GuildCostTextBox.Text = Scene.Envir.GuildCreationCost.ToString("###,###,##0");
            GuildCostTextBox.FontColour = (Scene.Gold < Scene.Envir.GuildCreationCost) ? System.Drawing.Color.Red : System.Drawing.Color.White;

            GuildLevelTextBox.Text = Scene.Envir.GuildCreationLevel.ToString();
            GuildLevelTextBox.FontColour = (Scene.User.Level < Scene.Envir.GuildCreationLevel) ? System.Drawing.Color.Red : System.Drawing.Color.White;

            // Keeps the notice box limit in step with the counter shown in edit mode.
            InfoGuildNoticeTextBox.MaxLength = Scene.Envir.GuildNoticeLength;

            // Remembers the active page so that a refresh doesn't jump to another tab while the
            // same page is still visible.
            DXTabPageControl oldTab = TabControl.ActivePage;

            // Without a guild only Create stays visible, and any guild data left from a previous
            // guild is cleared from the lists and the storage grid.
            if (Guild == null)
            {
                CreatePage.TabButton.IsVisible = true;
                InfoPage.TabButton.IsVisible = false;
                MembersPage.TabButton.IsVisible = false;
                SkillsPage.TabButton.IsVisible = false;
                StoragePage.TabButton.IsVisible = false;
                WarPage.TabButton.IsVisible = false;
                MemberList.ClearItems();
                TabControl.UpdateButtons();
                StorageGrid.Items.Clear();
                StorageRequestList.ClearItems();
                GuildWarList.ClearItems();
            }
            else
            {
                CreatePage.TabButton.IsVisible = false;
                InfoPage.TabButton.IsVisible = true;
                MembersPage.TabButton.IsVisible = true;
                SkillsPage.TabButton.IsVisible = true;
                StoragePage.TabButton.IsVisible = true;
                WarPage.TabButton.IsVisible = true;
                TabControl.UpdateButtons();
            }

            // Keeps the previous tab if its button is still visible; otherwise falls back to the
            // first visible page in Pages. For example, after leaving a guild only Create is
            // visible, so Create becomes active.
            if (oldTab?.TabButton != null && oldTab.TabButton.IsVisible)
                TabControl.ActivePage = oldTab;
            else
                TabControl.ActivePage = TabControl.Pages.FirstOrDefault(x => x.TabButton.IsVisible);

            if (Guild == null) return;

            // Looks the player up by name in the member list. If the name is not found, the rank
            // falls back to Member, which has no invite, notice or storage rights.
            Rank = Guild.Members.FirstOrDefault(x => x.Name == Scene.User.Name)?.Rank ?? GuildRank.Member;

            InfoGuildNameTextBox.Text = Guild.GuildName;
            InfoGuildNoticeTextBox.Text = Guild.GuildNotice;
            // The leader, the vice leader, Enforcer and Rank3 may invite and edit the notice; only
            // Enforcer and Rank3 may change storage further down.
            MemberInviteButton.IsEnabled = Guild != null && (Rank is GuildRank.RankLeader or GuildRank.RankViceLeader or GuildRank.Enforcer or GuildRank.Rank3);
            InfoEditNoticeButton.IsEnabled = MemberInviteButton.IsEnabled;
            // Shows the count against the limit, for example "12 / 50".
            InfoMemberLabel.Text = $"{Guild.Members.Count} / {Scene.Envir.GuildMemberLimit}";
            InfoGoldLabel.Text = $"<ITEM={Scene.Envir.GuildGoldItemInfo.Id}> {Guild.GuildGold:n0}";
            InfoExperienceLabel.Text = $"<ITEM={Scene.Envir.GuildExperienceItemInfo.Id}> {Guild.GuildExperience:n0}";
            InfoGoldTaxBox.Value = Guild.GoldTax;
            InfoExperienceTaxBox.Value = Guild.ExperienceTax;
            WarGoldCostLabel.Text = $"<ITEM={Scene.Envir.GuildGoldItemInfo.Id}> {Scene.Envir.GuildWarGoldCost:n0}";
            WarExperienceCostLabel.Text = $"<ITEM={Scene.Envir.GuildExperienceItemInfo.Id}> {Scene.Envir.GuildWarExperienceCost:n0}";

            MemberList.ClearItems();
            // Sorts Guild.Members in place: by rank ascending, then online members before offline
            // ones. Offline members are ordered by most recent LastOnline, and the remaining ties
            // are broken by name, compared ordinally.
            Guild.Members.Sort((x1, x2) =>
            {
                if (x1.Rank != x2.Rank)
                    return (x1.Rank).CompareTo(x2.Rank);

                if (x1.IsOnline != x2.IsOnline)
                    return x2.IsOnline.CompareTo(x1.IsOnline);

                if (!x1.IsOnline)
                    return x2.LastOnline.CompareTo(x1.LastOnline);

                return string.Compare(x1.Name, x2.Name, StringComparison.Ordinal);
            });

            // The list shows members by rank, then online first, then latest LastOnline. OrderBy
            // is stable, so members still tied keep the order left by the Sort above.
            MemberList.AddItems(
                Guild.Members
                    .OrderBy(x => x.Rank)
                    .ThenByDescending(x => x.IsOnline)
                    .ThenByDescending(x => x.LastOnline));

            // Groups every GuildSkillInfo in the database by SkillType, creating each type's list
            // the first time that type is seen.
            Dictionary<MagicType, List<GuildSkillInfo>> magicSkills = new Dictionary<MagicType, List<GuildSkillInfo>>();

            foreach (GuildSkillInfo info in Scene.Envir.Context.GetItems<GuildSkillInfo>())
            {
                List<GuildSkillInfo> skillList;
                if (!magicSkills.TryGetValue(info.SkillType, out skillList))
                    magicSkills[info.SkillType] = skillList = new List<GuildSkillInfo>();

                skillList.Add(info);
            }

            // Keeps one tier per skill chain. Each skill that has a PreviousSkill is dropped if
            // the guild lacks that previous skill; otherwise the previous skill is dropped. For a
            // chain A→B→C where the guild owns A: B removes A, and C is removed because B is not
            // owned, leaving B. If the guild owns nothing, only A is left.
            foreach (KeyValuePair<MagicType, List<GuildSkillInfo>> pair in magicSkills)
            {
                // Iterates over a copy, so removing items from pair.Value inside the loop is
                // allowed. Removing an entry that is already gone has no effect.
                foreach (GuildSkillInfo skill in pair.Value.ToList())
                {
                    if (skill.PreviousSkill != null)
                    {
                        if (!Guild.Skills.Contains(skill.PreviousSkill))
                            pair.Value.Remove(skill);
                        else
                            pair.Value.Remove(skill.PreviousSkill);
                    }
                }
            }

            SkillsList.ClearItems();
            // Flattens the surviving skills of all types and orders them by their Order value.
            SkillsList.AddItems(magicSkills.Values.SelectMany(x => x).OrderBy(x => x.Order));

            StorageRequestList.ClearItems();
            StorageRequestList.AddItems(Guild.GuildRequests);
            GuildWarList.ClearItems();
            GuildWarList.AddItems(Guild.GuildWars);

            // The storage grid is refilled from Guild.Storage. The usage bar shows the item count
            // against StorageLimit, for example 40 of 150.
            StorageGrid.Items.Clear();
            StorageGrid.Items.AddRange(Guild.Storage);
            StorageSpaceBar.MaxValue = Guild.StorageLimit;
            StorageSpaceBar.Value = Guild.Storage.Count;
            // Storage can be changed only by Rank3 and Enforcer; every other rank, including the
            // leader, gets a read-only grid.
            StorageGrid.ReadOnly = Rank != GuildRank.Rank3 && Rank != GuildRank.Enforcer;
            StorageGrid.UpdateDisplay();
        }

        /// <summary>
        /// Reacts to changes raised through SetProperty, after the base class has handled the
        /// change.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                // Edit mode turns on or off as one unit. The notice box and both tax boxes become
                // writable, Save, Cancel and the length counter appear, and Edit hides; turning it
                // off reverses each of these.
                case nameof(EditingNotice):
                    {
                        InfoGuildNoticeTextBox.IsReadOnly = !EditingNotice;
                        InfoSaveNoticeButton.IsVisible = EditingNotice;
                        InfoNoticeLengthLabel.IsVisible = EditingNotice;
                        InfoCancelNoticeButton.IsVisible = EditingNotice;
                        InfoEditNoticeButton.IsVisible = !EditingNotice;
                        InfoExperienceTaxBox.IsReadOnly = !EditingNotice;
                        InfoExperienceTaxBox.IsEditable = EditingNotice;
                        InfoGoldTaxBox.IsReadOnly = !EditingNotice;
                        InfoGoldTaxBox.IsEditable = EditingNotice;
                    }
                    break;
                case nameof(AllowGuild):
                    UpdateSwitchButton();
                    break;
            }
        }

        /// <summary>
        /// Shows "Enabled" or "Disabled" on the switch button and picks its image index from
        /// AllowGuild.
        /// </summary>
        public void UpdateSwitchButton()
        {
            CreateSwitchButton.TranslationParameters = new object[] { AllowGuild ? "Enabled" : "Disabled" };
            CreateSwitchButton.Index = AllowGuild ? 190 : 191;
        }

        /// <summary>
        /// Tells the scene that the guild window was opened after the base class has shown it.
        /// </summary>
        public override void Show()
        {
            base.Show();
            Scene.WindowOpened(WindowType.GuildBox);
        }

        /// <summary>
        /// True when the player has a guild and at least one of its wars ends after the current
        /// server time.
        /// </summary>
        public bool AtWar()
        {
            return Guild != null && Guild.GuildWars.Any(x => x.EndTime > Scene.Envir.ServerTime);
        }

        /// <summary>
        /// True only when a war against the named guild is still running: either side of the war
        /// matches the name exactly, and its EndTime is later than the current server time. It is
        /// false when the player has no guild.
        /// </summary>
        public bool IsEnemy(string guildName)
        {
            return Guild != null && Guild.GuildWars.Any(x => (x.Guild1 == guildName || x.Guild2 == guildName) && x.EndTime > Scene.Envir.ServerTime);
        }
    }
}
