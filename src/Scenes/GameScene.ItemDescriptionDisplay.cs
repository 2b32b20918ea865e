/*
 * Builds the floating tooltip that describes the item under the mouse (MouseItem), replacing any
 * earlier one held in InfoDisplayControl. The panel is filled top to bottom: header, stats, then
 * optional sections for magic books, special effects, requirements, scrolls, sets and item flags.
 * A running float offset carries the Y coordinate from one section to the next, and each added
 * control advances it by its own height. For items in the inspect grid, class, level and curse
 * bonuses come from the inspected character rather than the local User. After all children exist,
 * the panel is sized to fit them and placed beside the control under the mouse, flipping left or
 * upward when it would run off the scene.
 */
using DXLibrary;
using DXLibrary.Controls;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using System.Drawing;
using static DXLibrary.Controls.DXControl;

namespace Game.Scenes;

public partial class GameScene : DXSceneControl
{
    /// <summary>
    /// Call this again whenever MouseItem changes. It tears down the old panel and rebuilds every
    /// child control from scratch, so no state from a previous item carries over.
    /// </summary>
    public void CreateItemDisplayControl()
    {
        // Dispose before building anew, and null the field so that the early return on a missing
        // MouseItem leaves no stale tooltip behind.
        InfoDisplayControl?.Dispose();

        InfoDisplayControl = null;

        if (MouseItem == null) return;

        UserItem item = MouseItem.Item;

        InfoDisplayControl = new DXControl(this)
        {
            BackColour = Color.FromArgb(220, 0, 24, 48),
            Width = 100,
            Height = 100,
            CanMove = true,
            CanSort = true,
            IsInteractable = false,
            IsLayer = true
        };

        // The border colour comes from the rarity table, with yellow when a rarity has no entry.
        // Later steps reuse it for the quality overlay tint and for every section splitter, so it
        // must be set before any of them are built.
        if (Globals.RarityColours.TryGetValue(item.Info.Rarity, out Color rarityColour)) InfoDisplayControl.BorderColour = rarityColour;
        else InfoDisplayControl.BorderColour = Color.Yellow;

        // A 50x50 frame at the top-left holds the item icon, and its bottom edge later sets the
        // minimum height of the header block.
        DXControl itemImageBorder = new(InfoDisplayControl)
        {
            X = 5,
            Width = 50,
            Y = 5,
            Height = 50,
            BackColour = Color.FromArgb(100, 0, 0, 0),
            BorderColour = Color.Gray
        };

        // This overlay fills the frame, draws a fixed image index at 25% opacity, and is tinted
        // with the rarity border colour.
        DXImageControl qualityImage = new(itemImageBorder)
        {
            WidthPercent = 1F,
            HeightPercent = 1F,
            Index = 220,
            IsInteractable = false,
            Opacity = 0.25F,
            ForeColour = InfoDisplayControl.BorderColour
        };

        // The icon is centred in the frame by pairing 0.5 pivots with 0.5 percents, and the image
        // index is chosen by the grid that owns the item.
        DXImageControl itemImage = new(itemImageBorder)
        {
            Library = Envir.GetLibrary(DXImageFile.Inventory),
            Index = MouseItem.Grid.GetImage(item),
            XPivot = 0.5F,
            XPercent = 0.5F,
            YPivot = 0.5F,
            YPercent = 0.5F,
            UseOffSet = false
        };

        // The name sits 10 pixels right of the icon frame, level with its top.
        DXLabelControl itemNameLabel = new(InfoDisplayControl)
        {
            X = itemImageBorder.Area.Right + 10,
            Y = itemImageBorder.Y,
            Text = Envir.Language.GetName(item.Info),
            FontColour = Color.White,
            FontSize = 16F
        };

        // This offset is the running Y cursor for the rest of the layout. It starts 5 pixels below
        // the name label.
        float offset = itemNameLabel.Area.Bottom + 5;

        DXLabelControl itemTypeLabel = new(InfoDisplayControl);
        // CopyFrom brings over the name label's position and styling, and the lines that follow
        // override only Y, text and font size.
        itemTypeLabel.CopyFrom(itemNameLabel);
        itemTypeLabel.Y = itemNameLabel.Area.Bottom;
        itemTypeLabel.Text = Envir.Language.GetEnumDescription(item.Info.Type);
        itemTypeLabel.FontSize = 14F;

        // Advancing by the type label's height keeps later header lines below it.
        offset += itemTypeLabel.Height;

        // Stack count is shown only when StackSize isn't 1, formatted with group separators (1234
        // becomes "1,234").
        if (item.Info.StackSize != 1)
        {
            DXLabelControl itemStackLabel = new(InfoDisplayControl);
            itemStackLabel.CopyFrom(itemTypeLabel);
            itemStackLabel.Y = offset;
            itemStackLabel.Text = $"{Envir.Language[LanguageKey.Amount]}: {item.Amount:n0}";

            offset += itemStackLabel.Height;
        }

        // A durability line is added only when the item defines a positive maximum durability.
        if (item.Info.Durability > 0)
        {
            DXLabelControl itemDurabilityLabel = new(InfoDisplayControl);
            itemDurabilityLabel.CopyFrom(itemTypeLabel);
            itemDurabilityLabel.Y = offset;

            switch (item.Info.Type)
            {
                // Mining and reel items show their durability as a plain count of uses.
                case ItemType.Mining:
                    itemDurabilityLabel.Text = $"{Envir.Language[LanguageKey.MiningUses]} {item.Durability}";
                    break;
                case ItemType.Reels:
                    itemDurabilityLabel.Text = $"{Envir.Language[LanguageKey.ReelsUses]} {item.Durability}";
                    break;
                default:
                    // Other items store durability scaled by 1000 and floor it for display. For
                    // example, 15500 of 20000 renders as "15/20". The current value is coloured
                    // red only when it is exactly zero.
                    itemDurabilityLabel.Text = $"{Envir.Language[LanguageKey.Durability]} <COLOUR={(item.Durability == 0 ? "RED" : "WHITE")}>{Math.Floor(item.Durability / 1000F)}/{Math.Floor(item.Info.Durability / 1000F)}</COLOUR>";
                    break;
            }

            offset += itemDurabilityLabel.Height;
        }

        // Never let the stats area start above the icon frame. The cursor becomes at least 10
        // pixels below the frame even when the header text is short.
        offset = Math.Max(offset, itemImageBorder.Area.Bottom + 10);

        // If the hovered item is in the inspect window's grid, class and level come from the
        // inspected character. Otherwise they come from the local user.
        MirClass job = MouseItem.Grid == InspectWindow.Grid ? InspectWindow.Class : User.Class;
        int level = MouseItem.Grid == InspectWindow.Grid ? InspectWindow.Level : User.Level;

        // itemStats combines the item's own stats, the base stats its info gives for that class
        // and level, and any sealed stats.
        Stats itemStats = new(item.Stats);
        itemStats.Add(item.Info.GetStats(job, level));
        itemStats.Add(item.SealedStats);

        // itemStatsStock keeps only the item's own stats, and is later shown in sky blue beside
        // each total.
        Stats itemStatsStock = new(item.Stats);

        // itemStatsNew collects only the curse-derived bonus amounts, and is later shown in pink.
        Stats itemStatsNew = new Stats();

        int percentBonus;

        // The curse percentage for the local user is read from their total stats, with one curse
        // stat per equipment type and 0 for any other type.
        if (MouseItem.Grid != InspectWindow.Grid)
        {
            percentBonus = item.Info.Type switch
            {
                ItemType.Weapon => User.Stats[StatType.CurseWeapon],
                ItemType.Armour => User.Stats[StatType.CurseArmour],
                ItemType.Helmet => User.Stats[StatType.CurseHelmet],
                ItemType.Torch => User.Stats[StatType.CurseTorch],
                ItemType.Necklace => User.Stats[StatType.CurseNecklace],
                ItemType.Bracelet => User.Stats[StatType.CurseBracelet],
                ItemType.Ring => User.Stats[StatType.CurseRing],
                ItemType.Shoes => User.Stats[StatType.CurseShoes],
                ItemType.Amulet => User.Stats[StatType.CurseAmulet],
                ItemType.Belt => User.Stats[StatType.CurseBelt],
                _ => 0,
            };

            // The loop walks a snapshot list because its body adds to itemStats, the same
            // collection it reads from.
            foreach (var stat in itemStats.Values.ToList())
            {
                switch (stat.Key)
                {
                    // Slot stats are skipped so the curse percentage never scales them.
                    case StatType.SlotAttack:
                    case StatType.SlotLuck:
                        continue;
                }

                // Integer percentage with truncation, e.g. value 37 at 10% gives 3. Value 30 at 2%
                // gives 60/100 = 0, which is skipped below.
                int bonusValue = (stat.Value * percentBonus) / 100;

                if (bonusValue == 0) continue;

                // The bonus is added both to the displayed totals and to the pink-only breakdown.
                itemStats.Add(stat.Key, bonusValue);

                itemStatsNew.Add(stat.Key, bonusValue);
            }
        }
        else
        {
            // When inspecting another character, the curse percentage comes from the item in their
            // AmuletStock slot. If that slot is empty, no bonus is applied.
            UserItem? slotStock = InspectWindow.Grid!.Items.FirstOrDefault(x => x.Slot == (int) EquipmentSlot.AmuletStock);

            if (slotStock != null)
            {
                // The stock item's stats are rebuilt the same way as the hovered item's, using the
                // inspected character's class and level.
                Stats stockStats = new();
                stockStats.Add(slotStock.Info.GetStats(InspectWindow.Class, InspectWindow.Level));
                stockStats.Add(slotStock.Stats);
                stockStats.Add(slotStock.SealedStats);

                percentBonus = item.Info.Type switch
                {
                    ItemType.Weapon => stockStats[StatType.CurseWeapon],
                    ItemType.Armour => stockStats[StatType.CurseArmour],
                    ItemType.Helmet => stockStats[StatType.CurseHelmet],
                    ItemType.Torch => stockStats[StatType.CurseTorch],
                    ItemType.Necklace => stockStats[StatType.CurseNecklace],
                    ItemType.Bracelet => stockStats[StatType.CurseBracelet],
                    ItemType.Ring => stockStats[StatType.CurseRing],
                    ItemType.Shoes => stockStats[StatType.CurseShoes],
                    ItemType.Amulet => stockStats[StatType.CurseAmulet],
                    ItemType.Belt => stockStats[StatType.CurseBelt],
                    _ => 0,
                };

                // This is the same snapshot-and-scale pass as the local-user branch, using the
                // stock item's curse percentage.
                foreach (var stat in itemStats.Values.ToList())
                {
                    switch (stat.Key)
                    {
                        case StatType.SlotAttack:
                        case StatType.SlotLuck:
                            continue;
                    }

                    int bonusValue = (stat.Value * percentBonus) / 100;

                    if (bonusValue == 0) continue;

                    itemStats.Add(stat.Key, bonusValue);

                    itemStatsNew.Add(stat.Key, bonusValue);
                }
            }
        }

        // All three stat sets are normalised the same way before display, so the sky blue and pink
        // breakdowns line up with the totals.
        itemStats.UpdatePairStats();
        itemStatsStock.UpdatePairStats();
        itemStatsNew.UpdatePairStats();

        // The splitter and stat lines appear only when the combined stats hold something.
        if (!itemStats.IsEmpty)
        {
            DXControl setSplitter = new(InfoDisplayControl)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                WidthPercent = 0.75F,
                Y = offset,
                Height = 1,
                BorderColour = InfoDisplayControl.BorderColour
            };

            // Each splitter takes 6 pixels: 1 for the line plus spacing before the next label.
            offset += 6;

            // Unappraised books show the hidden-item warning in lime above their stats.
            if (item.Info is { Type: ItemType.Book, Effect: ItemEffect.UnappraisedBook })
            {
                DXLabelControl pleaseAppraiseLabel = new(InfoDisplayControl)
                {
                    XPercent = 0.5F,
                    XPivot = 0.5F,
                    Y = offset,
                    TranslationKey = LanguageKey.HiddenInvItemWarning,
                    FontColour = Color.Lime
                };

                offset += pleaseAppraiseLabel.Height + 2;
            }

            // Hidden books and tomes get the same warning line.
            if (item.Info is { Type: ItemType.Book, Effect: ItemEffect.HiddenBook or ItemEffect.HiddenTome })
            {
                DXLabelControl pleaseAppraiseLabel = new(InfoDisplayControl)
                {
                    XPercent = 0.5F,
                    XPivot = 0.5F,
                    Y = offset,
                    TranslationKey = LanguageKey.HiddenInvItemWarning,
                    FontColour = Color.Lime
                };

                offset += pleaseAppraiseLabel.Height + 2;
            }

            // With AccountBuff active, drop, gold and experience books and tomes have their
            // ItemDrop value reduced to two thirds using integer math (30 becomes 20), and the
            // same warning label is added.
            if (AccountBuff && item.Info is { Type: ItemType.Book, Effect: ItemEffect.ItemDropBook or ItemEffect.GoldDropBook or ItemEffect.ExperienceBook or ItemEffect.ItemDropTome or ItemEffect.GoldDropTome or ItemEffect.ExperienceTome })
            {
                itemStats.Set(StatType.ItemDrop, itemStats[StatType.ItemDrop] * 2 / 3);

                DXLabelControl pleaseAppraiseLabel = new(InfoDisplayControl)
                {
                    XPercent = 0.5F,
                    XPivot = 0.5F,
                    Y = offset,
                    TranslationKey = LanguageKey.HiddenInvItemWarning,
                    FontColour = Color.Lime
                };

                offset += pleaseAppraiseLabel.Height + 2;
            }
            foreach (var statPair in itemStats.Values)
            {
                // Stats with no header text come back null and produce no line.
                string? stat = itemStats.GetHeaderValue(Envir.Language, statPair.Key);

                if (stat == null) continue;

                // The item's own contribution is appended in sky blue when positive, e.g. 1234
                // renders as "(+1,234)". SoulboundSkip never gets this suffix.
                if (itemStatsStock[statPair.Key] > 0 && statPair.Key != StatType.SoulboundSkip)
                    stat += $" <C=SkyBlue>({itemStatsStock[statPair.Key]:+#,###;-#,###})</C>";

                // The curse-derived bonus is appended in pink under the same positive-only rule.
                if (itemStatsNew[statPair.Key] > 0 && statPair.Key != StatType.SoulboundSkip)
                    stat += $"   <C=PINK>({itemStatsNew[statPair.Key]:+#,###;-#,###})</C>";

                switch (statPair.Key)
                {
                    // Cooldown stats also show the time left against the server clock in red, or
                    // "Ready" in lime once it has passed.
                    case StatType.TeleportationTime:
                        string ttTimeStat = TeleportationTime > Envir.ServerTime ? "<C=RED>" + Functions.GetString(TeleportationTime - Envir.ServerTime) + "</C>" : "<C=LIME>Ready</C>";
                        stat += " - " + ttTimeStat;
                        break;
                    case StatType.RevivalTime:
                        string rTimeStat = RevivalTime > Envir.ServerTime ? "<C=RED>" + Functions.GetString(RevivalTime - Envir.ServerTime) + "</C>" : "<C=LIME>Ready</C>";
                        stat += " - " + rTimeStat;
                        break;
                    case StatType.RecallTime:
                        string rcTimeStat = RecallTime > Envir.ServerTime ? "<C=RED>" + Functions.GetString(RecallTime - Envir.ServerTime) + "</C>" : "<C=LIME>Ready</C>";
                        stat += " - " + rcTimeStat;
                        break;
                }

                DXLabelControl statLabel = new(InfoDisplayControl)
                {
                    XPercent = 0.5F,
                    XPivot = 0.5F,
                    Y = offset,
                    Text = stat,
                    FontColour = statPair.Key == StatType.ItemDrop ? Color.Orange : Color.White,
                };

                offset += statLabel.Height;
            }

            // A 2 pixel gap closes the stats section.
            offset += 2;
        }

