/*
 * Runs the town trip during auto play: each Process call checks supplies, repairs and bag space,
 * records where the trip began, heads for the bind point or uses a recall item, then sells, buys
 * and repairs in that order. HasLocation, TargetLocation and TargetMapInfo carry the walking
 * destination; NeedTown marks a wanted trip and DoingTown one under way. Each town step returns
 * false while walking or waiting on a sent request, which halts DoTown for that call, and true
 * once finished or unable to act. If needs remain after every step, auto play stops and the fail
 * messages are shown.
 */
using Game.Scenes;
using DXLibrary;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Font = System.Drawing.Font;
using Point = System.Drawing.Point;

namespace Game.Models.Automation
{
    public partial class AutoTown
    {
        public GameScene Scene { get; }
        public UserObject User => Scene.User;

        /// <summary>
        /// Marks TargetLocation on TargetMapInfo as a live destination; the town steps set all
        /// three together and ClearTargetLocation resets them.
        /// </summary>
        public bool HasLocation { get; set; }
        public Point TargetLocation { get; set; }
        public MapInfo TargetMapInfo { get; set; }

        /// <summary>
        /// NeedTown means a trip is wanted but the safe zone is not yet reached; DoingTown means
        /// the town steps are running. GoToTown swaps one for the other on arrival.
        /// </summary>
        public bool NeedTown { get; set; }
        public bool DoingTown { get; set; }

        public List<ClientSale> AutoBuyItems { get; set; } = new List<ClientSale>();
        /// <summary>
        /// World object ids of NPCs that have already been sent a buy request; AutoBuy skips any
        /// NPC listed here.
        /// </summary>
        public List<long> PurchaseAttempts { get; set; } = new List<long>();

        /// <summary>
        /// Earliest game time a recall item may be used again; GoToTown sets it one second after
        /// each use.
        /// </summary>
        public DateTime NextUseTime { get; set; }

        /// <summary>
        /// Spot where the trip began, recorded on the tick that first sets NeedTown and cleared
        /// once the character is back within 5 of it.
        /// </summary>
        public MapInfo ReturnMapInfo { get; set; }
        public Point ReturnLocation { get; set; }

        /// <summary>
        /// Reason the last buy, sell or repair step could not go on, shown in chat if auto play is
        /// stopped.
        /// </summary>
        public string AutoBuyFailMessage { get; set; } = string.Empty;
        public string AutoSellFailMessage { get; set; } = string.Empty;
        public string AutoRepairFailMessage { get; set; } = string.Empty;

        /// <summary>
        /// Set when a repair or sale request is sent; while set, the matching step returns false at
        /// once, so DoTown waits on that step.
        /// </summary>
        public bool RepairPending { get; set; }
        public bool SalePending { get; set; }
        /// <summary>
        /// Last auto-sell chat line shown, which NotifyAutoSell compares against to avoid repeating
        /// it.
        /// </summary>
        private string LastAutoSellNotice { get; set; } = string.Empty;

        public AutoTown(GameScene scene)
        {
            Scene = scene;
        }

        public void Process()
        {
            // Settings are read first, since every check below depends on them.
            Scene.AutoSettingsWindow.SyncPropertiesFromUi();

            if (!Scene.AutoPlay)
            {
                // With auto play off, any destination and return point are dropped so a later
                // start begins fresh.
                ClearTargetLocation();
                ClearReturnLocation();
                return;
            }

            // Needs are checked only when no trip is wanted or running, so once NeedTown is set it
            // stays until GoToTown reaches the safe zone.
            if (!DoingTown && !NeedTown)
            {
                HasLocation = false;

                if (ReturnMapInfo == User.MapInfo && User.Location.InRange(ReturnLocation, 5))
                    ClearReturnLocation();

                if (NeedHealthPotions())
                    NeedTown = true;

                if (NeedManaPotions())
                    NeedTown = true;

                if (NeedRepair())
                    NeedTown = true;

                if (NeedPoisons())
                    NeedTown = true;

                if (NeedAmulets())
                    NeedTown = true;

                if (IsBagFull())
                    NeedTown = true;

                if (NeedTown)
                {
                    // Later ticks skip this block, so the return point is the spot where the first
                    // need was found.
                    ReturnMapInfo = User.MapInfo;
                    ReturnLocation = User.Location;
                }
            }

            // Heads for town or, when already in the safe zone, switches into DoingTown.
            if (!DoingTown && NeedTown)
                GoToTown();

            // Sellable items alone start the town steps wherever the character stands, without the
            // walk to the bind point.
            if (!DoingTown && Scene.AutoSettingsWindow.AutoSellTown && Scene.NPCSellWindow.HasAutoSellItems())
                DoingTown = true;

            // Run town stuff.
            DoTown();
        }

