/*
 * Drives the investment inventory screen. It opens the store view with a list of investments, then
 * turns incoming UI events into selection, selling and contribution steps on the view and on the
 * selected item. The selected display template and its item are set together in SelectedInvestment
 * and cleared together, so whenever the item is non-null the template is too. Event listening
 * starts when the inventory is shown and stops when the component is disabled. Available money and
 * the amount spent in the last contribution are cached here and pushed into the view when frames
 * open.
 */
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using System.Collections.Generic;
using UnityEngine;

public class InventoryInvestmentUIController : MonoBehaviour, MMEventListener<UIEvent>
{
    [Header("Dependencies")]
    [SerializeField] protected InvestmentUIView bankStoreUIController;

    protected InvestData _inventoryItem;
    protected InvestmentDisplayTemplate _currentSelection;
    protected int _currentMoney;
    protected int _moneyExpensed;

    public virtual void ShowInvestmentInventory(List<InvestData> items)
    {
        bankStoreUIController.OpenStore(items);
        // Listening starts here rather than in OnEnable, so UI events reach this controller only
        // after the store has been opened.
        EventRegister.MMEventStartListening(this);
    }

    public virtual void SetCurrentMoney(int currentMoney)
    {
        _currentMoney = currentMoney;
    }

    protected virtual void SelectedInvestment(UIEvent eventType)
    {
        // The previous selection has its mortgage display turned off and its money reset to zero,
        // so only one template shows money at a time.
        if (_currentSelection != null)
        {
            _currentSelection.DesactivateMortgage();
            _currentSelection.SetCurrentMoney(0);
        }

        _currentSelection = eventType.EventSender.GetComponentInParent<InvestmentDisplayTemplate>();
        // A sender with no template among its parents clears the item, which makes later sell and
        // contribute steps do nothing.
        if (_currentSelection == null)
        {
            _inventoryItem = null;
            return;
        }

        _currentSelection.SetCurrentMoney(_currentMoney);
        _currentSelection.ActivateMortgage();
        _inventoryItem = _currentSelection.Item;
    }

    protected virtual void SellInvestment()
    {
        if (_inventoryItem != null)
        {
            BankEvent.Trigger(BankTransactionsTypes.SellInvestment, _inventoryItem);
            // The bank event carries the same item object that RestartInvestment resets right
            // after it.
            _currentSelection.DesactiveInvestmentInteraction();
            _inventoryItem.RestartInvestment();
            _inventoryItem = null;
            _currentSelection = null;
        }
    }

    protected virtual void SetActiveContributeFrame(bool isActive)
    {
        bankStoreUIController.SetActiveContributeFrame(isActive);
        bankStoreUIController.SetCurrentMoney(_currentMoney);
    }

    protected virtual void SetActiveMessageContributeFrame(bool isActive)
    {
        bankStoreUIController.SetMoneyContributed(_moneyExpensed);
        if (_inventoryItem != null)
        {
            bankStoreUIController.SetGloblalContributed(_inventoryItem.DailyContribute);
            bankStoreUIController.SetMaxInvestmentContribute(_inventoryItem.maxDailyContribute);
            bankStoreUIController.SetInvestmentName(_inventoryItem.ItemName);
        }

        bankStoreUIController.SetActiveContributeMessage(isActive);
    }

    protected virtual void ContributeToInvestment()
    {
        if (_inventoryItem != null)
        {
            // The capped amount must be computed before SetDailyContribute and
            // SetSingleDayContribute read _moneyExpensed, and before the message frame displays
            // it.
            CheckContributeLimitReached();

            _currentSelection.DesactiveInvestmentInteraction();
            _inventoryItem.SetDailyContribute(_moneyExpensed);
            _inventoryItem.SetSingleDayContribute(_moneyExpensed);
            BankEvent.Trigger(BankTransactionsTypes.Contribute, _inventoryItem);

            SetActiveMessageContributeFrame(true);
            bankStoreUIController.SetActiveCloseContributeFrameButton(true);
        }
    }

    /// <summary>
    /// Sets _moneyExpensed to the amount chosen in the view, trimmed so the item's running total
    /// does not pass its daily maximum. For example, DailyContribute 30, a chosen 25 and a maximum
    /// of 50 give an aggregate of 55, an excess of 5 and a leftover of 20, so 20 is spent. With a
    /// chosen 15 the aggregate is 45, and all 15 is spent.
    /// </summary>
    protected virtual void CheckContributeLimitReached()
    {
        int leftoverContribute = 0;
        int excessContribute = 0;
        int aggregateContribute = 0;
        int investmentContribution = _inventoryItem.DailyContribute;
        int selectedContribution = bankStoreUIController.MoneyContributed;
        int maxDailyContribute = _inventoryItem.maxDailyContribute;

        aggregateContribute = investmentContribution + selectedContribution;
        _moneyExpensed = selectedContribution;

        if (aggregateContribute > maxDailyContribute)
        {
            aggregateContribute = maxDailyContribute;
            excessContribute = investmentContribution + selectedContribution - aggregateContribute;
            leftoverContribute = selectedContribution - excessContribute;

            _moneyExpensed = Mathf.Abs(leftoverContribute);
        }
    }

    public virtual void CloseInventory()
    {
        bankStoreUIController.CloseStore();
    }

    public void OnMMEvent(UIEvent eventType)
    {
        switch (eventType.EventType)
        {
            case UIEventTypes.Select:
                SelectedInvestment(eventType);
                break;

            // Selling re-selects from the event's sender first, so the sale applies to the item
            // whose button raised it rather than to an earlier selection.
            case UIEventTypes.SellInvestment:
                SelectedInvestment(eventType);
                SellInvestment();
                break;

            case UIEventTypes.Buy:
                ContributeToInvestment();
                break;

            // Opens the amount entry frame with the message and close button hidden, and locks the
            // selected template's interaction while an amount is chosen.
            case UIEventTypes.Contribute:
                SelectedInvestment(eventType);
                SetActiveContributeFrame(true);
                SetActiveMessageContributeFrame(false);
                bankStoreUIController.SetActiveCloseContributeFrameButton(false);
                _currentSelection?.DesactiveInvestmentInteraction();
                break;

            // Closing clears the selection without going through SelectedInvestment. Only the
            // template's mortgage display is turned off; its money display is left as it was.
            case UIEventTypes.CloseInvestment:
                SetActiveContributeFrame(false);
                SetActiveMessageContributeFrame(false);
                bankStoreUIController.SetActiveCloseContributeFrameButton(false);
                _currentSelection?.DesactivateMortgage();
                _inventoryItem = null;
                _currentSelection = null;
                break;
        }
    }

    protected virtual void OnDisable()
    {
        EventRegister.MMEventStopListening(this);
    }
}
