// Stand-in for MoreMountains.InventoryEngine.SerializedInventory (MoreMountains InventoryEngine): what an inventory
// save file holds: per slot the item ID (empty for an empty slot) and the quantity.
using System;

namespace MoreMountains.InventoryEngine
{
    [Serializable]
    public class SerializedInventory
    {
        public Inventory.InventoryTypes InventoryType;
        public bool DrawContentInInspector;
        public string[] ContentType;
        public int[] ContentQuantity;
    }
}
