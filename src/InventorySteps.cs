using System;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;

/// <summary>
/// Inventory tutorial: shows its indication until the player picks up the given weapon, then
/// completes. An ordered step, so Execute runs every frame and shows the indication only once.
/// </summary>
public class InventorySteps : ITutorialStep, MMEventListener<MMInventoryEvent>
{
    private OnBoardingView onBoardingView;
    private InventoryItem weapon;
    private int id;
    private Action onComplete;
    private bool isShowing;

    /// <summary>
    /// The controller is taken for the same signature as the other ordered steps; this step needs
    /// nothing from it.
    /// </summary>
    public InventorySteps(OnBoardingView onBoardingView, InventoryItem weapon, int id, OnBoardingController controller, Action onComplete)
    {
        this.onBoardingView = onBoardingView;
        this.weapon = weapon;
        this.id = id;
        this.onComplete = onComplete;
    }

    public bool IsComplete { get; set; }
    public bool IsClosed { get; set; }

    public void Execute()
    {
        if (IsComplete == false && IsClosed == false)
        {
            if (isShowing)
            {
                return;
            }

            isShowing = true;
            EnableIndication(true);
            EventRegister.MMEventStartListening<MMInventoryEvent>(this);
        }
        else
        {
            Stop();
            // A close is a one-off request, so the step can be shown again if it is restarted.
            IsClosed = false;
        }
    }

    public void OnMMEvent(MMInventoryEvent inventoryEvent)
    {
        if (!isShowing)
        {
            return;
        }

        if (inventoryEvent.InventoryEventType != MMInventoryEventType.Pick
            && inventoryEvent.InventoryEventType != MMInventoryEventType.ItemPicked)
        {
            return;
        }

        if (!IsWeapon(inventoryEvent.EventItem))
        {
            return;
        }

        Stop();
        IsComplete = true;
        onComplete?.Invoke();
    }

    /// <summary>
    /// Items are matched by reference or by ItemID, since inventories hold copies of the item
    /// asset. With no weapon set, any picked item counts.
    /// </summary>
    private bool IsWeapon(InventoryItem item)
    {
        if (item == null)
        {
            return false;
        }

        if (weapon == null)
        {
            return true;
        }

        return item == weapon || item.ItemID == weapon.ItemID;
    }

    private void Stop()
    {
        EventRegister.MMEventStopListening<MMInventoryEvent>(this);

        if (isShowing)
        {
            isShowing = false;
            EnableIndication(false);
        }
    }

    private void EnableIndication(bool value)
    {
        if (onBoardingView == null)
        {
            return;
        }

        onBoardingView.CancelLeanTweens();
        if (value)
        {
            onBoardingView.SetIndication(id);
            onBoardingView.Initialize();
        }
        else
        {
            onBoardingView.EnableIndication(false);
        }
    }
}
