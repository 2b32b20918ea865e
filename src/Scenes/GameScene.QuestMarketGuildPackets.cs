/*
 * Applies server packets for quests, achievements, collections, rankings, player inspection, the
 * market, mail, guilds and item changes to the client's state, then refreshes the windows that
 * show that state. Each Process overload takes one packet, finds the matching client object (by
 * id, by name or by array index), writes the new values onto it and redraws only the windows
 * affected. The GameScene windows hold the shared state, such as the current guild, the market
 * listing arrays and the ranking arrays. Some handlers depend on an earlier packet: rankings and
 * market listings are only stored in arrays that an earlier count packet allocated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DXLibrary;
using DXLibrary.Controls;
using DXLibrary.Enums;
using DXLibrary.Systems.Graphics;
using Game.Enums;
using Game.Envir;
using Game.Models;
using Game.Scenes.Game;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Server;
using DateTime = System.DateTime;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Game.Scenes
{
    public partial class GameScene : DXSceneControl
    {
        #region Quests

        /// <summary>
        /// Merges a quest update into the single client copy held on the quest's info record, so
        /// every window that reads Info.ClientQuest sees the same object. On the first update for a
        /// quest, the packet's own quest becomes that copy, and the field copies after it are then
        /// copies onto itself.
        /// </summary>
        public void Process(QuestUpdate p)
        {
            if (p.Quest.Info.ClientQuest == null)
            {
                p.Quest.Info.ClientQuest = p.Quest; 
            }

            // These copies keep the existing ClientQuest instance rather than replacing it, so
            // anything already holding a reference to it keeps seeing current values.
            p.Quest.Info.ClientQuest.Progress = p.Quest.Progress;
            p.Quest.Info.ClientQuest.IsCompleted = p.Quest.IsCompleted;
            p.Quest.Info.ClientQuest.IsAccepted = p.Quest.IsAccepted;
            p.Quest.Info.ClientQuest.CompleteCount = p.Quest.CompleteCount;


            //Quest Window
            if (p.Quest != null && !p.Quest.IsCompleted)
            {
                // While the quest is still open, only the mission and repeatable lists are
                // re-sorted and redrawn, and their alert icons recomputed. A completed quest takes
                // the full QuestWindow.UpdateDisplay path instead.
                QuestWindow.SortList(QuestWindow.MissionList.ItemsList);
                QuestWindow.MissionList.UpdateDisplay();

                QuestWindow.SortList(QuestWindow.RepeatableList.ItemsList);
                QuestWindow.RepeatableList.UpdateDisplay();

                QuestWindow.MissionAlertIcon.IsVisible = QuestWindow.MissionList.Items.Any(ShowQuestAlert);
                QuestWindow.RepeatableAlertIcon.IsVisible = QuestWindow.RepeatableList.Items.Any(ShowQuestAlert);

                QuestWindow.CategoryList.UpdateDisplay();
            }
            else
            {
                QuestWindow.UpdateDisplay();
            }

            QuestTrackerWindow.UpdateDisplay();

            // Map markers are refreshed because quest state can change how an object is drawn.
            // ToList iterates a snapshot, so ObjectUpdate may change MapObjects without breaking
            // the loop.
            foreach (KeyValuePair<MapObject, DXControl> mapObject in BigMapWindow.MapObjects.ToList())
            {
                BigMapWindow.ObjectUpdate(mapObject.Key);
            }

            foreach (KeyValuePair<MapObject, DXControl> mapObject in MiniMapWindow.MapObjects.ToList())
            {
                MiniMapWindow.ObjectUpdate(mapObject.Key);
            }

            //Main UI Alert
            MainUI.QuestAlert.IsVisible = Envir.Context.GetItems<QuestInfo>().Any(ShowQuestAlert);

        }

        /// <summary>
        /// Stores the tracked flag on the client quest, then redraws the tracker, the quest window
        /// and both maps' markers, the same way a quest update does.
        /// </summary>
        public void Process(QuestTrack p)
        {
            p.Quest.ClientQuest.Track = p.Track;
            QuestTrackerWindow.UpdateDisplay();
            QuestWindow.UpdateDisplay();

            foreach (KeyValuePair<MapObject, DXControl> mapObject in BigMapWindow.MapObjects.ToList())
            {
                BigMapWindow.ObjectUpdate(mapObject.Key);
            }

            foreach (KeyValuePair<MapObject, DXControl> mapObject in MiniMapWindow.MapObjects.ToList())
            {
                MiniMapWindow.ObjectUpdate(mapObject.Key);
            }
        }

        #endregion

        #region Achievements

        /// <summary>
        /// Marks each listed achievement as achieved. Achievements not in the list are left
        /// unchanged, so the list only adds.
        /// </summary>
        public void Process(AchievementList p)
        {
            foreach (AchievementInfo achievement in p.Achievements)
            {
                achievement.Achieved = true;
            }

            AchievementWindow.UpdateDisplay();
        }
        public void Process(AchievementUpdate p)
        {
            p.Achievement.Achieved = true;

            AchievementWindow.UpdateDisplay();
        }
        public void Process(AchievementStatsUpdate p)
        {
            // The stats are copied into the existing AchievementStats object rather than replacing
            // it, and the list is then re-sorted, since its order can depend on those stats.
            AchievementStats.CopyFromTo(p.Stats, AchievementStats);
            AchievementWindow.SortAchievementList(AchievementWindow.AchievementList.ItemsList);
            AchievementWindow.AchievementList.UpdateDisplay();
        }

        #endregion

        #region Collections

        /// <summary>
        /// Marks every listed collection and progress target as complete and clears HasItem, then
        /// rebuilds all collection displays at once.
        /// </summary>
        public void Process(CollectionList p)
        {
            foreach (CollectionInfo collection in p.Collections)
            {
                collection.Complete = true;
                collection.HasItem = false;
            }

            foreach (CollectionTargetInfo target in p.CollectionProgress)
            {
                target.Complete = true;
                target.HasItem = false;
            }
            CollectionWindow.UpdateAllCollections();
        }
        /// <summary>
        /// Completing a collection also completes each of its targets, so that no target still
        /// shows as pending or owned. The coins sound plays only for a whole collection, not for a
        /// single target.
        /// </summary>
        public void Process(CollectionComplete p)
        {
            p.Collection.Complete = true;
            foreach (CollectionTargetInfo target in p.Collection.Targets)
            {
                target.Complete = true;
                target.HasItem = false;
            }
            CollectionWindow.UpdateAllCollections();
            Envir.PlaySound(SoundFile.CoinsBagDrop, SoundType.System);
        }
        /// <summary>
        /// Marks one target complete and clears HasItem. CollectionWindow.UpdateAllCollections
        /// redraws everything, not only this target.
        /// </summary>
        public void Process(CollectionProgress p)
        {
            p.Target.Complete = true;
            p.Target.HasItem = false;
            CollectionWindow.UpdateAllCollections();
        }

        #endregion

        #region Rankings

        /// <summary>
        /// Rebuilds the ranking slots from scratch. Each ranking type gets an empty array sized by
        /// the server's count (for example, a count of 50 gives slots 0 to 49), which GetRankings
        /// later fills.
        /// </summary>
        public void Process(RankingInformation p)
        {
            RankingWindow.RankingCounts.Clear();
            foreach (var rankingCount in p.RankingCounts)
            {
                RankingWindow.RankingCounts[rankingCount.Key] = new ClientRanking[rankingCount.Value];
            }
            // The server's next update time is kept so the window can show when rankings refresh.
            RankingWindow.ServerUpdateTime = p.NextUpdate;
            RankingWindow.UpdateDisplay();
        }

        /// <summary>
        /// Fills ranking slots by rank index. A type with no array from an earlier
        /// RankingInformation packet is dropped, so that packet has to arrive first.
        /// </summary>
        public void Process(GetRankings p)
        {
            if (!RankingWindow.RankingCounts.TryGetValue(p.RankingType, out ClientRanking[] rankingList))
            {
                return;
            }

            foreach (ClientRanking ranking in p.Ranks)
            {
                // Bounds check: with a 50-slot array, rank 50 or -1 is skipped instead of
                // throwing, and ranks 0 to 49 are stored.
                if (ranking.Rank < 0 || ranking.Rank >= rankingList.Length)
                {
                    continue;
                }

                rankingList[ranking.Rank] = ranking;
            }

            RankingWindow.UpdateDisplay();
        }

        #endregion

        #region Inspect

        /// <summary>
        /// Fills the inspect window from the packet. Name, gender, guild, hair, class and level are
        /// set before UpdateCharacter, which builds the character display from those values.
        /// </summary>
        public void Process(InspectPlayer p)
        {
            InspectWindow.NameLabel.Text = p.Name;
            InspectWindow.Grid.DisplayGender = p.Gender;
            InspectWindow.GuildNameLabel.Text = p.GuildName;
            InspectWindow.Hair = p.Hair;
            InspectWindow.Class = p.Class;
            InspectWindow.Level = p.Level;
            
            // The grid is cleared first so items from a previously inspected player do not remain.
            InspectWindow.Grid.Items.Clear();
            InspectWindow.Grid.Items.AddRange(p.Items);
            InspectWindow.Grid.UpdateDisplay();

            InspectWindow.UpdateCharacter();
            InspectWindow.CollectionLabel.Text = $"Collection Rank: {p.CollectionsCount}";
            
            InspectWindow.Show();
        }

        #endregion

        #region Market

        /// <summary>
        /// A search result only gives the number of matches. A null array of that size is
        /// allocated, and MarketListings packets fill it page by page. Results for the other mode
        /// (pre-orders versus listings) are ignored.
        /// </summary>
        public void Process(MarketSearchResult p)
        {
            if (MarketWindow.PreOrders == p.PreOrders)
            {
                MarketWindow.MarketListings.ItemsArray = new UserMarket[p.Count];
                MarketWindow.UpdateDisplay();
            }
        }

        /// <summary>
        /// Writes each listing into the slot given by its key. A result for a mode the window is no
        /// longer showing is dropped.
        /// </summary>
        public void Process(MarketListings p)
        {
            if (MarketWindow.PreOrders != p.PreOrders)
            {
                return;
            }

            foreach (var listing in p.Listings)
            {
                // Keys outside the allocated array are skipped. With Count 20, keys 0 to 19 are
                // stored and key 20 is ignored.
                if (listing.Key < 0 || listing.Key >= MarketWindow.MarketListings.ItemsArray.Length)
                {
                    continue;
                }

                MarketWindow.MarketListings.ItemsArray[listing.Key] = listing.Value;
            }
            MarketWindow.UpdateDisplay();
        }

        public void Process(MarketOrders p)
        {
            // Orders are added with the latest expiry first, and history with the latest trade
            // first, which matches the front insertion in MarketHistoryUpdate.
            MarketWindow.MarketSellOrders.AddItems(p.SellOrders.OrderByDescending(x => x.ExpiryDate));
            MarketWindow.MarketPreOrders.AddItems(p.BuyOrders.OrderByDescending(x => x.ExpiryDate));

            MarketWindow.MarketHistory.AddItems(p.History.OrderByDescending(x => x.DateTime));

            // Each limit label gets two values, the current order count and the user's limit stat,
            // and is refreshed after every change to the order lists.
            MarketWindow.SellOrderLimitLabel.TranslationParameters = new object[] { MarketWindow.MarketSellOrders.Count, User.Stats[StatType.MarketSellLimit] };
            MarketWindow.PreOrderLimitLabel.TranslationParameters = new object[] { MarketWindow.MarketPreOrders.Count, User.Stats[StatType.MarketBuyLimit] };
        }

        /// <summary>
        /// Adds one new sell order and refreshes the count shown against the sell limit.
        /// </summary>
        public void Process(MarketSellOrder p)
        {
            MarketWindow.MarketSellOrders.AddItem(p.Market);
            MarketWindow.SellOrderLimitLabel.TranslationParameters = new object[] { MarketWindow.MarketSellOrders.Count, User.Stats[StatType.MarketSellLimit] };
        }
        /// <summary>
        /// Adds one new buy (pre) order and refreshes the count shown against the buy limit.
        /// </summary>
        public void Process(MarketBuyOrder p)
        {
            MarketWindow.MarketPreOrders.AddItem(p.Market);

            MarketWindow.PreOrderLimitLabel.TranslationParameters = new object[] { MarketWindow.MarketPreOrders.Count, User.Stats[StatType.MarketBuyLimit] };
        }

        /// <summary>
        /// Updates a market entry by id wherever it appears: in the search listings, in the user's
        /// sell orders and in the user's pre-orders.
        /// </summary>
        public void Process(MarketUpdate p)
        {
            foreach (var listings in MarketWindow.MarketListings.ItemsArray)
            {
                // Listing slots not yet filled are null, so they are skipped.
                if (listings is not null && listings.Id == p.Market.Id)
                {
                    listings.Item = p.Market.Item;
                }
            }

            UserMarket sellOrder = MarketWindow.MarketSellOrders.Items.FirstOrDefault(x => x.Id == p.Market.Id);

            if (sellOrder != null)
            {
                // Only the amount is copied onto the user's own order. An amount of zero means the
                // order is used up, so it is removed from its list.
                sellOrder.Item.Amount = p.Market.Item.Amount;

                if (sellOrder.Item.Amount == 0)
                {
                    MarketWindow.MarketSellOrders.RemoveItem(sellOrder);
                }
            }

            UserMarket preOrder = MarketWindow.MarketPreOrders.Items.FirstOrDefault(x => x.Id == p.Market.Id);

            if (preOrder != null)
            {
                preOrder.Item.Amount = p.Market.Item.Amount;

                if (preOrder.Item.Amount == 0)
                {
                    MarketWindow.MarketPreOrders.RemoveItem(preOrder);
                }
            }

            MarketWindow.UpdateDisplay();

            // The labels are refreshed after removal, so the counts drop by one whenever an order
            // reaches zero.
            MarketWindow.SellOrderLimitLabel.TranslationParameters = new object[] { MarketWindow.MarketSellOrders.Count, User.Stats[StatType.MarketSellLimit] };
            MarketWindow.PreOrderLimitLabel.TranslationParameters = new object[] { MarketWindow.MarketPreOrders.Count, User.Stats[StatType.MarketBuyLimit] };
        }

        public void Process(MarketHistoryUpdate p)
        {
            // History is inserted at the front, keeping the newest entry first, and the scroll bar
            // is resized for the extra row.
            MarketWindow.MarketHistory.ItemsList.Insert(0, p.History);
            MarketWindow.MarketHistory.UpdateScrollBar();
            MarketWindow.MarketHistory.UpdateDisplay();
        }

        /// <summary>
        /// Shows price statistics for the item selected in the sell-order window. A summary for an
        /// item other than the one now in slot 0 is a stale reply and is discarded.
        /// </summary>
        public void Process(MarketSellOrderSummary p)
        {
            UserItem item = MarketSellOrderWindow.SelectedItemGrid[0].Item;
            if (item == null || !item.IsMatch(p.Item, false))
            {
                return;
            }

            // Each value of zero or less shows the "none" text instead of a gold amount. For
            // example, LastSold 1500 shows the gold icon and "1,500", and LastSold 0 shows the
            // none text.
            MarketSellOrderWindow.LastSoldBox.Text = p.LastSold > 0 ? $"<ITEM={Envir.GoldItemInfo.Id}> {p.LastSold:n0}" : Envir.Language[LanguageKey.MarketNone];

            MarketSellOrderWindow.BuyOrderCountBox.Text = p.OrderCount > 0 ? p.OrderCount.ToString("n0") : Envir.Language[LanguageKey.MarketNone];
            MarketSellOrderWindow.BuyBestPriceBox.Text = p.BestPrice > 0 ? $"<ITEM={Envir.GoldItemInfo.Id}> {p.BestPrice:n0}" : Envir.Language[LanguageKey.MarketNone];
            MarketSellOrderWindow.CheapestListingBox.Text = p.CheapestListing > 0 ? $"<ITEM={Envir.GoldItemInfo.Id}> {p.CheapestListing:n0}" : Envir.Language[LanguageKey.MarketNone];
        }
        /// <summary>
        /// Mirror of the sell-order summary for the pre-order window. It shows sell-order
        /// statistics and the highest listing instead of buy-order ones.
        /// </summary>
        public void Process(MarketPreOrderSummary p)
        {
            UserItem item = MarketPreOrderWindow.SelectedItemGrid[0].Item;
            if (item == null || !item.IsMatch(p.Item, false))
            {
                return;
            }

            MarketPreOrderWindow.LastSoldBox.Text = p.LastSold > 0 ? $"<ITEM={Envir.GoldItemInfo.Id}> {p.LastSold:n0}" : Envir.Language[LanguageKey.MarketNone];

            MarketPreOrderWindow.SellOrderCountBox.Text = p.OrderCount > 0 ? p.OrderCount.ToString("n0") : Envir.Language[LanguageKey.MarketNone];
            MarketPreOrderWindow.SellBestPriceBox.Text = p.BestPrice > 0 ? $"<ITEM={Envir.GoldItemInfo.Id}> {p.BestPrice:n0}" : Envir.Language[LanguageKey.MarketNone];
            MarketPreOrderWindow.HighestListingBox.Text = p.HighestListing > 0 ? $"<ITEM={Envir.GoldItemInfo.Id}> {p.HighestListing:n0}" : Envir.Language[LanguageKey.MarketNone];
        }
        
        #endregion

        #region Mail

        /// <summary>
        /// Adds the received mail to the list and refreshes the menu, which can reflect mail state.
        /// </summary>
        public void Process(MailList p)
        {
            MailWindow.MailListBox.AddItems(p.Mail);
            MenuWindow.UpdateDisplay();
        }

        public void Process(MailNew p)
        {
            // A new mail posts a system chat line that names the sender before the mail is added
            // to the list.
            ReceiveMessage(new ChatMessage { Message = Functions.TryFormat(Envir.Language[LanguageKey.MailNotificationNewMails], new object[] { p.Mail.Sender }), Type = MessageType.System }
            );

            MailWindow.MailListBox.AddItem(p.Mail);
            MenuWindow.UpdateDisplay();
        }

        /// <summary>
        /// Copies the new fields onto the existing mail object, so the instance shown in
        /// MailMessageWindow stays the same. The reference check below then decides whether the
        /// open message needs redrawing. Mail not in the list is ignored.
        /// </summary>
        public void Process(MailUpdate p)
        {
            UserMail mail = MailWindow.MailListBox.Items.FirstOrDefault(x => x.Id == p.Mail.Id);
            if (mail != null)
            {
                mail.Items = p.Mail.Items;
                mail.Sender = p.Mail.Sender;
                mail.Message = p.Mail.Message;
                mail.ExpiryDate = p.Mail.ExpiryDate;
                MailWindow.MailListBox.UpdateDisplay();
                if (MailMessageWindow.Mail == mail)
                {
                    MailMessageWindow.UpdateDisplay();
                }
                MenuWindow.UpdateDisplay();
            }
        }

        /// <summary>
        /// Removes a mail by id. If that mail is open, the message window is cleared and hidden so
        /// it does not show a deleted mail.
        /// </summary>
        public void Process(MailDelete p)
        {
            UserMail mail = MailWindow.MailListBox.Items.FirstOrDefault(x => x.Id == p.Id);
            if (mail != null)
            {
                MailWindow.MailListBox.RemoveItem(mail);
                if (MailMessageWindow.Mail == mail)
                {
                    MailMessageWindow.Mail = null;
                    MailMessageWindow.Hide();
                }
                MenuWindow.UpdateDisplay();
            }
        }

        #endregion

        #region Guild

        /// <summary>
        /// Replaces the current guild. Markers for every old member are removed from both maps
        /// before the new members are added, so members who left do not stay on the map.
        /// </summary>
        public void Process(GuildUpdate p)
        {
            UserGuild oldGuild = GuildWindow.Guild;
            GuildWindow.Guild = p.Guild;

            if (oldGuild != null)
            {
                foreach (UserGuildMember member in oldGuild.Members)
                {
                    MiniMapWindow.ObjectRemove(member);
                    BigMapWindow.ObjectRemove(member);
                }
            }

            if (GuildWindow.Guild != null)
            {
                // Wars are sorted by end time with the latest first. GuildWarStart keeps the same
                // order.
                GuildWindow.Guild.GuildWars.Sort((x1, x2) => x2.EndTime.CompareTo(x1.EndTime));

                foreach (UserGuildMember member in GuildWindow.Guild.Members)
                {
                    MiniMapWindow.ObjectUpdate(member);
                    BigMapWindow.ObjectUpdate(member);
                }
            }

            GuildWindow.UpdateDisplay();
        }

        /// <summary>
        /// Applies the notice and tax rates. If the user is editing the notice, the display is not
        /// refreshed; instead a prompt is shown, and Yes clicks the notice cancel button.
        /// </summary>
        public void Process(GuildNoticeUpdate p)
        {
            if (GuildWindow.Guild == null)
            {
                return;
            }

            GuildWindow.Guild.GuildNotice = p.Notice;
            GuildWindow.Guild.GoldTax = p.GoldTax;
            GuildWindow.Guild.ExperienceTax = p.ExperienceTax;

            if (GuildWindow.EditingNotice)
            {
                DXMessageBoxControl messageBox = new DXMessageBoxControl(this, LanguageKey.SaveChanges, LanguageKey.Guild_Close, DXMessageButton.Yes | DXMessageButton.No);
                messageBox.YesAction = () =>
                {
                    GuildWindow.InfoCancelNoticeButton.InvokeMouseClick();
                };

                return;
            }

            GuildWindow.UpdateDisplay();
        }

        /// <summary>
        /// Stores whether guild invites are allowed and refreshes only the switch button.
        /// </summary>
        public void Process(GuildSwitch p)
        {
            GuildWindow.AllowGuild = p.Allowed;
            GuildWindow.UpdateSwitchButton();
        }

        /// <summary>
        /// Shows a non-modal invitation box without a close button, so the only way to close it is
        /// Yes or No. Each sends a GuildResponse with the matching Accept value.
        /// </summary>
        public void Process(GuildInvite p)
        {
            DXMessageBoxControl messageBox = new DXMessageBoxControl(this, LanguageKey.GuildInvitation, LanguageKey.GuildInviteFormat, DXMessageButton.Yes | DXMessageButton.No);
            messageBox.Message.TranslationParameters = new object[] { p.GuildName };
            messageBox.YesAction = () =>
            {
                Envir.Enqueue(new Shared.Network.Game.GuildResponse { Accept = true });
            };
            messageBox.NoAction = () =>
            {
                Envir.Enqueue(new Shared.Network.Game.GuildResponse { Accept = false });
            };  

            messageBox.CloseButton.IsVisible = false;
            messageBox.Modal = false;
        }

        /// <summary>
        /// Members are matched by name. An unknown name adds the packet's member object. A known
        /// name has its fields copied onto the existing object, so map markers keyed on that object
        /// stay valid.
        /// </summary>
        public void Process(GuildMemberUpdate p)
        {
            if (GuildWindow.Guild != null)
            {
                UserGuildMember member = GuildWindow.Guild.Members.FirstOrDefault(x => x.Name == p.Member.Name);
                if (member == null)
                {
                    member = p.Member;
                    GuildWindow.Guild.Members.Add(member);
                }
                else
                {
                    member.Rank = p.Member.Rank;
                    member.MapInfo = p.Member.MapInfo;
                    member.Location = p.Member.Location;
                    member.Class = p.Member.Class;
                    member.Level = p.Member.Level;
                    member.IsOnline = p.Member.IsOnline;
                    member.LastOnline = p.Member.LastOnline;
                    member.GuildExperienceGained = p.Member.GuildExperienceGained;
                    member.GuildGoldGained = p.Member.GuildGoldGained;
                }

                MiniMapWindow.ObjectUpdate(member);
                BigMapWindow.ObjectUpdate(member);

                GuildWindow.UpdateDisplay();
            }
        }

        /// <summary>
        /// Moves a member's map markers. A name not found in the guild is ignored.
        /// </summary>
        public void Process(GuildMemberLocation p)
        {
            if (GuildWindow.Guild != null)
            {
                UserGuildMember member = GuildWindow.Guild.Members.FirstOrDefault(x => x.Name == p.Name);

                if (member != null)
                {
                    member.MapInfo = p.MapInfo;
                    member.Location = p.Location;

                    MiniMapWindow.ObjectUpdate(member);
                    BigMapWindow.ObjectUpdate(member);

                    GroupWindow.Members.UpdateDisplay();
                }
            }
        }

        /// <summary>
        /// Removes a member matched by name from the guild and from both maps.
        /// </summary>
        public void Process(GuildMemberRemove p)
        {
            if (GuildWindow.Guild != null)
            {
                UserGuildMember member = GuildWindow.Guild.Members.FirstOrDefault(x => x.Name == p.Name);
                if (member != null)
                {
                    GuildWindow.Guild.Members.Remove(member);

                    MiniMapWindow.ObjectRemove(member);
                    BigMapWindow.ObjectRemove(member);

                    GuildWindow.UpdateDisplay();
                }
            }
        }

        /// <summary>
        /// Updates guild gold and experience and writes the labels directly. Skills are redrawn
        /// because what can be afforded may change with these totals.
        /// </summary>
        public void Process(GuildStorageUpdate p)
        {
            if (GuildWindow.Guild == null)
            {
               return;
            }

            GuildWindow.Guild.GuildGold = p.GuildGold;
            GuildWindow.Guild.GuildExperience = p.GuildExperience;

            GuildWindow.InfoGoldLabel.Text = $"<ITEM={Envir.GuildGoldItemInfo.Id}> {p.GuildGold:n0}";
            GuildWindow.InfoExperienceLabel.Text = $"<ITEM={Envir.GuildExperienceItemInfo.Id}> {p.GuildExperience:n0}";

            GuildWindow.SkillsList.UpdateDisplay();

            // Per-member contribution totals are matched by name. Names not in the guild are
            // skipped.
            foreach (GuildStorageMemberUpdate update in p.Updates)
            {
                UserGuildMember member = GuildWindow.Guild.Members.FirstOrDefault(x => x.Name == update.Name);

                if (member != null)
                {
                    member.GuildExperienceGained = update.GuildExperienceGained;
                    member.GuildGoldGained = update.GuildGoldGained;
                }
            }
        }

        /// <summary>
        /// Adds an unlocked guild skill and redraws the window. The packet is ignored when there is
        /// no current guild.
        /// </summary>
        public void Process(GuildSkillUnlocked p)
        {
            if (GuildWindow.Guild != null)
            {
                GuildWindow.Guild.Skills.Add(p.Skill);
                GuildWindow.UpdateDisplay();
            }
        }

        /// <summary>
        /// Removes a locked guild skill and redraws the window. The packet is ignored when there is
        /// no current guild.
        /// </summary>
        public void Process(GuildSkillLocked p)
        {
            if (GuildWindow.Guild != null)
            {
                GuildWindow.Guild.Skills.Remove(p.Skill);
                GuildWindow.UpdateDisplay();
            }
        }

        /// <summary>
        /// Adds a storage request and redraws the window. The packet is ignored when there is no
        /// current guild.
        /// </summary>
        public void Process(GuildStorageRequest p)
        {
            if (GuildWindow.Guild != null)
            {
                GuildWindow.Guild.GuildRequests.Add(p.Request);
                GuildWindow.UpdateDisplay();
            }
        }

        public void Process(GuildStorageRequestCancel p)
        {
            if (GuildWindow.Guild != null)
            {
                // Every request with both this item id and this character id is removed, so
                // duplicates go together.
                GuildWindow.Guild.GuildRequests.RemoveAll(x => x.ItemId == p.ItemId && x.CharacterId == p.CharacterId);

                GuildWindow.UpdateDisplay();
            }
        }

        /// <summary>
        /// Adds the new war, re-sorts by end time and posts a system chat line that names the
        /// opposing guild.
        /// </summary>
        public void Process(GuildWarStart p)
        {
            if (GuildWindow.Guild == null)
            {
                return;
            }


            GuildWindow.Guild.GuildWars.Add(p.GuildWar);
            GuildWindow.Guild.GuildWars.Sort((x1, x2) => x2.EndTime.CompareTo(x1.EndTime));
            GuildWindow.UpdateDisplay();

            // The opponent is whichever side is not this guild. If Guild1 is this guild's name,
            // Guild2 is the opponent; otherwise Guild1 is.
            string opposingGuild = p.GuildWar.Guild1 == GuildWindow.Guild.GuildName ? p.GuildWar.Guild2 : p.GuildWar.Guild1;

            ReceiveMessage(new ChatMessage
            {
                Message = Functions.TryFormat(Envir.Language[LanguageKey.GuildWarInstigatedAlert], new object[] { opposingGuild }),
                Type = MessageType.System
            });
        }

        /// <summary>
        /// Updates the kill counts of the war with this id. An unknown id is ignored.
        /// </summary>
        public void Process(GuildWarKills p)
        {
            if (GuildWindow.Guild == null)
            {
                return;
            }

            UserGuildWar guildWar = GuildWindow.Guild.GuildWars.FirstOrDefault(x => x.Id == p.Id);

            if (guildWar != null)
            {
                guildWar.Guild1Kills = p.Guild1Kills;
                guildWar.Guild2Kills = p.Guild2Kills;
            }
        }

        #endregion

        #region Item

        /// <summary>
        /// Finds the item by id in the grid named by the packet. Any other grid type yields null
        /// and nothing changes.
        /// </summary>
        public void Process(ItemDurabilityChanged p)
        {
            UserItem item = p.Grid switch
            {
                GridType.Inventory => InventoryWindow.Grid.Items.FirstOrDefault(x => x.Id == p.Id),
                GridType.Equipment => CharacterWindow.Grid.Items.FirstOrDefault(x => x.Id == p.Id),
                GridType.Storage => StorageWindow.Grid.Items.FirstOrDefault(x => x.Id == p.Id),
                _ => null
            };

            if (item == null)
            {
                return;
            }

            item.Durability = p.Durability;

            // The character grid and durability window are redrawn even when the item was in the
            // inventory or storage.
            CharacterWindow.Grid.UpdateDisplay();
            DurabilityWindow.UpdateDisplay();
        }

        /// <summary>
        /// Replaces an item's stats and bound flag and redraws every display, since stats can
        /// affect many windows.
        /// </summary>
        public void Process(ItemStatsChanged p)
        {
            UserItem item = p.Grid switch
            {
                GridType.Inventory => InventoryWindow.Grid.Items.FirstOrDefault(x => x.Id == p.Id),
                GridType.Equipment => CharacterWindow.Grid.Items.FirstOrDefault(x => x.Id == p.Id),
                GridType.Storage => StorageWindow.Grid.Items.FirstOrDefault(x => x.Id == p.Id),
                _ => null
            };

            if (item == null)
            {
                return;
            }

            item.Stats = p.Stats;
            // A null SealedStats keeps the item's current sealed stats rather than clearing them.
            if (p.SealedStats != null)
            {
                item.SealedStats = p.SealedStats;
            }

            item.IsBound = p.IsBound;

            UpdateDisplays();
            // If the item is held on the mouse, its display control is rebuilt so it shows the new
            // stats.
            if (MouseItem != null && MouseItem.Item.Id == p.Id)
            {
                CreateItemDisplayControl();
            }

            if (p.GemSuccess)
            {
                Envir.PlaySound(SoundFile.Client_SocketSuccess, SoundType.System);
            }

            // The collection check runs after the stats change so it uses the updated item.
            CollectionWindow.UpdateCollections(item);
        }

        #endregion
    }
}
