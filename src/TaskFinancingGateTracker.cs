/*
 * Watches the player's net worth and, once it reaches a threshold while at least one property is
 * owned, sets the task financing gate flag on the properties storage, which saves it immediately.
 * The check runs in Awake and then once per refresh interval from Update. After the flag is set,
 * every later check returns at once. Net worth adds coins, investment sell values and owned
 * property costs, then subtracts property debts.
 */
using System.Collections.Generic;
using UnityEngine;
using GallaTix.FuryCash.Handlers;

public class TaskFinancingGateTracker : MonoBehaviour
{
    [SerializeField] private InvestmentsStorage investmentsStorage;
    [SerializeField] private PropertiesStorage propertiesStorage;
    [SerializeField] private int netWorthGate = 400;
    [SerializeField] private float refreshInterval = 1f;

    private float _nextRefreshTime;

    private void Awake()
    {
        ResolveDependencies();
        RefreshGate();
    }

    private void Update()
    {
        if (Time.time < _nextRefreshTime)
        {
            return;
        }

        // Clamping to 0.1 seconds stops a zero or negative interval from checking every frame.
        // _nextRefreshTime starts at zero, so the first Update also checks.
        _nextRefreshTime = Time.time + Mathf.Max(0.1f, refreshInterval);
        RefreshGate();
    }

    private void ResolveDependencies()
    {
        if (propertiesStorage == null)
        {
            propertiesStorage = PropertiesStorage.GetOrCreate();
        }

        if (investmentsStorage == null)
        {
            investmentsStorage = FindObjectOfType<InvestmentsStorage>();
        }
    }

    private void RefreshGate()
    {
        // Resolving on every check picks up an investments storage that appears after Awake.
        ResolveDependencies();

        if (propertiesStorage == null || propertiesStorage.TaskFinancingNetWorthGateReached)
        {
            return;
        }

        if (!propertiesStorage.HasOwnedProperty())
        {
            return;
        }

        int currentNetWorth = CalculateCurrentNetWorth();
        if (currentNetWorth < netWorthGate)
        {
            return;
        }

        propertiesStorage.MarkTaskFinancingNetWorthGateReached();
    }

    /// <summary>
    /// Example: 100 coins, one investment selling for 150, and one owned property costing 300 with
    /// 50 unpaid maintenance and 80 remaining on a task debt give 100 + 150 + 300 - 50 - 80 = 420,
    /// which meets the default gate of 400.
    /// </summary>
    private int CalculateCurrentNetWorth()
    {
        int currentNetWorth = MoneyHandler.instance != null ? MoneyHandler.instance.CoinsQuantity : 0;

        if (investmentsStorage != null)
        {
            List<InvestData> investments = investmentsStorage.DisplayCurrentInvestments();
            for (int i = 0; i < investments.Count; i++)
            {
                InvestData investment = investments[i];
                if (investment == null)
                {
                    continue;
                }

                currentNetWorth += investment.GetSellValue();
            }
        }

        if (propertiesStorage != null)
        {
            List<PropertyDataSave> ownedProperties = propertiesStorage.GetOwnedProperties();
            for (int i = 0; i < ownedProperties.Count; i++)
            {
                PropertyDataSave ownedProperty = ownedProperties[i];
                if (ownedProperty == null)
                {
                    continue;
                }

                FarmSettingsSO settings = propertiesStorage.GetSettings(ownedProperty.propertyId);
                // A property id not found in the catalog adds no cost, but its debts are still
                // subtracted below.
                if (settings != null)
                {
                    // Negative costs and debts are clamped to zero so they never raise net worth.
                    currentNetWorth += Mathf.Max(0, settings.acquisitionCost);
                }

                if (ownedProperty.state == null)
                {
                    continue;
                }

                currentNetWorth -= Mathf.Max(0, ownedProperty.state.unpaidMaintenanceDebt);

                if (ownedProperty.state.activeTaskDebts == null)
                {
                    continue;
                }

                for (int debtIndex = 0; debtIndex < ownedProperty.state.activeTaskDebts.Count; debtIndex++)
                {
                    FarmTaskDebtSave debt = ownedProperty.state.activeTaskDebts[debtIndex];
                    if (debt != null)
                    {
                        currentNetWorth -= Mathf.Max(0, debt.remainingBalance);
                    }
                }
            }
        }

        return currentNetWorth;
    }
}
