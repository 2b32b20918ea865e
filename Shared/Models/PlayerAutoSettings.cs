/*
 * Declares the auto-play options as an interface, copies them between holders by reflection, and
 * adds one packet class that carries them together with the goods to keep stocked. CopyFromTo
 * walks the properties of the interface type. Any option added to IPlayerAutoSettings is therefore
 * copied with no further code, while AutoBuyItems, which only the class declares, is never copied
 * by it.
 */
using Shared.Network.Interfaces;

namespace Shared.Models;

/// <summary>The automatic play options a player keeps on the server.</summary>
public interface IPlayerAutoSettings
{
    /// <summary>
    /// Every property declared here is copied by CopyFromTo. A property kept only on an
    /// implementing class is not.
    /// </summary>
    bool UseAutoPotion { get; set; }
    int HealthPotionTrigger { get; set; }
    int ManaPotionTrigger { get; set; }
    bool UseAutoBuffs { get; set; }
    bool UseBuffsInTown { get; set; }
    bool NoHealthReturn { get; set; }
    bool NoManaReturn { get; set; }
    bool NoDurabilityReturn { get; set; }
    bool NoAmuletReturn { get; set; }
    bool NoPoisonReturn { get; set; }
    bool BagFullReturn { get; set; }
    bool AutoBuyTown { get; set; }
    bool AutoRepairTown { get; set; }
    bool AutoSellTown { get; set; }
    bool AutoStoreTown { get; set; }
    bool FollowLeader { get; set; }
    bool KiteMonsters { get; set; }
    bool AutoTTEnd { get; set; }
    bool ReturnOnDeath { get; set; }
    bool AutoSellAdded { get; set; }
    bool AutoSellCollection1 { get; set; }
    bool AutoSellCollection2 { get; set; }
    bool AutoSellCollection3 { get; set; }
    bool AutoSellCollection4 { get; set; }
    bool AutoSellLuck1Necklace { get; set; }

}

public static class PlayerAutoSettingsExtensions
{
    /// <summary>
    /// An extension block, so CopyFromTo is called as a static member of the interface itself:
    /// IPlayerAutoSettings.CopyFromTo(from, to).
    /// </summary>
    extension(IPlayerAutoSettings)
    {
        /// <summary>Copies every option of the interface from one holder to another.</summary>
        public static void CopyFromTo(IPlayerAutoSettings from, IPlayerAutoSettings to)
        {
            // GetProperties on an interface type yields only the properties that interface
            // declares. Each value is read from one holder and written to the other, boxed as
            // object on the way. A null holder makes GetValue or SetValue throw.
            foreach (System.Reflection.PropertyInfo property in typeof(IPlayerAutoSettings).GetProperties())
                property.SetValue(to, property.GetValue(from));
        }
    }
}

/// <summary>The options travelling between client and server, with the goods kept stocked.</summary>
public class PlayerAutoSettings : IPlayerAutoSettings, IPacket
{
    /// <summary>
    /// Each of these mirrors one interface property by the same name and type, and that is what
    /// lets the reflection copy reach them.
    /// </summary>
    public bool UseAutoPotion { get; set; }
    public int HealthPotionTrigger { get; set; }
    public int ManaPotionTrigger { get; set; }
    public bool UseAutoBuffs { get; set; }
    public bool UseBuffsInTown { get; set; }
    public bool NoHealthReturn { get; set; }
    public bool NoManaReturn { get; set; }
    public bool NoDurabilityReturn { get; set; }
    public bool NoAmuletReturn { get; set; }
    public bool NoPoisonReturn { get; set; }
    public bool BagFullReturn { get; set; }
    public bool AutoBuyTown { get; set; }
    public bool AutoRepairTown { get; set; }
    public bool AutoSellTown { get; set; }
    public bool AutoStoreTown { get; set; }
    public bool FollowLeader { get; set; }
    public bool KiteMonsters { get; set; }
    public bool AutoTTEnd { get; set; }
    public bool ReturnOnDeath { get; set; }
    public bool AutoSellAdded { get; set; }
    public bool AutoSellCollection1 { get; set; }
    public bool AutoSellCollection2 { get; set; }
    public bool AutoSellCollection3 { get; set; }
    public bool AutoSellCollection4 { get; set; }
    public bool AutoSellLuck1Necklace { get; set; }
    /// <summary>
    /// The one member beyond the interface. CopyFromTo leaves it as it is in the target, so the
    /// stocked goods travel only with this class.
    /// </summary>
    public List<ClientSale> AutoBuyItems { get; set; } = new();
}
