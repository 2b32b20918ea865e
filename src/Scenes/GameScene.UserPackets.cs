/*
 * Applies server packets about the player's own state to the game scene: PK points, level and
 * experience, buffs, spells, items in the grids, hero data, light, gold, combat and pet modes, NPC
 * trading, group members and quests. Each Process overload reads one packet, writes it into shared
 * scene state such as User, Magics, the item grids, AutoTown or the window models, and then
 * redraws the windows that show that state. Several handlers depend on earlier packets. Item slot
 * and amount changes only touch items already placed by CharacterItems or ItemGained. Quest
 * progress relies on the ClientQuest links that QuestList sets up.
 */
using DXLibrary;
using DXLibrary.Controls;
using DXLibrary.Enums;
using DXLibrary.Sound;
using Game.Enums;
using Game.Envir;
using Game.Models;
using Game.Models.Automation;
using Game.Scenes.Game;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.FlatDatabase;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;

namespace Game.Scenes;

public partial class GameScene : DXSceneControl
{
    #region PKPoints
    /// <summary>
    /// Looks the object up by Id among the map's objects. The as-cast gives null for anything that
    /// is not a PlayerObject, so such packets are ignored, as are packets for objects not on the
    /// map.
    /// </summary>
    public void Process(PlayerPKPoints p)
    {
        PlayerObject player = MapControl.Objects.FirstOrDefault(x => x.Id == p.Id) as PlayerObject;

        if (player != null)
            player.PKPoints = p.PKPoints;
    }
    #endregion

    #region LevelUp
    /// <summary>
    /// MaxExperience is recomputed from the new level before Experience is set, so the pair always
    /// matches the level. The notice fires only on a rise: going from level 10 to 11 notifies,
    /// while an equal or lower level just updates the numbers.
    /// </summary>
    public void Process(LevelUp p)
    {
        int previousLevel = User.Level;

        User.Level = p.Level;
        User.MaxExperience = UserObject.GetMaxExperienceForLevel(p.Level);
        User.Experience = p.Experience;

        if (User.Level > previousLevel)
            NotifyLevelUp();
    }

    /// <summary>
    /// Shared by LevelUp and GainExperience. It re-sorts and redraws the achievement list before
    /// showing the localized level-up message.
    /// </summary>
    private void NotifyLevelUp()
    {
        AchievementWindow.SortAchievementList(AchievementWindow.AchievementList.ItemsList);
        AchievementWindow.AchievementList.UpdateDisplay();
        Message(Envir.Language[LanguageKey.LevelUp]);
    }
    #endregion

    #region Buff

    /// <summary>
    /// Replaces the whole buff state: the window and VisibleBuffs are both cleared first. Unlike
    /// BuffAdd, this path never calls User.ApplyBuffEffect.
    /// </summary>
    public void Process(BuffList p)
    {
        BuffWindow.ClearBuffs();

        User.VisibleBuffs.Clear();

        foreach (Buff buff in p.Buffs)
        {
            BuffWindow.AddBuff(buff);
            // Only the types in this case list are tracked in VisibleBuffs. Any other buff type
            // appears in the buff window alone.
            switch (buff.BuffType)
            {
                // Potions, Skills, Events
                case BuffType.HardSkin:
                case BuffType.PetEnhancer:
                case BuffType.UltimateEnhancer:
                case BuffType.SwiftFeet:
                case BuffType.MoonLight:
                case BuffType.ExpItem:
                case BuffType.Resurrection:
                case BuffType.WonderDrug:
                // Curses
                case BuffType.Curse:
                case BuffType.Fear:

                    User.VisibleBuffs.Add(buff.BuffType);
                    break;
            }
        }
    }

    /// <summary>
    /// Every buff goes into the window. For the listed types, VisibleBuffs and ApplyBuffEffect are
    /// updated only on the first buff of that type, so a second buff of the same type does not
    /// apply the effect again.
    /// </summary>
    public void Process(BuffAdd p)
    {
        BuffWindow.AddBuff(p.Buff);

        switch (p.Buff.BuffType)
        {
            // Potions, Skills, Events
            case BuffType.HardSkin:
            case BuffType.PetEnhancer:
            case BuffType.UltimateEnhancer:
            case BuffType.SwiftFeet:
            case BuffType.MoonLight:
            case BuffType.ExpItem:
            case BuffType.Resurrection:
            case BuffType.WonderDrug:
            // Curses
            case BuffType.Curse:
            case BuffType.Fear:
                if (User.VisibleBuffs.Contains(p.Buff.BuffType) is false)
                {
                    User.VisibleBuffs.Add(p.Buff.BuffType);
                    User.ApplyBuffEffect(p.Buff.BuffType);
                }
                break;
        }
    }

