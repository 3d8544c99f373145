// Stand-in for MoreMountains.InventoryEngine.InventorySlot (MoreMountains InventoryEngine): a button showing one slot of
// an inventory display (its parent), the one at its place among the display's slots; its actions ask the inventory to
// use, equip or drop the item in that slot.
using UnityEngine;
using UnityEngine.UI;

namespace MoreMountains.InventoryEngine
{
    public class InventorySlot : Button
    {
        /// <summary>The display holding this slot (its parent).</summary>
        protected InventoryDisplay ParentInventoryDisplay => GetComponentInParent<InventoryDisplay>();

        /// <summary>The slot's place among its display's slots: the index of the inventory content it shows.</summary>
        protected int Index
        {
            get
            {
                InventoryDisplay display = ParentInventoryDisplay;
                return display != null ? System.Array.IndexOf(display.GetComponentsInChildren<InventorySlot>(true), this) : -1;
            }
        }

        protected virtual Inventory SlotInventory => ParentInventoryDisplay != null ? ParentInventoryDisplay.TargetInventory : null;

        /// <summary>The item in this slot, or null.</summary>
        protected virtual InventoryItem SlotItem
        {
            get
            {
                Inventory inventory = SlotInventory;
                int index = Index;
                if (inventory == null || inventory.Content == null || index < 0 || index >= inventory.Content.Length)
                {
                    return null;
                }
                return inventory.Content[index];
            }
        }

        public virtual bool Usable()
        {
            return !InventoryItem.IsNull(SlotItem) && SlotItem.IsUsable;
        }

        public virtual bool Equippable()
        {
            return !InventoryItem.IsNull(SlotItem) && SlotItem.IsEquippable;
        }

        public virtual bool Droppable()
        {
            return !InventoryItem.IsNull(SlotItem) && SlotItem.Droppable;
        }

        public virtual void Use()
        {
            if (!Usable())
            {
                return;
            }
            Inventory inventory = SlotInventory;
            MMInventoryEvent.Trigger(MMInventoryEventType.UseRequest, this, inventory.name, SlotItem, 0, Index, inventory.PlayerID);
        }

        public virtual void Equip()
        {
            if (!Equippable())
            {
                return;
            }
            Inventory inventory = SlotInventory;
            MMInventoryEvent.Trigger(MMInventoryEventType.EquipRequest, this, inventory.name, SlotItem, 0, Index, inventory.PlayerID);
        }

        public virtual void Drop()
        {
            if (!Droppable())
            {
                return;
            }
            SlotInventory.DropItem(SlotItem, Index, this);
        }
    }
}
