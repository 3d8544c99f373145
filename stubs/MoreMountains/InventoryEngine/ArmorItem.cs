// Stand-in for MoreMountains.InventoryEngine.ArmorItem (MoreMountains InventoryEngine demo item): an item carrying an
// armor index.
namespace MoreMountains.InventoryEngine
{
    public class ArmorItem : InventoryItem
    {
        public int ArmorIndex;
    }
}
