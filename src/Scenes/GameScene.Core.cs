/*
 * Runs the core of the in-game scene. The constructor builds the map control, the user object, the
 * automation helpers, one quick-item entry per scroll or potion definition and a stack of ten
 * on-screen output labels, then sizes everything through ResolutionChanged. Each frame, Process
 * pins the dragged-item image to the mouse, expires timed output messages into those labels, and
 * moves queued log lines and exceptions into chat. Key presses go through the user's key binds to
 * window toggles, mode cycling, belt cells and skills. LogOut and QuitGame both refuse within two
 * seconds of the user's last combat, and AutoPlayOff clears every automation state at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DXLibrary;
using DXLibrary.Controls;
using System.Drawing;
using Game.Envir;
using Game.Models;
using Game.Scenes.Game;
using System.Windows.Forms;
using Shared;
using Game.Models.Automation;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;


namespace Game.Scenes
{
    public partial class GameScene : DXSceneControl
    {
        /// <summary>
        /// Each entry carries the time it stops showing; Process removes entries whose time has
        /// passed and copies the first OutputLines.Length remaining messages into the labels.
        /// </summary>
        public List<(string Message, DateTime Time)> OutputMessages = new List<(string Message, DateTime Time)>();
        /// <summary>
        /// Ten fixed labels stacked 20 pixels apart starting at Y 33, so they sit at 33, 53, … up
        /// to 213.
        /// </summary>
        public DXLabelControl[] OutputLines = new DXLabelControl[10];

        #region MouseoverMagic/GuildSkill
        /// <summary>
        /// Setting the same value again is ignored, so the magic display control is only rebuilt on
        /// a real change, after listeners get the old and new values.
        /// </summary>
        public MagicInfo MouseMagic
        {
            get => _mouseMagic;
            set
            {
                if (_mouseMagic == value) return;
                var old = _mouseMagic;
                _mouseMagic = value;
                OnPropertyChanged(old, value);
                CreateMagicDisplayControl();
            }
        }
        /// <summary>
        /// Works like MouseMagic, but there is no display control to rebuild for a guild skill.
        /// </summary>
        public GuildSkillInfo MouseGuildSkill
        {
            get => _mouseGuildSkill;
            set
            {
                if (_mouseGuildSkill == value) return;
                var old = _mouseGuildSkill;
                _mouseGuildSkill = value;
                OnPropertyChanged(old, value);
            }
        }
        #endregion
        #region PathFinder/SafeZone
        public PathFinder PathFinder { get; set; }
        public SafeZoneInfo BindPoint { get; set; }
        /// <summary>
        /// Returns false while the user has no map, and true anywhere on a map whose fight setting
        /// is NoFight. Otherwise it scans every safe zone record and tests the user's location only
        /// against zones whose map Id equals the current map's Id.
        /// </summary>
        public bool IsInSafeZone()
        {
            if (User?.MapInfo is null) return false;
            if (User.MapInfo.Fight == FightSetting.NoFight) { return true; }

            foreach (var safezone in Envir.Context.GetItems<SafeZoneInfo>())
            {
                if (safezone.Map?.Id != User.MapInfo.Id) continue;

                if (User.Location.InRange(safezone.X, safezone.Y, safezone.Size)) return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing before connection or without a user. Inside a safe zone it adds a SafeZone
        /// buff with TimeSpan.MaxValue as its duration, so the buff does not run out on a timer;
        /// outside one it removes that buff type.
        /// </summary>
        public void UpdateSafeZoneBuff()
        {
            if(User == null || !Connected) { return; }
            if (IsInSafeZone())
            {
                BuffWindow.AddBuff(new Buff
                {
                    BuffType = BuffType.SafeZone,
                    Duration = TimeSpan.MaxValue
                });
            }
            else
            {
                BuffWindow.RemoveBuff(BuffType.SafeZone);
            }
        }
        #endregion
        /// <summary>
        /// Holds one placeholder item per scroll or potion definition; its Amount is the player's
        /// total held count, recomputed in UpdateDisplays.
        /// </summary>
        public List<UserItem> QuickItems = new List<UserItem>();
        public Color CastleWarAllyNameColor = Color.DodgerBlue;
        public Color CastleWarEnemyNameColor = Color.OrangeRed;
        public DateTime PickUpTime { get; set; }
        public List<DXLabelControl> ObjectNameLabels = new List<DXLabelControl>();
        public List<DXLabelControl> DamageLabels { get; set; } = new();
        public int DropFilterOrePurity { get; set; }
        public DXMessageBoxControl PaymentMessageBox { get; set; }
        public bool CanSlaying { get; set; }
        public bool CanFlamingSword { get; set; }
        public bool Connected { get; set; } = false;
        public List<ItemGridControl> AllGrids = new List<ItemGridControl>();
        public List<long> LockedItems { get; set; } = new List<long>();
        public List<ClientPet> Pets { get; set; } = new List<ClientPet>();
        public AchievementStats AchievementStats { get; set; } = new();
        public List<DropFilter> DropFilterList { get; set; } = new List<DropFilter>();
        public decimal ExchangeRate { get; set; }
        public List<UserMagic> Magics = new List<UserMagic>();
        /// <summary>
        /// MapControl is created before ResolutionChanged runs at the end, because the fixed
        /// 1024x768 branch writes to MapControl without a null check.
        /// </summary>
        public GameScene(GEnvir envir) : base(envir.DXManager)
        {
            Envir = envir;
            MapControl = new MapControl(this);
            User = new UserObject(this);

            //Automations
            AutoMove = new AutoMove(this);
            AutoAttack = new AutoAttack(this);
            AutoTown = new AutoTown(this);
            AutoConsumables = new AutoConsumables(this);
            PathFinder = new GamePathFinder(this);

            // Starts each entry at Amount 0; real counts are filled in later from the inventory
            // and belt grids.
            foreach (ItemInfo info in Envir.Context.GetItems<ItemInfo>())
            {
                if (info.Type == ItemType.Scroll || info.Type == ItemType.Potion)
                {
                    QuickItems.Add(new UserItem { Info = info, Amount = 0 });
                }
            }

            MainUI = new MainUI(this);

            // Pivots of 0.5 centre the image on its X/Y, which Process sets to the mouse position
            // each frame while the image is visible.
            SelectedItemImage = new DXImageControl(this)
            {
                XPivot = 0.5F,
                YPivot = 0.5F,
                Library = Envir.GetLibrary(DXImageFile.Interface1),
                IsInteractable = false,
                UseOffSet = false,
                IsVisible = false,
                CanSort = true,
            };


            // Labels start hidden and are turned on only when Process has a message for that row.
            for (int i = 0; i < OutputLines.Length; i++)
            {
                OutputLines[i] = new DXLabelControl(this)
                {
                    X = 10,
                    Y = 33 + i * 20,
                    Outline = true,
                    IsVisible = false,
                    FontSize = 13F,
                    FontColour = Color.LimeGreen,
                    OutlineColour = Color.Black,
                    IsInteractable = false,
                };
            }

            // A looping two-frame animation, changing frame every 500 ms and drawn at 60% size,
            // with its pivot at the bottom centre. Process advances it every frame.
            ObjectQuestIcon = new DXAnimatedControl(Manager)
            {
                FrameCount = 2,
                FrameInterval = TimeSpan.FromMilliseconds(500),
                XPivot = 0.5F,
                YPivot = 1F,
                Loop = true,
                Scale = new SizeF(0.6F, 0.6F),
            };
            // Sizes the scene and map to the current client area before the first frame.
            ResolutionChanged();
        }

        /// <summary>
        /// Overwrites any time already on the message with the scene's GameTime, then hands the
        /// same message object to every chat tab page.
        /// </summary>
        public virtual void ReceiveMessage(ChatMessage message)
        {
            message.DateTime = GameTime;

            foreach (ChatTabPageControl c in ChatTabControl.ChatPages)
                c.AddChat(message);
        }

        /// <summary>
        /// Fullscreen mode returns at once with sizes unchanged. If ForcePerspective is set or the
        /// client area is under 1024x768 on either axis, the scene and map are fixed at 1024x768;
        /// an 800x600 window, for example, still gets 1024x768. Otherwise both follow the client
        /// size, so 1920x1080 gives 1920x1080. Because the method is sealed, a derived scene cannot
        /// override this call that the constructor makes.
        /// </summary>
        public sealed override void ResolutionChanged()
        {
            if (Envir == null || Envir.Settings.ScreenMode == ScreenMode.Fullscreen) return;

            if (Envir.Settings.ForcePerspective || Manager.RenderControl.ClientSize.Width < 1024 || Manager.RenderControl.ClientSize.Height < 768)
            {
                Width = 1024;
                Height = 768;
                MapControl.Width = 1024;
                MapControl.Height = 768;
                // Returns right after the base call, because the map size has already been set in
                // this branch.
                base.ResolutionChanged();
                return;
            }

            Width = Manager.RenderControl.ClientSize.Width;
            Height = Manager.RenderControl.ClientSize.Height;

            base.ResolutionChanged();

            // The null check covers the general branch; the constructor assigns MapControl before
            // calling this method.
            if (MapControl != null)
            {
                MapControl.Width = Width;
                MapControl.Height = Height;
            }
        }

        public override void Process()
        {
            base.Process();

            // Raised every frame so the info display stays on top of windows opened during the
            // frame.
            InfoDisplayControl?.BringToFront();

            ObjectQuestIcon.Process();
            // Sleeping 10 ms per frame while the map is hidden slows the loop down.
            if (!MapControl.IsVisible) Thread.Sleep(10);

            if (SelectedItemImage.IsVisible)
            {
                // The mouse position is in render pixels and is divided by DisplayScale to get
                // scene units; a mouse X of 1500 at a scale of 1.5 places the image at 1000.
                SelectedItemImage.X = (int)(Manager.MouseLocation.X / DisplayScale.Width);
                SelectedItemImage.Y = (int)(Manager.MouseLocation.Y / DisplayScale.Height);
                SelectedItemImage.BringToFront();
            }

            // Drops messages whose expiry time has been reached by the manager's game time; the
            // remaining entries keep their order.
            for (int i = 0; i < OutputMessages.Count; i++)
            {
                if (Manager.GameTime >= OutputMessages[i].Time)
                    OutputMessages.RemoveAt(i);
            }

            // Row i shows message i if there is one and is hidden otherwise; with 3 messages, rows
            // 0–2 are shown and rows 3–9 hidden.
            for (int i = 0; i < OutputLines.Length; i++)
            {
                if (OutputMessages.Count > i)
                {
                    OutputLines[i].Text = OutputMessages[i].Message;
                    OutputLines[i].IsVisible = true;
                }
                else OutputLines[i].IsVisible = false;
            }

            //Chat Logs
            while (Envir.LogService.LogCount > 0 && Manager.Settings.ScreenMode != ScreenMode.Fullscreen)
            {
                (DateTime Time, string Message) message;

                // Stops the loop if the count said there was a log but the dequeue failed, so the
                // loop cannot spin forever.
                if (!Envir.LogService.TryGetLog(out message)) break;

                ReceiveMessage(new ChatMessage { Message = message.Message, Type = MessageType.System });
            }

            // Unlike log lines, exceptions are drained in every screen mode.
            while (Envir.LogService.ExceptionCount > 0)
            {
                (DateTime Time, Exception Exception) ex;

                if (!Envir.LogService.TryGetException(out ex)) break;

                // ToString on the (Time, Exception) tuple yields both parts in one "(time,
                // exception)" string, which is written to chat and appended to ErrorLog.txt in the
                // working directory.
                ReceiveMessage(new ChatMessage { Message = ex.ToString(), Type = MessageType.System });
                
                File.AppendAllText(@".\ErrorLog.txt", ex.ToString());
            }

            // Consumable automation runs only while connected with a user, after the UI work for
            // the frame.
            if(Connected && User != null)
                AutoConsumables.Process();
        }

        /// <summary>
        /// Each quick item's Amount is the sum over inventory and belt items that match by
        /// reference or by Id; two inventory stacks of 5 plus a belt stack of 3 gives 13.
        /// </summary>
        public void UpdateDisplays()
        {
            foreach (UserItem item in QuickItems)
            {
                if (item.Info == null) continue;

                item.Amount = InventoryWindow.Grid.Items.Where(x => x.Info != null && (x.Info == item.Info || x.Info.Id == item.Info.Id)).Sum(x => x.Amount);
                item.Amount += BeltWindow.Grid.Items.Where(x => x.Info != null && (x.Info == item.Info || x.Info.Id == item.Info.Id)).Sum(x => x.Amount);
            }

            // Both the main UI bar and the inventory window bar show the number of occupied
            // inventory items.
            MainUI.InventorySpaceBar.Value = InventoryWindow.Grid.Items.Count;
            InventoryWindow.InventorySpaceBar.Value = InventoryWindow.Grid.Items.Count;

            StorageWindow.StorageSpaceBar.Value = StorageWindow.Grid.Items.Count;

            // LockedItems is rebuilt from scratch with the Ids of every item in grids marked
            // LinkedGrid. This happens before the grids refresh, so any grid that reads it during
            // UpdateDisplay sees the current set.
            LockedItems.Clear();

            foreach (ItemGridControl grid in AllGrids.Where(x => x.LinkedGrid))
                LockedItems.AddRange(grid.Items.Select(x => x.Id));

            foreach (ItemGridControl grid in AllGrids)
                grid.UpdateDisplay();

            //Magic

            MagicWindow.CommonList.UpdateDisplay();
            // Every class's skill list is refreshed, not only the current user's.
            MagicWindow.WarriorList.UpdateDisplay();
            MagicWindow.WizardList.UpdateDisplay();
            MagicWindow.TaoistList.UpdateDisplay();
            MagicWindow.AssassinList.UpdateDisplay();
            MagicBarWindow.UpdateDisplay();

            //Window Updates
            NPCSellWindow.UpdateTotal();
            // Totals and stats are refreshed last, after the grids they read from have been
            // updated.
            NPCRepairWindow.UpdateTotal();
            MarketSellOrderWindow.UpdateDisplay();
            DurabilityWindow.UpdateDisplay();
            CharacterWindow.UpdateStats();
        }

        // Rematch item info
        private void RematchItemInfo(UserItem item)
        {
            // Swaps the item's Info for the object with the same Id currently in the context, and
            // keeps the old Info when none is found. A null item or a null Info is skipped.
            if (item?.Info == null) return;
            item.Info = Envir.Context.FindObject<ItemInfo>(item.Info.Id) ?? item.Info;
        }

        private void RematchItemInfos(IEnumerable<UserItem> items)
        {
            // A null collection is ignored; each item is rematched in place.
            if (items == null) return;
            foreach (var item in items)
            {
                RematchItemInfo(item);
            }
        }

        /// <summary>
        /// The base handler runs first so focused controls can consume the key. The magic bar
        /// refreshes whenever the Ctrl state differs from the one it last showed, even for handled
        /// keys.
        /// </summary>
        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (Manager.Ctrl != MagicBarWindow.Ctrl) MagicBarWindow.UpdateDisplay();

            if (e.Handled) return;

            // Every bind is checked, so one key press can trigger several actions. Magic1–Magic24
            // binds also match with Shift inverted: pressing F1 alone fires a bind set to
            // Shift+F1.
            foreach (KeyBindInfo keyBind in Envir.KeyBinds)
            {
                if (!keyBind.IsMatch(Manager.Ctrl, Manager.Alt, Manager.Shift, e.KeyCode) &&
                    !(keyBind.Action >= KeyBindAction.Magic1 && keyBind.Action <= KeyBindAction.Magic24 &&
                      keyBind.IsMatch(Manager.Ctrl, Manager.Alt, !Manager.Shift, e.KeyCode)))
                    continue;

                switch (keyBind.Action)
                {
                    case KeyBindAction.AutoHunt:
                        AutoControlWindow.FightButton.InvokeMouseClick();
                        break;
                    case KeyBindAction.AutoSettings:
                        AutoSettingsWindow.Toggle();
                        break;
                    case KeyBindAction.PetMode:
                        // Cycles to the next pet mode and wraps from FocusPetProtection back to
                        // NoMode. Only the request is sent here; PetMode itself is not changed
                        // locally.
                        PetMode mode = PetMode + 1;

                        if (mode > PetMode.FocusPetProtection)
                            mode = PetMode.NoMode;

                        Envir.Enqueue(new ChangePetMode { Mode = mode });
                        break;
                    case KeyBindAction.BigMap:

                        // The big map cannot be opened while the minimap has no image (Index -1),
                        // but an open big map can always be closed.
                        if (!BigMapWindow.IsVisible && MiniMapWindow.MapImage.Index == -1) break;

                        BigMapWindow.Toggle();
                        break;
                    case KeyBindAction.Character:
                        CharacterWindow.Toggle();
                        break;
                    case KeyBindAction.CollectItem:
                        CollectionWindow.Toggle();
                        break;
                    case KeyBindAction.RunAuto:
                        // Flips auto-run and turns auto play off in the same step.
                        MapControl.AutoRun = !MapControl.AutoRun;

                        AutoPlayOff();
                        break;
                    case KeyBindAction.Achievements:
                        AchievementWindow.Toggle();
                        break;
                    case KeyBindAction.Social:
                        SocialWindow.Toggle();
                        break;
                    case KeyBindAction.Guild:
                        GuildWindow.Toggle();
                        break;
                    case KeyBindAction.HuntingLog:
                        HuntingLogWindow.Toggle();
                        break;
                    case KeyBindAction.AttackMode:
                        // Cycles the attack mode and wraps from PeaceSafe back to Peace; as with
                        // pet mode, only the request is sent.
                        AttackMode attackMode = AttackMode + 1;

                        if (attackMode > AttackMode.PeaceSafe)
                            attackMode = AttackMode.Peace;

                        Envir.Enqueue(new ChangeAttackMode { Mode = attackMode });
                        break;
                    case KeyBindAction.Inventory:
                        InventoryWindow.Toggle();
                        break;
                    case KeyBindAction.ItemFilter:
                        ItemFilterWindow.Toggle();
                        break;
                    case KeyBindAction.Magic:
                        MagicWindow.Toggle();
                        break;
                    case KeyBindAction.MagicBar:
                        MagicBarWindow.Toggle();
                        // Saves the bar's new visibility in settings so it persists.
                        Envir.Settings.ShowMagicBar = MagicBarWindow.IsVisible;
                        break;
                    case KeyBindAction.Market:
                        MarketWindow.Toggle();
                        break;
                    case KeyBindAction.MarketSelling:
                        MarketSellOrderWindow.Toggle();
                        break;
                    case KeyBindAction.PreOrder:
                        // The pre-order window is expanded before being toggled.
                        MarketPreOrderWindow.Expand();
                        MarketPreOrderWindow.Toggle();
                        break;
                    case KeyBindAction.Mail:
                        MailWindow.Toggle();
                        break;
                    case KeyBindAction.Options:
                        SettingsWindow.Toggle();
                        break;
                    case KeyBindAction.Filter:
                        ChatSettingsWindow.Toggle();
                        break;
                    case KeyBindAction.Group:
                        GroupWindow.Toggle();
                        break;
                    case KeyBindAction.Myth:
                        QuestWindow.Toggle();
                        break;
                    case KeyBindAction.Tracker:
                        QuestTrackerWindow.Toggle();
                        break;
                    case KeyBindAction.Exit:
                        QuitGame();
                        break;
                    case KeyBindAction.Rankings:
                        RankingWindow.Toggle();
                        break;
                    case KeyBindAction.Storage:
                        StorageWindow.Toggle();
                        break;
                    case KeyBindAction.Craft:
                        CraftWindow.Toggle();
                        break;
                    case KeyBindAction.MiniMap:
                        // Returns rather than breaking, which ends key handling entirely and skips
                        // any later binds.
                        if (MiniMapWindow.MapImage.Index == -1) return;
                        MiniMapWindow.Toggle();
                        break;
                    case KeyBindAction.Logout:
                        LogOut();
                        break;
                    case KeyBindAction.GameShop:
                        GameStoreWindow.Toggle();
                        break;
                    case KeyBindAction.Belt:
                        BeltWindow.Toggle();
                        break;
                    case KeyBindAction.Pickup:
                        PickUp();
                        break;
                    case KeyBindAction.Invite:
                        // A chat line under the mouse takes priority and always ends handling,
                        // even if it has no sender. Otherwise the player under the map cursor is
                        // invited.
                        if (Manager.MouseControl is ChatListBoxItemControl<ChatMessage> m)
                        {
                            if (!string.IsNullOrEmpty(m.Item?.Sender))
                            {
                                Envir.Enqueue(new GroupInvite { Name = m.Item.Sender });
                            }
                            return;
                        }
                        if (MapControl.MouseObject is PlayerObject s)
                        {
                            Envir.Enqueue(new GroupInvite { Name = s.Name });
                        }
                        break;
                    case KeyBindAction.Trade:
                        Envir.Enqueue(new TradeOpen());
                        break;
                    case KeyBindAction.Q:
                    case KeyBindAction.W:
                    case KeyBindAction.E:
                    case KeyBindAction.R:
                    case KeyBindAction.T:
                    case KeyBindAction.A:
                    case KeyBindAction.S:
                    case KeyBindAction.D:
                    case KeyBindAction.F:
                        // The slot index is the offset from Q, relying on Q through F being
                        // consecutive in the enum: Q gives slot 0 and F gives slot 8. A missing
                        // cell ends handling.
                        if (!(
                            BeltWindow.Grid.Cells.FirstOrDefault(x => x.Slot == (keyBind.Action - KeyBindAction.Q)) is QuickCellControl cell))
                            return;
                        cell.UseItem();
                        break;
                    case KeyBindAction.Magic1:
                    case KeyBindAction.Magic2:
                    case KeyBindAction.Magic3:
                    case KeyBindAction.Magic4:
                    case KeyBindAction.Magic5:
                    case KeyBindAction.Magic6:
                    case KeyBindAction.Magic7:
                    case KeyBindAction.Magic8:
                    case KeyBindAction.Magic9:
                    case KeyBindAction.Magic10:
                    case KeyBindAction.Magic11:
                    case KeyBindAction.Magic12:
                    case KeyBindAction.Magic13:
                    case KeyBindAction.Magic14:
                    case KeyBindAction.Magic15:
                    case KeyBindAction.Magic16:
                    case KeyBindAction.Magic17:
                    case KeyBindAction.Magic18:
                    case KeyBindAction.Magic19:
                    case KeyBindAction.Magic20:
                    case KeyBindAction.Magic21:
                    case KeyBindAction.Magic22:
                    case KeyBindAction.Magic23:
                    case KeyBindAction.Magic24:
                        // Magic1 maps to SkillKey 0 and Magic24 to 23. If no learned skill uses
                        // that key, handling ends.
                        var key = keyBind.Action - KeyBindAction.Magic1;
                        var magic = Magics.FirstOrDefault(x => x.SkillKey == key);
                        if (magic == null) return;
                        TryUseMagic(magic);
                        break;
                }
            }
        }

        public override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            // Refreshes the bar when releasing Ctrl changes the modifier state it shows.
            if (Manager.Ctrl != MagicBarWindow.Ctrl) MagicBarWindow.UpdateDisplay();
        }

        public void LogOut()
        {
            // Logging out is refused until two seconds after CombatTime; combat at time t followed
            // by a press at t+1s gives the CannotLogOut message.
            if (GameTime < User.CombatTime.AddSeconds(2))
            {
                ReceiveMessage(new ChatMessage
                {
                    Type = MessageType.System,
                    Message = Envir.Language[LanguageKey.CannotLogOut],
                });
                return;
            }
            DXMessageBoxControl box = new DXMessageBoxControl(this, LanguageKey.InLogOut, LanguageKey.LogOutQuaere);
            box.YesAction = delegate
            {
                Envir.Enqueue(new Logout());
            };
            // Character settings are saved as soon as the confirmation box opens, whatever the
            // player answers.
            SaveCharacterSettings();
        }

        public void QuitGame()
        {
            // Uses the same two-second combat gate as LogOut. Confirming closes the game directly,
            // and settings are not saved on this path.
            if(GameTime < User.CombatTime.AddSeconds(2))
            {
                ReceiveMessage(new ChatMessage
                {
                    Type = MessageType.System,
                    Message = Envir.Language[LanguageKey.CannotQuitGame],
                });
                return;
            }
            DXMessageBoxControl box = new DXMessageBoxControl(this, LanguageKey.InQuitGame, LanguageKey.QuitGameQuaere);

            box.YesAction = delegate
            {
                Envir.CloseGame();
            };
        }

        public virtual void AutoPlayOff()
        {
            // Clears explore targets, paths, town-return state, pending repairs, purchase attempts
            // and attack targets. AutoHuntReturnTime is pushed to DateTime.MaxValue so no timed
            // return is pending.
            AutoPlay = false;
            AutoMove.ExploreMapInfo = null;
            AutoMove.ExploreLocation = Point.Empty;
            AutoMove.ClearUserTargetLocation();
            AutoMove.ClearPathFinding();
            AutoTown.ClearReturnLocation();
            AutoTown.ClearTargetLocation();
            AutoTown.DoingTown = false;
            AutoTown.NeedTown = false;
            AutoMove.AutoHuntReturnTime = DateTime.MaxValue;
            AutoTown.RepairPending = false;
            AutoTown.PurchaseAttempts.Clear();
            AutoAttack.ClearTarget();
            AutoAttack.ClearTargetLocation();
            AutoControlWindow.UpdateDisplay();
        }

        public void ShowDeathMessage()
        {
            // Any earlier death box is disposed first, so at most one is open.
            DeathMessageBox?.Dispose();

            DeathMessageBox = new DXMessageBoxControl(this, LanguageKey.DeathTitle, LanguageKey.DeathMessage)
            {
                YesAction = delegate
                {
                    Envir.Enqueue(new TownRevive());
                },
            };

            // The field is cleared when the box is disposed, so the next death does not dispose it
            // a second time.
            DeathMessageBox.OnDisposed += delegate { DeathMessageBox = null; };


            // The chat line records the game time, map name and location of the death.
            var msg = Functions.TryFormat(Envir.Language[LanguageKey.DeathMessageFormat], Manager.GameTime, User.MapInfo.MapName, User.Location);

            ReceiveMessage(new ChatMessage { Message = msg, Type = MessageType.System });
        }
        private void TryUseMagic(UserMagic magic)
        {
            // Dead users can neither cast nor toggle skills.
            if (User.Dead) return;

            switch (magic.Info.Type)
            {
                case MagicType.ShoulderDash:
                case MagicType.TwinDrakeBlade:
                case MagicType.SwiftBlade:
                case MagicType.BladeStorm:
                case MagicType.FourInOneStrike:
                case MagicType.MomentumBladeDance:
                case MagicType.DoubleSlash:
                    // These skills are only switched on or off for automatic use, never cast
                    // directly. Toggles are limited to one per 300 ms, so a held key does not flip
                    // the state back and forth. Each toggle is sent to the server and the magic
                    // window is refreshed.
                    if (Manager.GameTime >= ToggleTime)
                    {
                        ToggleTime = Manager.GameTime.AddMilliseconds(300);

                        magic.AutoUse = !magic.AutoUse;

                        Envir.Enqueue(new MagicAutoToggle { MagicType = magic.Info.Type, AutoUse = magic.AutoUse });
                        if (magic.Info.Type == MagicType.DoubleSlash)
                            Message(magic.AutoUse ? "Use Double Slash." : "Do not use Double Slash.");
                        MagicWindow.UpdateDisplay();
                    }
                    return;
                case MagicType.LightBody:
                    // LightBody is cast on the user with no target and ignoreLock set, but only
                    // when mana covers its cost.
                    if (magic.Cost <= User.CurrentMana)
                        UseMagic(magic, null, Point.Empty, ignoreLock: true);
                    return;
            }

            if (!CanUseMagic(magic) || magic.Info.Type == MagicType.FireBall && User.Stats[StatType.AllowFireBall] > 0)
                return;

            // Healing, ElementalBarrier and Purification are dropped when no target resolves;
            // other skills fall back to the map tile under the mouse.
            MapObject target = ResolveMagicTarget(magic.Info.Type);
            switch (magic.Info.Type)
            {
                case MagicType.Healing:
                case MagicType.ElementalBarrier:
                case MagicType.Purification:
                    if (target == null) return;
                    break;
            }

            var targetLocation = target?.Location ?? new Point(MapControl.MouseMapX, MapControl.MouseMapY);
            // Casts only when the chosen location is within the skill's range; the lock is
            // respected here, unlike the LightBody path.
            if (!MagicInRange(magic, targetLocation)) return;

            UseMagic(magic, target, targetLocation, ignoreLock: false);
        }
    }
}
