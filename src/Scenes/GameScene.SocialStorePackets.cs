/*
 * Applies server packets to the game scene and answers a few requirement questions about the
 * current user. The packets cover item info and locks, chat bubbles, group recall, friend and
 * mentor prompts, game store orders, sales and payments, hunting logs, trading, social and block
 * lists, and ping tests. Most Process overloads find the matching client-side object by Id or Name
 * in a window's list, change it in place, then ask that window to redraw. Yes/No prompts answer
 * the server by enqueueing a response packet through Envir.Enqueue. The MeetRequirement overloads,
 * IsQuestTarget and ShowQuestAlert only read User, Magics and quest data and change no state.
 */
using System;
using System.Drawing;
using System.Linq;
using DXLibrary.Controls;
using DXLibrary.Enums;
using Game.Enums;
using Game.Envir;
using Game.Models;
using Game.Models.Automation;
using Game.Scenes.Game;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;
using UserItem = Shared.Models.UserItem;

namespace Game.Scenes
{
    public partial class GameScene : DXSceneControl
    {
        #region Item Information

        /// <summary>
        /// Searches only the grid named by the packet, so any other grid type or an unknown Id is
        /// ignored. Otherwise it swaps in the new Info, redraws, plays the confirm sound when a gem
        /// succeeded, and refreshes collections.
        /// </summary>
        public void Process(ItemInfoChanged p)
        {
            UserItem item;
            switch (p.Grid)
            {
                case GridType.Equipment:
                    item = CharacterWindow.Grid.Items.FirstOrDefault(x => x.Id == p.Id);
                    break;
                case GridType.Inventory:
                    item = InventoryWindow.Grid.Items.FirstOrDefault(x => x.Id == p.Id);
                    break;
                case GridType.Storage:
                    item = StorageWindow.Grid.Items.FirstOrDefault(x => x.Id == p.Id);
                    break;
                default:
                    return;
            }

            if (item == null) return;
            item.Info = p.Info;

            UpdateDisplays();

            // The item held on the cursor has its own display control, so it is rebuilt here or it
            // would keep showing the old Info.
            if (MouseItem != null && MouseItem.Item.Id == p.Id)
                CreateItemDisplayControl();

            if (p.GemSuccess)
                Envir.PlaySound(SoundFile.GeneralUiConfirmAndCancelingButtonClickingEtc, SoundType.System);

            CollectionWindow.UpdateCollections(item);
        }

        /// <summary>
        /// Uses the same per-grid lookup as ItemInfoChanged; an unknown grid or Id leaves
        /// everything unchanged.
        /// </summary>
        public void Process(ItemLock p)
        {
            UserItem item;
            switch (p.Grid)
            {
                case GridType.Inventory:
                    item = InventoryWindow.Grid.Items.FirstOrDefault(x => x.Id == p.Id);
                    break;
                case GridType.Equipment:
                    item = CharacterWindow.Grid.Items.FirstOrDefault(x => x.Id == p.Id);
                    break;
                case GridType.Storage:
                    item = StorageWindow.Grid.Items.FirstOrDefault(x => x.Id == p.Id);
                    break;
                default:
                    return;
            }

            if (item == null) return;

            item.IsLocked = p.Lock;
            UpdateDisplays();

            CollectionWindow.UpdateCollections(item);
        }

        #endregion

        /// <summary>
        /// The message always goes to the chat log; the speech bubble appears only when the
        /// sender's Id matches an object currently on the map.
        /// </summary>
        public void Process(Chat p)
        {
            ChatMessage message = new ChatMessage
            {
                Message = p.Message,
                Sender = p.Sender,
                Type = p.Type
            };

            ReceiveMessage(message);

            MapObject ob = MapControl.Objects.FirstOrDefault(x => x.Id == p.Id);

            if (ob != null)
            {
                // ChatTime is when the bubble expires, e.g. a game time of 12:00:00 keeps the text
                // shown until 12:00:05.
                ob.ChatTime = Manager.GameTime.AddSeconds(5);
                ob.ChatText = message.Message;
            }
        }

        #region Group