    /// <summary>
    /// The packet names only a type, so every window entry of that type receives the new duration.
    /// </summary>
    public void Process(BuffDuration p)
    {
        foreach (KeyValuePair<Buff, DXImageControl> pair in BuffWindow.Buffs)
        {
            if (pair.Key.BuffType == p.BuffType)
                pair.Key.Duration = p.Duration;
        }
    }

    /// <summary>
    /// Removal is by type, from both the window and VisibleBuffs.
    /// </summary>
    public void Process(BuffRemove p)
    {
        BuffWindow.RemoveBuff(p.BuffType);

        User.VisibleBuffs.Remove(p.BuffType);

        // When a ChatBan buff ends while auto-return is enabled, auto play is running and the
        // player is alive, the current map and location are stored as the return point before the
        // town trip is flagged.
        if (p.BuffType == BuffType.ChatBan
            && AutoSettingsWindow.AutoTTEnd && AutoPlay && !User.Dead)
        {
            AutoTown.ReturnMapInfo = User.MapInfo;
            AutoTown.ReturnLocation = User.Location;
            AutoTown.NeedTown = true;
        }
    }

    #endregion

    #region Magic

    /// <summary>
    /// Only Slaying and FlamingSword are handled, and any other magic type is ignored. The flame
    /// message appears only when the toggle turns on.
    /// </summary>
    public void Process(MagicToggle p)
    {
        switch (p.MagicType)
        {
            case MagicType.Slaying:
                CanSlaying = p.Toggle;
                break;
            case MagicType.FlamingSword:
                CanFlamingSword = p.Toggle;

                if (p.Toggle)
                    Message("Spirits of Fire gather around your swords");
                break;
        }
    }

    /// <summary>
    /// Updates the first learned spell of that type. Nothing happens if the player has not learned
    /// it.
    /// </summary>
    public void Process(MagicCooldown p)
    {
        UserMagic magic = Magics.FirstOrDefault(x => x.Info.Type == p.Type);

        if (magic != null)
            magic.NextCastTime = p.NextCastTime;
    }
    #endregion

    #region AutoPot

    /// <summary>
    /// Takes the object id out of AutoAttack.PickUpList.
    /// </summary>
    public void Process(PickUpFailed p)
    {
        AutoAttack.PickUpList.Remove(p.Id);
    }

    #endregion

    #region Character

    /// <summary>
    /// Item infos are matched to local data before the items reach any grid. Items are appended to
    /// the grids, not swapped in. AutoPotion may be null: its rematch is skipped and an empty list
    /// is added instead.
    /// </summary>
    public void Process(CharacterItems p)
    {
        RematchItemInfos(p.Inventory);
        RematchItemInfos(p.Equipment);
        RematchItemInfos(p.Storage);
        RematchItemInfos(p.Belt);
        RematchItemInfos(p.AutoBuff);
        if (p.AutoPotion != null)
            RematchItemInfos(p.AutoPotion);

        InventoryWindow.Grid.Items.AddRange(p.Inventory);
        CharacterWindow.Grid.Items.AddRange(p.Equipment);
        StorageWindow.Grid.Items.AddRange(p.Storage);
        BeltWindow.Grid.Items.AddRange(p.Belt);

        AutoSettingsWindow.AutoBuffsGrid.Items.AddRange(p.AutoBuff);
        AutoSettingsWindow.AutoPotionsGrid.Items.AddRange(p.AutoPotion ?? new List<UserItem>());

        UpdateDisplays();
        CollectionWindow.UpdateAllCollections();
    }

