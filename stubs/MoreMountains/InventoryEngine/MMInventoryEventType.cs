// Stand-in for MoreMountains.InventoryEngine.MMInventoryEventType (MoreMountains InventoryEngine): the kinds of
// inventory events, with the extra values the game's edited copy raises for telemetry.
namespace MoreMountains.InventoryEngine
{
    public enum MMInventoryEventType
    {
        Pick,
        Select,
        Click,
        UseRequest,
        ItemUsed,
        EquipRequest,
        ItemEquipped,
        UnEquipRequest,
        ItemUnEquipped,
        Drop,
        Destroy,
        ContentChanged,
        InventoryOpens,
        InventoryCloses,
        InventoryLoaded,
        InventoryLoadComplete,
        ItemPicked,
        ItemRemovedFromInventory,
        ItemConsumed,
        ItemQuantityChanged
    }
}