        /// <summary>
        /// Non-modal prompt that fills the sender's name and map into the localized text; each
        /// button enqueues GroupRecallResponse with the matching Accept flag.
        /// </summary>
        public void Process(GroupRecall p)
        {
            DXMessageBoxControl box = new DXMessageBoxControl(this, LanguageKey.GroupRecallRequest, LanguageKey.GroupRecall, DXMessageButton.Yes | DXMessageButton.No);

            box.Message.TranslationParameters = new object[] { p.Name, p.Map };
            
            box.YesAction = () => Envir.Enqueue(new GroupRecallResponse { Accept = true});
            box.NoAction = () => Envir.Enqueue(new GroupRecallResponse { Accept = false });
            box.Modal = false;
        }

        #endregion
        #region Game Store
        /// <summary>
        /// The full order list is sorted newest first by OrderDate, and CheckFailedOrder runs only
        /// after the list and balance are filled.
        /// </summary>
        public void Process(GameGoldOrderList p)
        {
            GameStoreWindow.OrderList.AddItems(p.List.OrderByDescending(x => x.OrderDate));
            GameStoreWindow.UpdateBalance(p.CurrentBalance, p.VerifyingBalance);
            CheckFailedOrder();
        }
        public void Process(GameGoldOrder p)
        {
            // A new order goes in at index 0 to keep newest-first order. Because ItemsList is
            // edited directly, the scroll bar and display must be refreshed by hand.
            GameStoreWindow.OrderList.ItemsList.Insert(0, p.Order);
            GameStoreWindow.OrderList.UpdateScrollBar();
            GameStoreWindow.OrderList.UpdateDisplay();

            GameStoreWindow.UpdateBalance(p.CurrentBalance, p.VerifyingBalance);
        }
        /// <summary>
        /// An Id not in the list is ignored entirely, balance included. A failed order is removed,
        /// not kept; any other status copies status, cost and amount onto the existing entry.
        /// </summary>
        public void Process(GameGoldOrderStatus p)
        {
            var order = GameStoreWindow.OrderList.Items.FirstOrDefault(x => x.Id == p.Id);

            if (order != null)
            {
                if (p.Status == OrderStatus.Failed)
                {
                    GameStoreWindow.OrderList.RemoveItem(order);
                    GameStoreWindow.UpdateBalance(p.CurrentBalance, p.VerifyingBalance);
                    return;
                }

                order.Status = p.Status;
                order.OrderCost = p.OrderCost;
                order.OrderAmount = p.OrderAmount;
                GameStoreWindow.OrderList.UpdateDisplay();

                GameStoreWindow.UpdateBalance(p.CurrentBalance, p.VerifyingBalance);
            }
        }

        /// <summary>
        /// Links each sale to its item info through Info.Sale so the store display can read sale
        /// data from the info.
        /// </summary>
        public void Process(GameStoreSaleList p)
        {
            foreach (var sale in p.List)
                sale.Info.Sale = sale;

            GameStoreWindow.UpdateDisplay();
        }

        /// <summary>
        /// The first update for an info attaches this sale object. Later updates keep the already
        /// attached object and copy only PurchaseCount and NextReset into it.
        /// </summary>
        public void Process(GameStoreSaleUpdate p)
        {
            var info = p.Sale.Info;

            if (info.Sale == null)
                info.Sale = p.Sale;

            // When Info.Sale was null just above, it is p.Sale itself, so these two assignments
            // copy values onto the same object.
            p.Sale.Info.Sale.PurchaseCount = p.Sale.PurchaseCount;
            p.Sale.Info.Sale.NextReset = p.Sale.NextReset;

            GameStoreWindow.UpdateDisplay();
        }
        #endregion

        #region AutoMove

        public void Process(AutoHuntSavedLocation p)
        {
            // Stores the map the auto-hunt logic should return to.
            AutoMove.AutoHuntReturnMapInfo = p.MapInfo;
        }

        #endregion

        #region Payments

        /// <summary>
        /// Payment history is shown newest first by PaymentDate.
        /// </summary>
        public void Process(PaymentHistoryList p)
        {
            GameStoreWindow.PaymentList.AddItems(p.List.OrderByDescending(x => x.PaymentDate));
        }

        public void Process(PaymentHistory p)
        {
            // Uses the same insert-at-top and manual refresh pattern as a new game gold order. The
            // Announce flag also adds a system chat line.
            GameStoreWindow.PaymentList.ItemsList.Insert(0, p.History);
            GameStoreWindow.PaymentList.UpdateScrollBar();
            GameStoreWindow.PaymentList.UpdateDisplay();

            GameStoreWindow.UpdateBalance(p.CurrentBalance, p.VerifyingBalance);

            if (p.Announce)
                ReceiveMessage(new ChatMessage { Message = "Payment Verified.", Type = MessageType.System});
        }
        #endregion

