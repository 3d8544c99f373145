/*
 * Exchanges common coins and orc coins through MoneyHandler and shows the balances in
 * MoneyExchangerUIController. UIEvent Buy, Sell and Close are handled as buying one orc coin,
 * selling one orc coin and closing the shop. Those paths and OpenShop do nothing unless
 * legacyExchangerEnabled is set. After every trade, _moneyData is read again from MoneyHandler and
 * sent to the UI. In testing mode, starting coins are granted when the orc coin inventory finishes
 * loading.
 */
using System;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

public class MoneyExchangeHandler : MonoBehaviour, MMEventListener<UIEvent>, MMEventListener<MMInventoryEvent>
{
    #region Unity Events

    private void Awake()
    {
        // Unity calls Awake before OnEnable, so _moneyData already exists when OnEnable writes the
        // rate into it.
        _moneyData = new MoneyExchangeData();
        _moneyHandler = GetComponent<MoneyHandler>();
    }

    private void OnEnable()
    {
        this.MMEventStartListening<MMInventoryEvent>();
        this.MMEventStartListening<UIEvent>();
        // The rate is copied from the settings asset on every enable, so a missing settings asset
        // throws here.
        _moneyData.exchangeRate = settings.exchangeRate;
    }
    #endregion

    public void OpenShop()
    {
        if (!legacyExchangerEnabled)
        {
            return;
        }

        SetFreezeCharacter(true);
        // The current balances are stored so the shop can show them when it opens.
        _moneyData.commonMoneyAmount = _moneyHandler.CoinsQuantity;
        _moneyData.orcMoneyAmount = _moneyHandler.OrcCoinsQuantity;
        uiController.OpenShop(_moneyData);
    }

    #region GUI events
    public void BuyOrcMoney(int moneyToAdd)
    {
        if (!legacyExchangerEnabled)
        {
            return;
        }

        _moneyData.commonMoneyAmount = _moneyHandler.CoinsQuantity;
        _moneyData.orcMoneyAmount = _moneyHandler.OrcCoinsQuantity;

        // Buying costs exchangeRate common coins per orc coin, matching the selling rate.
        var money = moneyToAdd * _moneyData.exchangeRate;
        // Example: with exchangeRate 10 and moneyToAdd 1, the cost is 10. A player with 25 coins
        // pays 10 and gets one orc coin. A player with 9 coins gets nothing, and the UI is not
        // updated.
        if (_moneyData.commonMoneyAmount >= money)
        {
            _moneyHandler.LessMoney(money, ItemSourceType.Shop);
            _moneyHandler.AddOrcMoney(moneyToAdd, ItemSourceType.Shop);
            _moneyData.commonMoneyAmount = _moneyHandler.CoinsQuantity;
            _moneyData.orcMoneyAmount = _moneyHandler.OrcCoinsQuantity;
            uiController.UpdateMoneyValues(_moneyData);
        }
    }

    private void SellOrcMoney()
    {
        if (!legacyExchangerEnabled)
        {
            return;
        }

        // This check uses the orc balance cached by the last OpenShop or trade, not a fresh read.
        // Each sale removes one orc coin and adds exchangeRate common coins.
        if (_moneyData.orcMoneyAmount > 0)
        {
            var money = 1;
            _moneyHandler.LessOrcMoney(money, ItemSourceType.Default);
            _moneyHandler.AddMoney(_moneyData.exchangeRate, ItemSourceType.Shop);
            _moneyData.commonMoneyAmount = _moneyHandler.CoinsQuantity;
            _moneyData.orcMoneyAmount = _moneyHandler.OrcCoinsQuantity;
            uiController.UpdateMoneyValues(_moneyData);
        }
    }

    private void CloseShop()
    {
        if (!legacyExchangerEnabled)
        {
            return;
        }

        // The player is unfrozen before the shop UI closes.
        SetFreezeCharacter(false);
        uiController.CloseShop();       
    }
    #endregion

    private void SetFreezeCharacter( bool freeze )
    {
        GetCharacter();
        // Freezes or unfreezes the first player from LevelManager while the shop is open.
        if (freeze) _character.Freeze();
        else _character.UnFreeze();
    }

    private void GetCharacter()
    {
        // The player is looked up once and then kept for later calls.
        if(_character == null) 
            _character = LevelManager.Instance.Players[0];
    }

    #region Interface

    public void OnMMEvent(UIEvent eventType)
    {
        // The events are matched one by one, and a Buy event always buys exactly one orc coin.
        if(eventType.EventType == UIEventTypes.Buy)
        {
            BuyOrcMoney(1);
        }
        if(eventType.EventType == UIEventTypes.Sell)
        {
            SellOrcMoney();
        }
        if(eventType.EventType == UIEventTypes.Close)
        {
            CloseShop();
        }
    }

    private void InitialOrcCoins()
    {
        _moneyHandler.AddOrcMoney(initialOrcCoins, ItemSourceType.Default);
        // Stopping here prevents a later load event from granting coins again. InitialCoins still
        // runs because the same handler calls both methods.
        this.MMEventStopListening<MMInventoryEvent>();
    }

    private void InitialCoins()
    {
        _moneyHandler.AddMoney(initialCoins, ItemSourceType.Default);
        this.MMEventStopListening<MMInventoryEvent>();
    }
    #endregion

    private void OnDisable()
    {
        // These calls match the two registrations in OnEnable.
        this.MMEventStopListening<MMInventoryEvent>();
        this.MMEventStopListening<UIEvent>();
    }

    public void OnMMEvent(MMInventoryEvent eventType)
    {
        // All three must hold: the event is for the orc coin inventory, that inventory has
        // finished loading, and testing mode is on.
        if (eventType.TargetInventoryName == _moneyHandler.OrcCoinReference.TargetInventoryName &&
            eventType.InventoryEventType == MMInventoryEventType.InventoryLoadComplete &&
            istesting )
        {
            InitialOrcCoins();
            InitialCoins();
        }
    }

    #region Editor interface
    [Header("Dependencies")]
    [SerializeField] private MoneyExchangerUIController uiController;
    [Header("Settings")]
    [SerializeField] private MoneyExchangerSettingsSO settings;
    [Tooltip("Legacy: enables the old NPC-driven manual exchange. Off by default — orc conversion now happens automatically via OrcZoneTrigger.")]
    [SerializeField] private bool legacyExchangerEnabled;
    #endregion

    #region datafields
    private MoneyHandler _moneyHandler;
    private Character _character;
    private MoneyExchangeData _moneyData;
    #endregion

    #region ForTesting
    [Header("ForTesting")]
    [SerializeField] private bool istesting;
    [SerializeField] private int initialOrcCoins;
    [SerializeField] private int initialCoins;
    #endregion
}

[CreateAssetMenu(fileName = "MoneyExchanger", menuName =  "ScriptableObjects/Money/Exchanger")]
public class MoneyExchangerSettingsSO : ScriptableObject
{
    /// <summary>
    /// Number of common coins per orc coin, used for both buying and selling.
    /// </summary>
    public int exchangeRate; 
}

[Serializable]
public class MoneyExchangeData
{
    public int commonMoneyAmount;
    /// <summary>
    /// Copied from the settings asset in OnEnable.
    /// </summary>
    public int exchangeRate;
    public int orcMoneyAmount;
}
