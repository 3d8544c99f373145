// Stand-in for MoreMountains.InventoryEngine.InventorySlot (MoreMountains InventoryEngine): a button showing one slot of
// an inventory display; its actions ask the inventory to use, equip or drop the item in that slot.
using UnityEngine;
using UnityEngine.UI;

namespace MoreMountains.InventoryEngine
{
    public class InventorySlot : Button
    {
        public InventoryDisplay ParentInventoryDisplay;
        public int Index;

        protected virtual Inventory SlotInventory => ParentInventoryDisplay != null ? ParentInventoryDisplay.TargetInventory : null;

        /// <summary>The item in this slot, or null.</summary>
        public virtual InventoryItem SlotItem
        {
            get
            {
                Inventory inventory = SlotInventory;
                if (inventory == null || inventory.Content == null || Index < 0 || Index >= inventory.Content.Length)
                {
                    return null;
                }
                return inventory.Content[Index];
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