        // Magic items show whether the player can learn or has learned the spell they teach.
        if (item.Info.Type == ItemType.MagicItem)
        {
            DXControl magicSplitter = new(InfoDisplayControl)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                WidthPercent = 0.75F,
                Y = offset,
                Height = 1,
                BorderColour = InfoDisplayControl.BorderColour
            };

            offset += 6;

            // The item's Shape is matched against the known magic ids to find the player's
            // existing copy of the spell.
            UserMagic? magic = Magics.FirstOrDefault(x => x.Info.Id == item.Info.Shape);

            DXLabelControl labelControl = new(InfoDisplayControl)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                Y = offset,
                FontColour = Color.Red,
            };

            if (magic != null)
            {
                // Extra acts as the spell level the book gives. With Extra 3, level 3 or more
                // reads as known, level 2 as near learning (green), and lower as unknown (red).
                if (magic.Level >= item.Info.Extra)
                {
                    labelControl.TranslationKey = LanguageKey.MagicItemKnown;
                }
                else if (magic.Level == item.Info.Extra - 1)
                {
                    labelControl.TranslationKey = LanguageKey.MagicItemNearLearn;
                    labelControl.FontColour = Color.Green;
                }
                else
                {
                    labelControl.TranslationKey = LanguageKey.MagicItemUnknown;
                }
            }
            else if (MeetRequirement(item.Info))
            {
                labelControl.TranslationKey = LanguageKey.MagicItemNearLearn;
                labelControl.FontColour = Color.Green;
            }
            else
            {
                labelControl.TranslationKey = LanguageKey.MagicItemRequirement;
            }

            offset += labelControl.Height + 3;
        }

        // Dark orbs list how many collection targets match this item.
        if (item.Info.Effect == ItemEffect.DarkOrb)
        {
            DXControl darkOrbSplitter = new(InfoDisplayControl)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                WidthPercent = 0.75F,
                Y = offset,
                Height = 1,
                BorderColour = InfoDisplayControl.BorderColour
            };

            offset += 6;

            DXLabelControl labelControl = new(InfoDisplayControl)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                Y = offset,
                Text = $"Remaining Collections: <C=SKYBLUE>{Envir.Context.GetItems<CollectionTargetInfo>().Count(x => x.IsMatch(item.Info))}"
            };

            offset += labelControl.Height + 3;
        }

        // This section adds up the hunting-log entries the player still has open.
        if (item.Info.Effect == ItemEffect.MarkOfFidelity)
        {
            DXControl darkOrbSplitter = new(InfoDisplayControl)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                WidthPercent = 0.75F,
                Y = offset,
                Height = 1,
                BorderColour = InfoDisplayControl.BorderColour
            };

            offset += 6;

            int total = 0;

            foreach (var monster in Envir.Context.GetItems<MonsterInfo>())
            {
                // Only monsters with both a positive hunting-log experience and a positive order
                // count towards the total.
                if (monster.HuntingLogExperience <= 0 || monster.HuntingLogOrder <= 0) continue;

                // Each qualifying monster adds 12 minus its current grade, e.g. grade 5 adds 7,
                // and a monster with no client log adds the full 12.
                total += monster.ClientHuntingLog != null ? 12 - (int)monster.ClientHuntingLog.Grade : 12;
            }

            DXLabelControl labelControl = new(InfoDisplayControl)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                Y = offset,
                Text = $"Remaining Logs: <C=SKYBLUE>{total:n0}"
            };

            offset += labelControl.Height + 3;
        }

        // Requirement type and amount start from the item info, and stats on the instance can
        // override each of them separately.
        ItemRequirementType requiredType = item.Info.RequiredType;
        int required = item.Info.RequiredAmount;

        // An override stat of zero or less means no override, so the info value is kept.
        if (item.Stats[StatType.OverrideRequirementType] > 0)
            requiredType = (ItemRequirementType)item.Stats[StatType.OverrideRequirementType];

        if (item.Stats[StatType.OverrideRequirementValue] > 0)
            required = item.Stats[StatType.OverrideRequirementValue];

        // A non-zero SoulboundSkip suppresses the whole requirement block, including class and
        // weight lines, even when requirements exist.
        if ((requiredType != ItemRequirementType.None || item.Info.RequiredClass != RequiredMirClass.None) && item.Stats[StatType.SoulboundSkip] == 0)
        {
            DXControl requirementSplitter = new(InfoDisplayControl)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                WidthPercent = 0.75F,
                Y = offset,
                Height = 1,
                BorderColour = InfoDisplayControl.BorderColour
            };

            offset += 6;

            if (requiredType != ItemRequirementType.None)
            {
                DXLabelControl requirementLabel = new(InfoDisplayControl)
                {
                    XPercent = 0.5F,
                    XPivot = 0.5F,
                    Y = offset
                };

                // Each case colours the required value white when the local user meets it and red
                // otherwise. MaxLevel passes when the level is at or below the value, and
                // ExactLevel only when it is equal.
                switch (requiredType)
                {
                    case ItemRequirementType.Level:
                        requirementLabel.Text = $"{Envir.Language.GetEnumDescription(requiredType)} <C={(User.Level >= required ? "WHITE" : "RED")}>{required}";
                        break;
                    case ItemRequirementType.MaxLevel:
                        requirementLabel.Text = $"{Envir.Language.GetEnumDescription(requiredType)} <C={(User.Level <= required ? "WHITE" : "RED")}>{required}";
                        break;
                    case ItemRequirementType.ExactLevel:
                        requirementLabel.Text = $"{Envir.Language.GetEnumDescription(requiredType)} <C={(User.Level == required ? "WHITE" : "RED")}>{required}";
                        break;
                    case ItemRequirementType.DC:
                        requirementLabel.Text = $"{Envir.Language.GetEnumDescription(requiredType)} <C={(User.Stats[StatType.MaxDC] >= required ? "WHITE" : "RED")}>{required}";
                        break;
                    case ItemRequirementType.MC:
                        requirementLabel.Text = $"{Envir.Language.GetEnumDescription(requiredType)} <C={(User.Stats[StatType.MaxMC] >= required ? "WHITE" : "RED")}>{required}";
                        break;
                    case ItemRequirementType.SC:
                        requirementLabel.Text = $"{Envir.Language.GetEnumDescription(requiredType)} <C={(User.Stats[StatType.MaxSC] >= required ? "WHITE" : "RED")}>{required}";
                        break;
                    case ItemRequirementType.AC:
                        requirementLabel.Text = $"{Envir.Language.GetEnumDescription(requiredType)} <C={(User.Stats[StatType.MaxAC] >= required ? "WHITE" : "RED")}>{required}";
                        break;
                    case ItemRequirementType.MAC:
                        requirementLabel.Text = $"{Envir.Language.GetEnumDescription(requiredType)} <C={(User.Stats[StatType.MaxMAC] >= required ? "WHITE" : "RED")}>{required}";
                        break;
                }

                offset += requirementLabel.Height;
            }

            if (item.Info.RequiredClass != RequiredMirClass.None)
            {
                // The class check always uses the local user's class. The colour is written into
                // the tag as its integer ARGB value.
                Color classColour = Functions.IsCorrectClass(User.Class, item.Info.RequiredClass) ? Color.White : Color.Red;

                DXLabelControl requirementLabel = new(InfoDisplayControl)
                {
                    XPercent = 0.5F,
                    XPivot = 0.5F,
                    Y = offset,
                    Text = $"{Envir.Language[LanguageKey.Require]} <C={classColour.ToArgb()}>{Envir.Language.GetEnumDescription(item.Info.RequiredClass)}</C>"

                };

                offset += requirementLabel.Height;
            }

            // Weight is shown only inside the requirement block, and only when it is positive.
            if (item.Info.Weight > 0)
            {
                DXLabelControl weightLabel = new(InfoDisplayControl)
                {
                    XPercent = 0.5F,
                    XPivot = 0.5F,
                    Y = offset,
                    Text = $"{Envir.Language[LanguageKey.Weight]} {item.Info.Weight}",
                };

                offset += weightLabel.Height;
            }

            offset += 3;
        }

        // Scrolls get a centred "active" line, whose translation parameter names the action the
        // scroll performs.
        if (item.Info.Type == ItemType.Scroll)
        {
            DXControl requirementSplitter = new(InfoDisplayControl)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                WidthPercent = 0.75F,
                Y = offset,
                Height = 1,
                BorderColour = InfoDisplayControl.BorderColour
            };

            offset += 6;

            DXLabelControl activeLabel = new(InfoDisplayControl)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                Y = offset,
                TextXPivot = 0.5F,
                TextXPercent = 0.5F,
                TranslationKey = LanguageKey.ScrollActive
            };

            // Each listed scroll effect maps to a verb key. Effects not listed leave
            // TranslationParameters unset.
            switch (item.Info.Effect)
            {
                case ItemEffect.RecallScroll:
                    activeLabel.TranslationParameters = new object[] { Envir.Language[LanguageKey.Recalled] };
                    break;
                case ItemEffect.TownReturnScroll:
                    activeLabel.TranslationParameters = new object[] { Envir.Language[LanguageKey.TownReturned] };
                    break;
                case ItemEffect.ScrollOfCheaterDiscovery:
                case ItemEffect.ScrollOfBattle:
                    activeLabel.TranslationParameters = new object[] { Envir.Language[LanguageKey.Summoned] };
                    break;
                case ItemEffect.ScrollOfUncertainty:
                case ItemEffect.ScrollOfRelocation:
                case ItemEffect.ScrollOfTeleportation:
                    activeLabel.TranslationParameters = new object[] { Envir.Language[LanguageKey.Teleported] };
                    break;
                case ItemEffect.RandomAssaultScroll:
                case ItemEffect.RandomPullScroll:
                case ItemEffect.RandomBuffScroll:
                    activeLabel.TranslationParameters = new object[] { Envir.Language[LanguageKey.Pulled] };
                    break;
                case ItemEffect.ScrollOfEscape:
                    activeLabel.TranslationParameters = new object[] { Envir.Language[LanguageKey.Moved] };
                    break;
                case ItemEffect.RandomClearMobsScroll:
                    activeLabel.TranslationParameters = new object[] { Envir.Language[LanguageKey.Cleared] };
                    break;
                case ItemEffect.ScrollOfAscent:
                    activeLabel.TranslationParameters = new object[] { Envir.Language[LanguageKey.Ascended] };
                    break;
                case ItemEffect.ScrollOfDescent:
                    activeLabel.TranslationParameters = new object[] { Envir.Language[LanguageKey.Descended] };
                    break;
                case ItemEffect.RandomGroundScurry:
                case ItemEffect.GroundScurryRecall:
                case ItemEffect.GroundScurryTownReturn:
                    activeLabel.TranslationParameters = new object[] { Envir.Language[LanguageKey.GroundScurried] };
                    break;
                case ItemEffect.RandomObliteration:
                    activeLabel.TranslationParameters = new object[] { Envir.Language[LanguageKey.Oblitterated] };
                    break;
                case ItemEffect.ScrollOfTimeManipulation:
                    activeLabel.TranslationParameters = new object[] { Envir.Language[LanguageKey.Manipulated] };
                    break;
            }

            offset += activeLabel.Height;
        }

        // First, gather the distinct localised names of every set that lists this item in any of
        // its three part slots.
        List<string> foundSetsNames = new();

        foreach (var set in Envir.Context.GetItems<SetInfo>())
        {
            // The negated All is true when at least one part references this item's info through
            // Item, Item2 or Item3.
            if (!set.Parts.All(x => x.Item != MouseItem.Item.Info && x.Item2 != MouseItem.Item.Info && x.Item3 != MouseItem.Item.Info))
            {
                string setName = Envir.Language.GetName(set);

                // Several sets can share a localised name, and each name is listed once so that
                // each name gets a single section.
                if (!foundSetsNames.Contains(setName))
                {
                    foundSetsNames.Add(setName);
                }
            }
        }

        foreach (string setName in foundSetsNames)
        {
            DXControl setSplitter = new(InfoDisplayControl)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                WidthPercent = 0.75F,
                Y = offset,
                Height = 1,
                BorderColour = InfoDisplayControl.BorderColour
            };

            offset += 6;

            DXLabelControl setNameLabel = new(InfoDisplayControl)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                Y = offset,
                Text = setName,
                FontSize = 16F,
                FontColour = Color.LightGreen
            };

            offset += setNameLabel.Height;

            Stats activeStats = new(), inactiveStats = new();

            // All sets with the same name are merged. Stats from sets HasSet reports as complete
            // in this item's grid are active, and the rest are inactive.
            foreach (var set in Envir.Context.GetItems<SetInfo>().Where(x => Envir.Language.GetName(x) == setName))
            {
                if (HasSet(set, MouseItem.Grid))
                {
                    activeStats.Add(set.Stats);
                }
                else
                {
                    inactiveStats.Add(set.Stats);
                }
            }

            activeStats.UpdatePairStats();
            inactiveStats.UpdatePairStats();

            // Active set bonuses are drawn in light green, with the same cooldown suffixes as the
            // item stats.
            if (!activeStats.IsEmpty)
            {
                foreach (var statPair in activeStats.Values)
                {
                    string? stat = activeStats.GetHeaderValue(Envir.Language, statPair.Key);

                    if (stat == null) continue;

                    switch (statPair.Key)
                    {
                        case StatType.TeleportationTime:
                            string ttTimeStat = TeleportationTime > Envir.ServerTime ? "<C=RED>" + Functions.GetString(TeleportationTime - Envir.ServerTime) + "</C>" : "<C=LIME>Ready</C>";
                            stat += " - " + ttTimeStat;
                            break;
                        case StatType.RevivalTime:
                            string rTimeStat = RevivalTime > Envir.ServerTime ? "<C=RED>" + Functions.GetString(RevivalTime - Envir.ServerTime) + "</C>" : "<C=LIME>Ready</C>";
                            stat += " - " + rTimeStat;
                            break;
                        case StatType.RecallTime:
                            string rcTimeStat = RecallTime > Envir.ServerTime ? "<C=RED>" + Functions.GetString(RecallTime - Envir.ServerTime) + "</C>" : "<C=LIME>Ready</C>";
                            stat += " - " + rcTimeStat;
                            break;
                    }

                    DXLabelControl statLabel = new(InfoDisplayControl)
                    {
                        XPercent = 0.5F,
                        XPivot = 0.5F,
                        Y = offset,
                        Text = stat,
                        FontColour = Color.LightGreen,
                    };

                    offset += statLabel.Height;
                }
            }

            // Inactive set bonuses use identical formatting but are drawn in gray.
            if (!inactiveStats.IsEmpty)
            {
                foreach (var statPair in inactiveStats.Values)
                {
                    string? stat = inactiveStats.GetHeaderValue(Envir.Language, statPair.Key);

                    if (stat == null) continue;

                    switch (statPair.Key)
                    {
                        case StatType.TeleportationTime:
                            string ttTimeStat = TeleportationTime > Envir.ServerTime ? "<C=RED>" + Functions.GetString(TeleportationTime - Envir.ServerTime) + "</C>" : "<C=LIME>Ready</C>";
                            stat += " - " + ttTimeStat;
                            break;
                        case StatType.RevivalTime:
                            string rTimeStat = RevivalTime > Envir.ServerTime ? "<C=RED>" + Functions.GetString(RevivalTime - Envir.ServerTime) + "</C>" : "<C=LIME>Ready</C>";
                            stat += " - " + rTimeStat;
                            break;
                        case StatType.RecallTime:
                            string rcTimeStat = RecallTime > Envir.ServerTime ? "<C=RED>" + Functions.GetString(RecallTime - Envir.ServerTime) + "</C>" : "<C=LIME>Ready</C>";
                            stat += " - " + rcTimeStat;
                            break;
                    }

                    DXLabelControl statLabel = new(InfoDisplayControl)
                    {
                        XPercent = 0.5F,
                        XPivot = 0.5F,
                        Y = offset,
                        Text = stat,
                        FontColour = Color.Gray,
                    };

                    offset += statLabel.Height;
                }
            }
        }

        // Collection targets for this exact item info that belong to a collection, used both to
        // trigger the footer and for its count line.
        List<CollectionTargetInfo> collectionTargets = Envir.Context.GetItems<CollectionTargetInfo>().Where(a => a.Collection != null && a.Item == item.Info).ToList();

        // Salvage value is half the price of the whole stack, and worthless items are forced to
        // zero.
        long salvagePrice = item.IsWorthless ? 0 : item.GetPrice(item.Amount)/2;

        // The footer splitter is drawn only if at least one of the flag lines below will be shown.
        if (item.IsBound || item.IsGameStore || item.IsWorthless || !item.IsMaterial || item.IsLocked || item.Info.BreakOnDeath || collectionTargets.Count > 0 || salvagePrice > 0)
        {
            DXControl splitter = new(InfoDisplayControl)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                WidthPercent = 0.75F,
                Y = offset,
                Height = 1,
                BorderColour = InfoDisplayControl.BorderColour
            };

            offset += 6;

            if (salvagePrice > 0)
            {
                DXLabelControl itemSalvageLabel = new(InfoDisplayControl)
                {
                    XPercent = 0.5F,
                    XPivot = 0.5F,
                    Y = offset,
                    TranslationKey = LanguageKey.ItemSalvagePrice,
                    TranslationParameters = new object[] { Envir.GoldItemInfo.Id, salvagePrice },
                    FontColour = Color.Cornsilk
                };

                offset += itemSalvageLabel.Height;
            }

            if (item.IsGameStore)
            {
                DXLabelControl itemGameStoreLabel = new(InfoDisplayControl)
                {
                    XPercent = 0.5F,
                    XPivot = 0.5F,
                    Y = offset,
                    TranslationKey = LanguageKey.GameStoreItem,
                    FontColour = Color.Lime
                };

                offset += itemGameStoreLabel.Height;
            }

            if (item.IsBound)
            {
                DXLabelControl itemBoundLabel = new(InfoDisplayControl)
                {
                    XPercent = 0.5F,
                    XPivot = 0.5F,
                    Y = offset,
                    TranslationKey = LanguageKey.ItemBound,
                    FontColour = Color.Gray
                };

                offset += itemBoundLabel.Height;
            }

            if (item.IsWorthless)
            {
                DXLabelControl itemWorthlessLabel = new(InfoDisplayControl)
                {
                    XPercent = 0.5F,
                    XPivot = 0.5F,
                    Y = offset,
                    TranslationKey = LanguageKey.ItemWorthless,
                    FontColour = Color.Gray
                };

                offset += itemWorthlessLabel.Height;
            }

            if (!item.IsMaterial)
            {
                DXLabelControl itemNotMaterialLabel = new(InfoDisplayControl)
                {
                    XPercent = 0.5F,
                    XPivot = 0.5F,
                    Y = offset,
                    TranslationKey = LanguageKey.ItemNotMaterial,
                    FontColour = Color.Gray
                };

                offset += itemNotMaterialLabel.Height;
            }

            if (item.IsLocked)
            {
                DXLabelControl itemLockedLabel = new(InfoDisplayControl)
                {
                    XPercent = 0.5F,
                    XPivot = 0.5F,
                    Y = offset,
                    TranslationKey = LanguageKey.ItemLocked,
                };

                offset += itemLockedLabel.Height;
            }

            if (item.Info.BreakOnDeath)
            {
                DXLabelControl itemDeathLabel = new(InfoDisplayControl)
                {
                    XPercent = 0.5F,
                    XPivot = 0.5F,
                    Y = offset,
                    TranslationKey = LanguageKey.ItemDeath,
                    FontColour = Color.IndianRed
                };

                offset += itemDeathLabel.Height;
            }

            if (collectionTargets.Count > 0)
            {
                // Only collections that are still open feed collectionStats, so completed ones
                // don't affect the type line.
                Stats collectionStats = new();
                collectionStats.Add(collectionTargets.Where(x => !x.Collection.Complete && !x.Complete).Select(x => x.Collection));

                DXLabelControl collectionLabel = new(InfoDisplayControl)
                {
                    XPercent = 0.5F,
                    XPivot = 0.5F,
                    Y = offset,
                    Text = $"{Envir.Language[LanguageKey.Collection]} {collectionTargets.Count(x => x.Complete || x.Collection.Complete)} / {collectionTargets.Count}",
                    FontColour = Color.Goldenrod,
                    TextXPercent = 0.5F,
                    TextXPivot = 0.5F
                };

                // The type line is added only when open collections grant stats.
                if (collectionStats.Values.Count > 0)
                {
                    if (collectionStats.Values.Count == 1)
                    {
                        // With a single stat, min and max halves are folded to their combined type
                        // (MinDC and MaxDC both show as DC). Two or more stats show the mixed-type
                        // text.
                        StatType typeStat = collectionStats.Values.First().Key switch
                        {
                            StatType.MinDC => StatType.DC,
                            StatType.MaxDC => StatType.DC,
                            StatType.MinMC => StatType.MC,
                            StatType.MaxMC => StatType.MC,
                            StatType.MinSC => StatType.SC,
                            StatType.MaxSC => StatType.SC,
                            StatType.MinAC => StatType.AC,
                            StatType.MaxAC => StatType.AC,
                            StatType.MinMAC => StatType.MAC,
                            StatType.MaxMAC => StatType.MAC,
                            _ => collectionStats.Values.First().Key,
                        };

                        collectionLabel.Text += $"\n{Envir.Language[LanguageKey.Type]}: {Envir.Language.GetEnumDescription(typeStat)}";
                    }
                    else
                    {
                        collectionLabel.Text += $"\n{Envir.Language[LanguageKey.TypeMixed]}";
                    }
                }

                offset += collectionLabel.Height;
            }
        }

        // Sizing runs after every child exists: width reaches 5 pixels past the furthest right
        // edge of any child.
        InfoDisplayControl.Width = InfoDisplayControl.Children.Max(x => x.Area.Right) + 5;

        // The width is then raised, if needed, to the widest child plus 10 pixels, to leave room
        // for children centred with XPercent.
        InfoDisplayControl.Width = Math.Max(InfoDisplayControl.Width, InfoDisplayControl.Children.Max(x => x.Width) + 10);

        // The height reaches 5 pixels past the lowest child.
        InfoDisplayControl.Height = InfoDisplayControl.Children.Max(x => x.Area.Bottom) + 5;

        // Without a control under the mouse, the panel keeps its default position.
        if (Manager.MouseControl != null)
        {
            PointF location = Manager.MouseControl.LocationToScene();

            // Prefer placing the panel to the right of the hovered control. For example, with
            // location X 400, control width 40, panel width 200 and scene width 1024, 645 fits, so
            // X becomes 447. Otherwise the panel goes to the left, 10 pixels clear.
            if (location.X + Manager.MouseControl.Width + InfoDisplayControl.Width + 5 <= Width)
            {
                InfoDisplayControl.X = location.X + Manager.MouseControl.Width + 5 + 2;
            }
            else
            {
                InfoDisplayControl.X = location.X - InfoDisplayControl.Width - 10;
            }

            // The panel drops 5 pixels below the control's top when it fits. Otherwise it is
            // pinned 10 pixels above the scene's bottom edge.
            if (location.Y + InfoDisplayControl.Height + 5 <= Height)
            {
                InfoDisplayControl.Y = location.Y + 5;
            }
            else
            {
                InfoDisplayControl.Y = Height - InfoDisplayControl.Height - 10;
            }
        }
    }
}