    /// <summary>
    /// IsNew mirrors the Gained flag. First throws if no grid has the item's GridType. When the
    /// guild is loaded, a guild-storage item is also added to the guild's own Storage list.
    /// </summary>
    public void Process(ItemGained p)
    {
        RematchItemInfo(p.Item);

        p.Item.IsNew = p.Gained;

        ItemGridControl grid = AllGrids.First(x => x.GridType == p.Item.Grid);
        grid.Items.Add(p.Item);
        grid.UpdateDisplay();

        if (p.Gained)
        {
            // The gain popup reuses the GetExperience text key with the item's info id, amount and
            // info.
            Message(Functions.TryFormat(Envir.Language[LanguageKey.GetExperience], p.Item.Info.Id, p.Item.Amount, p.Item.Info));
            Envir.PlaySound(SoundFile.DropWeapon, SoundType.System);
        }

        UpdateDisplays();

        if (p.Item.Grid is GridType.HeroInventory or GridType.HeroEquipment)
            HeroInventoryWindow.UpdateHeroAppearance();
        if (p.Item.Grid == GridType.Inventory)
            CollectionWindow.UpdateCollections(p.Item);
        if (p.Item.Grid == GridType.GuildStorage && GuildWindow.Guild != null)
            GuildWindow.Guild.Storage.Add(p.Item);

    }

    /// <summary>
    /// Matches the item by Id inside the named grid only. A missing item is ignored without error.
    /// </summary>
    public void Process(ItemSlotChanged p)
    {
        ItemGridControl grid = AllGrids.First(x => x.GridType == p.Grid);
        UserItem item = grid.Items.FirstOrDefault(x => x.Id == p.Id);

        if (item != null)
        {
            item.Slot = p.Slot;
            grid.UpdateDisplay();

            if (p.Grid is GridType.HeroInventory or GridType.HeroEquipment)
                HeroInventoryWindow.UpdateHeroAppearance();
        }
    }

    /// <summary>
    /// Amount zero means the item is gone. It leaves the grid, the selection is cleared if it was
    /// selected, and for the inventory it is dropped from the craft materials before AutoSelect
    /// runs again. The item reference is still used after removal for the collection and
    /// guild-storage updates below.
    /// </summary>
    public void Process(ItemAmountChanged p)
    {
        ItemGridControl grid = AllGrids.First(x => x.GridType == p.Grid);
        UserItem item = grid.Items.FirstOrDefault(x => x.Id == p.Id);

        if (item == null)
            return;

        item.Amount = p.Amount;

        if (item.Amount == 0)
        {
            grid.Items.Remove(item);

            if (SelectedItem?.Item == item)
                SelectedItem = null;

            if (p.Grid == GridType.Inventory)
            {
                CraftWindow.SelectedMaterialsGrid.Items.RemoveAll(x => x.Id == item.Id);
                CraftWindow.AutoSelect();
            }
        }

        grid.UpdateDisplay();
        UpdateDisplays();

        if (p.Grid is GridType.HeroInventory or GridType.HeroEquipment)
            HeroInventoryWindow.UpdateHeroAppearance();
        if (p.Grid == GridType.Inventory)
            CollectionWindow.UpdateCollections(item);
        // Guild storage drops the item from that list once its amount reaches zero.
        if (p.Grid == GridType.GuildStorage && GuildWindow.Guild != null && item.Amount == 0)
            GuildWindow.Guild.Storage.Remove(item);

    }
    #endregion

    #region MagicUpdate

    /// <summary>
    /// Packets without a MagicInfo are ignored. The info is swapped for the local database copy
    /// when one exists, so Magics shares objects with Envir.Context.
    /// </summary>
    public void Process(MagicUpdate p)
    {
        if (p.Magic?.Info == null)
        {
            return;
        }

        // Use the local database's MagicInfo when available, otherwise keep what the server sent
        var normalizedInfo = Envir.Context.FindObject<MagicInfo>(p.Magic.Info.Id) ?? p.Magic.Info;

        p.Magic.Info = normalizedInfo;

        // Remove old entries by Info ID or by Type
        Magics.RemoveAll(x => x.Info != null && (x.Info.Id == normalizedInfo.Id || x.Info.Type == normalizedInfo.Type));

        // Add the normalized magic
        Magics.Add(p.Magic);

        // Refresh the affected magic list
        switch (normalizedInfo.RequiredClass)
        {
            case RequiredMirClass.Warrior:
                MagicWindow.WarriorList.UpdateDisplay();
                break;
            case RequiredMirClass.Wizard:
                MagicWindow.WizardList.UpdateDisplay();
                break;
            case RequiredMirClass.Taoist:
                MagicWindow.TaoistList.UpdateDisplay();
                break;
            case RequiredMirClass.Assassin:
                MagicWindow.AssassinList.UpdateDisplay();
                break;
            case RequiredMirClass.Common:
                MagicWindow.CommonList.UpdateDisplay();
                break;
            default:
                // Combined class flags land here. For example, Warrior|Assassin is not equal to
                // any single case, so only the Assassin list and the Common list are redrawn, not
                // the Warrior list.
                if (normalizedInfo.RequiredClass.HasFlag(RequiredMirClass.Assassin))
                {
                    MagicWindow.AssassinList.UpdateDisplay();
                }
                MagicWindow.CommonList.UpdateDisplay();
                break;
        }

        MagicBarWindow.UpdateDisplay();
    }