        #region Hunting Log
        /// <summary>
        /// Attaches each log to its monster through ClientHuntingLog, then redraws the list once
        /// after all logs are linked.
        /// </summary>
        public void Process(HuntingLogList p)
        {
            foreach (UserHuntingLog log in p.List)
                log.Monster.ClientHuntingLog = log;

            HuntingLogWindow.UpdateList();
        }
        #endregion

        #region Trading

        /// <summary>
        /// Sets the partner's name before showing the window and marks the trade as active.
        /// </summary>
        public void Process(TradeOpen p)
        {
            TradeWindow.PartnerNameLabel.Text = p.Name;
            TradeWindow.Trading = true;
            TradeWindow.Show();
        }
        public void Process(TradeClose p)
        {
            TradeWindow.Trading = false;
            TradeWindow.Hide();
        }

        /// <summary>
        /// Partner items are appended; this handler never removes them.
        /// </summary>
        public void Process(TradePartnerItem p)
        {
            TradeWindow.PartnerItemGrid.Items.Add(p.Item);
            TradeWindow.PartnerItemGrid.UpdateDisplay();
        }
        /// <summary>
        /// "n0" formats with group separators and no decimals, e.g. 1234567 becomes "1,234,567" in
        /// an en-US culture.
        /// </summary>
        public void Process(TradePartnerGold p) => TradeWindow.PartnerGoldLabel.Text = p.Amount.ToString("n0");

        public void Process(TradeGold p) => TradeWindow.UserGoldLabel.Text = p.Amount.ToString("n0");

        #endregion

        #region Social Window

        public void Process(FriendSwitch p)
        {
            SocialWindow.AllowFriend = p.Allowed;
            SocialWindow.UpdateDisplay();
        }

        public void Process(FriendList p) => SocialWindow.Friends.AddItems(p.List);

        public void Process(FriendAdd p) => SocialWindow.Friends.AddItem(p.Friend);

        /// <summary>
        /// Friends are matched by Name, not Id; a name not in the list is a no-op.
        /// </summary>
        public void Process(FriendRemove p)
        {
            var friend = SocialWindow.Friends.Items.FirstOrDefault(x => x.Name == p.Name);

            if (friend != null)
                SocialWindow.Friends.RemoveItem(friend);
        }
        /// <summary>
        /// Copies only online state, last-online time, location and map from the packet's friend
        /// onto the matching entry.
        /// </summary>
        public void Process(FriendUpdate p)
        {
            var friend = SocialWindow.Friends.Items.FirstOrDefault(x => x.Name == p.Friend.Name);

            if (friend != null)
            {
                friend.IsOnline = p.Friend.IsOnline;
                friend.LastOnline = p.Friend.LastOnline;
                friend.Location = p.Friend.Location;
                friend.MapInfo = p.Friend.MapInfo;

                SocialWindow.Friends.UpdateDisplay();
            }
        }

        public void Process(FriendLocation p)
        {
            var friend = SocialWindow.Friends.Items.FirstOrDefault(x => x.Name == p.Name);

            if (friend != null)
            {
                friend.Location = p.Location;
                friend.MapInfo = p.MapInfo;

                SocialWindow.Friends.UpdateDisplay();
            }
        }

        /// <summary>
        /// The close button is hidden so the prompt can only be closed with Yes or No, and each of
        /// those sends a FriendResponse.
        /// </summary>
        public void Process(FriendInvite p)
        {
            DXMessageBoxControl box = new DXMessageBoxControl(this, LanguageKey.FriendRequest, LanguageKey.FriendRequestReceived, DXMessageButton.Yes | DXMessageButton.No);

            box.Message.TranslationParameters = [p.Name];

            box.YesAction = () => Envir.Enqueue(new FriendResponse { Accept = true });
            box.NoAction = () => Envir.Enqueue(new FriendResponse { Accept = false });
            box.CloseButton.IsVisible = false;
            box.Modal = false;
        }