        /// <summary>
        /// True if any inventory or belt item has one of the given effects.
        /// </summary>
        private bool HasPotionInBags(params ItemEffect[] effects)
        {
            return Scene.InventoryWindow.Grid.Items.Any(x => effects.Contains(x.Info.Effect)) ||
                   Scene.BeltWindow.Grid.Items.Any(x => effects.Contains(x.Info.Effect));
        }

        /// <summary>
        /// Out of health potions, with the return for them switched on. Hybrid and mixed potions
        /// count, since they heal too.
        /// </summary>
        private bool NeedHealthPotions()
        {
            if (!Scene.AutoSettingsWindow.NoHealthReturn)
                return false;

            return !HasPotionInBags(ItemEffect.HealthPotion, ItemEffect.HybridPotion, ItemEffect.MixPotion);
        }

        private bool NeedManaPotions()
        {
            if (!Scene.AutoSettingsWindow.NoManaReturn)
                return false;

            return !HasPotionInBags(ItemEffect.ManaPotion, ItemEffect.HybridPotion, ItemEffect.MixPotion);
        }

        /// <summary>
        /// Checks gear for zero durability and the game's repairability flag.
        /// </summary>
        private bool NeedRepair()
        {
            if (!Scene.AutoSettingsWindow.NoDurabilityReturn)
                return false;

            // Only items whose base durability is above zero and that can be repaired count, so
            // gear with no durability never triggers a trip.
            return Scene.CharacterWindow.Grid.Items.Any(x => x?.Durability == 0 && x.Info?.Durability > 0 && x.Info.CanRepair);
        }

        private bool NeedPoisons()
        {
            if (!Scene.AutoSettingsWindow.NoPoisonReturn)
                return false;

            // Any poison or flag already equipped is enough; otherwise a trip is needed only when
            // the bag holds none.
            if (Scene.CharacterWindow.Grid.Items.Any(x =>
                    x.Info.Effect is ItemEffect.RedPoison or ItemEffect.BluePoison or ItemEffect.WhiteFlag))
                return false;

            return Scene.InventoryWindow.Grid.Items.All(x =>
                x.Info.Effect != ItemEffect.RedPoison && x.Info.Effect != ItemEffect.BluePoison && x.Info.Effect != ItemEffect.WhiteFlag);
        }

        private bool NeedAmulets()
        {
            if (!Scene.AutoSettingsWindow.NoAmuletReturn)
                return false;

            if (Scene.CharacterWindow.Grid.Items.Any(x => x.Info.Effect == ItemEffect.Amulet))
                return false;

            return Scene.InventoryWindow.Grid.Items.All(x => x.Info.Effect != ItemEffect.Amulet);
        }

        /// <summary>
        /// Checks if the bag is full using Slot stat.
        /// </summary>
        private bool IsBagFull()
        {
            if (!Scene.AutoSettingsWindow.BagFullReturn)
                return false;

            // Example: with a Slot stat of 40, a bag holding 40 items is full.
            return Scene.InventoryWindow.Grid.Items.Count >= Scene.User.Stats[StatType.Slot];
        }

        private void DoTown()
        {
            if (!DoingTown)
                return;

            // A step returning false ends this call and the next tick resumes there; a disabled
            // step only records why it did nothing.
            if (Scene.AutoSettingsWindow.AutoSellTown)
            {
                if (!AutoSell()) return;
            }
            else AutoSellFailMessage = "[Auto Sell] Auto Sell Disabled.";

            if (Scene.AutoSettingsWindow.AutoBuyTown)
            {
                if (!AutoBuy()) return;
            }
            else AutoBuyFailMessage = "[Auto Buy] Auto Buy Disabled.";

            if (Scene.AutoSettingsWindow.AutoRepairTown)
            {
                if (!AutoRepair()) return;
            }
            else AutoRepairFailMessage = "[Auto Repair] Auto Repair Disabled.";

            // Every need met and nothing left to sell ends the trip.
            if (!NeedHealthPotions() && !NeedManaPotions() && !NeedRepair() && !NeedPoisons() && !NeedAmulets() && !IsBagFull() &&
                (!Scene.AutoSettingsWindow.AutoSellTown || !Scene.NPCSellWindow.HasAutoSellItems()))
            {
                DoingTown = false;
                return;
            }

            // If the GoToTown method is true, there was an issue preventing shopping or repairs.
            if (GoToTown())
            {
                // Only the first unmet need is reported, followed by the fail message of the step
                // that would cover it.
                Scene.AutoPlayOff();
                DoingTown = false;

                if (NeedHealthPotions())
                {
                    Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = "[Auto Play] Stopped, Failed to Buy Health Potions." });
                    Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = AutoBuyFailMessage });

