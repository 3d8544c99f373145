/*
 * Relays between the shop view on the same GameObject and the blacksmith manager. The manager
 * calls in to build entries at setup and, on opening, to show the offered receipt, its price and
 * the money warning. UI events are handled only between BlacksmithStoreOpened and a CloseForge
 * event. Select passes the chosen entry's item out through ItemToForgeSelected, Improve hides that
 * entry and raises StartForgeItem, and CloseForge hides the canvas and raises StoreClosed.
 */
using System;
using MoreMountains.Tools;
using UnityEngine;

public class BlacksmithStoreUIController : MonoBehaviour, MMEventListener<UIEvent>
{
    // Funcion para avisar al manager, que la UI se ha cerrado
    public Action StoreClosed;
    /// <summary>
    /// Raised on an Improve event, after the view has already hidden the entry and shown the forged
    /// message.
    /// </summary>
    public Action StartForgeItem;
    /// <summary>
    /// Carries the selected entry's ItemToCraft to the subscriber.
    /// </summary>
    public Action<ReceiptItem> ItemToForgeSelected;

    private BlacksmithStoreUIView _storeView;

    /// <summary>
    /// Last value from ShowMoneyMessage; while true, selecting an entry keeps the forge button
    /// hidden.
    /// </summary>
    private bool _showMoneyMessage;

    [Header("Debug")]
    [MMReadOnly] [SerializeField] private BlacksmithItemToForgeInteractable _currentItemSelected;

    private void Awake()
    {
        // The view must be a component on this GameObject; the public entry points fetch it again
        // if it is still null.
        _storeView = GetComponent<BlacksmithStoreUIView>();
    }

    public void BlacksmithStoreOpened()
    {
        if (_storeView == null)
        {
            _storeView = GetComponent<BlacksmithStoreUIView>();
        }

        if (_storeView == null)
        {
            Debug.LogWarning($"{nameof(BlacksmithStoreUIController)} on {name} can't open because it is missing a {nameof(BlacksmithStoreUIView)} component.", this);
            return;
        }

        // Listening starts here and stops in BlacksmithStoreClosed, so UI events are ignored while
        // the shop is shut.
        this.MMEventStartListening();
        _storeView.SetActiveStoreCanvas(true);
        _currentItemSelected = null;
    }

    /// <summary>
    /// Creates one view entry per ingredient, each tagged with the receipt's crafted item; null
    /// ingredients are skipped.
    /// </summary>
    public void CreateBlacksmithItems(BlacksmithReceipts craftableItems)
    {
        if (_storeView == null)
        {
            _storeView = GetComponent<BlacksmithStoreUIView>();
        }

        if (_storeView == null)
        {
            Debug.LogWarning($"{nameof(BlacksmithStoreUIController)} on {name} is missing a {nameof(BlacksmithStoreUIView)} component.", this);
            return;
        }

        if (craftableItems == null || craftableItems.receiptItems == null)
        {
            Debug.LogWarning($"{nameof(BlacksmithStoreUIController)} on {name} received an invalid blacksmith receipt.", this);
            return;
        }

        foreach (var receiptItem in craftableItems.receiptItems)
        {
            if (receiptItem == null || receiptItem.inventoryItem == null)
            {
                continue;
            }

            _storeView.CreateBlacksmithItems(receiptItem, craftableItems.itemCrafted);
        }
    }

    public void ShowCraftableItems(BlacksmithReceipts craftableItems)
    {
        if (_storeView == null || craftableItems == null || craftableItems.receiptItems == null)
        {
            return;
        }

        // Everything is hidden first, so only this receipt's ingredients stay visible.
        _storeView.DesactiveWholeItems();
        foreach (var receiptItem in craftableItems.receiptItems)
        {
            if (receiptItem == null || receiptItem.inventoryItem == null)
            {
                continue;
            }

            _storeView.ShowItemAvailables(receiptItem, craftableItems.itemCrafted);
        }
    }

    public void ShowItemForgeValue(int value)
    {
        var valueText = value.ToString();
        _storeView.SetItemForgeValue(valueText, true);
    }

    public void ShowMoneyMessage(bool show)
    {
        _showMoneyMessage = show;

        // False leaves the text unchanged; opening has already reset it to the initial message.
        if (show)
        {
            _storeView.ShowNotEnoughMoney();
        }
    }

    private void BlacksmithStoreClosed()
    {
        this.MMEventStopListening();
        ClearItemToForge();
        _storeView.SetActiveStoreCanvas(false);

        StoreClosedMethod();
    }

    private void ItemSelectedToForge(BlacksmithItemToForgeInteractable item)
    {
        _currentItemSelected = item;
        _storeView.SetItemToForge(_currentItemSelected.ItemToCraft);
        // Example: after ShowMoneyMessage(true), selecting an entry leaves the forge button
        // hidden.
        _storeView.SetActiveItemToForge(!_showMoneyMessage);

        ItemToForgeSelectedMethod(_currentItemSelected.ItemToCraft);
    }

    private void ClearItemToForge()
    {
        _storeView.ClearItemToForge();
    }

    private void ForgeItem()
    {
        StartForgeItemMethod();
    }

    private void HoverIn()
    {
        
    }

    private void HoverOut()
    {
    }

    public void OnMMEvent(UIEvent eventType)
    {
        // Null when the sender is of another type; only Select uses it.
        var buttonSender = eventType.EventSender as BlacksmithItemToForgeInteractable;
        switch (eventType.EventType)
        {
            case UIEventTypes.HoverIn:
            {
                HoverIn();
            }
                break;
            case UIEventTypes.HoverExit:
            {
                HoverOut();
            }
                break;
            // The current selection is removed from view before the manager is asked to forge.
            case UIEventTypes.Improve:
            {
                _storeView.RemoveFromItemToForge(_currentItemSelected);
                ForgeItem();
            }
                break;
            case UIEventTypes.Select:
            {
                ItemSelectedToForge(buttonSender);
            }
                break;
            case UIEventTypes.Clear:
            {
                ClearItemToForge();
            }
                break;
            case UIEventTypes.CloseForge:
            {
                BlacksmithStoreClosed();
            }
                break;
        }
    }

    private void StoreClosedMethod()
    {
        StoreClosed?.Invoke();
    }

    private void StartForgeItemMethod()
    {
        StartForgeItem?.Invoke();
    }

    private void ItemToForgeSelectedMethod(ReceiptItem item)
    {
        ItemToForgeSelected?.Invoke(item);
    }
}
