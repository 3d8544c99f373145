// Stand-in for MoreMountains.InventoryEngine.BaseItem (MoreMountains InventoryEngine demo item): a plain item.
namespace MoreMountains.InventoryEngine
{
    public class BaseItem : InventoryItem
    {
    }
}