        /// <summary>
        /// Replaces the apprentice list: ToList copies the items first so RemoveItem does not
        /// change the collection being enumerated. A null mentor name becomes empty, and a null
        /// apprentice list leaves the list empty.
        /// </summary>
        public void Process(MentorUpdate p)
        {
            SocialWindow.MentorName = p.MentorName ?? string.Empty;
            foreach (var toRemove in SocialWindow.Apprentices.Items.ToList())
                SocialWindow.Apprentices.RemoveItem(toRemove);
            if (p.Apprentices != null)
                SocialWindow.Apprentices.AddItems(p.Apprentices);
            SocialWindow.UpdateMentorDisplay();
        }

        /// <summary>
        /// Builds the prompt with the friend request language keys, then sets Title and Message
        /// text directly in the initializer.
        /// </summary>
        public void Process(MentorInvite p)
        {
            var box = new DXMessageBoxControl(this, LanguageKey.FriendRequest, LanguageKey.FriendRequestReceived, DXMessageButton.Yes | DXMessageButton.No)
            {
                Title = { Text = "Mentor Request" },
                Message = { Text = $"{p.Name} wants to be your mentor. Accept?" },
                YesAction = () => Envir.Enqueue(new MentorResponse { Accept = true }),
                NoAction = () => Envir.Enqueue(new MentorResponse { Accept = false }),
            };
            box.CloseButton.IsVisible = false;
            box.Modal = false;
        }

        #endregion

        #region Block

        /// <summary>
        /// Blocked entries are stored and removed by name only.
        /// </summary>
        public void Process(BlockList p) => SocialWindow.Blocked.AddItems(p.List);
        public void Process(BlockAdd p) => SocialWindow.Blocked.AddItem(p.Name);

        public void Process(BlockRemove p) => SocialWindow.Blocked.RemoveItem(p.Name);

        #endregion

        /// <summary>
        /// Adds a 2-pixel grey bar at the bottom of the scene that moves up 2 pixels on each
        /// process tick. When Y reaches 0 the bar disposes itself and sends PingTest1 back with the
        /// current server time. For example, a scene height of 600 takes 300 ticks.
        /// </summary>
        public void Process(PingTest1 p)
        {
            DXControl gauge = new DXControl(this) { WidthPercent = 1, Height = 2, Y = Height, IsInteractable = false, BackColour = Color.Gray };

            gauge.ProcessAction = () =>
            {
                gauge.Y -= 2;

                if (gauge.Y <= 0)
                {
                    gauge.Dispose();
                    Envir.Enqueue(new PingTest1 { ServerTime = Envir.ServerTime });
                    return;
                }
            };
        }

        /// <summary>
        /// Sets the user's health to zero, then echoes the packet with the current server time.
        /// </summary>
        public void Process(PingTest2 p)
        {
            User.CurrentHealth = 0;
            Envir.Enqueue(new PingTest2 { ServerTime = Envir.ServerTime });
        }

        public void Process(PingTest3 p) => User.CurrentHealth = p.Health;

        /// <summary>
        /// Alternates the health bar text colour between white and light grey on each packet, then
        /// echoes it with the current server time.
        /// </summary>
        public void Process(PingTest4 p)
        {
            if (MainUI.HealthBar.ForeColour == Color.White)
                MainUI.HealthBar.ForeColour = Color.FromArgb(255, 220, 220, 220);
            else
                MainUI.HealthBar.ForeColour = Color.White;

            Envir.Enqueue(new PingTest4 { ServerTime = Envir.ServerTime });
        }

