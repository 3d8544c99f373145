// Stand-in for MoreMountains.InventoryEngine.MMInventoryEvent (MoreMountains InventoryEngine, as edited by the game):
// the inventory event struct sent through MMEventManager, with the Source field and the 8-argument Trigger.
using MoreMountains.Tools;

namespace MoreMountains.InventoryEngine
{
    public struct MMInventoryEvent
    {
        public MMInventoryEventType InventoryEventType;
        public InventorySlot Slot;
        public string TargetInventoryName;
        public InventoryItem EventItem;
        public int Quantity;
        public int Index;
        public string PlayerID;
        public ItemSourceType Source;

        public MMInventoryEvent(MMInventoryEventType eventType, InventorySlot slot, string targetInventoryName, InventoryItem eventItem,
            int quantity, int index, string playerID, ItemSourceType source = ItemSourceType.Default)
        {
            InventoryEventType = eventType;
            Slot = slot;
            TargetInventoryName = targetInventoryName;
            EventItem = eventItem;
            Quantity = quantity;
            Index = index;
            PlayerID = playerID;
            Source = source;
        }

        /// <summary>Raises the event on the bus; listeners run before this returns.</summary>
        public static void Trigger(MMInventoryEventType eventType, InventorySlot slot, string targetInventoryName, InventoryItem eventItem,
            int quantity, int index, string playerID, ItemSourceType source = ItemSourceType.Default)
        {
            MMEventManager.TriggerEvent(new MMInventoryEvent(eventType, slot, targetInventoryName, eventItem, quantity, index, playerID, source));
        }
    }
}