    #endregion

    #region MagicList

    /// <summary>
    /// A full replacement, unlike MagicUpdate: the old list is dropped and every class list is
    /// redrawn.
    /// </summary>
    public void Process(MagicList p)
    {
        // Clear existing magic list completely
        Magics.Clear();

        // Replace each MagicInfo with the local database's version, skipping entries without Info
        foreach (var magic in p.Magics.Where(m => m.Info != null))
        {
            magic.Info = Envir.Context.FindObject<MagicInfo>(magic.Info.Id) ?? magic.Info;

            // Add the normalized magic
            Magics.Add(magic);
        }

        // Refresh all UI windows
        MagicWindow.CommonList.UpdateDisplay();
        MagicWindow.WarriorList.UpdateDisplay();
        MagicWindow.WizardList.UpdateDisplay();
        MagicWindow.TaoistList.UpdateDisplay();
        MagicWindow.AssassinList.UpdateDisplay();
        MagicBarWindow.UpdateDisplay();
    }

    #endregion

    #region Hero

    /// <summary>
    /// Hero packets are passed straight to the hero windows, which own that state.
    /// </summary>
    public void Process(HeroInformation p) => HeroWindow.Apply(p);

    public void Process(HeroMagicList p) => HeroWindow.ApplyMagicList(p);

    public void Process(HeroInventory p) => HeroInventoryWindow.Apply(p);

    #endregion

    #region Light
    /// <summary>
    /// Sets the map's light level directly from the packet.
    /// </summary>
    public void Process(LightChanged p)
    {
        MapControl.Light = p.Light;
    }
    #endregion

    #region Gain / Go
    /// <summary>
    /// Two modes. A packet with Level above zero carries absolute values. With Level zero, Amount
    /// is added to the current experience, MaxExperience is filled in if it is not yet positive,
    /// and User.ApplyPendingLevelUps(50) handles any thresholds crossed. Level-up is then detected
    /// by comparing with originalLevel.
    /// </summary>
    public virtual void Process(GainExperience p)
    {
        int originalLevel = User.Level;

        if (p.Level > 0)
        {
            // Level is included in packet - set directly
            User.Level = p.Level;
            User.MaxExperience = UserObject.GetMaxExperienceForLevel(p.Level);
            User.Experience = p.Experience;
        }
        else
        {
            // No level in packet - add to existing XP, then apply pending level-ups
            User.Experience += p.Amount;
            if (User.MaxExperience <= 0)
                User.MaxExperience = UserObject.GetMaxExperienceForLevel(User.Level);
            User.ApplyPendingLevelUps(50);
        }

        // Notify level-up once if level increased
        if (User.Level > originalLevel)
            NotifyLevelUp();

        // With a tax, the chat line uses the tax text and also names the guild experience info and
        // the taxed amount. For example, Amount 100 with Tax 10 gives the tax line plus a popup
        // for 100.
        if (p.Tax > 0)
            ReceiveMessage(new ChatMessage
            {
                Message = Functions.TryFormat(Envir.Language[LanguageKey.GetExperienceWithTax],
                    Envir.ExperienceItemInfo.Id,
                    p.Amount,
                    Envir.ExperienceItemInfo,
                    Envir.GuildExperienceItemInfo.Id,
                    p.Tax),
                Type = MessageType.System,
            });
        else
            ReceiveMessage(new ChatMessage
            {
                Message = Functions.TryFormat(Envir.Language[LanguageKey.GetExperience],
                    Envir.ExperienceItemInfo.Id,
                    p.Amount,
                    Envir.ExperienceItemInfo),
                Type = MessageType.System,
            });

        // The popup is shown only for a positive Amount. The chat line above is always sent.
        if (p.Amount > 0)
            Message(Functions.TryFormat(Envir.Language[LanguageKey.GetExperience],
                Envir.ExperienceItemInfo.Id,
                p.Amount,
                Envir.ExperienceItemInfo));

        CharacterWindow.UpdateStats();
    }

