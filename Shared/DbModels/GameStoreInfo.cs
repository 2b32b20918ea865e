using Newtonsoft.Json;
using Shared.Enums;
using Shared.Models;

namespace Shared.DbModels;

public class GameStoreInfo : DbObject
{
    public ItemInfo Item { get; set; }
    public ItemInfo Currency { get; set; }
    public int Amount { get; set; } = 1;
    public int Price { get; set; }
    public StoreCategory Category { get; set; }
    public RestockType Restock { get; set; } = RestockType.Unlimited;
    public int Stock { get; set; }

    /// <summary>The player's purchases of this item, linked on the client when they arrive.</summary>
    [JsonIgnore]
    public GameStoreSale Sale { get; set; }
}
