/*
 * Keeps one InvestData per NPC, built from the settings asset, and tracks which ones are bought or
 * mortgaged along with the order they were bought in. When persistent, it saves and restores their
 * runtime state through MMSaveLoadManager. Awake builds the map from settings first. Public
 * accessors then call EnsureLoaded, so the first access on a persistent storage reads the save
 * file once and overlays the saved values onto those entries. "Save" and "Load" MMGameEvents
 * received while enabled trigger the same save and load paths. Buying, removal and loading all
 * read and change the shared counter _currentOrder.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using UnityEngine;

/// <summary>
/// Receives MMGameEvents only between OnEnable and OnDisable, which register and unregister the
/// listener.
/// </summary>
public class InvestmentsStorage : MonoBehaviour,  MMEventListener<MMGameEvent>
{
    [Header("Settings")]
    [SerializeField] protected InvestSettingsSO settings;
    /// <summary>
    /// When false, EnsureLoaded returns at once and LoadInvestments marks the storage loaded
    /// without reading anything. Save events are also ignored.
    /// </summary>
    [SerializeField] protected bool persistent;
    /// <summary>
    /// Keyed by npc.npcName. Every lookup in this class goes through that name, never through the
    /// NPC asset itself.
    /// </summary>
    protected Dictionary<string, InvestData> _investmentsMap;

    /// <summary>
    /// Buffer that is restarted on every save and replaced on every load.
    /// </summary>
    protected InvestStorageSerializable _investStorage;
    protected SaveFileAndFolderGetter _saveFileAndFolderGetter;
    public static string _resourceItemPath = "Items/";
    /// <summary>
    /// The folder name goes through DetermineUserNameFolder and the extension through
    /// DetermineSaveName. Save and load call both with the same arguments, so they resolve the same
    /// file.
    /// </summary>
    public static string _saveFolderName = "InventoryEngine/";
    public static string _saveFileExtension = ".inventory";
    /// <summary>
    /// Highest order handed out so far. It rises by one for each Bought state, falls by one for
    /// each RemoveInvestment, and is raised to the largest restored order on load.
    /// </summary>
    protected int _currentOrder;

    /// <summary>
    /// Only stored, saved and restored here. This class never derives it from the entries.
    /// </summary>
    protected int _totalInvestment;
    /// <summary>
    /// Unlike InvestStorage, this path does not call EnsureLoaded, so it can return settings-built
    /// values before any save has been applied.
    /// </summary>
    public Dictionary<string, InvestData> InvestDataMap => GetInvestmentMap();
    public InvestStorageSerializable InvestStorage => GetInvestStorage();
    /// <summary>
    /// Set once a load has been attempted, even when no file was found, so the file is read at most
    /// once.
    /// </summary>
    protected bool _loaded;

    protected virtual void Awake()
    {
        // The map must exist before Initialize fills it. The save-path helper is created from the
        // GameObject's name.
        _investmentsMap = new Dictionary<string, InvestData>();

        _investStorage = new InvestStorageSerializable();
        _saveFileAndFolderGetter = new SaveFileAndFolderGetter(gameObject.name);
        Initialize();
    }

    /// <summary>
    /// Builds a separate InvestData for every settings entry instead of using the settings' own
    /// instance, so runtime state changes are made on the new object.
    /// </summary>
    protected virtual void Initialize()
    {

        foreach (InvestmentItem investItem in settings.investData)
        {
            InvestData newInvest = new InvestData();
            newInvest.dailyEarned = investItem.investData.dailyEarned;
            // A non-positive expected value falls back to the base value. For example,
            // expectedDailyEarned 0 with dailyEarned 50 gives 50.
            newInvest.expectedDailyEarned = investItem.investData.expectedDailyEarned > 0 ? investItem.investData.expectedDailyEarned : investItem.investData.dailyEarned;
            newInvest.fakeInvestment = investItem.investData.fakeInvestment;
            newInvest.investMoney = investItem.investData.investMoney;
            newInvest.itemToGive = investItem.investData.itemToGive;
            newInvest.itemToTake = investItem.investData.itemToTake;
            newInvest.moneyInventory = investItem.investData.moneyInventory;
            newInvest.mortgageExpense = investItem.investData.mortgageExpense;
            newInvest.maxDailyContribute = investItem.investData.maxDailyContribute;
            newInvest.targetTerminalDailyEarned = investItem.investData.targetTerminalDailyEarned;
            newInvest.contributionMarketExposurePercent = investItem.investData.contributionMarketExposurePercent;
            newInvest.balanceLevel = investItem.investData.balanceLevel;
            newInvest.npc = investItem.investData.npc;
            newInvest.quantityItemToGive = investItem.investData.quantityItemToGive;
            newInvest.quantityItemToTake = investItem.investData.quantityItemToTake;
            newInvest.questName = investItem.investData.questName;
            newInvest.sellValue = investItem.investData.sellValue;
            newInvest.stateBeforeBuy = investItem.investData.stateBeforeBuy;
            newInvest.starterInvestment = investItem.investData.starterInvestment;
            newInvest.defaultMarketState = investItem.investData.defaultMarketState;
            newInvest.bearMultiplierPercent = investItem.investData.bearMultiplierPercent;
            newInvest.baseMultiplierPercent = investItem.investData.baseMultiplierPercent;
            newInvest.bullMultiplierPercent = investItem.investData.bullMultiplierPercent;
            newInvest.varianceMinPercent = investItem.investData.varianceMinPercent;
            newInvest.varianceMaxPercent = investItem.investData.varianceMaxPercent;
            newInvest.volatilityPercent = investItem.investData.volatilityPercent;
            newInvest.marketRegimeVolatilityPercent = investItem.investData.marketRegimeVolatilityPercent;
            newInvest.contributionSellRecoveryPercent = investItem.investData.contributionSellRecoveryPercent;
            newInvest.sellYieldPremiumPercent = investItem.investData.sellYieldPremiumPercent;
            newInvest.bearSellMultiplierPercent = investItem.investData.bearSellMultiplierPercent;
            newInvest.baseSellMultiplierPercent = investItem.investData.baseSellMultiplierPercent;
            newInvest.bullSellMultiplierPercent = investItem.investData.bullSellMultiplierPercent;
            newInvest.baseToBearChancePercent = investItem.investData.baseToBearChancePercent;
            newInvest.baseToBullChancePercent = investItem.investData.baseToBullChancePercent;
            newInvest.bearToBaseChancePercent = investItem.investData.bearToBaseChancePercent;
            newInvest.bullToBaseChancePercent = investItem.investData.bullToBaseChancePercent;
            newInvest.initialMarketResilience = investItem.investData.initialMarketResilience;
            newInvest.maxMarketResilience = investItem.investData.maxMarketResilience;
            newInvest.SetItemSprite(investItem.Icon);
            newInvest.SetItemName(investItem.ItemName);
            newInvest.SetItemShortDescription(investItem.ShortDescription);
            newInvest.SetItemLongDescription(investItem.Description);
            // Derived setup runs after the field copy. InvestmentItemRuntime is initialised last,
            // after market state and resilience are set, which is the same order the load path
            // uses.
            newInvest.SetGrossPercentage();
            newInvest.SetMarketState(newInvest.defaultMarketState);
            newInvest.SetMarketResilience(newInvest.initialMarketResilience);
            newInvest.InitializeMarketRuntime();
            // Add throws if two settings entries share an npcName.
            _investmentsMap.Add(investItem.investData.npc.npcName, newInvest);
        }
    }

    /// <summary>
    /// Sets the state of one NPC's investment. Only Bought draws a new order from the counter,
    /// while other states keep the entry's current order. Only Mortgaged uses initialDayInDebt. A
    /// null NPC or an unknown name logs a warning and changes nothing.
    /// </summary>
    public virtual void SetInvestmentState(NPCInvestSO npc, InvestStates state, int initialDayInDebt)
    {
        EnsureLoaded();
        if (npc == null)
        {
            Debug.LogWarning($"[InvestmentsStorage] SetInvestmentState received null npc. storage={name} instance={GetInstanceID()}", this);
            return;
        }
        if (_investmentsMap.TryGetValue(npc.npcName, out InvestData investment))
        {
            investment.SetInvesState(state);
            if (state == InvestStates.Bought)
            {
                // For example, two purchases in a row get orders 1 and 2.
                investment.SetInvestmentOrder(SetInvestmentOrder());
            }
            // The debt start and the current debt days are both set to the same value here.
            SetInvestmentDaysInDebt(investment, state, initialDayInDebt);
            Debug.Log($"[InvestmentsStorage] SetInvestmentState npc={npc.npcName} state={state} order={investment.InvestmentOrder} currentInvestments={DisplayCurrentInvestments().Count} storage={name} instance={GetInstanceID()}", this);
        }
        else
        {
            Debug.LogWarning($"[InvestmentsStorage] NPC not found for investment state change npc={npc.npcName} requestedState={state} mapCount={_investmentsMap.Count} storage={name} instance={GetInstanceID()}", this);
        }
    }

    public virtual void SetTotalInvestment(int totalInvest)
    {
        EnsureLoaded();
        _totalInvestment = totalInvest;
    }

    /// <summary>
    /// Steps every entry's order down through SubstractOrder, including entries that were never
    /// bought. An entry whose order lands on 0 is reset to None, and its quest is sent back to
    /// stateBeforeBuy. A negative order is clamped to 0. The shared counter is then lowered by one.
    /// </summary>
    public virtual void RemoveInvestment()
    {
        EnsureLoaded();
        foreach (KeyValuePair<string, InvestData> investData in _investmentsMap)
        {
            investData.Value.SubstractOrder();
            if (investData.Value.InvestmentOrder == 0)
            {
                investData.Value.SetInvesState(InvestStates.None);
                QuestEvent.Trigger(investData.Value.stateBeforeBuy, investData.Value.questName);
            }
            else if(investData.Value.InvestmentOrder < 0)
            {
                investData.Value.SetInvestmentOrder(0);
            }
        }
        SubstractInvestmentOrder();
    }

    /// <summary>
    /// Builds a new list of entries in the Bought or Mortgaged state, in dictionary enumeration
    /// order. The list is empty when nothing is held.
    /// </summary>
    public virtual List<InvestData> DisplayCurrentInvestments()
    {
        EnsureLoaded();
        List<InvestData> currentInvestments = new List<InvestData>();
        foreach (KeyValuePair<string, InvestData> investData in _investmentsMap)
        {
            if (InvestmentMade(investData.Value))
            {
                currentInvestments.Add(investData.Value);
            }
        }
        return currentInvestments;
    }

    /// <summary>
    /// Returns the first entry flagged as a starter investment, or null if there is none. With
    /// activeOnly, that entry must also be bought or mortgaged. With several starters, the result
    /// follows dictionary enumeration order.
    /// </summary>
    public virtual InvestData GetStarterInvestment(bool activeOnly = false)
    {
        EnsureLoaded();
        foreach (InvestData investment in _investmentsMap.Values)
        {
            if (!investment.IsStarterInvestment)
            {
                continue;
            }

            if (!activeOnly || InvestmentMade(investment))
            {
                return investment;
            }
        }

        return null;
    }

    
    /// <summary>
    /// Creates the map lazily, so this accessor never returns null.
    /// </summary>
    public virtual Dictionary<string, InvestData> GetInvestmentMap()
    {
        if (_investmentsMap == null)
        {
            _investmentsMap = new Dictionary<string, InvestData>();
        }
        return _investmentsMap;
    }
    /// <summary>
    /// Increments before returning, so the first order handed out is 1.
    /// </summary>
    protected virtual int SetInvestmentOrder()
    {
        _currentOrder++;
        return _currentOrder;
    }

    protected virtual void SubstractInvestmentOrder()
    {
        _currentOrder--;
    }
    
    /// <summary>
    /// Only the Mortgaged state writes debt days. Other states leave both values as they were.
    /// </summary>
    protected virtual void SetInvestmentDaysInDebt(InvestData investment, InvestStates state, int initialDebt)
    {
        if (state == InvestStates.Mortgaged)
        {
            investment.SetInitialDaysInDebt(initialDebt);
            investment.SetDaysInDebt(initialDebt);
        }
    }

    /// <summary>
    /// Looks the entry up by NPC name rather than reading the passed object. The state tested is
    /// therefore the map's own entry. An unknown name gives false, and a null npc throws.
    /// </summary>
    protected virtual bool InvestmentMade(InvestData investment)
    {
        bool madeInvestment = false;
        if(_investmentsMap.TryGetValue(investment.npc.npcName, out InvestData invest))
        {
            madeInvestment = invest.InvestState == InvestStates.Bought || invest.InvestState == InvestStates.Mortgaged;
        }
        return madeInvestment;
    }
    

    /// <summary>
    /// Writes only entries that are bought or mortgaged. All other entries are absent from the
    /// file, so after a load they keep their settings-built values.
    /// </summary>
    public void SaveInvestments()
    {
        EnsureLoaded();
        _investStorage.RestartData();
        _investStorage.SetTotalInvestment(_totalInvestment);
        
        foreach (InvestData item in DisplayCurrentInvestments())
        {
            InvestDataSave itemSaved = new InvestDataSave();
            // Every record is tagged with schema version 2.
            itemSaved.economySchemaVersion = 2;
            itemSaved.dailyContribute = item.DailyContribute;
            itemSaved.daysInDebt = item.DaysInDebt;
            itemSaved.initialDaysInDebt = item.InitialDaysInDebt;
            itemSaved.investmentOrder = item.InvestmentOrder;
            itemSaved.investState = item.InvestState;
            itemSaved.marketState = item.MarketState;
            itemSaved.marketResilience = item.MarketResilience;
            itemSaved.npc = item.npc.npcName;
            itemSaved.randomSeed = item.RandomSeed;
            itemSaved.singleDayContribute = item.SingleDayContribute;
            WriteEconomicSnapshot(item, itemSaved);
            _investStorage.AddSingleData(itemSaved);
        }

        // The buffer is converted to its save form just before writing.
        InvestStorageSave storageSaved = _investStorage.ToSaveData();

        string saveFileName = _saveFileAndFolderGetter.DetermineSaveName(_saveFileExtension);
        string saveFolderName = _saveFileAndFolderGetter.DetermineUserNameFolder(_saveFolderName);
        MMSaveLoadManager.Save(storageSaved, saveFileName, saveFolderName);
    }
    /// <summary>
    /// Reads the save file and applies it to the map. A missing file, or one without an investData
    /// list, yields an empty storage, so the total resets to that storage's default. _loaded is set
    /// either way, so a failed read is not retried.
    /// </summary>
    public void LoadInvestments()
    {
        if (!persistent)
        {
            _loaded = true;
            return;
        }

        string saveFileName = _saveFileAndFolderGetter.DetermineSaveName(_saveFileExtension);
        string saveFolderName = _saveFileAndFolderGetter.DetermineUserNameFolder(_saveFolderName);

        InvestStorageSave storageSaved = (InvestStorageSave)MMSaveLoadManager.Load(typeof(InvestStorageSave), saveFileName, saveFolderName);
        if (storageSaved != null && storageSaved.investData != null)
        {
            _investStorage = InvestStorageSerializable.FromSaveData(storageSaved);
        }
        else
        {
            _investStorage = new InvestStorageSerializable();
        }
        ExtractSerializedData(_investStorage);
        _loaded = true;
    }

    /// <summary>
    /// Triggers at most one load, and only for a persistent storage. The save-path helper is
    /// recreated if it is missing, because LoadInvestments needs it.
    /// </summary>
    protected virtual void EnsureLoaded()
    {
        if (_loaded || !persistent)
        {
            return;
        }

        if (_saveFileAndFolderGetter == null)
        {
            _saveFileAndFolderGetter = new SaveFileAndFolderGetter(gameObject.name);
        }

        LoadInvestments();
    }
    /// <summary>
    /// Only the saved runtime state is applied back; the economic snapshot fields in each record
    /// are not read here. Records whose NPC is no longer in the map are skipped. The list is read
    /// from the _investStorage field, which LoadInvestments has just set to the same object passed
    /// in.
    /// </summary>
    protected virtual void ExtractSerializedData(InvestStorageSerializable serializedData)
    {
        if (serializedData == null)
        {
            return;
        }
        _totalInvestment = serializedData.TotalInvestment;
        List<InvestDataSave> getChildrenData = _investStorage.InvestData;
        if (getChildrenData.Count > 0)
        {
            foreach (InvestDataSave invest in getChildrenData)
            {
                if (_investmentsMap.ContainsKey(invest.npc))
                {
                    InvestData newData = _investmentsMap[invest.npc];
                    newData.SetInvesState(invest.investState);
                    // Restored orders are applied as saved, and the order counter is raised to the
                    // highest restored order.
                    newData.SetInvestmentOrder(invest.investmentOrder);
                    // For example, restored orders 1 and 3 with a counter of 0 leave the counter
                    // at 3, so the next purchase gets 4.
                    _currentOrder = Mathf.Max(_currentOrder, invest.investmentOrder);
                    newData.SetInitialDaysInDebt(invest.initialDaysInDebt);
                    newData.SetDaysInDebt(invest.daysInDebt);
                    newData.SetDailyContribute(invest.dailyContribute);
                    newData.SetSingleDayContribute(invest.singleDayContribute);
                    newData.SetMarketState(invest.marketState);
                    newData.SetMarketResilience(invest.marketResilience);
                    newData.SetRandomSeed(invest.randomSeed);
                    // Runs after state, resilience and seed are restored, matching the order
                    // Initialize uses.
                    newData.InitializeMarketRuntime();
                }
            }
        }
    }

    /// <summary>
    /// Copies each entry's economic settings into the saved record. Clamping affects only the saved
    /// copy, and the live entry keeps its value. For example, a recovery of 200 is saved as 150,
    /// and a negative sell multiplier is saved as 0.
    /// </summary>
    private static void WriteEconomicSnapshot(InvestData item, InvestDataSave itemSaved)
    {
        itemSaved.investMoney = item.investMoney;
        itemSaved.mortgageExpense = item.mortgageExpense;
        itemSaved.sellValue = item.sellValue;
        itemSaved.dailyEarned = item.dailyEarned;
        itemSaved.expectedDailyEarned = item.expectedDailyEarned;
        itemSaved.maxDailyContribute = item.maxDailyContribute;
        itemSaved.targetTerminalDailyEarned = item.targetTerminalDailyEarned;
        itemSaved.contributionMarketExposurePercent = item.ContributionMarketExposurePercent;
        itemSaved.balanceLevel = item.balanceLevel;
        // The enum is stored as its integer value.
        itemSaved.defaultMarketState = (int)item.defaultMarketState;
        itemSaved.bearMultiplierPercent = item.bearMultiplierPercent;
        itemSaved.baseMultiplierPercent = item.baseMultiplierPercent;
        itemSaved.bullMultiplierPercent = item.bullMultiplierPercent;
        itemSaved.varianceMinPercent = item.varianceMinPercent;
        itemSaved.varianceMaxPercent = item.varianceMaxPercent;
        itemSaved.volatilityPercent = item.VolatilityPercent;
        itemSaved.marketRegimeVolatilityPercent = item.MarketRegimeVolatilityPercent;
        itemSaved.contributionSellRecoveryPercent = Mathf.Clamp(item.contributionSellRecoveryPercent, 0, 150);
        itemSaved.sellYieldPremiumPercent = Mathf.Clamp(item.sellYieldPremiumPercent, 0, 300);
        itemSaved.bearSellMultiplierPercent = Mathf.Max(0, item.bearSellMultiplierPercent);
        itemSaved.baseSellMultiplierPercent = Mathf.Max(0, item.baseSellMultiplierPercent);
        itemSaved.bullSellMultiplierPercent = Mathf.Max(0, item.bullSellMultiplierPercent);
        itemSaved.baseToBearChancePercent = item.baseToBearChancePercent;
        itemSaved.baseToBullChancePercent = item.baseToBullChancePercent;
        itemSaved.bearToBaseChancePercent = item.bearToBaseChancePercent;
        itemSaved.bullToBaseChancePercent = item.bullToBaseChancePercent;
        itemSaved.initialMarketResilience = item.initialMarketResilience;
        itemSaved.maxMarketResilience = item.maxMarketResilience;
    }
    /// <summary>
    /// Unlike InvestDataMap, this path triggers the pending load first. It replaces a null buffer
    /// with an empty one.
    /// </summary>
    protected virtual InvestStorageSerializable GetInvestStorage()
    {
        EnsureLoaded();
        if (_investStorage == null)
        {
            _investStorage = new InvestStorageSerializable();
        }
        return _investStorage;
    }
    /// <summary>
    /// Event names are matched exactly. Save writes on every event for a persistent storage. Load
    /// reads only if nothing has been loaded yet, so repeated Load events do not reapply the file
    /// over later changes.
    /// </summary>
    public void OnMMEvent(MMGameEvent eventType)
    {
        if (eventType.EventName == "Save")
        {
            if (persistent == true)
            {
                SaveInvestments();
            }
        }
        if (eventType.EventName == "Load")
        {
            if (persistent == true)
            {
                if (!_loaded)
                {
                    LoadInvestments();
                }
            }

        }
    }

    /// <summary>
    /// Pairs with OnDisable, so a disabled storage ignores Save and Load events.
    /// </summary>
    protected virtual void OnEnable()
    {
        this.MMEventStartListening<MMGameEvent>();
    }

    protected virtual void OnDisable()
    {
        this.MMEventStopListening<MMGameEvent>();
    }
}
