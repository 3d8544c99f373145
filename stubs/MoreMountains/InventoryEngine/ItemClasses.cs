// Stand-in for MoreMountains.InventoryEngine.ItemClasses (MoreMountains InventoryEngine): the category of an item.
namespace MoreMountains.InventoryEngine
{
    public enum ItemClasses
    {
        Neutral,
        Weapon,
        Armor
    }
}
