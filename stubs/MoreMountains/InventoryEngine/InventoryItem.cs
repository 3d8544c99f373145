// Stand-in for MoreMountains.InventoryEngine.InventoryItem (MoreMountains InventoryEngine, as edited by the game): the item
// definition asset. Inventories hold copies of it with their own Quantity; Use/Equip/UnEquip are the hooks item
// subclasses override.
using UnityEngine;

namespace MoreMountains.InventoryEngine
{
    public class InventoryItem : ScriptableObject
    {
        [Header("ID and Target")]
        public string ItemID;
        public string TargetInventoryName = "MainInventory";
        public bool ForceSlotIndex = false;
        public int TargetIndex = 0;

        [Header("Properties")]
        public bool Usable = false;
        public bool Consumable = true;
        public bool Equippable = false;
        public bool Droppable = true;

        [Header("Basic info")]
        public string ItemName;
        public string ShortDescription;
        [TextArea]
        public string Description;
        public ItemClasses ItemClass;

        [Header("Image")]
        public Sprite Icon;

        [Header("Store")]
        public int PrizeInStore;

        [Header("Inventory properties")]
        public int Quantity = 1;
        public int MaximumStack = 1;

        [Header("Equippable")]
        public string TargetEquipmentInventoryName;

        [Header("Drop")]
        public GameObject Prefab;

        /// <summary>True when the item is null or has no ID (an empty slot).</summary>
        public static bool IsNull(InventoryItem item)
        {
            if (item == null)
            {
                return true;
            }
            return string.IsNullOrEmpty(item.ItemID);
        }

        /// <summary>A separate instance of this definition, with the same name and values.</summary>
        public virtual InventoryItem Copy()
        {
            string itemName = name;
            InventoryItem clone = Object.Instantiate(this);
            clone.name = itemName;
            return clone;
        }

        /// <summary>The inventory this item goes to for the given player.</summary>
        public virtual Inventory TargetInventory(string playerID)
        {
            if (string.IsNullOrEmpty(TargetInventoryName))
            {
                return null;
            }
            return Inventory.FindInventory(TargetInventoryName, playerID);
        }

        /// <summary>The inventory this item moves to when equipped, for the given player.</summary>
        public virtual Inventory TargetEquipmentInventory(string playerID)
        {
            if (string.IsNullOrEmpty(TargetEquipmentInventoryName))
            {
                return null;
            }
            return Inventory.FindInventory(TargetEquipmentInventoryName, playerID);
        }

        public virtual bool IsUsable => Usable;

        public virtual bool IsEquippable => Equippable;

        /// <summary>Called when the item is picked; the base accepts it.</summary>
        public virtual bool Pick(string playerID)
        {
            return true;
        }

        /// <summary>What happens when the item is used; the base has no effect and succeeds.</summary>
        public virtual bool Use(string playerID)
        {
            return true;
        }

        /// <summary>What happens when the item is equipped; the base has no effect and succeeds.</summary>
        public virtual bool Equip(string playerID)
        {
            return true;
        }

        /// <summary>What happens when the item is unequipped; the base has no effect and succeeds.</summary>
        public virtual bool UnEquip(string playerID)
        {
            return true;
        }
    }
}