    /// <summary>
    /// Amount is added even when it is zero or negative. The popup needs a positive amount, and the
    /// chat line depends on the ShowGoldExperienceChat setting.
    /// </summary>
    public virtual void Process(GainGold p)
    {
        Gold += p.Amount;

        if (p.Amount > 0)
            Message(Functions.TryFormat(Envir.Language[LanguageKey.GetExperience],
                Envir.GoldItemInfo.Id,
                p.Amount,
                Envir.GoldItemInfo));

        if (Envir.Settings.ShowGoldExperienceChat)
        {
            if (p.Tax > 0)
                ReceiveMessage(new ChatMessage
                {
                    Message = Functions.TryFormat(Envir.Language[LanguageKey.GetExperienceWithTax],
                        Envir.GoldItemInfo.Id,
                        p.Amount,
                        Envir.GoldItemInfo,
                        Envir.GuildGoldItemInfo.Id,
                        p.Tax),
                    Type = MessageType.GoldChanges,
                });
            else
                ReceiveMessage(new ChatMessage
                {
                    Message = Functions.TryFormat(Envir.Language[LanguageKey.GetExperience],
                        Envir.GoldItemInfo.Id,
                        p.Amount,
                        Envir.GoldItemInfo),
                    Type = MessageType.GoldChanges,
                });
        }
    }

    /// <summary>
    /// Guild gains only produce a system chat line, and no client-side total changes.
    /// </summary>
    public void Process(GainGuildExperience p)
    {
        ReceiveMessage(new ChatMessage
        {
            Message = Functions.TryFormat(Envir.Language[LanguageKey.GetExperience],
                Envir.GuildExperienceItemInfo.Id,
                p.Amount,
                Envir.GuildExperienceItemInfo),
            Type = MessageType.System,
        });
    }

    public void Process(GainGuildGold p)
    {
        ReceiveMessage(new ChatMessage
        {
            Message = Functions.TryFormat(Envir.Language[LanguageKey.GetExperience],
                Envir.GuildGoldItemInfo.Id,
                p.Amount,
                Envir.GuildGoldItemInfo),
            Type = MessageType.GoldChanges,
        });
    }

    #endregion

    #region Mode

    /// <summary>
    /// Stores the mode and redraws the main UI so the mode display follows.
    /// </summary>
    public void Process(AttackModeChanged p)
    {
        AttackMode = p.Mode;
        MainUI.UpdateDisplay();
    }

    public void Process(PetModeChanged p)
    {
        PetMode = p.Mode;
        MainUI.UpdateDisplay();
    }
    #endregion

    #region NPC
    /// <summary>
    /// Each sale is merged with AutoTown.AutoBuyItems by Info before the NPC window sees the list.
    /// A known item is replaced in the packet by the stored ClientSale, which keeps its auto-buy
    /// settings. An unknown item is recorded only if its info allows auto-buy.
    /// </summary>
    public void Process(NPCResponse p)
    {
        for (int i = 0; i < p.Sales.Count; i++)
        {
            ClientSale sale = p.Sales[i];

            ClientSale autoSale = AutoTown.AutoBuyItems.FirstOrDefault(x => x.Info == sale.Info);

            if (autoSale == null)
            {
                if (sale.Info.CanAutoBuy)
                    AutoTown.AutoBuyItems.Add(sale);
            }
            else
                p.Sales[i] = autoSale;
        }

        NPCMainWindow.Response(p);
    }

    public void Process(NPCClose p)
    {
        NPCMainWindow.Hide();
    }

    /// <summary>
    /// Re-enables the auto-buy button once the server answers.
    /// </summary>
    public void Process(NPCAutoBuyItems p)
    {
        NPCBuyWindow.AutoBuyWindow.BuyButton.IsEnabled = true;
    }

    /// <summary>
    /// The completion packets clear AutoTown's pending markers: a buy attempt by Id, and the repair
    /// and sale flags.
    /// </summary>
    public void Process(SystemAutoBuyComplete p)
    {
        AutoTown.PurchaseAttempts.Remove(p.Id);
    }

