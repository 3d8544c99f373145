/*
 * Broadcasts a FarmUpgradeManager through MMEventManager, with Trigger filling and sending one
 * shared static instance.
 */
using MoreMountains.Tools;

/// <summary>
/// Define the struct of FarmEvents
/// </summary>
public struct FarmEvent
{
    public FarmUpgradeManager FarmManager;
    
    static FarmEvent e;
    
    public FarmEvent(FarmUpgradeManager farmManager) {
        FarmManager = farmManager;
    }
    
    public static void Trigger(FarmUpgradeManager farmManager) {
        e.FarmManager = farmManager;
        MMEventManager.TriggerEvent(e);
    }
}
