// Stand-in for MoreMountains.TopDownEngine.InventoryWeapon (MoreMountains TopDownEngine): an inventory item that, when
// equipped, puts its weapon in the owner character's hands (CharacterHandleWeapon) and removes it when unequipped.
using MoreMountains.InventoryEngine;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class InventoryWeapon : InventoryItem
    {
        [Header("Weapon")]
        public Weapon EquippableWeapon;

        public override bool Equip(string playerID)
        {
            CharacterHandleWeapon handleWeapon = FindHandleWeapon(playerID);
            if (handleWeapon != null)
            {
                handleWeapon.ChangeWeapon(EquippableWeapon, ItemID);
            }
            return true;
        }

        public override bool UnEquip(string playerID)
        {
            CharacterHandleWeapon handleWeapon = FindHandleWeapon(playerID);
            if (handleWeapon != null && handleWeapon.CurrentWeapon != null && handleWeapon.CurrentWeapon.WeaponID == ItemID)
            {
                handleWeapon.ChangeWeapon(null, "");
            }
            return true;
        }

        /// <summary>The weapon handler of the character owning the equipment (or the item's) inventory.</summary>
        protected virtual CharacterHandleWeapon FindHandleWeapon(string playerID)
        {
            Inventory inventory = TargetEquipmentInventory(playerID);
            if (inventory == null || inventory.Owner == null)
            {
                inventory = TargetInventory(playerID);
            }
            if (inventory == null || inventory.Owner == null)
            {
                return null;
            }
            return inventory.Owner.GetComponentInChildren<CharacterHandleWeapon>();
        }
    }
}