    public void Process(SystemAutoRepairComplete p)
    {
        AutoTown.RepairPending = false;
    }

    public void Process(SystemAutoSellComplete p)
    {
        AutoTown.SalePending = false;
    }

    /// <summary>
    /// Copies the counts into the first goods entry with the same Info. The list is redrawn even
    /// when no entry matches.
    /// </summary>
    public void Process(ClientSaleUpdate p)
    {
        foreach (ClientSale sale in NPCBuyWindow.GoodsList.Items)
        {
            if (sale.Info == p.Sale.Info)
            {
                sale.PurchaseCount = p.Sale.PurchaseCount;
                sale.AutoBuyAmount = p.Sale.AutoBuyAmount;
                break;
            }
        }

        NPCBuyWindow.GoodsList.UpdateDisplay();
    }
    #endregion

    #region Group

    public void Process(GroupSwitch p)
    {
        GroupWindow.AllowGroup = p.Allowed;
        GroupWindow.UpdateDisplay();
    }

    /// <summary>
    /// GroupWindow.Updating is true only while the combo box is set from the packet, and is reset
    /// right after.
    /// </summary>
    public void Process(GroupGainMode p)
    {
        GroupWindow.Updating = true;

        GroupWindow.AutoGainModeComboBox.SelectedItem = p.Mode;

        GroupWindow.Updating = false;
    }

    /// <summary>
    /// Every outcome sends a GroupResponse. The close button is hidden so the box can only be left
    /// through Yes or No, and it is non-modal so the game stays usable meanwhile.
    /// </summary>
    public void Process(GroupInvite p)
    {
        DXMessageBoxControl messageWindow =
             new(this, LanguageKey.Group, LanguageKey.InviteGroup, DXMessageButton.YesNo)
             {
                 Message =
                 {
                     TranslationParameters = [p.Name]
                 },
                 YesAction = () => Envir.Enqueue(new GroupResponse { Accept = true }),
                 NoAction = () => Envir.Enqueue(new GroupResponse { Accept = false })
             };
        messageWindow.CloseButton.IsVisible = false;
        messageWindow.Modal = false;
    }

    /// <summary>
    /// Members are keyed by CharacterId. A known member is updated in place and redrawn with no
    /// chat line. An unknown one is added using the packet object itself, and the join is
    /// announced.
    /// </summary>
    public void Process(GroupMember p)
    {
        GroupMember member = GroupWindow.Members.Items.FirstOrDefault(x => x.CharacterId == p.CharacterId);

        if (member != null)
        {
            member.Id = p.Id;
            member.Name = p.Name;
            member.Class = p.Class;
            member.MapInfo = p.MapInfo;
            member.Location = p.Location;
            member.IsLeader = p.IsLeader;

            MiniMapWindow.ObjectUpdate(member);
            BigMapWindow.ObjectUpdate(member);

            GroupWindow.Members.UpdateDisplay();
            GroupWindow.UpdateDisplay();
            return;
        }

        GroupWindow.Members.AddItem(p);
        GroupWindow.UpdateDisplay();

        ReceiveMessage(new ChatMessage
        {
            Message = Functions.TryFormat(Envir.Language[LanguageKey.GroupJoin], p.Name),
            Type = MessageType.Group
        });

        MiniMapWindow.ObjectUpdate(p);
        BigMapWindow.ObjectUpdate(p);
        GroupWindow.UpdateDisplay();
    }

    /// <summary>
    /// Matches p.Id against CharacterId, not against the member's object Id.
    /// </summary>
    public void Process(GroupRemove p)
    {
        GroupMember member = GroupWindow.Members.Items.FirstOrDefault(x => x.CharacterId == p.Id);
        if (member != null)
        {
            ReceiveMessage(new ChatMessage
            {
                Message = Functions.TryFormat(Envir.Language[LanguageKey.GroupLeave], member.Name),
                Type = MessageType.Group
            });

            GroupWindow.Members.RemoveItem(member);

            MiniMapWindow.ObjectRemove(member);
            BigMapWindow.ObjectRemove(member);

            GroupWindow.UpdateDisplay();
        }
    }

