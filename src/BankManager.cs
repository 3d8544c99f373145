/*
 * Drives the bank store. OpenBankStore hands the investment list to the UI controller and starts
 * listening for UIEvents; CloseBankStore stops that listening and drops the current selection.
 * Inventory events are heard from OnEnable to OnDisable. The first InventoryLoaded runs
 * Initialize, which resets _loaded when no player ID is ready, so a later InventoryLoaded retries.
 * Selecting a display template remembers it and its item, and mortgaging raises a BankEvent for
 * that item, then clears the selection.
 */
using MoreMountains.Feedbacks;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BankManager : MonoBehaviour, MMEventListener<MMInventoryEvent>, MMEventListener<UIEvent>
{
    [Header("Dependencies")]
    [SerializeField] private InvestmentItem investmentReference;
    [SerializeField] private BankStoreUIController bankStoreUIController;

    /// <summary>
    /// Set together with _currentSelection and cleared together with it, so both are null or both
    /// are set.
    /// </summary>
    private InvestData _inventoryItem;
    private InvestmentDisplayTemplate _currentSelection;
    /// <summary>
    /// Latches the first InventoryLoaded; Initialize clears it again when the player is not ready.
    /// </summary>
    private bool _loaded = false;

    void OnEnable()
    {
        EventRegister.MMEventStartListening<MMInventoryEvent>(this);
    }

    public void OpenBankStore(List<InvestData> items)
    {
        bankStoreUIController.OpenStore(items);

        // Other listeners react to the "StoreOpens" and "StoreCloses" game-event names.
        MMGameEvent.Trigger("StoreOpens");

        // Bank UI listening UI Event Actions
        EventRegister.MMEventStartListening(this as MMEventListener<UIEvent>);
    }

    void CloseBankStore()
    {
        bankStoreUIController.CloseStore();

        _inventoryItem = null;
        _currentSelection = null;

        MMGameEvent.Trigger("StoreCloses");

        // Bank UI listening UI Event Actions
        EventRegister.MMEventStopListening(this as MMEventListener<UIEvent>);
    }

    void Initialize()
    {
        if (!TryGetPlayerID(out string playerID))
        {
            Debug.LogWarning(
                "[BankManager] Inventory loaded before the runtime player was ready. Deferring bank initialization.",
                this);
            // Leaving _loaded false lets the next InventoryLoaded event call Initialize again.
            _loaded = false;
            return;
        }
    }

    bool TryGetPlayerID(out string playerID)
    {
        playerID = null;

        // Checks from the outside in, so the player is read only when the LevelManager singleton
        // exists and its first slot holds a player.
        if (!MMSingleton<LevelManager>.HasInstance ||
            MMSingleton<LevelManager>.Instance.Players == null ||
            MMSingleton<LevelManager>.Instance.Players.Count == 0 ||
            MMSingleton<LevelManager>.Instance.Players[0] == null)
        {
            return false;
        }

        playerID = MMSingleton<LevelManager>.Instance.Players[0].PlayerID;
        // An empty ID counts as not ready, the same as a missing player.
        return !string.IsNullOrEmpty(playerID);
    }

    void MortgageInvestment()
    {
        // Doing nothing without a selection means a mortgage request is ignored until a template
        // has been selected.
        if (_inventoryItem == null)
            return;

        BankEvent.Trigger(BankTransactionsTypes.Mortgage, _inventoryItem);

        _currentSelection.DesactiveInvestmentInteraction();

        _inventoryItem = null;
        _currentSelection = null;
    }

    /// <summary>
    /// Turns off mortgage actions on the previous template, then takes the template that sent the
    /// event from the sender's own object or its parents. It activates that template and copies its
    /// Item as the current investment.
    /// </summary>
    void SelectCurrentInvestment(UIEvent eventType)
    {
        // Desactivate current selection mortgage actions
        if (_currentSelection != null)
            _currentSelection.DesactivateMortgage();

        // Select new investment
        _currentSelection = eventType.EventSender.GetComponentInParent<InvestmentDisplayTemplate>();

        // Activate last selected
        _currentSelection.ActivateMortgage();
        _inventoryItem = _currentSelection.Item;
    }

    public void OnMMEvent(MMInventoryEvent eventType)
    {
        if (eventType.InventoryEventType == MMInventoryEventType.InventoryLoaded && !_loaded)
        {
            _loaded = true;
            Initialize();
        }
    }

    public void OnMMEvent(UIEvent eventType)
    {
        // Store Actions
        switch (eventType.EventType)
        {
            case UIEventTypes.Select:
                SelectCurrentInvestment(eventType);
                break;
            case UIEventTypes.Mortgage:
                // Selecting first makes the mortgage apply to the template the event came from,
                // even if it was never selected before.
                SelectCurrentInvestment(eventType);
                MortgageInvestment();
                break;
            case UIEventTypes.CloseBank:
                CloseBankStore();
                break;
        }
    }

    void OnDisable()
    {
        EventRegister.MMEventStopListening<MMInventoryEvent>(this);
        // Also stops UIEvent listening here, so disabling with the store still open leaves no
        // UIEvent listening behind.
        EventRegister.MMEventStopListening(this as MMEventListener<UIEvent>);
    }
}
