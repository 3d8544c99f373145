// Stand-in for MoreMountains.InventoryEngine.ItemSourceType (MoreMountains InventoryEngine, as edited by the game):
// where an item movement comes from. Carried by MMInventoryEvent.Source and read by the game's wallet and telemetry code.
namespace MoreMountains.InventoryEngine
{
    public enum ItemSourceType
    {
        Default,
        Unknown,
        Chest,
        Container,
        Conversion,
        Currency,
        Dialog,
        Enemy,
        Fishing,
        InGame,
        Internal,
        LevelLoot,
        LoadFromSave,
        Loot,
        NPCDialogue,
        Orc,
        Other,
        Pickable,
        Puzzle,
        Quest,
        Reward,
        Seed,
        Sell,
        Shop,
        Startup,
        Store,
        StoreCommerce,
        Trader
    }
}