        /// <summary>
        /// Checks only active MonsterHunt quests that are not finished yet. A quest with no targets
        /// matches any monster. A null Map or Monster on a target acts as a wildcard, so a target
        /// with both null matches every monster.
        /// </summary>
        public bool IsQuestTarget(MonsterObject monster)
        {
            foreach (UserQuest quest in QuestTrackerWindow.ActiveQuests.Items)
            {
                if (quest.Info.QuestType != QuestType.MonsterHunt) continue;

                if (quest.Progress >= quest.Info.TaskCount) continue;

                if (quest.Info.Targets.Count == 0)
                    return true;

                foreach (QuestTargetInfo target in quest.Info.Targets)
                {
                    if (target.Map != null && target.Map != monster.MapInfo) continue;
                    if (target.Monster != null && target.Monster != monster.MonsterInfo) continue;
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// The order of checks matters. A completed quest never alerts. A quest whose progress has
        /// reached its task count always alerts, even if it is Main or repeatable. With no
        /// ClientQuest the progress comparison is false, so the remaining checks decide.
        /// </summary>
        public bool ShowQuestAlert(QuestInfo quest)
        {
            if (quest.ClientQuest?.IsCompleted == true)
                return false;

            if (quest.ClientQuest?.Progress >= quest.TaskCount)
                return true;

            if (quest.Category == QuestCategory.Main)
                return false;

            if (quest.Repeatable != QuestRepeat.None)
                return false;

            if (!MeetRequirement(quest))
                return false;

            // A quest with no client record yet has passed every filter above, so it alerts as
            // newly available.
            if (quest.ClientQuest == null)
                return true;

            if (quest.ClientQuest.IsAccepted)
                return false;

            return true;
        }
        
        /// <summary>
        /// The RequiredType switch handles one requirement; the class check always runs afterwards.
        /// Any value not listed, including combinations other than Level|MaxLevel, throws.
        /// </summary>
        public bool MeetRequirement(ItemInfo info)
        {
            switch (info.RequiredType)
            {
                case ItemRequirementType.Class:
                    break;
                case ItemRequirementType.Level:
                    if (User.Level < info.RequiredAmount) return false;
                    break;
                case ItemRequirementType.MaxLevel:
                    if (User.Level > info.RequiredAmount) return false;
                    break;
                // Level with MaxLevel together means an exact level, e.g. a RequiredAmount of 40
                // passes only at level 40.
                case ItemRequirementType.Level | ItemRequirementType.MaxLevel:
                    if (User.Level != info.RequiredAmount) return false;
                    break;
                case ItemRequirementType.AC:
                    if (User.Stats[StatType.AC] < info.RequiredAmount) return false;
                    break;
                case ItemRequirementType.MR:
                    if (User.Stats[StatType.MR] < info.RequiredAmount) return false;
                    break;
                case ItemRequirementType.DC:
                    // The DC, MC and SC requirements compare against the minimum stat, not the
                    // maximum.
                    if (User.Stats[StatType.MinDC] < info.RequiredAmount) return false;
                    break;
                case ItemRequirementType.MC:
                    if (User.Stats[StatType.MinMC] < info.RequiredAmount) return false;
                    break;
                case ItemRequirementType.SC:
                    if (User.Stats[StatType.MinSC] < info.RequiredAmount) return false;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (!Functions.IsCorrectClass(User.Class, info.RequiredClass)) return false;

            // For scrolls, Shape is used as the id to look up the MagicInfo, and Extra is one more
            // than the magic level the user must have. A Shape of 0 or a missing magic fails.
            if (info.Type == ItemType.Scroll)
            {
                if (info.Shape == 0) return false;

                MagicInfo magic = Envir.Context.FindObject<MagicInfo>(info.Shape);

                if (magic == null) return false;

                UserMagic userMagic = Magics.FirstOrDefault(x => x.Info == magic);

                // An unlearned magic passes only when Extra is 1. A learned one needs Level equal
                // to Extra - 1, e.g. Extra 3 requires level 2.
                if (userMagic == null)
                {
                    if (info.Extra != 1) return false;
                }
                else if (userMagic.Level != info.Extra - 1) return false;
            }

            return true;
        }

        public bool MeetRequirement(MagicInfo info)
        {
            if (User.Level < info.RequiredLevel) return false;

            // The SkillMaxLevel stat caps requirements only when it is positive. For example, with
            // a cap of 50, a magic that needs level 60 fails even at user level 70.
            if (User.Stats[StatType.SkillMaxLevel] > 0 && info.RequiredLevel > User.Stats[StatType.SkillMaxLevel]) return false;

            if (!Functions.IsCorrectClass(User.Class, info.RequiredClass)) return false;

            return true;
        }

        public bool MeetRequirement(QuestInfo quest)
        {
            if (User.Level < quest.RequiredLevel) return false;

            if (!Functions.IsCorrectClass(User.Class, quest.RequiredClass)) return false;

            UserQuest clientQuest = quest.PreviousQuest?.ClientQuest;

            // A quest with no previous quest passes. Otherwise the previous quest must have a
            // client record that has been completed at least once.
            return quest.PreviousQuest == null || (clientQuest != null && clientQuest.CompleteCount > 0);
        }
    }
}
