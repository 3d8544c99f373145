using System;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;

/// <summary>
/// Inventory tutorial: shows its indication until the player picks up the given weapon, then
/// completes. An ordered step.
/// </summary>
public class InventorySteps : IndicationStep, MMEventListener<MMInventoryEvent>
{
    private InventoryItem weapon;

    /// <summary>
    /// The controller is taken for the same signature as the other ordered steps; this step needs
    /// nothing from it.
    /// </summary>
    public InventorySteps(OnBoardingView onBoardingView, InventoryItem weapon, int id, OnBoardingController controller, Action onComplete)
        : base(onBoardingView, id, onComplete)
    {
        this.weapon = weapon;
    }

    protected override void StartWatching()
    {
        EventRegister.MMEventStartListening<MMInventoryEvent>(this);
    }

    protected override void StopWatching()
    {
        EventRegister.MMEventStopListening<MMInventoryEvent>(this);
    }

    /// <summary>
    /// Items are matched by reference or by ItemID, since inventories hold copies of the item
    /// asset. With no weapon set, any picked item counts.
    /// </summary>
    public void OnMMEvent(MMInventoryEvent inventoryEvent)
    {
        if (inventoryEvent.InventoryEventType != MMInventoryEventType.Pick
            && inventoryEvent.InventoryEventType != MMInventoryEventType.ItemPicked)
        {
            return;
        }

        InventoryItem item = inventoryEvent.EventItem;
        if (item != null && (weapon == null || item == weapon || item.ItemID == weapon.ItemID))
        {
            Complete();
        }
    }
}
