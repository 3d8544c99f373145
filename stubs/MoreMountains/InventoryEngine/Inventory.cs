// Stand-in for MoreMountains.InventoryEngine.Inventory (MoreMountains InventoryEngine, as edited by the game): a named,
// per-player inventory of item copies with quantities. Adds (stacking, then free slots), removes, uses, equips and
// unequips (moving items to and from the equipment inventory), saves and loads itself per folder through
// MMSaveLoadManager, and applies the Pick events aimed at it (positive quantity adds, negative removes), raising
// MMInventoryEvents with the Source of the movement.
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.InventoryEngine
{
    public class Inventory : MonoBehaviour, MMEventListener<MMInventoryEvent>, MMEventListener<MMGameEvent>
    {
        public enum InventoryTypes
        {
            Main,
            Equipment
        }

        /// <summary>Every inventory alive, registered on Awake and removed on destroy.</summary>
        public static List<Inventory> RegisteredInventories;

        /// <summary>Folder the inventories save into (the game points it at a per-user folder).</summary>
        public static string _saveFolderName = "InventoryEngine/";

        [Header("Player ID")]
        public string PlayerID = "Player1";

        [Header("Content")]
        public InventoryItem[] Content;

        [Header("Inventory Type")]
        public InventoryTypes InventoryType = InventoryTypes.Main;

        [Header("Persistence")]
        public bool Persistent = true;

        [Header("Debug")]
        public bool DrawContentInInspector = false;

        /// <summary>The character this inventory belongs to, once set.</summary>
        public GameObject Owner { get; protected set; }

        protected static string _saveFileExtension = ".inventory";
        protected static string _resourceItemPath = "Items/";
        protected InventoryItem _loadedInventoryItem;

        private ItemSourceType _currentSource = ItemSourceType.Default;

        /// <summary>True when no slot is empty.</summary>
        public bool IsFull => Content == null || !System.Array.Exists(Content, InventoryItem.IsNull);

        /// <summary>The inventory with this name and player ID, or null.</summary>
        public static Inventory FindInventory(string inventoryName, string playerID)
        {
            if (inventoryName == null || RegisteredInventories == null)
            {
                return null;
            }
            foreach (Inventory inventory in RegisteredInventories)
            {
                if (inventory != null && inventory.name == inventoryName && inventory.PlayerID == playerID)
                {
                    return inventory;
                }
            }
            return null;
        }

        protected virtual void Awake()
        {
            if (RegisteredInventories == null)
            {
                RegisteredInventories = new List<Inventory>();
            }
            RegisteredInventories.RemoveAll(inventory => inventory == null);
            if (!RegisteredInventories.Contains(this))
            {
                RegisteredInventories.Add(this);
            }
            if (Content == null)
            {
                Content = new InventoryItem[0];
            }
        }

        protected virtual void Start()
        {
            if (Persistent)
            {
                LoadAndNotify();
            }
        }

        protected virtual void OnEnable()
        {
            this.MMEventStartListening<MMInventoryEvent>();
            this.MMEventStartListening<MMGameEvent>();
        }

        protected virtual void OnDisable()
        {
            this.MMEventStopListening<MMInventoryEvent>();
            this.MMEventStopListening<MMGameEvent>();
        }

        protected virtual void OnDestroy()
        {
            if (RegisteredInventories != null)
            {
                RegisteredInventories.Remove(this);
            }
        }

        public virtual void SetOwner(GameObject newOwner)
        {
            Owner = newOwner;
        }

        /// <summary>
        /// Adds the quantity: first onto stacks of the same item (up to MaximumStack), then into free slots.
        /// Returns false when nothing valid was asked or not everything fitted.
        /// </summary>
        public virtual bool AddItem(InventoryItem itemToAdd, int quantity)
        {
            if (InventoryItem.IsNull(itemToAdd) || quantity <= 0 || Content == null)
            {
                return false;
            }

            int maximumStack = Mathf.Max(1, itemToAdd.MaximumStack);
            int remaining = quantity;

            for (int i = 0; i < Content.Length && remaining > 0; i++)
            {
                InventoryItem slot = Content[i];
                if (!InventoryItem.IsNull(slot) && slot.ItemID == itemToAdd.ItemID && slot.Quantity < maximumStack)
                {
                    int added = Mathf.Min(maximumStack - slot.Quantity, remaining);
                    slot.Quantity += added;
                    remaining -= added;
                }
            }

            for (int i = 0; i < Content.Length && remaining > 0; i++)
            {
                if (InventoryItem.IsNull(Content[i]))
                {
                    int added = Mathf.Min(maximumStack, remaining);
                    Content[i] = itemToAdd.Copy();
                    Content[i].Quantity = added;
                    remaining -= added;
                }
            }

            int addedTotal = quantity - remaining;
            if (addedTotal > 0)
            {
                MMInventoryEvent.Trigger(MMInventoryEventType.ItemPicked, null, name, itemToAdd, addedTotal, 0, PlayerID, _currentSource);
                MMInventoryEvent.Trigger(MMInventoryEventType.ContentChanged, null, name, null, 0, 0, PlayerID, _currentSource);
            }
            return remaining == 0;
        }

        /// <summary>
        /// Adds the quantity into the given slot: onto the same item there, or into it when empty.
        /// </summary>
        public virtual bool AddItemAt(InventoryItem itemToAdd, int quantity, int destinationIndex)
        {
            if (InventoryItem.IsNull(itemToAdd) || quantity <= 0 || Content == null || destinationIndex < 0 || destinationIndex >= Content.Length)
            {
                return false;
            }

            int maximumStack = Mathf.Max(1, itemToAdd.MaximumStack);
            InventoryItem slot = Content[destinationIndex];
            int added;
            if (InventoryItem.IsNull(slot))
            {
                added = Mathf.Min(maximumStack, quantity);
                Content[destinationIndex] = itemToAdd.Copy();
                Content[destinationIndex].Quantity = added;
            }
            else if (slot.ItemID == itemToAdd.ItemID)
            {
                added = Mathf.Min(maximumStack - slot.Quantity, quantity);
                if (added <= 0)
                {
                    return false;
                }
                slot.Quantity += added;
            }
            else
            {
                return false;
            }

            MMInventoryEvent.Trigger(MMInventoryEventType.ItemPicked, null, name, itemToAdd, added, destinationIndex, PlayerID, _currentSource);
            MMInventoryEvent.Trigger(MMInventoryEventType.ContentChanged, null, name, null, 0, 0, PlayerID, _currentSource);
            return added == quantity;
        }

        /// <summary>Removes the quantity of the item with this ID, across slots (last slots first).</summary>
        public virtual bool RemoveItemByID(string itemID, int quantity)
        {
            if (string.IsNullOrEmpty(itemID) || quantity <= 0 || Content == null)
            {
                return false;
            }

            InventoryItem removedItem = null;
            int remaining = quantity;
            for (int i = Content.Length - 1; i >= 0 && remaining > 0; i--)
            {
                InventoryItem slot = Content[i];
                if (!InventoryItem.IsNull(slot) && slot.ItemID == itemID)
                {
                    removedItem = slot;
                    remaining -= TakeFromSlot(i, remaining);
                }
            }

            int removedTotal = quantity - remaining;
            if (removedTotal <= 0)
            {
                return false;
            }
            MMInventoryEvent.Trigger(MMInventoryEventType.ItemRemovedFromInventory, null, name, removedItem, -removedTotal, 0, PlayerID, _currentSource);
            MMInventoryEvent.Trigger(MMInventoryEventType.ContentChanged, null, name, null, 0, 0, PlayerID, _currentSource);
            return true;
        }

        /// <summary>The indexes of the slots holding the item with this ID.</summary>
        public virtual List<int> InventoryContains(string searchedItemID)
        {
            List<int> list = new List<int>();
            if (Content == null)
            {
                return list;
            }
            for (int i = 0; i < Content.Length; i++)
            {
                if (!InventoryItem.IsNull(Content[i]) && Content[i].ItemID == searchedItemID)
                {
                    list.Add(i);
                }
            }
            return list;
        }

        /// <summary>The total quantity of the item with this ID.</summary>
        public virtual int GetQuantity(string searchedItemID)
        {
            int total = 0;
            foreach (int index in InventoryContains(searchedItemID))
            {
                total += Content[index].Quantity;
            }
            return total;
        }

        /// <summary>Uses the first item with this ID.</summary>
        public virtual bool UseItem(string itemID)
        {
            List<int> indexes = InventoryContains(itemID);
            if (indexes.Count == 0)
            {
                return false;
            }
            return UseItem(Content[indexes[0]], indexes[0]);
        }

        /// <summary>Uses the item in the slot; a consumable loses one.</summary>
        public virtual bool UseItem(InventoryItem item, int index, InventorySlot slot = null)
        {
            if (InventoryItem.IsNull(item) || !item.IsUsable)
            {
                return false;
            }
            if (!item.Use(PlayerID))
            {
                return false;
            }

            int consumed = 0;
            if (item.Consumable && Content != null && index >= 0 && index < Content.Length && Content[index] == item)
            {
                consumed = TakeFromSlot(index, 1);
            }
            MMInventoryEvent.Trigger(MMInventoryEventType.ItemUsed, slot, name, item, consumed, index, PlayerID, _currentSource);
            MMInventoryEvent.Trigger(MMInventoryEventType.ContentChanged, null, name, null, 0, 0, PlayerID, _currentSource);
            return true;
        }

        /// <summary>
        /// Equips the item. From a main inventory it moves one unit into the item's equipment inventory (sending back
        /// what was there when that inventory is full); in an equipment inventory it is equipped in place.
        /// </summary>
        public virtual bool EquipItem(InventoryItem item, int index, InventorySlot slot = null)
        {
            if (InventoryItem.IsNull(item))
            {
                return false;
            }

            Inventory equipmentInventory = item.TargetEquipmentInventory(PlayerID);
            if (InventoryType == InventoryTypes.Main && equipmentInventory != null && equipmentInventory != this)
            {
                if (equipmentInventory.IsFull && equipmentInventory.Content.Length > 0)
                {
                    int previousIndex = equipmentInventory.Content.Length - 1;
                    InventoryItem previous = equipmentInventory.Content[previousIndex];
                    if (!equipmentInventory.UnEquipItem(previous, previousIndex))
                    {
                        return false;
                    }
                }

                if (!item.Equip(PlayerID))
                {
                    return false;
                }

                int sourceIndex = FindSlotOf(item, index);
                if (sourceIndex >= 0)
                {
                    TakeFromSlot(sourceIndex, 1);
                }
                equipmentInventory.AddItem(item, 1);
                MMInventoryEvent.Trigger(MMInventoryEventType.ItemEquipped, slot, equipmentInventory.name, item, 1, index, PlayerID, _currentSource);
                MMInventoryEvent.Trigger(MMInventoryEventType.ContentChanged, null, name, null, 0, 0, PlayerID, _currentSource);
                return true;
            }

            if (!item.Equip(PlayerID))
            {
                return false;
            }
            MMInventoryEvent.Trigger(MMInventoryEventType.ItemEquipped, slot, name, item, 1, index, PlayerID, _currentSource);
            return true;
        }

        /// <summary>
        /// Unequips the item. From an equipment inventory it goes back to the item's own inventory (when that one has
        /// room); otherwise only the item's UnEquip runs.
        /// </summary>
        public virtual bool UnEquipItem(InventoryItem item, int index, InventorySlot slot = null)
        {
            if (InventoryItem.IsNull(item))
            {
                return false;
            }
            if (!item.UnEquip(PlayerID))
            {
                return false;
            }

            MMInventoryEvent.Trigger(MMInventoryEventType.ItemUnEquipped, slot, name, item, item.Quantity, index, PlayerID, _currentSource);

            Inventory targetInventory = item.TargetInventory(PlayerID);
            if (InventoryType == InventoryTypes.Equipment && targetInventory != null && targetInventory != this)
            {
                int sourceIndex = FindSlotOf(item, index);
                if (sourceIndex >= 0 && !targetInventory.IsFull)
                {
                    int quantity = Content[sourceIndex].Quantity;
                    Content[sourceIndex] = null;
                    targetInventory.AddItem(item, quantity);
                    MMInventoryEvent.Trigger(MMInventoryEventType.ContentChanged, null, name, null, 0, 0, PlayerID, _currentSource);
                }
            }
            return true;
        }

        /// <summary>Drops the item: the slot is emptied.</summary>
        public virtual bool DropItem(InventoryItem item, int index, InventorySlot slot = null)
        {
            if (InventoryItem.IsNull(item) || !item.Droppable)
            {
                return false;
            }
            int sourceIndex = FindSlotOf(item, index);
            if (sourceIndex >= 0)
            {
                Content[sourceIndex] = null;
            }
            MMInventoryEvent.Trigger(MMInventoryEventType.Drop, slot, name, item, item.Quantity, index, PlayerID, _currentSource);
            MMInventoryEvent.Trigger(MMInventoryEventType.ContentChanged, null, name, null, 0, 0, PlayerID, _currentSource);
            return true;
        }

        /// <summary>The save file name of this inventory.</summary>
        protected virtual string DetermineSaveName()
        {
            return gameObject.name + "_" + PlayerID + _saveFileExtension;
        }

        /// <summary>Saves the content (item IDs and quantities) to a file in the save folder.</summary>
        public virtual void SaveInventory()
        {
            SerializedInventory serializedInventory = new SerializedInventory();
            FillSerializedInventory(serializedInventory);
            MMSaveLoadManager.Save(serializedInventory, DetermineSaveName(), _saveFolderName);
        }

        /// <summary>Loads the content from the save file, if there is one.</summary>
        public virtual void LoadSavedInventory()
        {
            SerializedInventory serializedInventory = (SerializedInventory)MMSaveLoadManager.Load(typeof(SerializedInventory), DetermineSaveName(), _saveFolderName);
            ExtractSerializedInventory(serializedInventory);
            MMInventoryEvent.Trigger(MMInventoryEventType.InventoryLoaded, null, name, null, 0, 0, PlayerID, ItemSourceType.LoadFromSave);
        }

        /// <summary>Writes the content into the serialized form.</summary>
        protected virtual void FillSerializedInventory(SerializedInventory serializedInventory)
        {
            int length = Content == null ? 0 : Content.Length;
            serializedInventory.InventoryType = InventoryType;
            serializedInventory.DrawContentInInspector = DrawContentInInspector;
            serializedInventory.ContentType = new string[length];
            serializedInventory.ContentQuantity = new int[length];
            for (int i = 0; i < length; i++)
            {
                if (InventoryItem.IsNull(Content[i]))
                {
                    serializedInventory.ContentType[i] = null;
                    serializedInventory.ContentQuantity[i] = 0;
                }
                else
                {
                    serializedInventory.ContentType[i] = Content[i].ItemID;
                    serializedInventory.ContentQuantity[i] = Content[i].Quantity;
                }
            }
        }

        /// <summary>Rebuilds the content from the serialized form, with copies of the item definitions.</summary>
        protected virtual void ExtractSerializedInventory(SerializedInventory serializedInventory)
        {
            if (serializedInventory == null || serializedInventory.ContentType == null)
            {
                return;
            }

            InventoryType = serializedInventory.InventoryType;
            DrawContentInInspector = serializedInventory.DrawContentInInspector;
            Content = new InventoryItem[serializedInventory.ContentType.Length];
            for (int i = 0; i < serializedInventory.ContentType.Length; i++)
            {
                string itemID = serializedInventory.ContentType[i];
                if (string.IsNullOrEmpty(itemID))
                {
                    continue;
                }
                _loadedInventoryItem = LoadInventoryItemResource(itemID);
                if (_loadedInventoryItem == null)
                {
                    Debug.LogError("InventoryEngine : no item definition named " + itemID + " under Resources/" + _resourceItemPath);
                    continue;
                }
                Content[i] = _loadedInventoryItem.Copy();
                Content[i].Quantity = serializedInventory.ContentQuantity != null && i < serializedInventory.ContentQuantity.Length
                    ? serializedInventory.ContentQuantity[i]
                    : 1;
            }
        }

        /// <summary>
        /// The item definition for this ID from Resources: the asset at the item path named after the ID, else any
        /// item under that path whose ItemID matches.
        /// </summary>
        protected virtual InventoryItem LoadInventoryItemResource(string itemID)
        {
            InventoryItem item = Resources.Load<InventoryItem>(_resourceItemPath + itemID);
            if (item != null)
            {
                return item;
            }
            foreach (InventoryItem candidate in Resources.LoadAll<InventoryItem>(_resourceItemPath))
            {
                if (candidate != null && candidate.ItemID == itemID)
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>Applies the requests aimed at this inventory (by name and player ID).</summary>
        public virtual void OnMMEvent(MMInventoryEvent inventoryEvent)
        {
            if (inventoryEvent.TargetInventoryName != name || inventoryEvent.PlayerID != PlayerID)
            {
                return;
            }

            ItemSourceType previousSource = _currentSource;
            _currentSource = inventoryEvent.Source;
            try
            {
                switch (inventoryEvent.InventoryEventType)
                {
                    case MMInventoryEventType.Pick:
                        if (inventoryEvent.EventItem == null)
                        {
                            break;
                        }
                        if (inventoryEvent.Quantity > 0)
                        {
                            AddItem(inventoryEvent.EventItem, inventoryEvent.Quantity);
                        }
                        else if (inventoryEvent.Quantity < 0)
                        {
                            RemoveItemByID(inventoryEvent.EventItem.ItemID, -inventoryEvent.Quantity);
                        }
                        break;
                    case MMInventoryEventType.UseRequest:
                        UseItem(inventoryEvent.EventItem, inventoryEvent.Index, inventoryEvent.Slot);
                        break;
                    case MMInventoryEventType.EquipRequest:
                        EquipItem(inventoryEvent.EventItem, inventoryEvent.Index, inventoryEvent.Slot);
                        break;
                    case MMInventoryEventType.UnEquipRequest:
                        UnEquipItem(inventoryEvent.EventItem, inventoryEvent.Index, inventoryEvent.Slot);
                        break;
                }
            }
            finally
            {
                _currentSource = previousSource;
            }
        }

        /// <summary>Saves on the "Save" game event and loads on "Load", when persistent.</summary>
        public virtual void OnMMEvent(MMGameEvent gameEvent)
        {
            if (!Persistent)
            {
                return;
            }
            if (gameEvent.EventName == "Save")
            {
                SaveInventory();
            }
            else if (gameEvent.EventName == "Load")
            {
                LoadAndNotify();
            }
        }

        private void LoadAndNotify()
        {
            LoadSavedInventory();
            MMInventoryEvent.Trigger(MMInventoryEventType.InventoryLoadComplete, null, name, null, 0, 0, PlayerID, ItemSourceType.LoadFromSave);
        }

        /// <summary>Takes up to the quantity from a slot and returns how much was taken.</summary>
        private int TakeFromSlot(int index, int quantity)
        {
            InventoryItem slot = Content[index];
            int taken = Mathf.Min(slot.Quantity, quantity);
            slot.Quantity -= taken;
            if (slot.Quantity <= 0)
            {
                Content[index] = null;
            }
            return taken;
        }

        /// <summary>The slot holding this item: the given index if it matches, else the first slot with its ID.</summary>
        private int FindSlotOf(InventoryItem item, int index)
        {
            if (Content == null)
            {
                return -1;
            }
            if (index >= 0 && index < Content.Length && Content[index] != null && Content[index].ItemID == item.ItemID)
            {
                return index;
            }
            List<int> indexes = InventoryContains(item.ItemID);
            return indexes.Count > 0 ? indexes[0] : -1;
        }
    }
}