                    return;
                }

                if (NeedManaPotions())
                {
                    Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = "[Auto Play] Stopped, Failed to Buy Mana Potions." });
                    Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = AutoBuyFailMessage });

                    return;
                }

                if (NeedRepair())
                {
                    Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = "[Auto Play] Stopped, Failed to Repair." });
                    Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = AutoRepairFailMessage });

                    return;
                }

                if (NeedPoisons())
                {
                    Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = "[Auto Play] Stopped, Failed to Buy Poisons." });
                    Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = AutoBuyFailMessage });

                    return;
                }

                if (NeedAmulets())
                {
                    Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = "[Auto Play] Stopped, Failed to Buy Amulets." });
                    Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = AutoBuyFailMessage });

                    return;
                }

                if (IsBagFull())
                {
                    Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = "[Auto Play] Stopped, Inventory is Full." });
                    Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = AutoSellFailMessage });

                    return;
                }

                // No single need explains the stop, so all three fail messages are shown.
                Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = "[Auto Play] Stopped, Failed complete Town Actions." });
                Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = AutoBuyFailMessage });
                Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = AutoRepairFailMessage });
                Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = AutoSellFailMessage });
            }
        }

        /// <summary>
        /// Disabled NPCs and teleporter, sign post and sailor scripts are refused; repair and
        /// expert smith NPCs and any NPC with a sales list are accepted; any other NPC only if its
        /// script path starts with Templates or Caves.
        /// </summary>
        private static bool NpcSupportsSelling(NPCInfo npc)
        {
            if (npc == null || !npc.Enabled)
                return false;

            // Backslashes become slashes so a path written with either separator matches the
            // prefix checks.
            var fileName = (npc.FileName ?? string.Empty).Replace('\\', '/');
            if (fileName.StartsWith("Teleporter/", StringComparison.OrdinalIgnoreCase) ||
                fileName.StartsWith("Sign Post/", StringComparison.OrdinalIgnoreCase) ||
                fileName.StartsWith("Sailor/", StringComparison.OrdinalIgnoreCase))
                return false;

            if (npc.Flag is NPCFlag.Repair or NPCFlag.ExpertSmith)
                return true;

            if (npc.Sales != null && npc.Sales.Count > 0)
                return true;

            // Otherwise only template and cave vendor scripts.
            return fileName.StartsWith("Templates/", StringComparison.OrdinalIgnoreCase) ||
                   fileName.StartsWith("Caves/", StringComparison.OrdinalIgnoreCase);
        }

        private bool IsOnCurrentMap(NPCRespawnInfo spawn)
        {
            // Compares map ids rather than MapInfo references.
            return spawn.Map != null && User.MapInfo != null && spawn.Map.Id == User.MapInfo.Id;
        }

        private NPCObject FindMapNpc(NPCRespawnInfo spawn)
        {
            // Links a database spawn entry to the live object on the map; null when that NPC is
            // not in the map's object list.
            return Scene.MapControl.Objects.OfType<NPCObject>().FirstOrDefault(o => o.NPCRespawnInfo?.Id == spawn.Id);
        }

        private long? GetWorldNpcId(NPCRespawnInfo spawn)
        {
            return FindMapNpc(spawn)?.Id;
        }

        /// <summary>
        /// Prefers NPCs already among the map's objects, taking the least Distance within 150, with
        /// ties keeping the first found. Failing that, spawn records are tried nearest first, and
        /// the first on this map within 150 whose live object exists is returned.
        /// </summary>
        private NPCObject FindNearestSellNpc()
        {
            NPCObject best = null;
            var bestDistance = int.MaxValue;

            foreach (var npc in Scene.MapControl.Objects.OfType<NPCObject>())
            {
                if (!NpcSupportsSelling(npc.NPCInfo) || !User.Location.InRange(npc.Location, 150))
                    continue;

                var dist = User.Location.Distance(npc.Location);
                if (dist < bestDistance)
                {
                    bestDistance = dist;
                    best = npc;
                }
            }

            if (best != null)
                return best;

            foreach (var spawn in Scene.Envir.Context.GetItems<NPCRespawnInfo>().OrderBy(x => User.Location.Distance(new Point(x.X, x.Y))))
            {
                if (!NpcSupportsSelling(spawn.NPC) || !IsOnCurrentMap(spawn) ||
                    !User.Location.InRange(new Point(spawn.X, spawn.Y), 150))
                    continue;

                var mapNpc = FindMapNpc(spawn);
                if (mapNpc != null)
                    return mapNpc;
            }

            return null;
        }

        /// <summary>
        /// Shows a chat line only when it differs from the last one, so the walking notice is not
        /// repeated every tick.
        /// </summary>
        private void NotifyAutoSell(string message)
        {
            if (LastAutoSellNotice == message)
                return;

            LastAutoSellNotice = message;
            Scene.ReceiveMessage(new ChatMessage { Type = MessageType.System, Message = message });
        }

        private bool AutoSell()
        {
            if (SalePending)
                return false;

            if (!Scene.NPCSellWindow.HasAutoSellItems())
            {
                AutoSellFailMessage = "[Auto Sell] No items to sell.";
                // Returning true with nothing to sell lets DoTown move on to buying.
                return true;
            }

            var target = FindNearestSellNpc();
            if (target?.NPCRespawnInfo == null)
            {
                AutoSellFailMessage = "[Auto Sell] No NPC to sell items to.";
                NotifyAutoSell(AutoSellFailMessage);
                return true;
            }

            var npcSpawn = target.NPCRespawnInfo;
            var npcPoint = new Point(npcSpawn.X, npcSpawn.Y);
            // Walks to the spawn point, not the live position, and sends the sale only once within
            // 10 of it.
            if (!User.Location.InRange(npcPoint, 10))
            {
                HasLocation = true;
                TargetLocation = npcPoint;
                TargetMapInfo = npcSpawn.Map;
                NotifyAutoSell("[Auto Sell] Walking to vendor...");
                return false;
            }

            var sendItems = new SystemAutoSell
            {
                Id = target.Id,
                Items = Scene.NPCSellWindow.GetAutoSellItems(),
            };

            if (sendItems.Items == null || sendItems.Items.Count == 0)
            {
                AutoSellFailMessage = "[Auto Sell] No items to sell.";
                return true;
            }

            Scene.Envir.Enqueue(sendItems);
            SalePending = true;
            // Clearing the remembered notice lets the same messages appear again on the next trip.
            LastAutoSellNotice = string.Empty;
            AutoSellFailMessage = "[Auto Sell] Sale pending.";
            // False keeps DoTown on selling until SalePending is cleared.
            return false;
        }

        private bool AutoBuy()
        {
            NPCRespawnInfo npc = null;

            // A full bag ends buying at once with true.
            if (Scene.InventoryWindow.Grid.Items.Count >= Scene.User.Stats[StatType.Slot])
            {
                AutoBuyFailMessage = "[Auto Buy] Inventory is full.";
                return true;
            }

            // First pass: among items still short, find the nearest NPC selling one of them that
            // lies on this map within 150, is present on the map and has not yet been sent a
            // request.
            foreach (var item in AutoBuyItems)
            {
                if (item.AutoBuyAmount == 0) continue;

                if (!item.Info.CanAutoBuy) continue;
                if (item.Info.NPC == null) continue;

                if (Scene.InventoryWindow.HasItem(item.Info.Item, item.AutoBuyAmount)) continue;

                if (!Scene.InventoryWindow.CanGainItem(new UserItem(item.Info) { Amount = 1 })) continue;

                // Example: a target of 20 with 6 in the bag gives 14; with restocking, Stock 10
                // and PurchaseCount 7 cap it at 3.
                var amount = Math.Max(0L, item.AutoBuyAmount - Scene.InventoryWindow.GetAmount(item.Info.Item));

                if (item.Info.Restock != RestockType.None)
                    amount = Math.Min(amount, item.Info.Stock - item.PurchaseCount);

                if (amount <= 0) continue;

                // Skips the item when the bag lacks Price times amount of its currency.
                if (!Scene.InventoryWindow.HasItem(item.Info.Currency, item.Info.Price * amount)) continue;

                NPCRespawnInfo tempNPC = null;

                foreach (var spawn in item.Info.NPC.Respawns.OrderBy(x => User.Location.Distance(new Point(x.X, x.Y))))
                {
                    if (spawn.Map != Scene.User.MapInfo || !User.Location.InRange(new Point(spawn.X, spawn.Y), 150))
                        continue;

                    tempNPC = spawn;
                    break;
                }

                if (tempNPC == null) continue;

                var npcId = GetWorldNpcId(tempNPC);
                if (!npcId.HasValue)
                    continue;
                if (PurchaseAttempts.Contains(npcId.Value)) continue;

                if (npc == null)
                {
                    npc = tempNPC;
                    continue;
                }

                // Equal distances keep the earlier candidate.
                if (Functions.Distance(new Point(npc.X, npc.Y), User.Location) <= Functions.Distance(new Point(tempNPC.X, tempNPC.Y), User.Location))
                    continue;

                npc = tempNPC;
            }

            // With no NPC left, true is returned only if nothing was ever requested; after a
            // request has gone out, false holds DoTown on buying.
            if (npc == null)
            {
                if (PurchaseAttempts.Count == 0)
                    AutoBuyFailMessage = "[Auto Buy] No NPC to buy items from.";

                return PurchaseAttempts.Count == 0;
            }

            var worldNpcId = GetWorldNpcId(npc);
            if (!worldNpcId.HasValue)
            {
                AutoBuyFailMessage = "[Auto Buy] No NPC to buy items from.";
                return true;
            }

            // Buying needs the character within 8 of the spawn point.
            if (!User.Location.InRange(new Point(npc.X, npc.Y), 8))
            {
                HasLocation = true;
                TargetLocation = new Point(npc.X, npc.Y);
                TargetMapInfo = npc.Map;

                return false;
            }

            // Recording the NPC first means later passes skip it and turn to another vendor, if
            // any.
            PurchaseAttempts.Add(worldNpcId.Value);

            SystemAutoBuyItems sendItems = new SystemAutoBuyItems
            {
                Id = worldNpcId.Value,
            };

            // Second pass: request every item this NPC's NPCInfo sells, with amounts worked out as
            // in the first pass.
            foreach (var item in AutoBuyItems)
            {
                if (item.AutoBuyAmount <= 0) continue;
                if (item.Info.NPC != npc.NPC) continue;

                var amount = Math.Max(0L, item.AutoBuyAmount - Scene.InventoryWindow.GetAmount(item.Info.Item));

                if (item.Info.Restock != RestockType.None)
                    amount = Math.Min(amount, item.Info.Stock - item.PurchaseCount);

                if (amount <= 0) continue;

                sendItems.BuyList.Add(new ItemAmount { Id = item.Info.Id, Amount = (int)amount });
            }

            if (sendItems.BuyList.Count == 0)
            {
                AutoBuyFailMessage = "[Auto Buy] No items to buy.";
                return true;
            }

            Scene.Envir.Enqueue(sendItems);

            // False keeps DoTown on buying; the next tick looks for a vendor not yet tried.
            return false;
        }

        private bool AutoRepair()
        {
            NPCRespawnInfo npc = null;

            if (RepairPending)
                return false;

            // Equipped items below full durability that can be repaired, torches excluded; these
            // are the ones sent for repair.
            var repairItems = Scene.CharacterWindow.Grid.Items.Where(x => x.Durability < x.Info.Durability && x.Info.CanRepair && x.Info.Type != ItemType.Torch).ToList();
            var repairCost = 0;
            var itemCount = 0;
            var repairCount = 0;

            // Weapons' repair cost is multiplied by 3.

            foreach (var item in Scene.CharacterWindow.Grid.Items)
            {
                if (item.Durability >= item.Info.Durability || !item.Info.CanRepair) continue;

                repairCount++;
                // Worthless items still count toward repairCount but add no cost.
                if (item.IsWorthless) continue;

                // Cost scales with missing durability: price 3000, maximum 100 and current 40 give
                // 3000 / 3 / 100 × 60 = 600.
                var cost = (int)(item.GetPrice(item.Amount) / 3F / item.Info.Durability * (item.Info.Durability - item.Durability));

                if (item.Info.Type == ItemType.Weapon) cost *= 3;

                repairCost += cost;
            }

            if (repairCount == 0)
            {
                AutoRepairFailMessage = "[Auto Repair] No items to repair.";
                return true;
            }

            // The estimate is checked against gold before any NPC is sought, so a shortfall ends
            // repairs with true.
            if (repairCost > Scene.Gold)
            {
                AutoRepairFailMessage = "[Auto Repair] Not enough gold to repair.";
                return true;
            }

            // Takes the nearest repair-flag NPC spawn on this map within 150.
            foreach (var spawn in Scene.Envir.Context.GetItems<NPCRespawnInfo>().OrderBy(x => User.Location.Distance(new Point(x.X, x.Y))))
            {
                if (spawn.NPC == null || spawn.NPC.Flag != NPCFlag.Repair || spawn.Map != Scene.User.MapInfo || !User.Location.InRange(new Point(spawn.X, spawn.Y), 150))
                    continue;

                npc = spawn;
                break;
            }

            if (npc == null)
            {
                AutoRepairFailMessage = "[Auto Repair] No NPC to repair items.";
                return true;
            }

            var worldRepairId = GetWorldNpcId(npc);
            if (!worldRepairId.HasValue)
            {
                AutoRepairFailMessage = "[Auto Repair] No NPC to repair items.";
                return true;
            }

            // Walks until within 10 of the spawn point, then sends one request for all items.
            if (!User.Location.InRange(new Point(npc.X, npc.Y), 10))
            {
                HasLocation = true;
                TargetLocation = new Point(npc.X, npc.Y);
                TargetMapInfo = npc.Map;

                return false;
            }

            SystemAutoItemRepair sendItems = new SystemAutoItemRepair
            {
                Id = worldRepairId.Value,
                Items = repairItems.Select(x => new ItemGrid { Id = x.Id, Grid = GridType.Equipment }).ToList(),
            };

            Scene.Envir.Enqueue(sendItems);
            RepairPending = true;

            return false;
        }

        /// <summary>
        /// Returns true only inside the safe zone, where the trip becomes DoingTown; otherwise it
        /// uses a recall item or sets the bind point as the destination and returns false.
        /// </summary>
        public bool GoToTown()
        {
            Scene.AutoAttack.ClearTarget();

            // Recall is tried only when the bind point is unknown, on another map or more than 50
            // away.
            if (Scene.BindPoint == null ||
                Scene.BindPoint.Map != Scene.User.MapInfo ||
                !Scene.User.Location.InRange(Scene.BindPoint.X, Scene.BindPoint.Y, 50))
            {
                foreach (var item in Scene.InventoryWindow.Grid.Items)
                {
                    if (item.Info.Effect != ItemEffect.RecallPortable) continue;

                    if (Scene.Manager.GameTime < NextUseTime) continue;

                    // When the character cannot move, it waits without using the item.
                    if (!User.CanMove) return false;

                    Scene.Envir.Enqueue(new ItemUse
                    {
                        Grid = item.Grid,
                        Slot = item.Slot,
                        Id = item.Id,
                        UseAmount = 1
                    });

                    NextUseTime = Scene.Manager.GameTime.AddSeconds(1);
                    return false;
                }
            }

            // No bind point and no usable recall item leaves nowhere to go.
            if (Scene.BindPoint == null)
                return false;

            if (InSafeZone())
            {
                DoingTown = true;
                NeedTown = false;
                // Sets the auto hunt return time five seconds ahead of the current game time.
                Scene.AutoMove.AutoHuntReturnTime = Scene.Manager.GameTime.AddSeconds(5);
                ClearTargetLocation();

                // Stores items through the storage window's quick store button when that setting
                // is on.
                if (Scene.AutoSettingsWindow.AutoStoreTown)
                    Scene.StorageWindow.QuickStoreButton.InvokeMouseClick();

                return true;
            }

            HasLocation = true;
            TargetLocation = new Point(Scene.BindPoint.X, Scene.BindPoint.Y);
            TargetMapInfo = Scene.BindPoint.Map;

            return false;

        }

        public bool InSafeZone()
        {
            return Scene.IsInSafeZone();
        }

        public void ClearTargetLocation()
        {
            HasLocation = false;
            TargetLocation = default;
            TargetMapInfo = null;
        }

        public void ClearReturnLocation()
        {
            // Also clears HasLocation, so any current destination is abandoned.
            HasLocation = false;
            ReturnMapInfo = null;
            ReturnLocation = Point.Empty;
        }
    }
}
