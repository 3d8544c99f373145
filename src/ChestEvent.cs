/*
 * Carries a chest and a chest action through MMEventManager; Trigger overwrites one shared static
 * instance and sends it instead of building a new struct.
 */
using GallaTix.FuryCash.Gameplay;
using MoreMountains.Tools;

/// <summary>
/// Define the struct of Chest Actions
/// </summary>
public struct ChestEvent
{
    public Chest ItemChest;
    public ChestActionType EventType;
    static ChestEvent e;
    
    public ChestEvent(Chest chest, ChestActionType chestAction) {
        ItemChest = chest;
        EventType = chestAction;
    }
    
    public static void Trigger(Chest chest, ChestActionType chestAction)
    {
        e.ItemChest = chest;
        e.EventType = chestAction;
        MMEventManager.TriggerEvent(e);
    }
}
