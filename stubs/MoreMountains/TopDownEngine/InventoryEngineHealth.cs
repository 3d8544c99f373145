// Stand-in for MoreMountains.TopDownEngine.InventoryEngineHealth (MoreMountains TopDownEngine): a usable item that heals
// the owner of its inventory by HealthBonus.
using MoreMountains.InventoryEngine;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class InventoryEngineHealth : InventoryItem
    {
        [Header("Health")]
        public float HealthBonus;

        public override bool Use(string playerID)
        {
            Inventory inventory = TargetInventory(playerID);
            if (inventory == null || inventory.Owner == null)
            {
                return false;
            }
            Health health = inventory.Owner.GetComponent<Health>();
            if (health == null)
            {
                return false;
            }
            health.ReceiveHealth(HealthBonus, inventory.gameObject);
            return true;
        }
    }
}
