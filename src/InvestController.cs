/*
 * Runs the player's investment flow: it buys investments offered by NPC dialogues, handles
 * mortgage, sale and contribution requests from bank events, and settles all investments each
 * night. Dialogue scripts reach it through Lua functions registered in OnEnable, which also starts
 * listening for bank, time-of-day and drop-value events. Money moves through the MoneyHandler,
 * investment state is kept by a MoneyInvestmentManager on the same GameObject, and the running
 * totals are saved and loaded as JSON through OnSave and OnLoad. Each money movement is queued as
 * a pending bank transaction and posted once a frame later with a per-currency running balance.
 * Actions and decision times are also posted to the ApiManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GallaTix.FuryCash.Gameplay.Level3;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// This class controls all the investment logic
/// </summary>
public class InvestController : MMPersistentBase, MMEventListener<BankEvent>, MMEventListener<TimeOfDayEvent>,MMEventListener<DropValuEvent>
{
    [Header("Dependencies")]
    [SerializeField] private MoneyHandler moneyHandler;
    [SerializeField] private InvestUIController investUIController;
    // hold the references of the npc that can be investing
    [SerializeField] private Transform npcTransformParent;
    [SerializeField] private BankManager bankManager;
    [SerializeField] private Text investMoneyText;
    [SerializeField] private Text dailyEarningsText;
    // Total money earned for the user represented as a concept of investments
    [SerializeField] private Text totalEarningsText;
    // money
    [SerializeField] private int initialInvestment;

    [Header("Settings")]
    [SerializeField] private InvestSettingsSO settings;

    [Header("Testing")] 
    [SerializeField] private NPCInvestSO npcInvestSO;

    /// <summary>
    /// Transactions queued by ReportTransaction during the current frame; the flush coroutine posts
    /// them all and then empties the list.
    /// </summary>
    private readonly List<PendingBankTransaction> _pendingBankTransactions = new List<PendingBankTransaction>();
    /// <summary>
    /// True while a flush coroutine is pending, so that several reports in one frame share a single
    /// flush instead of each starting its own.
    /// </summary>
    private bool _bankFlushScheduled;

    private MoneyInvestmentManager _investmentManager;
    private InventoryInvestmentUIController _inventoryInvestmentUIController;
    // inventory that holds the item to be taken from the player
    private Inventory _itemToTakeInventory;
    private Inventory _itemToGiveInventory;
    // inventory where the investment is stored
    private Inventory _investmentInventory;
    /// <summary>
    /// The investment item being bought or adjusted; most public entry points overwrite it with the
    /// item looked up from the settings.
    /// </summary>
    private InvestmentItem _currentInvestData;
    private NPCInvestSO _currentNPC;
    private InvestmentCharacter[] _investmentDialogueActors;
    private Dictionary<string, InvestmentCharacter> _investmentCharacterMap;

    /// <summary>
    /// Loan rate in whole percent, set from drop-value events and clamped to the settings' range;
    /// Awake starts it at the settings' maximum, or at 0 without settings.
    /// </summary>
    private int _loanRate;
    private int _investMoney;
    private int _currentDailyEarnings;
    private int _totalInvestmentMoney;
    /// <summary>
    /// The daily figures are replaced each night, while the total fields below keep adding up
    /// across nights.
    /// </summary>
    private int _dailyPerformance;
    private int _totalEarnings;
    private int _dailyDebt;
    private int _totalDebt;
    private int _totalNetPerformance;
    private int _interestRate;
    /// <summary>
    /// Copied from the current item's data; when true a purchase takes the player's item and is
    /// reported as a scam instead of being recorded as bought.
    /// </summary>
    private bool _fakeInvest;
    /// <summary>
    /// These two flags are saved, so the starter intro and the nightly tutorial line appear once
    /// per save rather than once per session.
    /// </summary>
    private bool _starterAssetIntroShown;
    private bool _starterReturnTutorialShown;

    [Header("Audio")]
    [SerializeField] private AudioSource _audioSource;
    [SerializeField] private AudioClip _audioMoney;

    /// <summary>
    /// Set when a dialogue starts an investment by NPC name and used to measure how long the
    /// decision took.
    /// </summary>
    private DateTime _decisionStartTime;

    /// <summary>
    /// On Awake we Initialize the variables
    /// </summary>
    private void Awake()
    {
        // Starts with an empty placeholder item so the field is not null before any NPC is chosen.
        _currentInvestData = ScriptableObject.CreateInstance<InvestmentItem>();
        _investmentCharacterMap = new Dictionary<string, InvestmentCharacter>();
        // Run first because it can fill npcTransformParent from the parent of any
        // InvestmentCharacter, which changes the search scope below.
        ResolveDependencies();
        // With a parent only its children are searched; otherwise every InvestmentCharacter in the
        // scene is used. Inactive objects are included in both cases.
        _investmentDialogueActors = npcTransformParent != null
            ? npcTransformParent.GetComponentsInChildren<InvestmentCharacter>(true)
            : FindObjectsOfType<InvestmentCharacter>(true);
        _investmentManager = GetComponent<MoneyInvestmentManager>();
        ResolveInventoryInvestmentUIController();

        _loanRate = settings != null ? settings.maxLoanRate : 0;
        _fakeInvest = false;

        for (int i = 0; i < _investmentDialogueActors.Length; i++)
        {
            InvestmentCharacter character = _investmentDialogueActors[i];
            if (character == null || character.InvestmentActor == null)
            {
                continue;
            }

            // When two characters share an actor name, the first one found keeps the entry and
            // later ones are ignored.
            if (!_investmentCharacterMap.ContainsKey(character.InvestmentActor.actor))
            {
                _investmentCharacterMap.Add(character.InvestmentActor.actor, character);
            }

            // Minimap icons stay hidden until an investment with that character is bought.
            character.SetActiveMinimapIcon(false);
        }
    }

    private void Start()
    {
        // Initialization waits for Start so that the manager found in Awake has run its own Awake
        // first; it is skipped without settings.
        if (_investmentManager != null && settings != null)
        {
            _investmentManager.Initialize(settings);
        }
    }

    /// <summary>
    /// It's invoked at night and calculates the daily earnings and debt of all investments
    /// </summary>
    private void UserInvestMoneyAtNight(int currentDay)
    {
        // Resolved again on every night because references may have been missing at Awake or
        // destroyed since then.
        ResolveDependencies();

        if (_investmentManager == null || moneyHandler == null)
        {
            Debug.LogWarning("[InvestController] Nightly investment skipped because investment or money dependencies are missing.", this);
            return;
        }

        // The manager computes the night's results from the loan rate and the player's current
        // common coins, then exposes them through the properties read below.
        _investmentManager.DailyEarnedCalculation(_loanRate, moneyHandler.CoinsQuantity);
        // The values are captured before money is applied, so that later steps and the recap use
        // this night's figures even after balances change.
        var expectedGrossReturn = _investmentManager.ExpectedGrossReturn;
        var actualGrossReturn = _investmentManager.ActualGrossReturn;
        var dailyDebt = _investmentManager.DailyDebt;
        var netReturn = _investmentManager.DailyEarned;
        var capturedLoanRate = _loanRate;
        // The net amount is applied to the wallet before the currency prompt runs, so the prompt
        // sees the updated balance.
        ApplyNightlyNetToInventory(netReturn);
        Level3CurrencyConversionPromptController.Instance?.SetCurrentDay(currentDay);
        Level3CurrencyConversionPromptController.Instance?.PromptAfterInvestmentIncome(netReturn);
        // The gross return goes to both daily and total earnings; AddToDailyEarnings also queues
        // it as a Performance cash-in.
        AddToDailyEarnings(actualGrossReturn);
        AddToTotalEarnings(actualGrossReturn);
        // The debt is reported separately from the net amount already applied to the wallet, as a
        // Debt cash-out.
        AddToDialyDebt(dailyDebt);
        AddToTotalDebt(dailyDebt);
        AddToInterestRate(capturedLoanRate);
        if (dailyDebt > 0)
        {
            ReportTransaction(TransactionBankTypes.Debt, MoneyType.Common, ActionType.CashOut, dailyDebt);
        }
        if (_audioSource != null && _audioMoney != null)
        {
            _audioSource.PlayOneShot(_audioMoney);
        }
        // The recap is shown before UpdateUI so that the panel and HUD refresh after all of the
        // night's changes.
        ShowNightlyInvestmentRecap(expectedGrossReturn, actualGrossReturn, dailyDebt, netReturn);
        UpdateUI();
    }

    /// <summary>
    /// It's invoked by the npc dialogues that has investments    
    /// </summary>
    public void UserInvestMoneyCharacter(string npcName)
    {
        // The decision timer starts here; OnInvestmentMade sends the time since then when the
        // purchase goes through.
        _decisionStartTime = DateTime.Now;
        _currentNPC = settings.GetInvestData(npcName);
        Debug.Log($"[InvestController] UserInvestMoneyCharacter name={npcName} npc={(_currentNPC != null ? _currentNPC.npcName : "null")} manager={name} instance={GetInstanceID()}", this);
        // The name is resolved to NPC data through the settings, then the NPC overload does the
        // purchase; a name not found gives null and is rejected there with a warning.
        UserInvestMoneyCharacter(_currentNPC);
    }

    public void UpdateInvestDailyEarnings(string npcName , double increase)
    {
        _currentNPC = settings.GetInvestData(npcName);
        // The NPC data found by name is then used to find its investment item, so both lookups
        // have to succeed.
        _currentInvestData = settings.GetInvestData(_currentNPC);
        // The double from Lua is cast to int, which truncates toward zero: 2.9 becomes 2 and -1.7
        // becomes -1.
        _currentInvestData.investData.AdjustExpectedDailyEarned((int)increase);
    }

    public void SetInvestmentMarketState(string npcName, string stateName)
    {
        _currentNPC = settings.GetInvestData(npcName);
        _currentInvestData = settings.GetInvestData(_currentNPC);
        if (_currentInvestData == null || _currentInvestData.investData == null)
        {
            return;
        }

        // Matching ignores case, so "bull" and "Bull" map to the same state; names that don't
        // parse leave the state as it was.
        if (Enum.TryParse(stateName, true, out InvestmentMarketState parsedState))
        {
            _currentInvestData.investData.SetMarketState(parsedState);
        }
    }

    public void AdjustInvestmentResilience(string npcName, double delta)
    {
        _currentNPC = settings.GetInvestData(npcName);
        _currentInvestData = settings.GetInvestData(_currentNPC);
        if (_currentInvestData == null || _currentInvestData.investData == null)
        {
            return;
        }

        _currentInvestData.investData.AdjustMarketResilience((int)delta);
    }

    public void StepInvestmentMarketState(string npcName, double direction)
    {
        _currentNPC = settings.GetInvestData(npcName);
        _currentInvestData = settings.GetInvestData(_currentNPC);
        if (_currentInvestData == null || _currentInvestData.investData == null)
        {
            return;
        }

        // Only the sign of the value is passed on: 2.5 becomes 1, -0.3 becomes -1 and 0 stays 0,
        // so each call moves at most one state.
        _currentInvestData.investData.StepMarketState(Math.Sign(direction));
    }
    
    /// <summary>
    /// This method was created to be invoked by Lua calls to get Progress of interest coin UI 
    /// </summary>
    public void GetProgressRate(float variable)
    {
        // Writes the distance from the maximum rate into the Lua variable: with a maximum of 50
        // and a loan rate of 35, InterestRate becomes 15.
        float InterestRate = settings.maxLoanRate - _loanRate;
        DialogueLua.SetVariable("InterestRate",InterestRate);
    }
    
    public void GetCurrentProgress(float variable)
    {
        // Writes the raw loan rate into the Lua variable CurrentWealth, without the subtraction
        // used by GetProgressRate.
        float Rate = _loanRate;
        DialogueLua.SetVariable("CurrentWealth",Rate);
    }

    /// <summary>
    /// Method for investing money invoked by the npc with investments
    /// </summary>
    public void UserInvestMoneyCharacter(NPCInvestSO npc)
    {
        if (npc == null)
        {
            Debug.LogWarning($"[InvestController] UserInvestMoneyCharacter received null NPC. manager={name} instance={GetInstanceID()}", this);
            return;
        }

        // The player at index 0 of the LevelManager owns the inventories looked up below.
        var playerID = LevelManager.Instance.Players[0].PlayerID;
        _currentInvestData = settings.GetInvestData(npc);
        if (_currentInvestData == null || _currentInvestData.investData == null)
        {
            Debug.LogWarning($"[InvestController] No investment item found for npc={npc.npcName}. manager={name} instance={GetInstanceID()}", this);
            return;
        }

        // The cost and fake flag are cached in fields because OnInvestmentMade, CanInvest and
        // TakeMoneyFromInventory read them instead of the item.
        _investMoney = _currentInvestData.investData.investMoney;
        _fakeInvest = _currentInvestData.investData.fakeInvestment;

        // The projected estimate is kept in a field that is saved in OnSave.
        _currentDailyEarnings = _currentInvestData.investData.GetProjectedReturnEstimate();
        Debug.Log($"[InvestController] Prepared investment npc={npc.npcName} item={_currentInvestData.ItemID} cost={_investMoney} fake={_fakeInvest} commonMoney={(moneyHandler != null ? moneyHandler.CoinsQuantity : -1)} orcMoney={(moneyHandler != null ? moneyHandler.OrcCoinsQuantity : -1)}", this);

        if (_currentInvestData.investData.itemToTake != null)
        {
            // These inventories are cached here and used later by GiveItem and
            // TakeItemFromInventory, so those two only work after this method has run for the same
            // item.
            _itemToTakeInventory =
                Inventory.FindInventory(_currentInvestData.investData.itemToTake.TargetInventoryName, playerID);
        }

        if (_currentInvestData.investData.itemToGive != null)
        {
            _itemToGiveInventory =
                Inventory.FindInventory(_currentInvestData.investData.itemToGive.TargetInventoryName, playerID);
        }

        // OnInvestmentMade always runs from here once an item was found, whether or not the player
        // can pay.
        OnInvestmentMade();
    }

    public void BankLoan(float moneyLoan, float interestRate)
    {
        OpenBank();
    }

    public void OpenBank()
    {
        // Missing references are searched again each time the bank is opened, and the bank store
        // gets the manager's current list of investments.
        ResolveDependencies();

        if (bankManager == null || _investmentManager == null)
        {
            Debug.LogWarning("[InvestController] Cannot open bank because bank or investment dependencies are missing.", this);
            return;
        }

        bankManager.OpenBankStore(_investmentManager.DisplayCurrentInvestments());
    }

    public void ShowInvestmentOnInventory(bool show)
    {
        // The controller is resolved on each call, so a UI that appears later in the scene is
        // found.
        ResolveInventoryInvestmentUIController();

        if (_inventoryInvestmentUIController == null)
        {
            Debug.LogWarning("InvestController could not find an InventoryInvestmentUIController for the inventory investment section.", this);
            return;
        }

        if (show)
        {
            // Showing the section fills it with current investments and, when a money handler
            // exists, the common coin balance.
            _inventoryInvestmentUIController.ShowInvestmentInventory(_investmentManager.DisplayCurrentInvestments());

            if (moneyHandler != null)
            {
                _inventoryInvestmentUIController.SetCurrentMoney(moneyHandler.CoinsQuantity);
            }
        }
        else
        {
            _inventoryInvestmentUIController.CloseInventory();
        }
    }

    private void ResolveInventoryInvestmentUIController()
    {
        // An InvestmentUIController in the scene wins over any cached controller of another type.
        // Otherwise the cached controller is kept, then one on this GameObject is tried, and
        // finally any InventoryInvestmentUIController in the scene.
        if (!(_inventoryInvestmentUIController is InvestmentUIController))
        {
            InvestmentUIController mmInventoryUIController = FindObjectOfType<InvestmentUIController>();
            if (mmInventoryUIController != null)
            {
                _inventoryInvestmentUIController = mmInventoryUIController;
                return;
            }
        }

        if (_inventoryInvestmentUIController != null)
        {
            return;
        }

        _inventoryInvestmentUIController = GetComponent<InventoryInvestmentUIController>();
        if (_inventoryInvestmentUIController != null)
        {
            return;
        }

        _inventoryInvestmentUIController = FindObjectOfType<InventoryInvestmentUIController>();
    }

    private void ResolveDependencies()
    {
        // Each reference is searched for only while null, scene-wide and including inactive
        // objects, so references set in the inspector are never replaced.
        if (moneyHandler == null)
        {
            moneyHandler = FindObjectOfType<MoneyHandler>(true);
        }

        if (investUIController == null)
        {
            investUIController = FindObjectOfType<InvestUIController>(true);
        }

        if (bankManager == null)
        {
            bankManager = FindObjectOfType<BankManager>(true);
        }

        if (npcTransformParent == null)
        {
            // Without an explicit parent, the parent of the first InvestmentCharacter found
            // becomes the parent used in Awake.
            InvestmentCharacter fallbackCharacter = FindObjectOfType<InvestmentCharacter>(true);
            if (fallbackCharacter != null)
            {
                npcTransformParent = fallbackCharacter.transform.parent;
            }
        }
    }

    /// <summary>
    /// This method is triggered by the dialogue canvas when the user wants to mortgage an investment
    /// </summary>
    private void MortgageInvestment(InvestData invest)
    {
        // Starter investments can't be mortgaged; for the rest, the state changes first so that
        // the reopened bank store lists the investment as mortgaged.
        if (invest.starterInvestment)
        {
            return;
        }

        _investmentManager.SetInvestmentState(invest.npc, InvestStates.Mortgaged);
        bankManager.OpenBankStore(_investmentManager.DisplayCurrentInvestments());
        // The mortgage value from the investment data is paid out in common money and reported as
        // a Mortgage cash-in with the same value.
        AddMoneyToInventory(invest.GetMortgagedExpense());
        ReportTransaction(TransactionBankTypes.Mortgage, MoneyType.Common, ActionType.CashIn, invest.GetMortgagedExpense());
    }

    /// <summary>
    /// This method is triggered by the dialogue canvas when the user want to sell an investment
    /// </summary>
    private void SellInvestment(InvestData invest)
    {
        if (invest == null)
        {
            return;
        }
        // The state is set to Sold before the sale amount is computed, and the inventory view is
        // refreshed with the updated list.
        _investmentManager.SetInvestmentState(invest.npc, InvestStates.Sold);
        var investMoney = _investmentManager.InvestmentSoldCalculator(invest);
        _inventoryInvestmentUIController.ShowInvestmentInventory(_investmentManager.DisplayCurrentInvestments());

        AddMoneyToInventory(investMoney);
        // A quest event is sent with the state kept from before the purchase, together with the
        // investment's quest name.
        QuestEvent.Trigger(invest.stateBeforeBuy, invest.questName);
        ReportTransaction(TransactionBankTypes.Sell, MoneyType.Common, ActionType.CashIn, investMoney);
    }


    /// <summary>
    /// This method is triggered by the dialogue canvas when the user want to contribute to an investment
    /// </summary>
    private void ContributeToInvestment(InvestData invest)
    {
        if (invest != null)
        {
            // _investMoney is set first because TakeMoneyFromInventory(InvestData) deducts that
            // field, not the investment's own value; the currency comes from the investment.
            _investMoney = invest.SingleDayContribute;
            TakeMoneyFromInventory(invest);
            _inventoryInvestmentUIController.ShowInvestmentInventory(_investmentManager.DisplayCurrentInvestments());
            _inventoryInvestmentUIController.SetCurrentMoney(moneyHandler.CoinsQuantity);
            ReportTransaction(TransactionBankTypes.Contribute, invest.moneyInventory, ActionType.CashOut, invest.SingleDayContribute);
        }
    }

    /// <summary>
    /// This method creates a dictionary to store the InvestmentCharacter and be queried at the time of turning on his
    /// alarm state on the minimap
    /// </summary>
    private void SetActiveInvestmentCharacterIcon(string actor, bool isActive)
    {
        // Looks up the character by actor name in the map built in Awake; names not in the map
        // switch the icon of the first collected actor.
        if (_investmentCharacterMap.ContainsKey(actor))
        {
            _investmentCharacterMap[actor].SetActiveMinimapIcon(isActive);
        }
        else
        {
            _investmentDialogueActors[0].SetActiveMinimapIcon(isActive);
        }
    }

    /// <summary>
    /// This method is triggered when the app wants to invest 
    /// </summary>
    private void OnInvestmentMade()
    {
        // Starter purchases skip the wallet check and the charge; any other purchase needs enough
        // money in the item's currency.
        var starterAssetPurchase = IsCurrentStarterInvestment();
        var canInvestResult = starterAssetPurchase || CanInvest();
        Debug.Log($"[InvestController] OnInvestmentMade npc={(_currentNPC != null ? _currentNPC.npcName : "null")} canInvest={canInvestResult} freeStarter={starterAssetPurchase} cost={_investMoney} currentCommonMoney={(moneyHandler != null ? moneyHandler.CoinsQuantity : -1)} moneyType={(_currentInvestData != null ? _currentInvestData.investData.moneyInventory.ToString() : "null")} manager={name} instance={GetInstanceID()}", this);
        if (canInvestResult)
        {
            if (!starterAssetPurchase)
            {
                TakeMoneyFromInventory();
            }

            // The reward item is given, and the NPC's minimap icon is turned on, for both real and
            // fake investments.
            GiveItem();
            SetActiveInvestmentCharacterIcon(_currentInvestData.investData.npc.npcName, true);
            // just to know if it's a real investment or a fake one
            if (_fakeInvest == false)
            {
                // A real investment adds its cost to the running total, marks the NPC's investment
                // as Bought and refreshes the inventory view if it is open.
                AddToTotalInvestment(_investMoney);

                _investmentManager.SetInvestmentState(_currentNPC, InvestStates.Bought);
                Debug.Log($"[InvestController] Bought investment npc={(_currentNPC != null ? _currentNPC.npcName : "null")} currentCount={_investmentManager.DisplayCurrentInvestments().Count} manager={name} instance={GetInstanceID()}", this);
                RefreshInvestmentInventoryIfVisible();
                if (!starterAssetPurchase)
                {
                    // A free starter purchase posts no Investment cash-out because no money left
                    // the wallet.
                    ReportTransaction(TransactionBankTypes.Investment, _currentInvestData.investData.moneyInventory, ActionType.CashOut, _investMoney);
                }
                ReportAction("Investment", "Win");
            }
            else
            {
                // A fake investment keeps the money taken above, removes the player's item and
                // reports the cost as a Scam cash-out with a Lose action.
                TakeItemFromInventory();
                ReportTransaction(TransactionBankTypes.Scam, _currentInvestData.investData.moneyInventory, ActionType.CashOut, _investMoney);
                ReportAction("Investment", "Lose");
            }
            // The decision time runs from the start time stored by the NPC-name entry point up to
            // now.
            var decisionTime = DateTime.Now - _decisionStartTime;
            ReportInvestmentDecisionTime(decisionTime);
            // Saving happens right after a purchase, and only when the persistence manager is the
            // extended type that exposes SavePersistentObject.
            var persistenceManager = MMPersistenceManager.Instance as MMPersistanceManagerExtended;
            if (persistenceManager != null) persistenceManager.SavePersistentObject(this);
        }
        else
        {
            // A rejected purchase shows a message with the item name, the player's balance and the
            // cost, and changes nothing else.
            ShowInvestmentBlockedMessage();
        }

        // The intro check and the UI refresh run whether or not the purchase went ahead.
        TryTriggerStarterInvestmentIntro();
        UpdateUI();
    }

    private bool IsCurrentStarterInvestment()
    {
        // False when any level of the chain is missing, so missing data counts as a normal paid
        // purchase.
        return _currentInvestData != null
            && _currentInvestData.investData != null
            && _currentInvestData.investData.IsStarterInvestment;
    }

    private void ShowInvestmentBlockedMessage()
    {
        if (_currentInvestData == null || _currentInvestData.investData == null)
        {
            return;
        }

        // The NPC's name is preferred for the message, falling back to the item name when the NPC
        // is missing or unnamed.
        var itemName = _currentNPC != null && !string.IsNullOrEmpty(_currentNPC.npcName)
            ? _currentNPC.npcName
            : _currentInvestData.ItemName;
        var availableMoney = 0;
        if (moneyHandler != null)
        {
            // The balance shown matches the item's currency: orc coins for Orc items, common coins
            // otherwise; it stays 0 without a money handler.
            availableMoney = _currentInvestData.investData.moneyInventory == MoneyType.Orc
                ? moneyHandler.OrcCoinsQuantity
                : moneyHandler.CoinsQuantity;
        }

        InvestmentMessageEvent.Trigger(
            $"No tienes dinero suficiente para invertir en {itemName}. Tienes ${availableMoney} y necesitas ${_investMoney}.",
            _currentInvestData.Icon);
    }

    private void RefreshInvestmentInventoryIfVisible()
    {
        ResolveInventoryInvestmentUIController();
        if (_inventoryInvestmentUIController is InvestmentUIController investmentUIController)
        {
            investmentUIController.RefreshInventoryIfVisible(_investmentManager.DisplayCurrentInvestments());
            investmentUIController.SetCurrentMoney(moneyHandler.CoinsQuantity);
        }
    }

    private void AddMoneyToInventory(int moneyToAdd)
    {
        moneyHandler.AddMoney(moneyToAdd, ItemSourceType.Internal);
    }

    private void ApplyNightlyNetToInventory(int netAmount)
    {
        // Positive nets are added and negative ones are subtracted by their absolute value: -15
        // calls LessMoney(15), and 0 leaves the wallet untouched.
        if (netAmount > 0)
        {
            moneyHandler.AddMoney(netAmount, ItemSourceType.Internal);
        }
        else if (netAmount < 0)
        {
            moneyHandler.LessMoney(Mathf.Abs(netAmount), ItemSourceType.Internal);
        }
    }

    private void TakeMoneyFromInventory()
    {
        if (_currentInvestData != null)
        {
            // The amount taken is always _investMoney; an unlisted currency type takes nothing
            // here, although CanInvest checks such types against common money.
            switch (_currentInvestData.investData.moneyInventory)
            {
                case MoneyType.Common:
                    moneyHandler.LessMoney(_investMoney, ItemSourceType.Internal);
                    break;
                case MoneyType.Orc:
                    moneyHandler.LessOrcMoney(_investMoney, ItemSourceType.Internal);
                    break;
            }
        }
    }

    private void TakeMoneyFromInventory(InvestData investment)
    {
        if (investment != null)
        {
            switch (investment.moneyInventory)
            {
                case MoneyType.Common:
                    // Deducts _investMoney, so the caller sets that field to the amount wanted
                    // before calling.
                    moneyHandler.LessMoney(_investMoney, ItemSourceType.Internal);
                    break;
                case MoneyType.Orc:
                    moneyHandler.LessOrcMoney(_investMoney, ItemSourceType.Internal);
                    break;
            }
        }
    }

    private void AddToTotalInvestment(int totalInvestment)
    {
        // The manager gets the full running total, not the increment, after each purchase.
        _totalInvestmentMoney += totalInvestment;
        _investmentManager.SetTotalInvestment(_totalInvestmentMoney);
    }

    private void SetLoanRate(float percentage)
    {
        // the percentage must be convert to money
        var dropValueRate = percentage * 100;
        // The drop value is a fraction turned into whole percent: 0.35 becomes 35, and the cast
        // truncates, so 0.357 also gives 35, before clamping to the settings' limits.
        _loanRate = (int)dropValueRate;
        _loanRate = Mathf.Clamp(_loanRate, settings.minLoanRate, settings.maxLoanRate);
    }

    private void AddToInvestmentInventory()
    {
        // The investment inventory is found lazily by the settings' inventory name for player 0
        // and cached.
        if (_investmentInventory == null)
        {
            var playerID = LevelManager.Instance.Players[0].PlayerID;
            _investmentInventory = Inventory.FindInventory(settings.investmentInventoryName, playerID);
        }

        // Adds a single unit, and only when the item ID isn't already in the inventory, so buying
        // again never stacks copies.
        if (_investmentInventory.InventoryContains(_currentInvestData.ItemID).Count <= 0)
        {
            _investmentInventory.AddItem(_currentInvestData, 1);
        }
    }

    public void RemoveInvestmentFromInventory(InvestmentItem investmentItem)
    {
        if (_investmentInventory == null)
        {
            var playerID = LevelManager.Instance.Players[0].PlayerID;
            _investmentInventory = Inventory.FindInventory(settings.investmentInventoryName, playerID);
        }

        // Nothing happens unless the item is held; when it is, the item's quantity is removed, the
        // icon is hidden and its cost is reported as an Investment cash-in.
        if (_investmentInventory.InventoryContains(investmentItem.ItemID).Count >= 1)
        {
            _investmentInventory.RemoveItemByID(investmentItem.ItemID, investmentItem.Quantity);
            SetActiveInvestmentCharacterIcon(investmentItem.investData.npc.npcName, false);
            ReportTransaction(TransactionBankTypes.Investment, investmentItem.investData.moneyInventory, ActionType.CashIn, investmentItem.investData.investMoney);
        }
    }

    private void AddToDailyEarnings(int dailyEarnings)
    {
        // Replaces rather than adds, so it holds only the latest night's gross return, and queues
        // that amount as a Performance cash-in.
        _dailyPerformance = dailyEarnings;
        ReportTransaction(TransactionBankTypes.Performance, MoneyType.Common, ActionType.CashIn, dailyEarnings);
    }

    private void AddToTotalEarnings(int amount)
    {
        _totalEarnings += amount;
    }

    private void AddToDialyDebt(int amount)
    {
        // Like daily performance, this is overwritten each night.
        _dailyDebt = amount;
    }

    private void AddToTotalDebt(int amount)
    {
        _totalDebt += amount;
    }

    private void AddToInterestRate(int interestRate)
    {
        _interestRate = interestRate;
    }

    private void TakeItemFromInventory()
    {
        // A Pick event with a negative quantity removes that many units of the item from the
        // inventory cached at purchase time.
        if (_currentInvestData.investData.itemToTake != null)
        {
            var playerID = LevelManager.Instance.Players[0].PlayerID;
            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, _itemToTakeInventory.name,
                _currentInvestData.investData.itemToTake, -_currentInvestData.investData.quantityItemToTake, 0, playerID);
        }
    }

    private void GiveItem()
    {
        // The same Pick event with a positive quantity adds the reward item to its target
        // inventory.
        if (_currentInvestData.investData.itemToGive != null)
        {
            var playerID = LevelManager.Instance.Players[0].PlayerID;
            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, _itemToGiveInventory.name,
                _currentInvestData.investData.itemToGive,
                _currentInvestData.investData.quantityItemToGive, 0, playerID);
        }
    }

    /// <summary>
    /// Method that validate if the user can invest taking into account his wallet
    /// </summary>
    private bool CanInvest()
    {
        // Returns false when no current item is set; otherwise compares the cost with the wallet
        // of the item's currency.
        var canInvest = false;
        if (_currentInvestData != null)
        {
            switch (_currentInvestData.investData.moneyInventory)
            {
                //In this case you need to have enough common money to invest
                case MoneyType.Common:
                    canInvest = moneyHandler.CoinsQuantity >= _investMoney;
                    break;
                //In this case you need to have enough Ork money to invest
                case MoneyType.Orc:
                    canInvest = moneyHandler.OrcCoinsQuantity >= _investMoney;
                    break;
                //any other type is checked against the common money
                default:
                    canInvest = moneyHandler.CoinsQuantity >= _investMoney;
                    break;
            }
        }
        return canInvest;
    }

    /// <summary>
    /// This method will update all the UI and Text
    /// </summary>
    private void UpdateUI()
    {
        ResolveDependencies();
        // Net performance is recomputed on each refresh: total earnings of 120 and total debt of
        // 45 show 75.
        _totalNetPerformance = _totalEarnings - _totalDebt;
        var todayPerformance = $"$ {_dailyPerformance}";
        var totalEarnings = $"$ {_totalEarnings}";
        var dailyDebt = $"$ {_dailyDebt}";
        var totalDebt = $"$ {_totalDebt}";
        var totalNetPerformance = $"$ {_totalNetPerformance}";
        // The shown rate is the distance from the maximum, clamped to the settings' range: with a
        // maximum of 50 and a loan rate of 35 it shows "15 %". Without settings the raw loan rate
        // is shown.
        var loanRate = settings != null ? settings.maxLoanRate - _loanRate : _loanRate;
        if (settings != null)
        {
            loanRate = Mathf.Clamp(loanRate, settings.minLoanRate, settings.maxLoanRate);
        }
        var loanRateText = $"{loanRate} %";
        if (investUIController != null)
        {
            investUIController.ShowDialyPerformance(todayPerformance);
            investUIController.ShowTotalEarnings(totalEarnings);
            investUIController.ShowDailyDebt(dailyDebt);
            investUIController.ShowTotalDebt(totalDebt);
            investUIController.ShowTotalNetPerformance(totalNetPerformance);
            investUIController.ShowLoanRate(loanRateText);
        }
        else
        {
            Debug.LogWarning("[InvestController] Investment UI update skipped because no InvestUIController was found.", this);
        }

        if (moneyHandler != null)
        {
            // The HUD is re-initialized so the coin display matches balances changed by this
            // controller.
            moneyHandler.InitializeHUD();
        }
    }

    /// <summary>
    /// Implementation of the save Interface
    /// </summary>
    public override string OnSave()
    {
        // The running totals, rates and one-time tutorial flags are packed into one serializable
        // object and stored as JSON.
        var integerParams = new InvestmentData()
        {
            investMoney = _investMoney,
            currentDailyEarnings = _currentDailyEarnings,
            totalInvestmentMoney = _totalInvestmentMoney,
            dailyPerformance = _dailyPerformance,
            totalEarnings = _totalEarnings,
            dailyDebt = _dailyDebt,
            totalDebt = _totalDebt,
            interestRate = _interestRate,
            loanRate = _loanRate,
            starterAssetIntroShown = _starterAssetIntroShown,
            starterReturnTutorialShown = _starterReturnTutorialShown
        };
        return JsonUtility.ToJson(integerParams);
    }

    /// <summary>
    /// Implementation of the load interface
    /// </summary>
    public override void OnLoad(string data)
    {
        // A null save string leaves all fields as they were.
        if (data == null)
        {
            return;
        }

        var investmentData = JsonUtility.FromJson<InvestmentData>(data);

        _investMoney = investmentData.investMoney;
        _currentDailyEarnings = investmentData.currentDailyEarnings;

        _totalInvestmentMoney = investmentData.totalInvestmentMoney;
        // The saved total is replaced by the one stored in the investment manager, so the
        // manager's data decides this value.
        _totalInvestmentMoney = _investmentManager.DataStored.TotalInvestment;
        _dailyPerformance = investmentData.dailyPerformance;
        _totalEarnings = investmentData.totalEarnings;
        _dailyDebt = investmentData.dailyDebt;
        _totalDebt = investmentData.totalDebt;
        _interestRate = investmentData.interestRate;
        _loanRate = investmentData.loanRate;
        _starterAssetIntroShown = investmentData.starterAssetIntroShown;
        _starterReturnTutorialShown = investmentData.starterReturnTutorialShown;
        UpdateUI();
    }


    /// <summary>
    /// On Enable we register the BankEvents, DropValueEvents and Lua calls
    /// </summary>
    private void OnEnable()
    {
        // Event listening and Lua registration are tied to enable and disable, so dialogues can
        // call these functions only while the component is enabled.
        this.MMEventStartListening<BankEvent>();
        this.MMEventStartListening<TimeOfDayEvent>();
        this.MMEventStartListening<DropValuEvent>();
        // The lambdas only pick the method for the registration and are never run; the placeholder
        // arguments choose the string overload of UserInvestMoneyCharacter over the NPC one.
        Lua.RegisterFunction(nameof(UserInvestMoneyCharacter), this,
            SymbolExtensions.GetMethodInfo(() => UserInvestMoneyCharacter(String.Empty)));
        Lua.RegisterFunction(nameof(BankLoan), this, SymbolExtensions.GetMethodInfo(() => BankLoan(float.MinValue, float.MinValue)));
        Lua.RegisterFunction(nameof(UpdateInvestDailyEarnings), this,
            SymbolExtensions.GetMethodInfo(() => UpdateInvestDailyEarnings(String.Empty, double.MinValue)));
        Lua.RegisterFunction(nameof(SetInvestmentMarketState), this,
            SymbolExtensions.GetMethodInfo(() => SetInvestmentMarketState(String.Empty, String.Empty)));
        Lua.RegisterFunction(nameof(AdjustInvestmentResilience), this,
            SymbolExtensions.GetMethodInfo(() => AdjustInvestmentResilience(String.Empty, double.MinValue)));
        Lua.RegisterFunction(nameof(StepInvestmentMarketState), this,
            SymbolExtensions.GetMethodInfo(() => StepInvestmentMarketState(String.Empty, double.MinValue)));
        Lua.RegisterFunction(nameof(GetProgressRate), this,SymbolExtensions.GetMethodInfo(() => GetProgressRate(float.MinValue)));
        Lua.RegisterFunction(nameof(GetCurrentProgress), this,SymbolExtensions.GetMethodInfo(() => GetCurrentProgress(float.MinValue)));
        // Transactions queued before the component was disabled are flushed again on enable if no
        // flush is pending.
        if (_pendingBankTransactions.Count > 0 && !_bankFlushScheduled)
        {
            _bankFlushScheduled = true;
            StartCoroutine(FlushBankTransactionsAfterInventoryUpdate());
        }
    }

    /// <summary>
    /// On disable we stop listening the BankEvent,DropValue and unregister all the functions
    /// </summary>
    private void OnDisable()
    {
        this.MMEventStopListening<BankEvent>();
        this.MMEventStopListening<TimeOfDayEvent>();
        this.MMEventStopListening<DropValuEvent>();
        // The literal names match the nameof values used to register each function.
        Lua.UnregisterFunction("UserInvestMoneyCharacter");
        Lua.UnregisterFunction("BankLoan");
        Lua.UnregisterFunction("UpdateInvestDailyEarnings");
        Lua.UnregisterFunction("SetInvestmentMarketState");
        Lua.UnregisterFunction("AdjustInvestmentResilience");
        Lua.UnregisterFunction("StepInvestmentMarketState");
        Lua.UnregisterFunction("GetProgressRate");
        Lua.UnregisterFunction("GetCurrentProgress");
        // The flag is cleared so that the next report or OnEnable can start a new flush, since
        // coroutines stop when the GameObject is deactivated.
        _bankFlushScheduled = false;
    }

    /// <summary>
    /// This method will receive the BankEvent events and do the correct subBehaviour 
    /// </summary>
    public void OnMMEvent(BankEvent eventType)
    {
        // Other bank event types are ignored by this controller.
        switch (eventType.EventType)
        {
            case BankTransactionsTypes.Mortgage:
                MortgageInvestment(eventType.EventItem);
                break;
            case BankTransactionsTypes.SellInvestment:
                SellInvestment(eventType.EventItem);
                break;
            case BankTransactionsTypes.Contribute:
                ContributeToInvestment(eventType.EventItem);
                break;
        }
    }

    public void OnMMEvent(TimeOfDayEvent eventType)
    {
        switch (eventType.EventType)
        {
            // Only the Night event triggers the nightly settlement, passing the event's day number
            // on.
            case TimeOfDay.Night:
                UserInvestMoneyAtNight(eventType.CurrentDay);
                break;
        }
    }

    public void OnMMEvent(DropValuEvent eventType)
    {
        switch (eventType.EventType)
        {
            // Only the Percentage type updates the loan rate, and the interest rate field then
            // mirrors the clamped value.
            case DropValueTypes.Percentage:
                SetLoanRate(eventType.CurrentValue);
                AddToInterestRate(_loanRate);
                break;
        }
    }

    private void ReportTransaction(TransactionBankTypes type, MoneyType currencyType, ActionType action, int value)
    {
        // Zero amounts are never queued or posted.
        if (value == 0)
        {
            return;
        }

        _pendingBankTransactions.Add(new PendingBankTransaction
        {
            Type = type,
            CurrencyType = currencyType,
            Action = action,
            Value = value
        });

        // Only the first report in a frame starts the coroutine; later ones just join the list it
        // will post.
        if (_bankFlushScheduled)
        {
            return;
        }

        _bankFlushScheduled = true;
        StartCoroutine(FlushBankTransactionsAfterInventoryUpdate());
    }

    private IEnumerator FlushBankTransactionsAfterInventoryUpdate()
    {
        // Wait at least one update so currency inventories and UI state have settled.
        yield return null;

        // First pass: sums the signed change per currency over all queued entries; Orc entries go
        // to orc and every other type to common.
        var commonDelta = 0;
        var orcDelta = 0;
        foreach (var pendingBankTransaction in _pendingBankTransactions)
        {
            var signedDelta = GetSignedDelta(pendingBankTransaction.Action, pendingBankTransaction.Value);
            if (pendingBankTransaction.CurrencyType == MoneyType.Orc)
            {
                orcDelta += signedDelta;
            }
            else
            {
                commonDelta += signedDelta;
            }
        }

        // The balance before the batch is the current balance minus the batch's change, and each
        // entry then adds its own change. For example, with 100 common coins now and a 30 cash-out
        // followed by a 10 cash-in, the start is 120 and the posted balances are 90 and then 100.
        var runningCommonBalance = GetBalanceForCurrency(MoneyType.Common) - commonDelta;
        var runningOrcBalance = GetBalanceForCurrency(MoneyType.Orc) - orcDelta;
        foreach (var pendingBankTransaction in _pendingBankTransactions)
        {
            var signedDelta = GetSignedDelta(pendingBankTransaction.Action, pendingBankTransaction.Value);
            int transactionBalance;
            if (pendingBankTransaction.CurrencyType == MoneyType.Orc)
            {
                runningOrcBalance += signedDelta;
                transactionBalance = runningOrcBalance;
            }
            else
            {
                runningCommonBalance += signedDelta;
                transactionBalance = runningCommonBalance;
            }

            PostBankTransaction(pendingBankTransaction, transactionBalance);
        }

        // The list is cleared and the flag reset only after every entry has been posted.
        _pendingBankTransactions.Clear();
        _bankFlushScheduled = false;
    }

    private void PostBankTransaction(PendingBankTransaction transaction, int balance)
    {
        // Enum values are sent by name together with the active scene, the save ID and the app
        // version.
        var bankData = new BankData
        {
            transaction_types = transaction.Type.ToString(),
            currency_type = transaction.CurrencyType.ToString(),
            action = transaction.Action.ToString(),
            value = transaction.Value,
            scene = SceneManager.GetActiveScene().name,
            save_id = GameDataSaveLoaderController.SaveId,
            sourceId = Application.version,
            balance = balance
        };
        var bankDataJson = JsonUtility.ToJson(bankData);
        // Posts to the "banks" endpoint with a null callback.
        ApiManager.Instance.PostRequest("banks", bankDataJson, null, true);
    }

    private static int GetSignedDelta(ActionType action, int value)
    {
        // The sign comes only from the action: a CashOut of 30 or of -30 both give -30, and any
        // other action gives +30.
        var absoluteValue = Mathf.Abs(value);
        return action == ActionType.CashOut ? -absoluteValue : absoluteValue;
    }

    private int GetBalanceForCurrency(MoneyType currencyType)
    {
        // Reads the static MoneyHandler instance instead of the serialized field, and returns 0
        // when it doesn't exist.
        if (MoneyHandler.instance == null)
        {
            return 0;
        }

        return currencyType == MoneyType.Orc
            ? MoneyHandler.instance.OrcCoinsQuantity
            : MoneyHandler.instance.CoinsQuantity;
    }

    private void ReportAction(string type, string action)
    {
        // Posts an action record such as Investment/Win with the scene, save ID and app version to
        // the "actions" endpoint.
        var activityData = new ActionData
        {
            type = type,
            action = action,
            scene = SceneManager.GetActiveScene().name,
            save_id = GameDataSaveLoaderController.SaveId,
            sourceId = Application.version
        };
        var jsonValues = JsonUtility.ToJson(activityData);
        ApiManager.Instance.PostRequest("actions", jsonValues, null, true);
    }

    private void ReportInvestmentDecisionTime(TimeSpan decisionTime)
    {
        // Start and end times are written in the round-trip "o" format; the end time is taken when
        // the record is built, while the minutes come from the given span.
        var timeData = new TimeData
        {
            type = "Invesments",
            init = _decisionStartTime.ToString("o"),
            end = DateTime.Now.ToString("o"),
            minutes = (float)decisionTime.TotalMinutes,
            scene = SceneManager.GetActiveScene().name,
            save_id = GameDataSaveLoaderController.SaveId,
            sourceId = Application.version
        };
        var timeDataJson = JsonUtility.ToJson(timeData);
        ApiManager.Instance.PostRequest("time", timeDataJson, null, true);
    }

    private void TryTriggerStarterInvestmentIntro()
    {
        // Only sets the one-time flag when the manager has a starter investment and the flag isn't
        // set yet; the flag is saved in OnSave.
        var starterInvestment = _investmentManager.GetStarterInvestment(true);
        if (starterInvestment == null || !starterInvestment.IsStarterInvestment || _starterAssetIntroShown)
        {
            return;
        }
        _starterAssetIntroShown = true;
    }

    private void ShowNightlyInvestmentRecap(int expectedGrossReturn, int actualGrossReturn, int dailyDebt, int netReturn)
    {
        // Nothing is shown on a night when all four figures are zero.
        if (expectedGrossReturn == 0 && actualGrossReturn == 0 && dailyDebt == 0 && netReturn == 0)
        {
            return;
        }

        var starterInvestment = _investmentManager.GetStarterInvestment(true);
        // The starter investment's sprite is used when there is one, otherwise the settings'
        // reference item icon, otherwise no icon.
        Sprite recapIcon = starterInvestment != null
            ? starterInvestment.ItemSprite
            : settings.referenceItem != null ? settings.referenceItem.Icon : null;
        var builder = new StringBuilder();
        builder.AppendLine("Resumen de inversion");
        builder.AppendLine($"Esperado: $ {expectedGrossReturn}");
        builder.AppendLine($"Bruto real: $ {actualGrossReturn}");
        if (dailyDebt > 0)
        {
            builder.AppendLine($"Deuda: $ {dailyDebt}");
        }
        builder.AppendLine($"Neto esta noche: $ {netReturn}");
        if (starterInvestment != null)
        {
            builder.AppendLine($"Estado: {starterInvestment.GetCurrentStateLabel()}");
        }
        // The explanatory line is added only on the first recap; the flag is set at the same time
        // so it is saved afterwards.
        if (!_starterReturnTutorialShown)
        {
            builder.AppendLine("Los activos pagan al empezar la noche, pero su rendimiento puede subir o bajar segun las condiciones.");
            _starterReturnTutorialShown = true;
        }
        // TrimEnd removes the trailing newline left by the last AppendLine before the message is
        // sent.
        InvestmentMessageEvent.Trigger(builder.ToString().TrimEnd(), recapIcon);
    }

    /// <summary>
    /// One queued bank record: its type, currency, direction and unsigned amount, which the flush
    /// turns into a signed change.
    /// </summary>
    private struct PendingBankTransaction
    {
        public TransactionBankTypes Type;
        public MoneyType CurrencyType;
        public ActionType Action;
        public int Value;
    }
}