    /// <summary>
    /// Unlike the other group handlers, this matches the member's object Id. GroupMemberId keeps
    /// that Id current so location updates keep finding the member.
    /// </summary>
    public void Process(GroupMemberLocation p)
    {
        GroupMember member = GroupWindow.Members.Items.FirstOrDefault(x => x.Id == p.Id);

        if (member != null)
        {
            member.MapInfo = p.MapInfo;
            member.Location = p.Location;
            MiniMapWindow.ObjectUpdate(member);
            BigMapWindow.ObjectUpdate(member);

            GroupWindow.Members.UpdateDisplay();
        }
    }

    /// <summary>
    /// Updates the object Id of the member with this CharacterId and refreshes both maps.
    /// </summary>
    public void Process(GroupMemberId p)
    {
        GroupMember member = GroupWindow.Members.Items.FirstOrDefault(x => x.CharacterId == p.CharacterId);

        if (member != null)
        {
            member.Id = p.Id;
            MiniMapWindow.ObjectUpdate(member);
            BigMapWindow.ObjectUpdate(member);
            GroupWindow.Members.UpdateDisplay();
        }
    }

    #endregion

    #region Guild and Shared

    /// <summary>
    /// Redraws the group and guild windows.
    /// </summary>
    public void Process(SharedSettings p)
    {
        GroupWindow.UpdateDisplay();
        GuildWindow.UpdateDisplay();
    }

    #endregion

    #region Quests / Missions

    /// <summary>
    /// Links each QuestInfo to the player's UserQuest through Info.ClientQuest, which QuestProgress
    /// later reads. The map loops iterate a ToList snapshot, so ObjectUpdate may change MapObjects
    /// without breaking the enumeration.
    /// </summary>
    public void Process(QuestList p)
    {
        foreach (Shared.Models.UserQuest userQuest in p.Quests)
            userQuest.Info.ClientQuest = userQuest;

        QuestWindow.UpdateDisplay();
        QuestTrackerWindow.UpdateDisplay();
        MainUI.QuestAlert.IsVisible = Envir.Context.GetItems<QuestInfo>().Any(ShowQuestAlert);

        foreach (KeyValuePair<MapObject, DXControl> pair in BigMapWindow.MapObjects.ToList())
        {
            BigMapWindow.ObjectUpdate(pair.Key);
        }

        foreach (KeyValuePair<MapObject, DXControl> pair in MiniMapWindow.MapObjects.ToList())
        {
            MiniMapWindow.ObjectUpdate(pair.Key);
        }
    }

    /// <summary>
    /// If the packet's quest has no ClientQuest, the local QuestInfo with the same Id lends its
    /// link. Without a link the packet is dropped. Once progress reaches TaskCount, for example 5
    /// of 5, the same full refresh as QuestList runs. Below that, only the lists that contain the
    /// quest are redrawn.
    /// </summary>
    public void Process(QuestProgress p)
    {
        if (p.Quest == null) return;

        if (p.Quest.ClientQuest == null)
        {
            QuestInfo quest = Envir.Context.GetItems<QuestInfo>().FirstOrDefault(q => q.Id == p.Quest.Id);
            if (quest?.ClientQuest == null) return;

            p.Quest.ClientQuest = quest.ClientQuest;
        }

        p.Quest.ClientQuest.Progress = p.Progress;

        if (p.Progress >= p.Quest.TaskCount)
        {
            QuestTrackerWindow.UpdateDisplay();
            QuestWindow.UpdateDisplay();
            MainUI.QuestAlert.IsVisible = Envir.Context.GetItems<QuestInfo>().Any(ShowQuestAlert);

            foreach (KeyValuePair<MapObject, DXControl> pair in BigMapWindow.MapObjects.ToList())
            {
                BigMapWindow.ObjectUpdate(pair.Key);
            }

            foreach (KeyValuePair<MapObject, DXControl> pair in MiniMapWindow.MapObjects.ToList())
            {
                MiniMapWindow.ObjectUpdate(pair.Key);
            }
            return;
        }

        if (QuestWindow.MissionList.Items.Contains(p.Quest))
            QuestWindow.MissionList.UpdateDisplay();
        if (QuestWindow.RepeatableList.Items.Contains(p.Quest))
            QuestWindow.RepeatableList.UpdateDisplay();
        if (QuestTrackerWindow.ActiveQuests.Items.Contains(p.Quest.ClientQuest))
            QuestTrackerWindow.ActiveQuests.UpdateDisplay();
    }
    #endregion
}
