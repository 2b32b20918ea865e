/*
 * Uses consumables automatically on each Process call: potions when health or mana drops to a
 * percentage trigger, and buff items whose buff is not already showing. Potions are searched in
 * the auto-potions grid, then the belt, then the inventory, each in slot order, and the first
 * matching item that Scene.UseItem accepts is used. Buffs come only from the auto-buffs grid, and
 * at most one buff item is used per call.
 */
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Game.Scenes;

namespace Game.Models.Automation;

/// <summary>
/// Automatically uses potions and buffs from the belt/inventory/auto-settings grid.
/// </summary>
public class AutoConsumables(GameScene scene)
{
    public GameScene Scene { get; } = scene;
    public UserObject User => Scene.User;

    public void Process()
    {
        if (User.Dead) return;

        // Syncing first makes the toggles and trigger values read below match what the open window
        // currently shows.
        if (Scene.AutoSettingsWindow.IsVisible)
            Scene.AutoSettingsWindow.SyncPropertiesFromUi();

        if (IsAutoPotionEnabled())
            ProcessPotions();

        if (IsAutoBuffsEnabled() && ShouldUseAutoBuffs())
            ProcessBuffs();
    }

    private bool IsAutoPotionEnabled() => Scene.AutoSettingsWindow.UseAutoPotion;

    private bool IsAutoBuffsEnabled() => Scene.AutoSettingsWindow.UseAutoBuffs;

    /// <summary>
    /// Buffs run whenever auto play is on; otherwise they run only when the in-town option is set
    /// and the user is inside a safe zone.
    /// </summary>
    private bool ShouldUseAutoBuffs()
    {
        if (Scene.AutoPlay)
            return true;

        return Scene.AutoSettingsWindow.UseBuffsInTown && Scene.AutoTown.InSafeZone();
    }

    private void ProcessPotions()
    {
        var healthTrigger = Scene.AutoSettingsWindow.HealthPotionTrigger;
        var manaTrigger = Scene.AutoSettingsWindow.ManaPotionTrigger;

        // Health goes first and returns only if a potion was actually used, so when no health
        // potion is usable, mana is still checked in the same call. A trigger of 0 or less skips
        // that check.
        if (healthTrigger > 0 && NeedsHealthPotion(healthTrigger) && TryUsePotion(true))
            return;

        if (manaTrigger > 0 && NeedsManaPotion(manaTrigger))
            TryUsePotion(false);
    }

    private bool NeedsHealthPotion(int trigger)
    {
        var maxHealth = User.Stats[StatType.HP];
        if (maxHealth <= 0 || User.CurrentHealth >= maxHealth) return false;
        // Percent uses integer division: 450 of 1000 HP gives 45, which fires a trigger of 50; 509
        // gives 50 and still fires, 510 gives 51 and does not. A full bar or a maximum of zero
        // never fires.
        return (User.CurrentHealth * 100 / maxHealth) <= trigger;
    }

    private bool NeedsManaPotion(int trigger)
    {
        var maxMana = User.Stats[StatType.MP];
        if (maxMana <= 0 || User.CurrentMana >= maxMana) return false;
        return (User.CurrentMana * 100 / maxMana) <= trigger;
    }

    private bool TryUsePotion(bool isHealth)
    {
        foreach (var item in GetPotionSources())
        {
            if (!MatchesPotionNeed(item.Info.Effect, isHealth)) continue;
            if (Scene.UseItem(item)) return true;
        }

        return false;
    }

    /// <summary>
    /// The sequence is lazy, so sources after the first accepted item are not enumerated.
    /// </summary>
    private IEnumerable<UserItem> GetPotionSources()
    {
        foreach (var item in Scene.AutoSettingsWindow.AutoPotionsGrid.Items.OrderBy(x => x.Slot))
            yield return item;

        foreach (var item in Scene.BeltWindow.Grid.Items.OrderBy(x => x.Slot))
            yield return item;

        foreach (var item in Scene.InventoryWindow.Grid.Items.OrderBy(x => x.Slot))
            yield return item;
    }

    private static bool MatchesPotionNeed(ItemEffect effect, bool isHealth)
    {
        // A mix potion counts for both health and mana.
        if (effect == ItemEffect.MixPotion) return true;
        return isHealth
            ? effect == ItemEffect.Health || effect == ItemEffect.MaxHealthAmount
            : effect == ItemEffect.Mana || effect == ItemEffect.MaxManaAmount;
    }

    private void ProcessBuffs()
    {
        foreach (var item in Scene.AutoSettingsWindow.AutoBuffsGrid.Items.OrderBy(x => x.Slot))
        {
            if (!item.Info.CanAutoBuff) continue;

            var buff = GetBuffType(item.Info.Effect);
            // Effects without a mapped buff give None, so such items are not checked against
            // active buffs and are used whenever they are reached.
            if (buff != BuffType.None && User.VisibleBuffs.Contains(buff)) continue;

            if (Scene.UseItem(item)) return;
        }
    }

    /// <summary>
    /// Maps an item effect to the buff it grants so ProcessBuffs can tell whether it is already
    /// active; unlisted effects give None.
    /// </summary>
    private static BuffType GetBuffType(ItemEffect effect) => effect switch
    {
        ItemEffect.WingsOfAman => BuffType.WingsOfAman,
        ItemEffect.SkillCrack => BuffType.SkillCrack,
        ItemEffect.VampireSkill => BuffType.VampireSkill,
        ItemEffect.ElementalStar => BuffType.ElementalStar,
        ItemEffect.Moondelight => BuffType.Moondelight,
        ItemEffect.GreaterDragonPowder => BuffType.Danger,
        ItemEffect.GreaterFortunePotion => BuffType.Fortune,
        ItemEffect.loaLuckClover => BuffType.ProtectClover,
        ItemEffect.Aegis => BuffType.DarkShield,
        ItemEffect.VirtueReserve => BuffType.VirtueReserve,
        ItemEffect.WarRiocConvergence => BuffType.WarriorProtectionBuff,
        ItemEffect.SorceryConvergence => BuffType.WizardProtectionBuff,
        ItemEffect.TaoistConvergence => BuffType.TaoistProtectionBuff,
        ItemEffect.AssassinConvergence => BuffType.AssassinProtectionBuff,
        ItemEffect.ArcherConvergence => BuffType.ArcherProtectionBuff,
        _ => BuffType.None
    };
}
