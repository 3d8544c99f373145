/*
 * Runs one purchasable farm property: ownership, a tree of upgrade tasks, nightly yield,
 * maintenance debt, task financing and a render-texture preview. GetTaskState moves each task from
 * Locked to Available, InProgress and Completed. A task is paid in coins and inventory materials,
 * or financed as a debt. It counts down once per night, and when finalized it raises the daily
 * yield and toggles scene objects. Time arrives through TimeOfDayEvent: at Night the property pays
 * or charges its yield and ticks tasks, and at Dawn it collects financing installments. State is
 * kept both as JSON through the persistence base class and as a FarmDataSave in a shared
 * PropertiesStorage; loading prefers the storage copy, and most changes end in
 * SavePersistentStateNow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Listens for TimeOfDayEvent only while enabled, and takes part in save and load through OnSave
/// and OnLoad.
/// </summary>
public class FarmUpgradeManager : MMPersistentBase, MMEventListener<TimeOfDayEvent>
{
    [Header("Settings")]
    [SerializeField] private FarmSettingsSO farmSettings;

    [Header("World Effects (assign scene objects here)")]
    [SerializeField] private List<FarmTaskWorldEffect> taskWorldEffects;

    [Header("Dependencies")]
    [SerializeField] private InvestmentsStorage investmentsStorage;

    [Header("Task Financing")]
    [SerializeField] private int taskFinancingNetWorthGate = 400;
    /// <summary>
    /// Added on top of the task cost: 35 turns a 100-coin task into a 135-coin debt.
    /// </summary>
    [SerializeField] private int taskFinancingInterestPercent = 35;
    /// <summary>
    /// Number of dawn charges the debt is split into; values below 1 are treated as 1.
    /// </summary>
    [SerializeField] private int taskFinancingInstallments = 4;
    /// <summary>
    /// Smallest coinsCost that may be financed; values below 1 are raised to 1, so a free task
    /// never qualifies.
    /// </summary>
    [SerializeField] private int taskFinancingMinimumTaskCost = 1;
    [SerializeField] private Sprite taskFinancingIcon;
    /// <summary>
    /// Filled through PropertiesStorage.GetOrCreate when unassigned.
    /// </summary>
    [SerializeField] private PropertiesStorage propertiesStorage;

    [Header("Preview Camera")]
    [Tooltip("Finds the preview camera by matching FarmSettings.farmLiveViewTexture or the FICamera_* naming convention if no camera is assigned.")]
    [SerializeField] private bool autoFindPreviewCamera = true;
    [Tooltip("Camera used to render this property's UI preview. It is kept disabled and only enabled for one frame when a fresh preview is requested.")]
    [FormerlySerializedAs("farmCamera")]
    [SerializeField] private Camera previewCamera;
    [Tooltip("Fallback preview texture size used when the settings asset does not provide a RenderTexture.")]
    [SerializeField] private Vector2Int previewRenderTextureSize = new Vector2Int(512, 512);


    private Dictionary<string, FarmTaskState> _taskStates = new Dictionary<string, FarmTaskState>();
    /// <summary>
    /// Maps a task id to the nights left; a task is InProgress exactly when its id is a key here,
    /// and HasTaskInProgress only checks the count.
    /// </summary>
    private Dictionary<string, int> _inProgressDaysRemaining = new Dictionary<string, int>();
    /// <summary>
    /// Kept in completion order; its Count is FarmLevel and Contains is the completion test used
    /// throughout.
    /// </summary>
    private List<string> _completedTaskIds = new List<string>();
    private InvestData _farmInvestData;
    private bool _isOwned;
    private int _currentDailyYield;
    /// <summary>
    /// Maintenance still owed after a negative yield could not be fully collected; positive yields
    /// pay it off before any coins reach the player.
    /// </summary>
    private int _unpaidMaintenanceDebt;
    /// <summary>
    /// Night of this instance's last payout; -1 means none yet, so day 0 can still pay.
    /// </summary>
    private int _lastYieldDay = -1;
    /// <summary>
    /// Live financing debts, changed in place at dawn; only entries with a positive
    /// remainingBalance count as active or are saved.
    /// </summary>
    private readonly List<FarmTaskDebtSave> _activeTaskDebts = new List<FarmTaskDebtSave>();
    /// <summary>
    /// Static, so it is shared by every instance in the process. Keyed by user, save and property,
    /// it stops two instances of the same property from both paying on the same night.
    /// </summary>
    private static readonly Dictionary<string, int> LastPaidYieldDayByScope = new Dictionary<string, int>();
    /// <summary>
    /// Set once OnLoad or a storage import has applied state, so Start does not replace loaded
    /// state with defaults.
    /// </summary>
    private bool _hasLoadedPersistentState;
    /// <summary>
    /// Created only when the settings lack a texture; released and destroyed in OnDestroy.
    /// </summary>
    private RenderTexture _runtimePreviewTexture;
    /// <summary>
    /// Pending DisablePreviewCameraAfterFrame run, kept so that a new request or
    /// DisablePreviewCamera can stop it.
    /// </summary>
    private Coroutine _disablePreviewCameraCoroutine;

    /// <summary>
    /// Counts completed tasks of any type.
    /// </summary>
    public int FarmLevel => _completedTaskIds.Count;
    public int CurrentYield => _currentDailyYield;
    /// <summary>
    /// Zero without settings, so CanPurchase then needs only ownership and a MoneyHandler.
    /// </summary>
    public int PurchaseCost => farmSettings != null ? farmSettings.acquisitionCost : 0;
    public int UnpaidMaintenanceDebt => _unpaidMaintenanceDebt;
    public IReadOnlyList<FarmTaskDebtSave> ActiveTaskDebts => _activeTaskDebts;
    public bool IsOwned => _isOwned;
    public string PropertyName => farmSettings != null ? farmSettings.farmName : name;
    /// <summary>
    /// Falls back to PropertyName, which itself falls back to the GameObject name; this id feeds
    /// the payout scope key and the preview camera name match.
    /// </summary>
    public string PropertyId => farmSettings != null && !string.IsNullOrEmpty(farmSettings.propertyId) ? farmSettings.propertyId : PropertyName;
    public FarmSettingsSO Settings => farmSettings;
    public InvestmentsStorage Investments => investmentsStorage;
    public PropertiesStorage Properties => ResolvePropertiesStorage();

    private void Awake()
    {
        // Also called in Start, OnEnable and OnDisable, so the camera is on only during a
        // one-frame preview.
        DisablePreviewCamera();
    }

    protected virtual void Start()
    {
        // Makes sure a PropertiesStorage exists before the import below.
        ResolvePropertiesStorage();

        // OnLoad may already have run and set the flag; otherwise the stored state with defaults
        // is tried, and defaults are built here only when that fails.
        if (!_hasLoadedPersistentState && !TryImportPropertyStateFromStorage(includeDefaults: true))
        {
            InitializeDefaultPropertyState();
        }

        CacheFarmInvestData();
        DisablePreviewCamera();
    }

    private void InitializeDefaultPropertyState()
    {
        // Ownership comes from settings alone here; the completed-task list is left as it is.
        _isOwned = farmSettings != null && farmSettings.ownedByDefault;
        // Sets yield to the base value plus every completed productive task.
        RecalculateYieldOnLoad();
        _unpaidMaintenanceDebt = 0;
        _lastYieldDay = -1;
    }

    private void CacheFarmInvestData()
    {
        if (investmentsStorage == null || farmSettings == null)
        {
            return;
        }

        var investDataMap = investmentsStorage.InvestDataMap;
        // Looks up by farmNpcName; the cached value stays unchanged when the map lacks that key.
        if (investDataMap != null && investDataMap.TryGetValue(farmSettings.farmNpcName, out var investData))
        {
            _farmInvestData = investData;
        }
    }

    public bool CanPurchase(int costOverride = -1)
    {
        // Any negative override, -1 by default, means PurchaseCost is used; 0 is a valid free
        // purchase.
        var cost = costOverride >= 0 ? costOverride : PurchaseCost;
        // An owned property cannot be bought again, and without a MoneyHandler instance nothing
        // can be bought.
        return !_isOwned &&
               MoneyHandler.instance != null &&
               MoneyHandler.instance.CoinsQuantity >= cost;
    }

    public bool PurchaseProperty(int costOverride = -1)
    {
        var cost = costOverride >= 0 ? costOverride : PurchaseCost;
        // The resolved cost is passed on, so CanPurchase sees the same amount that will be
        // charged.
        if (!CanPurchase(cost))
        {
            return false;
        }

        // A zero cost makes no money call at all.
        if (cost > 0)
        {
            MoneyHandler.LessMoneyToPlayer(cost, MoreMountains.InventoryEngine.ItemSourceType.Quest);
        }

        _isOwned = true;
        // Once owned, yield starts from the base value plus completed productive tasks.
        RecalculateYieldOnLoad();
        SavePersistentStateNow();
        return true;
    }

    private void SavePersistentStateNow()
    {
        // Writes the PropertiesStorage copy at once; when the persistence manager is the extended
        // type, this object's own entry is written too, and with the plain manager only the
        // storage copy is written here.
        SavePropertyState(saveImmediately: true);

        var extendedManager = MMPersistentSingleton<MMPersistenceManager>.Instance as MMPersistanceManagerExtended;
        if (extendedManager == null)
        {
            return;
        }

        extendedManager.SavePersistentObject(this);
    }

    /// <summary>
    /// Keeps tasks whose state is Available; for an unowned property every task is Locked, so the
    /// list is empty.
    /// </summary>
    public List<FarmTaskSO> GetAvailableTasks()
    {
        var availableTasks = new List<FarmTaskSO>();

        foreach (FarmTaskSO task in farmSettings.allTasks)
        {
            if (GetTaskState(task) == FarmTaskState.Available)
            {
                availableTasks.Add(task);
            }
        }

        return availableTasks;
    }

    /// <summary>
    /// Returns tasks in allTasks order, not completion order; completed ids with no matching task
    /// are left out.
    /// </summary>
    public List<FarmTaskSO> GetCompletedTasks()
    {
        var completedTasks = new List<FarmTaskSO>();

        foreach (FarmTaskSO task in farmSettings.allTasks)
        {
            if (_completedTaskIds.Contains(task.taskId))
            {
                completedTasks.Add(task);
            }
        }

        return completedTasks;
    }

    public bool HasTaskInProgress()
    {
        return _inProgressDaysRemaining.Count > 0;
    }

    /// <summary>
    /// Same order as allTasks; in-progress ids without a task in the settings are left out.
    /// </summary>
    public List<FarmTaskSO> GetInProgressTasks()
    {
        var inProgressTasks = new List<FarmTaskSO>();
        foreach (FarmTaskSO task in farmSettings.allTasks)
        {
            if (_inProgressDaysRemaining.ContainsKey(task.taskId))
            {
                inProgressTasks.Add(task);
            }
        }
        return inProgressTasks;
    }

    public List<FarmTaskSO> GetAllTasks()
    {
        // Hands back the settings list itself, so a caller that edits it edits the settings
        // asset's list.
        return farmSettings.allTasks;
    }

    /// <summary>
    /// Includes tasks in any state whose prerequisite tasks are complete; unlike GetTaskState it
    /// ignores ownership and quest prerequisites, and it skips null entries.
    /// </summary>
    public List<FarmTaskSO> GetTasksForDisplay()
    {
        var displayTasks = new List<FarmTaskSO>();
        if (farmSettings == null || farmSettings.allTasks == null)
        {
            return displayTasks;
        }

        foreach (FarmTaskSO task in farmSettings.allTasks)
        {
            if (task == null || !HasCompletedTaskPrerequisites(task))
            {
                continue;
            }

            displayTasks.Add(task);
        }

        return displayTasks;
    }

    /// <summary>
    /// Checks in a fixed order: an unowned property locks everything, then completed, then in
    /// progress, then prerequisites.
    /// </summary>
    public FarmTaskState GetTaskState(FarmTaskSO task)
    {
        if (!_isOwned)
        {
            return FarmTaskState.Locked;
        }

        if (_completedTaskIds.Contains(task.taskId))
        {
            return FarmTaskState.Completed;
        }

        if (_inProgressDaysRemaining.ContainsKey(task.taskId))
        {
            return FarmTaskState.InProgress;
        }

        if (ArePrerequisitesMet(task))
        {
            return FarmTaskState.Available;
        }

        return FarmTaskState.Locked;
    }

    /// <summary>
    /// Zero for tasks not in progress; right after StartTask this equals daysToComplete, and it
    /// drops by one each night.
    /// </summary>
    public int GetDaysRemaining(FarmTaskSO task)
    {
        if (_inProgressDaysRemaining.TryGetValue(task.taskId, out var days))
        {
            return days;
        }
        return 0;
    }

    /// <summary>
    /// Checks coins against coinsCost and every material, but not the task state; CanCompleteTask
    /// adds that check.
    /// </summary>
    public bool CanAffordTask(FarmTaskSO task)
    {
        if (task == null)
        {
            return false;
        }

        if (MoneyHandler.instance == null)
        {
            return false;
        }

        if (MoneyHandler.instance.CoinsQuantity < task.coinsCost)
        {
            return false;
        }

        // A null materials list means the task needs no materials.
        if (task.materials != null)
        {
            foreach (FarmTaskMaterial material in task.materials)
            {
                if (!HasMaterial(material))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Unlike CanAffordTask it never checks coins, because financing replaces the coin payment; the
    /// materials must still be in the inventory.
    /// </summary>
    public bool CanFinanceTask(FarmTaskSO task)
    {
        if (task == null || !_isOwned || GetTaskState(task) != FarmTaskState.Available)
        {
            return false;
        }

        // Example: with the minimum set to 0 the bar is still 1, so a task costing 0 is refused.
        if (task.coinsCost < Mathf.Max(1, taskFinancingMinimumTaskCost))
        {
            return false;
        }

        // Only one live debt per task id at a time.
        if (HasActiveDebtForTask(task))
        {
            return false;
        }

        // This call can latch the net-worth gate and post its unlock message; see
        // HasReachedTaskFinancingNetWorthGate.
        if (!AreTaskFinancingGatesMet())
        {
            return false;
        }

        if (task.materials != null)
        {
            foreach (FarmTaskMaterial material in task.materials)
            {
                if (!HasMaterial(material))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Runs the CanFinanceTask checks in the same order and returns the first failing one as a
    /// player message. Task state is not checked, so a task that is not Available but passes every
    /// other check gets the generic text at the end.
    /// </summary>
    public string GetTaskFinancingBlockedReason(FarmTaskSO task)
    {
        if (task == null)
        {
            return "No se pudo financiar la tarea";
        }

        if (!_isOwned)
        {
            return "Necesitas ser dueño de una propiedad para financiar tareas";
        }

        if (task.coinsCost < Mathf.Max(1, taskFinancingMinimumTaskCost))
        {
            return "Esta tarea no califica para financiacion";
        }

        if (HasActiveDebtForTask(task))
        {
            return "Ya debes dinero por esta tarea";
        }

        // The first two gates of AreTaskFinancingGatesMet are tested separately so that the player
        // sees which one blocks.
        if (!HasAnyOwnedInvestmentOrProperty())
        {
            return "La financiacion aparece cuando ya tienes inversiones o propiedades";
        }

        if (!HasOwnedProperty())
        {
            return "Necesitas al menos una propiedad para respaldar la deuda";
        }

        if (!HasReachedTaskFinancingNetWorthGate())
        {
            return $"Necesitas haber alcanzado un patrimonio neto de ${taskFinancingNetWorthGate}";
        }

        if (task.materials != null)
        {
            foreach (FarmTaskMaterial material in task.materials)
            {
                if (!HasMaterial(material))
                {
                    return "La financiacion solo cubre dinero, no materiales";
                }
            }
        }

        return "No se pudo financiar la tarea";
    }

    public string GetTaskFinancingOfferText(FarmTaskSO task)
    {
        // The debt is built only to show its figures and is never stored. With coinsCost 100 and
        // the default settings, the text shows 135 total and 34 per dawn for 4 days.
        var debt = BuildFinancingDebt(task);
        if (debt == null)
        {
            return "¿Quieres financiar esta tarea?";
        }

        return "Financiacion de tarea\n" +
               $"Costo: ${task.coinsCost}\n" +
               $"Deuda total: ${debt.remainingBalance}\n" +
               $"Cobro: ${debt.dailyInstallment} al amanecer por {debt.installmentsRemaining} dia(s)";
    }

    /// <summary>
    /// Returns null for a null task or a cost of zero or less. Total = ceil(principal × (100 +
    /// interest) / 100) and installment = ceil(total / installments), at least 1. Example:
    /// principal 100, interest 35 and 4 installments give a total of 135 and an installment of
    /// ceil(33.75) = 34, so the dawns collect 34, 34, 34 and then 33.
    /// </summary>
    private FarmTaskDebtSave BuildFinancingDebt(FarmTaskSO task)
    {
        if (task == null || task.coinsCost <= 0)
        {
            return null;
        }

        var principal = Mathf.Max(1, task.coinsCost);
        var interestPercent = Mathf.Max(0, taskFinancingInterestPercent);
        // Float division keeps fractional interest so that CeilToInt rounds it up: a cost of 7 at
        // 35% is 9.45, stored as 10.
        var totalDebt = Mathf.CeilToInt(principal * (100 + interestPercent) / 100f);
        var installments = Mathf.Max(1, taskFinancingInstallments);

        return new FarmTaskDebtSave
        {
            taskId = task.taskId,
            principal = principal,
            remainingBalance = totalDebt,
            dailyInstallment = Mathf.Max(1, Mathf.CeilToInt(totalDebt / (float) installments)),
            installmentsRemaining = installments,
            missedPayments = 0,
            daysActive = 0
        };
    }
    
    /// <summary>
    /// Reads the count from the inventory named by the item's TargetInventoryName for the first
    /// player; returns zero when the item, the player or the inventory is missing.
    /// </summary>
    public int GetOwnedMaterialQuantity(FarmTaskMaterial material)
    {
        if (material == null || material.item == null)
        {
            return 0;
        }

        var invent = FindMaterialInventory(material.item);
        if (invent == null)
        {
            return 0;
        }

        return invent.GetQuantity(material.item.ItemID);
    }

    public bool CanCompleteTask(FarmTaskSO task)
    {
        // The combined check used by StartTask: owned, Available and affordable.
        return _isOwned && GetTaskState(task) == FarmTaskState.Available && CanAffordTask(task);
    }

    /// <summary>
    /// Finalizes a task by id without charging coins or materials and without checking
    /// prerequisites or state. Returns true for an already completed task, and false with a warning
    /// for a blank id, an unowned property or an unknown task.
    /// </summary>
    public bool CompleteTaskByIdFromDialogue(string taskId)
    {
        if (string.IsNullOrWhiteSpace(taskId))
        {
            Debug.LogWarning($"[FarmUpgradeManager] Cannot complete an empty task id for property '{PropertyId}'.", this);
            return false;
        }

        // A property owned by default becomes owned in memory here; that change is saved only when
        // the task is then finalized.
        if (!_isOwned && farmSettings != null && farmSettings.ownedByDefault)
        {
            _isOwned = true;
        }

        if (!_isOwned)
        {
            Debug.LogWarning($"[FarmUpgradeManager] Cannot complete task '{taskId}' because property '{PropertyId}' is not owned.", this);
            return false;
        }

        FarmTaskSO task = FindTaskById(taskId);
        if (task == null)
        {
            Debug.LogWarning($"[FarmUpgradeManager] Cannot complete missing task '{taskId}' on property '{PropertyId}'.", this);
            return false;
        }

        // An already completed task counts as success, and nothing is saved.
        if (_completedTaskIds.Contains(task.taskId))
        {
            return true;
        }

        FinalizeTask(task);
        SavePersistentStateNow();
        return true;
    }

    public bool CanCancelTask(FarmTaskSO task)
    {
        // Only InProgress tasks can be cancelled; completed tasks cannot.
        return task != null && GetTaskState(task) == FarmTaskState.InProgress;
    }

    /// <summary>
    /// Charges coins and removes materials, then either finalizes at once when daysToComplete is 0
    /// or less, or starts the countdown. Does nothing when CanCompleteTask fails.
    /// </summary>
    public void StartTask(FarmTaskSO task)
    {
        if (!CanCompleteTask(task))
        {
            return;
        }
        
        MoneyHandler.LessMoneyToPlayer(task.coinsCost, MoreMountains.InventoryEngine.ItemSourceType.Quest);
        RemoveMaterials(task);
        
        if (task.daysToComplete <= 0)
        {
            FinalizeTask(task);
        }
        else
        {
            // Example: daysToComplete 2 finishes on the second Night event after this call.
            _inProgressDaysRemaining[task.taskId] = task.daysToComplete;
        }

        SavePersistentStateNow();
    }

    /// <summary>
    /// Follows the same flow as StartTask, but no coins leave the player; a debt built from the
    /// task cost is added instead and collected at dawn.
    /// </summary>
    public void StartFinancedTask(FarmTaskSO task)
    {
        if (!CanFinanceTask(task))
        {
            return;
        }

        var debt = BuildFinancingDebt(task);
        if (debt == null)
        {
            return;
        }

        // The debt is added before the task starts, so HasActiveDebtForTask blocks a second
        // financing of this id at once.
        _activeTaskDebts.Add(debt);
        RemoveMaterials(task);

        if (task.daysToComplete <= 0)
        {
            FinalizeTask(task);
        }
        else
        {
            _inProgressDaysRemaining[task.taskId] = task.daysToComplete;
        }

        InvestmentMessageEvent.Trigger(
            $"Tarea financiada: {task.taskName}. Deuda total ${debt.remainingBalance}, ${debt.dailyInstallment} al amanecer.",
            taskFinancingIcon);

        SavePersistentStateNow();
    }

    /// <summary>
    /// Removes the countdown and gives back coinsCost and the task's materials.
    /// </summary>
    public bool CancelTask(FarmTaskSO task)
    {
        if (!CanCancelTask(task))
        {
            return false;
        }
        
        _inProgressDaysRemaining.Remove(task.taskId);
        
        if (task.coinsCost > 0)
        {
            MoneyHandler.AddMoneyToPlayer(task.coinsCost, MoreMountains.InventoryEngine.ItemSourceType.Quest);
        }
        AddMaterials(task);

        SavePersistentStateNow();
        return true;
    }

    /// <summary>
    /// Debts with a zero or negative balance don't count, so a paid-off entry still in the list
    /// does not block a new financing.
    /// </summary>
    private bool HasActiveDebtForTask(FarmTaskSO task)
    {
        if (task == null || string.IsNullOrEmpty(task.taskId))
        {
            return false;
        }

        for (var i = 0; i < _activeTaskDebts.Count; i++)
        {
            var debt = _activeTaskDebts[i];
            if (debt != null && debt.remainingBalance > 0 && debt.taskId == task.taskId)
            {
                return true;
            }
        }

        return false;
    }

    private bool AreTaskFinancingGatesMet()
    {
        // && stops at the first false gate, so the net-worth gate, with its latch and message,
        // runs only when the other two have passed.
        return HasAnyOwnedInvestmentOrProperty() &&
               HasOwnedProperty() &&
               HasReachedTaskFinancingNetWorthGate();
    }

    /// <summary>
    /// Any owned property is enough before investments are examined; otherwise at least one current
    /// investment is needed.
    /// </summary>
    private bool HasAnyOwnedInvestmentOrProperty()
    {
        if (HasOwnedProperty())
        {
            return true;
        }

        var investments = ResolveInvestmentsStorage();
        return investments != null && investments.DisplayCurrentInvestments().Count > 0;
    }

    private bool HasOwnedProperty()
    {
        var properties = ResolvePropertiesStorage();
        return properties != null && properties.HasOwnedProperty();
    }

    /// <summary>
    /// Once PropertiesStorage records the gate, net worth is never recomputed here. The first time
    /// net worth reaches taskFinancingNetWorthGate, the gate is saved immediately and an unlock
    /// message is posted.
    /// </summary>
    private bool HasReachedTaskFinancingNetWorthGate()
    {
        var properties = ResolvePropertiesStorage();
        if (properties == null)
        {
            return false;
        }

        if (properties.TaskFinancingNetWorthGateReached)
        {
            return true;
        }

        if (CalculateCurrentNetWorth() < taskFinancingNetWorthGate)
        {
            return false;
        }

        properties.MarkTaskFinancingNetWorthGateReached(saveImmediately: true);
        InvestmentMessageEvent.Trigger(
            $"Financiacion desbloqueada: alcanzaste ${taskFinancingNetWorthGate} de patrimonio.",
            taskFinancingIcon);
        return true;
    }

    /// <summary>
    /// Sums coins, the sell value of each current investment and, for each owned property with
    /// known settings, its acquisition cost plus the cost of its completed tasks, minus its open
    /// task debts and unpaid maintenance. Example: 200 coins, an investment worth 50, and a
    /// property costing 300 with a 100-coin completed task, 135 owed and 10 maintenance give 200 +
    /// 50 + 300 + 100 − 135 − 10 = 505.
    /// </summary>
    private int CalculateCurrentNetWorth()
    {
        // With no MoneyHandler the coin part counts as 0.
        var total = MoneyHandler.instance != null ? MoneyHandler.instance.CoinsQuantity : 0;

        var investments = ResolveInvestmentsStorage();
        if (investments != null)
        {
            var currentInvestments = investments.DisplayCurrentInvestments();
            for (var i = 0; i < currentInvestments.Count; i++)
            {
                var investment = currentInvestments[i];
                if (investment != null)
                {
                    total += investment.GetSellValue();
                }
            }
        }

        var properties = ResolvePropertiesStorage();
        if (properties != null)
        {
            var ownedProperties = properties.GetOwnedProperties();
            for (var i = 0; i < ownedProperties.Count; i++)
            {
                var ownedProperty = ownedProperties[i];
                if (ownedProperty == null)
                {
                    continue;
                }

                // Uses the state held by PropertiesStorage for each property, including this one,
                // not this instance's live fields.
                var settings = properties.GetSettings(ownedProperty.propertyId);
                if (settings == null)
                {
                    continue;
                }

                total += Mathf.Max(0, settings.acquisitionCost);
                total += GetCompletedTaskNominalValue(settings, ownedProperty.state);
                total -= GetActiveTaskDebtBalance(ownedProperty.state);
                total -= ownedProperty.state != null ? Mathf.Max(0, ownedProperty.state.unpaidMaintenanceDebt) : 0;
            }
        }

        return total;
    }

    /// <summary>
    /// Values each completed task at its coin cost, with negative costs counted as 0; ids without a
    /// task in the settings add nothing.
    /// </summary>
    private int GetCompletedTaskNominalValue(FarmSettingsSO settings, FarmDataSave state)
    {
        if (settings == null || state == null || state.completedTaskIds == null || settings.allTasks == null)
        {
            return 0;
        }

        var value = 0;
        for (var i = 0; i < state.completedTaskIds.Count; i++)
        {
            var task = FindTaskById(settings, state.completedTaskIds[i]);
            if (task != null)
            {
                value += Mathf.Max(0, task.coinsCost);
            }
        }

        return value;
    }

    /// <summary>
    /// Negative balances count as 0.
    /// </summary>
    private int GetActiveTaskDebtBalance(FarmDataSave state)
    {
        if (state == null || state.activeTaskDebts == null)
        {
            return 0;
        }

        var total = 0;
        for (var i = 0; i < state.activeTaskDebts.Count; i++)
        {
            var debt = state.activeTaskDebts[i];
            if (debt != null)
            {
                total += Mathf.Max(0, debt.remainingBalance);
            }
        }

        return total;
    }

    /// <summary>
    /// Lookup within any property's settings that tolerates null settings, null tasks and empty
    /// ids; the one-argument overload searches only this property's settings.
    /// </summary>
    private FarmTaskSO FindTaskById(FarmSettingsSO settings, string taskId)
    {
        if (settings == null || settings.allTasks == null || string.IsNullOrEmpty(taskId))
        {
            return null;
        }

        for (var i = 0; i < settings.allTasks.Count; i++)
        {
            var task = settings.allTasks[i];
            if (task != null && task.taskId == taskId)
            {
                return task;
            }
        }

        return null;
    }

    /// <summary>
    /// When nothing is assigned, caches the first InvestmentsStorage found in the scene; the result
    /// stays null when the scene has none.
    /// </summary>
    private InvestmentsStorage ResolveInvestmentsStorage()
    {
        if (investmentsStorage == null)
        {
            investmentsStorage = FindObjectOfType<InvestmentsStorage>();
        }

        return investmentsStorage;
    }
    
    /// <summary>
    /// An already completed task is ignored, so its yield and world effects apply only once.
    /// Removing the countdown also covers a task finalized from dialogue while it was in progress.
    /// </summary>
    private void FinalizeTask(FarmTaskSO task)
    {
        if (task == null || _completedTaskIds.Contains(task.taskId))
        {
            return;
        }
        
        _completedTaskIds.Add(task.taskId);
        _inProgressDaysRemaining.Remove(task.taskId);

        if (task.taskType == FarmTaskType.Productive)
        {
            // Only Productive tasks change yield, and the increase adds to the current value,
            // matching what RecalculateYieldOnLoad rebuilds.
            _currentDailyYield += task.dailyEarnedIncrease;
        }

        ApplyWorldEffects(task);
    }

    /// <summary>
    /// Enables the listed objects first and then disables; an object in both lists ends inactive.
    /// </summary>
    private void ApplyWorldEffects(FarmTaskSO task)
    {
        FarmTaskWorldEffect entry = FindWorldEffect(task);
        if (entry == null) return;

        if (entry.objectsToEnable != null)
        {
            foreach (GameObject go in entry.objectsToEnable)
            {
                if (go != null) go.SetActive(true);
            }
        }

        if (entry.objectsToDisable != null)
        {
            foreach (GameObject go in entry.objectsToDisable)
            {
                if (go != null) go.SetActive(false);
            }
        }
    }

    private FarmTaskWorldEffect FindWorldEffect(FarmTaskSO task)
    {
        if (taskWorldEffects == null) return null;
        foreach (FarmTaskWorldEffect entry in taskWorldEffects)
        {
            if (entry.task == task) return entry;
        }
        return null;
    }

    /// <summary>
    /// Replays effects after loading so scene objects match the completed tasks; they run in
    /// completion order, so a later task's lists win for any shared object.
    /// </summary>
    private void ReapplyAllWorldEffects()
    {
        foreach (string taskId in _completedTaskIds)
        {
            FarmTaskSO task = FindTaskById(taskId);
            if (task != null) ApplyWorldEffects(task);
        }
    }
    
    /// <summary>
    /// Picks the sprite for the farm level, clamped to the array: level 5 with 3 sprites gives
    /// index 2, and level 0 gives index 0. Returns null when there are no sprites.
    /// </summary>
    public Sprite GetCurrentFarmSprite()
    {
        if (farmSettings.farmLevelSprites == null || farmSettings.farmLevelSprites.Length == 0)
        {
            return null;
        }
        
        int index = Mathf.Clamp(FarmLevel, 0, farmSettings.farmLevelSprites.Length - 1);
        return farmSettings.farmLevelSprites[index];
    }

    /// <summary>
    /// Without a camera it returns the texture as it stands, unrendered. Otherwise it points the
    /// camera at the texture, turns off its AudioListener and, when refresh is true, enables it for
    /// this frame; the texture is drawn during the frame's rendering, not by the time this call
    /// returns.
    /// </summary>
    public Texture GetPreviewTexture(bool refresh = true)
    {
        Camera camera = ResolvePreviewCamera();
        RenderTexture texture = ResolvePreviewRenderTexture();

        if (camera == null)
        {
            return texture;
        }

        if (texture == null)
        {
            return null;
        }

        camera.targetTexture = texture;
        DisablePreviewAudioListener(camera);

        if (refresh)
        {
            RenderPreviewForOneFrame(camera);
        }

        return texture;
    }

    public void DisablePreviewCamera()
    {
        // A pending one-frame disable is stopped first so that it cannot run later and clear the
        // reference.
        if (_disablePreviewCameraCoroutine != null)
        {
            StopCoroutine(_disablePreviewCameraCoroutine);
            _disablePreviewCameraCoroutine = null;
        }

        Camera camera = ResolvePreviewCamera();
        if (camera == null)
        {
            return;
        }

        camera.enabled = false;
        DisablePreviewAudioListener(camera);
    }

    /// <summary>
    /// Cameras in inactive hierarchies are skipped. A pending disable is replaced, so repeated
    /// requests in one frame leave a single coroutine that turns the camera off after rendering.
    /// </summary>
    private void RenderPreviewForOneFrame(Camera camera)
    {
        if (camera == null || !camera.gameObject.activeInHierarchy)
        {
            return;
        }

        if (_disablePreviewCameraCoroutine != null)
        {
            StopCoroutine(_disablePreviewCameraCoroutine);
        }

        camera.enabled = true;
        _disablePreviewCameraCoroutine = StartCoroutine(DisablePreviewCameraAfterFrame(camera));
    }

    private IEnumerator DisablePreviewCameraAfterFrame(Camera camera)
    {
        // WaitForEndOfFrame resumes after the frame has rendered, so the camera has drawn once
        // before it is disabled.
        yield return new WaitForEndOfFrame();

        if (camera != null)
        {
            camera.enabled = false;
        }

        _disablePreviewCameraCoroutine = null;
    }

    /// <summary>
    /// Uses the assigned camera. Otherwise, with auto-find on, it searches all cameras, including
    /// inactive ones: first for one already targeting the settings live-view texture, then for a
    /// name match. A camera that is found is cached in previewCamera; while none is found, the
    /// search repeats on every call.
    /// </summary>
    private Camera ResolvePreviewCamera()
    {
        if (previewCamera != null)
        {
            return previewCamera;
        }

        if (!autoFindPreviewCamera)
        {
            return null;
        }

        RenderTexture targetPreviewTexture = farmSettings != null ? farmSettings.farmLiveViewTexture : null;
        Camera[] cameras = FindObjectsOfType<Camera>(true);
        for (int index = 0; index < cameras.Length; index++)
        {
            Camera candidate = cameras[index];
            if (candidate == null || targetPreviewTexture == null || candidate.targetTexture != targetPreviewTexture)
            {
                continue;
            }

            previewCamera = candidate;
            return previewCamera;
        }

        for (int index = 0; index < cameras.Length; index++)
        {
            Camera candidate = cameras[index];
            if (candidate == null || !IsPreviewCameraNameMatch(candidate.name))
            {
                continue;
            }

            previewCamera = candidate;
            return previewCamera;
        }

        return null;
    }

    /// <summary>
    /// The settings texture wins. Otherwise one runtime texture with a 16-bit depth buffer is
    /// created on first use, named after PropertyId, and reused.
    /// </summary>
    private RenderTexture ResolvePreviewRenderTexture()
    {
        if (farmSettings != null && farmSettings.farmLiveViewTexture != null)
        {
            return farmSettings.farmLiveViewTexture;
        }

        if (_runtimePreviewTexture == null)
        {
            int width = Mathf.Max(1, previewRenderTextureSize.x);
            int height = Mathf.Max(1, previewRenderTextureSize.y);

            _runtimePreviewTexture = new RenderTexture(width, height, 16);
            _runtimePreviewTexture.name = PropertyId + "_PreviewTexture";
        }

        return _runtimePreviewTexture;
    }

    /// <summary>
    /// Compares normalized names: a camera named "FICamera_Farm A" matches a PropertyId or
    /// PropertyName of "farm_a" or "Farm A", since both sides become "ficamerafarma".
    /// </summary>
    private bool IsPreviewCameraNameMatch(string cameraName)
    {
        if (string.IsNullOrWhiteSpace(cameraName))
        {
            return false;
        }

        string normalizedName = NormalizePreviewKey(cameraName);
        return normalizedName == "ficamera" + NormalizePreviewKey(PropertyId) ||
               normalizedName == "ficamera" + NormalizePreviewKey(PropertyName);
    }

    private static string NormalizePreviewKey(string value)
    {
        // Trims, lowercases and removes spaces and underscores; null or blank input gives an empty
        // string.
        return string.IsNullOrWhiteSpace(value)
            ? string.Empty
            : value.Trim().ToLowerInvariant().Replace(" ", string.Empty).Replace("_", string.Empty);
    }

    /// <summary>
    /// Only a listener on the camera's own GameObject is turned off, and it stays off while the
    /// camera is enabled for a preview.
    /// </summary>
    private static void DisablePreviewAudioListener(Camera camera)
    {
        if (camera == null)
        {
            return;
        }

        AudioListener audioListener = camera.GetComponent<AudioListener>();
        if (audioListener != null)
        {
            audioListener.enabled = false;
        }
    }

    /// <summary>
    /// The named quest, if any, must be in Success, and every prerequisite task must be completed.
    /// </summary>
    private bool ArePrerequisitesMet(FarmTaskSO task)
    {
        if (!string.IsNullOrEmpty(task.prerequisiteQuestName))
        {
            if (QuestLog.GetQuestState(task.prerequisiteQuestName) != QuestState.Success)
            {
                return false;
            }
        }
        
        if (task.prerequisiteTasks != null)
        {
            foreach (FarmTaskSO prereqTask in task.prerequisiteTasks)
            {
                if (!_completedTaskIds.Contains(prereqTask.taskId))
                {
                    return false;
                }
            }
        }
        
        return true;
    }

    /// <summary>
    /// Task-only check used for display: a missing or empty prerequisite list passes, null entries
    /// are skipped and quests are ignored.
    /// </summary>
    private bool HasCompletedTaskPrerequisites(FarmTaskSO task)
    {
        if (task == null || task.prerequisiteTasks == null || task.prerequisiteTasks.Count == 0)
        {
            return true;
        }

        foreach (FarmTaskSO prerequisiteTask in task.prerequisiteTasks)
        {
            if (prerequisiteTask == null)
            {
                continue;
            }

            if (!_completedTaskIds.Contains(prerequisiteTask.taskId))
            {
                return false;
            }
        }

        return true;
    }
    
    /// <summary>
    /// A material with no item counts as held; one whose inventory cannot be found counts as
    /// missing.
    /// </summary>
    private bool HasMaterial(FarmTaskMaterial material)
    {
        if (material.item == null)
        {
            return true;
        }

        var invent = FindMaterialInventory(material.item);
        if (invent == null)
        {
            return false;
        }
        
        return invent.GetQuantity(material.item.ItemID) >= material.quantity;
    }

    /// <summary>
    /// Removes each material's quantity from that item's target inventory; entries with no item or
    /// no inventory are skipped, so the earlier HasMaterial checks are what ensure the items are
    /// there.
    /// </summary>
    private void RemoveMaterials(FarmTaskSO task)
    {
        if (task.materials == null)
        {
            return;
        }
        
        foreach (FarmTaskMaterial material in task.materials)
        {
            if (material.item == null)
            {
                continue;
            }
            
            var invent = FindMaterialInventory(material.item);
            if (invent == null)
            {
                continue;
            }

            invent.RemoveItemByID(material.item.ItemID, material.quantity);
        }
    }

    /// <summary>
    /// Reverse of RemoveMaterials, used on cancel: the same quantities go back to each item's
    /// target inventory.
    /// </summary>
    private void AddMaterials(FarmTaskSO task)
    {
        if (task.materials == null)
        {
            return;
        }
        
        foreach (FarmTaskMaterial material in task.materials)
        {
            if (material.item == null)
            {
                continue;
            }
            
            var invent = FindMaterialInventory(material.item);
            if (invent == null)
            {
                continue;
            }

            invent.AddItem(material.item, material.quantity);
        }
    }
    
    /// <summary>
    /// Decrements every countdown by one and then finalizes those at zero or below. Example: {A:1,
    /// B:3} becomes {B:2} with A finalized. Returns true when anything is still running or has just
    /// finished, which tells OnMMEvent to save.
    /// </summary>
    private bool TickInProgressTasks()
    {
        if (!_isOwned)
        {
            return false;
        }

        List<string> completedNow = new List<string>();
        // Keys are copied first because the dictionary is written inside the loop.
        foreach (string taskId in new List<string>(_inProgressDaysRemaining.Keys))
        {
            _inProgressDaysRemaining[taskId] = _inProgressDaysRemaining[taskId] - 1;
            if (_inProgressDaysRemaining[taskId] <= 0)
            {
                completedNow.Add(taskId);
            }
        }

        foreach (string taskId in completedNow)
        {
            FarmTaskSO task = FindTaskById(taskId);
            if (task != null)
            {
                FinalizeTask(task);
            }
        }

        return _inProgressDaysRemaining.Count > 0 || completedNow.Count > 0;
    }
    
    /// <summary>
    /// Iterates farmSettings.allTasks with no null checks; the two-argument overload is the variant
    /// that tolerates nulls.
    /// </summary>
    private FarmTaskSO FindTaskById(string taskId)
    {
        foreach (FarmTaskSO task in farmSettings.allTasks)
        {
            if (task.taskId == taskId)
            {
                return task;
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Rebuilds yield from scratch rather than using the saved currentDailyYield. Example: base 5
    /// with completed productive tasks of +3 and +4 gives 12. Nothing changes without settings.
    /// </summary>
    private void RecalculateYieldOnLoad()
    {
        if (farmSettings == null)
        {
            return;
        }

        int bonusYield = 0;
        foreach (string taskId in _completedTaskIds)
        {
            FarmTaskSO task = FindTaskById(taskId);
            if (task != null && task.taskType == FarmTaskType.Productive)
            {
                bonusYield += task.dailyEarnedIncrease;
            }
        }
        _currentDailyYield = farmSettings.baseDailyEarned + bonusYield;
    }

    private void ApplyNightlyPropertyYield(int currentDay)
    {
        // Logged before any guard; the balance shows -1 when no MoneyHandler exists.
        ApiManager.TraceWalletTelemetry(
            "FarmNightEvent property="
            + PropertyId
            + " object="
            + name
            + " instance="
            + GetInstanceID()
            + " day="
            + currentDay
            + " owned="
            + _isOwned
            + " yield="
            + _currentDailyYield
            + " lastYieldDay="
            + _lastYieldDay
            + " balanceBefore="
            + (MoneyHandler.instance != null ? MoneyHandler.instance.CoinsQuantity : -1));

        if (!_isOwned || MoneyHandler.instance == null)
        {
            return;
        }

        var payoutScopeKey = GetPayoutScopeKey();
        // Two guards: this instance's last paid day, and the static per-scope record that catches
        // another instance of the same property under the same user and save.
        if (_lastYieldDay == currentDay || HasPropertyAlreadyPaid(payoutScopeKey, currentDay))
        {
            ApiManager.TraceWalletTelemetry(
                "FarmNightEvent skipped property="
                + PropertyId
                + " object="
                + name
                + " instance="
                + GetInstanceID()
                + " day="
                + currentDay
                + " payoutScope="
                + payoutScopeKey);
            return;
        }

        // Both records are set before any money moves, so a yield of exactly zero also marks the
        // night as handled, without a save.
        _lastYieldDay = currentDay;
        LastPaidYieldDayByScope[payoutScopeKey] = currentDay;

        if (_currentDailyYield > 0)
        {
            var remainingYield = _currentDailyYield;

            // Example: yield 10 with 4 maintenance debt clears the 4 and pays 6 coins; yield 3
            // with 7 debt pays nothing and leaves 4.
            if (_unpaidMaintenanceDebt > 0)
            {
                var debtPayment = Mathf.Min(_unpaidMaintenanceDebt, remainingYield);
                _unpaidMaintenanceDebt -= debtPayment;
                remainingYield -= debtPayment;
            }

            if (remainingYield > 0)
            {
                ApiManager.TraceWalletTelemetry(
                    "FarmPayout property="
                    + PropertyId
                    + " object="
                    + name
                    + " instance="
                    + GetInstanceID()
                    + " day="
                    + currentDay
                    + " netYield="
                    + remainingYield
                    + " balanceBefore="
                    + (MoneyHandler.instance != null ? MoneyHandler.instance.CoinsQuantity : -1));
                MoneyHandler.AddMoneyToPlayer(remainingYield, MoreMountains.InventoryEngine.ItemSourceType.Quest);
                TriggerPropertyPayoutAlert(remainingYield);
                ApiManager.TraceWalletTelemetry(
                    "FarmPayoutAfterAdd property="
                    + PropertyId
                    + " object="
                    + name
                    + " instance="
                    + GetInstanceID()
                    + " day="
                    + currentDay
                    + " netYield="
                    + remainingYield
                    + " balanceAfter="
                    + (MoneyHandler.instance != null ? MoneyHandler.instance.CoinsQuantity : -1));
            }

            // Saves even when the whole yield went to debt, since the debt and lastYieldDay
            // changed.
            SavePersistentStateNow();
            return;
        }

        // Example: yield −5 with 3 old debt and 6 coins makes 8 due; 6 is taken and 2 stays as
        // debt.
        if (_currentDailyYield < 0)
        {
            var debtToCollect = Mathf.Abs(_currentDailyYield) + _unpaidMaintenanceDebt;
            var collectibleMoney = Mathf.Min(MoneyHandler.instance.CoinsQuantity, debtToCollect);

            if (collectibleMoney > 0)
            {
                MoneyHandler.LessMoneyToPlayer(collectibleMoney, MoreMountains.InventoryEngine.ItemSourceType.Quest);
            }

            _unpaidMaintenanceDebt = debtToCollect - collectibleMoney;
            SavePersistentStateNow();
        }
    }

    /// <summary>
    /// Runs at Dawn over the debts from last to first, so RemoveAt does not shift entries still to
    /// be visited. Each live debt tries one installment capped at its balance; on success the
    /// balance and installments left drop, and on failure missedPayments grows and
    /// installmentsRemaining stays at least 1. Saves once if anything changed.
    /// </summary>
    private void ApplyDawnTaskFinancingCollections(int currentDay)
    {
        if (!_isOwned || _activeTaskDebts.Count == 0)
        {
            return;
        }

        var changed = false;
        for (var i = _activeTaskDebts.Count - 1; i >= 0; i--)
        {
            var debt = _activeTaskDebts[i];
            if (debt == null || debt.remainingBalance <= 0)
            {
                _activeTaskDebts.RemoveAt(i);
                changed = true;
                continue;
            }

            debt.daysActive++;
            // Example: 33 left with a 34 installment charges 33, which clears the debt.
            var payment = Mathf.Min(Mathf.Max(1, debt.dailyInstallment), debt.remainingBalance);
            var balance = MoneyHandler.instance != null ? MoneyHandler.instance.CoinsQuantity : 0;

            // No partial payment: either the whole installment is taken or none of it.
            if (MoneyHandler.instance != null && balance >= payment)
            {
                MoneyHandler.LessMoneyToPlayer(payment, MoreMountains.InventoryEngine.ItemSourceType.Quest);
                debt.remainingBalance -= payment;
                debt.installmentsRemaining = Mathf.Max(0, debt.installmentsRemaining - 1);
                changed = true;

                if (debt.remainingBalance <= 0)
                {
                    _activeTaskDebts.RemoveAt(i);
                    InvestmentMessageEvent.Trigger("Financiacion de tarea pagada.", taskFinancingIcon);
                }
                else
                {
                    InvestmentMessageEvent.Trigger(
                        $"Financiacion: cobro de ${payment}. Restan ${debt.remainingBalance}.",
                        taskFinancingIcon);
                }
            }
            else
            {
                debt.missedPayments++;
                debt.installmentsRemaining = Mathf.Max(1, debt.installmentsRemaining);
                changed = true;
                InvestmentMessageEvent.Trigger(
                    $"No tienes los ${payment} de la financiacion. Se intentara cobrar manana.",
                    taskFinancingIcon);
            }
        }

        if (changed)
        {
            SavePersistentStateNow();
        }
    }

    private Inventory FindMaterialInventory(InventoryItem item)
    {
        // Returns null without a player or an item; otherwise the inventory named by the item, for
        // the first player.
        string playerId = GetPlayerID();
        if (string.IsNullOrEmpty(playerId) || item == null)
        {
            return null;
        }

        return Inventory.FindInventory(
            item.TargetInventoryName,
            playerId);
    }

    private string GetPlayerID()
    {
        // Only Players[0] is used; the checks use UnityEngine.Object truthiness, so a destroyed
        // manager or player also gives null.
        if (!MMSingleton<LevelManager>.Instance || MMSingleton<LevelManager>.Instance.Players == null ||
            MMSingleton<LevelManager>.Instance.Players.Count == 0 ||
            !MMSingleton<LevelManager>.Instance.Players[0])
        {
            return null;
        }

        return MMSingleton<LevelManager>.Instance.Players[0].PlayerID;
    }

    private bool HasPropertyAlreadyPaid(string payoutScopeKey, int currentDay)
    {
        // An empty key never counts as paid.
        return !string.IsNullOrEmpty(payoutScopeKey) &&
               LastPaidYieldDayByScope.TryGetValue(payoutScopeKey, out var lastPaidDay) &&
               lastPaidDay == currentDay;
    }

    private void TriggerPropertyPayoutAlert(int amount)
    {
        if (amount <= 0 || farmSettings == null)
        {
            return;
        }

        InvestmentMessageEvent.Trigger(
            $"recibiste ${amount} de {farmSettings.farmName}",
            farmSettings.propertyIcon);
    }

    private string GetPayoutScopeKey()
    {
        // The key joins user, save id and property id, each normalized, with colons; a missing
        // user or save part becomes "unknown", and the UserEmail PlayerPrefs entry is the fallback
        // user. Example: "User 1", "Save.A", "farm" gives "user_1:save_dot_a:farm".
        var userKey = !string.IsNullOrEmpty(ApiManager.UserId) ? ApiManager.UserId : PlayerPrefs.GetString("UserEmail", "unknown");
        var saveKey = string.IsNullOrEmpty(GameDataSaveLoaderController.SaveId) ? "unknown" : GameDataSaveLoaderController.SaveId;
        return NormalizeScopeKey(userKey) + ":" + NormalizeScopeKey(saveKey) + ":" + NormalizeScopeKey(PropertyId);
    }

    private static string NormalizeScopeKey(string value)
    {
        // Blank input becomes "unknown"; otherwise the value is trimmed and lowercased, and @, .
        // and spaces are replaced.
        return string.IsNullOrWhiteSpace(value)
            ? "unknown"
            : value.Trim().ToLowerInvariant().Replace("@", "_at_").Replace(".", "_dot_").Replace(" ", "_");
    }

    public override string OnSave()
    {
        // Builds one snapshot, mirrors it into PropertiesStorage without forcing a write, and
        // returns the same data as JSON.
        var data = BuildSaveData();
        SavePropertyState(data, saveImmediately: false);
        return JsonUtility.ToJson(data);
    }

    public override void OnLoad(string data)
    {
        // Live task data is cleared first so that no fallback path below mixes old and new state.
        _completedTaskIds.Clear();
        _inProgressDaysRemaining.Clear();
        _activeTaskDebts.Clear();
        // Set before any fallback so that a later Start does not re-initialize, even when loading
        // ends in defaults.
        _hasLoadedPersistentState = true;

        // Stored property state without defaults wins over the JSON argument.
        if (TryImportPropertyStateFromStorage(includeDefaults: false))
        {
            return;
        }

        // Empty or unreadable JSON falls back to stored state with defaults, then to fresh
        // defaults.
        if (string.IsNullOrEmpty(data))
        {
            if (!TryImportPropertyStateFromStorage(includeDefaults: true))
            {
                InitializeDefaultPropertyState();
            }
            return;
        }

        var loadedData = JsonUtility.FromJson<FarmDataSave>(data);
        if (loadedData == null)
        {
            if (!TryImportPropertyStateFromStorage(includeDefaults: true))
            {
                InitializeDefaultPropertyState();
            }
            return;
        }

        ApplySaveData(loadedData);
        // After applying the JSON state, it is mirrored into PropertiesStorage so both copies
        // agree.
        SavePropertyState(saveImmediately: false);
    }

    /// <summary>
    /// Copies the lists and each debt so the snapshot shares no objects with live state; null or
    /// paid-off debts are dropped.
    /// </summary>
    private FarmDataSave BuildSaveData()
    {
        var data = new FarmDataSave();
        data.isOwned = _isOwned;
        data.currentDailyYield = _currentDailyYield;
        data.unpaidMaintenanceDebt = _unpaidMaintenanceDebt;
        data.lastYieldDay = _lastYieldDay;
        data.completedTaskIds = new List<string>(_completedTaskIds);
        data.inProgressTasks = new List<FarmTaskInProgress>();

        foreach (KeyValuePair<string, int> kvp in _inProgressDaysRemaining)
        {
            var inProgress = new FarmTaskInProgress();
            inProgress.taskId = kvp.Key;
            inProgress.daysRemaining = kvp.Value;
            data.inProgressTasks.Add(inProgress);
        }

        data.activeTaskDebts = new List<FarmTaskDebtSave>();
        for (var i = 0; i < _activeTaskDebts.Count; i++)
        {
            var debt = _activeTaskDebts[i];
            if (debt == null || debt.remainingBalance <= 0)
            {
                continue;
            }

            data.activeTaskDebts.Add(new FarmTaskDebtSave
            {
                taskId = debt.taskId,
                principal = debt.principal,
                remainingBalance = debt.remainingBalance,
                dailyInstallment = debt.dailyInstallment,
                installmentsRemaining = debt.installmentsRemaining,
                missedPayments = debt.missedPayments,
                daysActive = debt.daysActive
            });
        }

        return data;
    }

    /// <summary>
    /// Replaces all live state with the snapshot; yield is recomputed rather than read, and world
    /// effects are replayed.
    /// </summary>
    private void ApplySaveData(FarmDataSave loadedData)
    {
        _completedTaskIds.Clear();
        _inProgressDaysRemaining.Clear();
        _activeTaskDebts.Clear();
        _isOwned = loadedData.isOwned;
        _unpaidMaintenanceDebt = loadedData.unpaidMaintenanceDebt;
        _lastYieldDay = loadedData.lastYieldDay;

        if (loadedData.completedTaskIds != null)
        {
            // Copied so that later changes do not touch the save object's list.
            _completedTaskIds = new List<string>(loadedData.completedTaskIds);
        }

        if (loadedData.inProgressTasks != null)
        {
            foreach (FarmTaskInProgress task in loadedData.inProgressTasks)
            {
                // For duplicate ids, the last entry is kept.
                _inProgressDaysRemaining[task.taskId] = task.daysRemaining;
            }
        }

        if (loadedData.activeTaskDebts != null)
        {
            for (var i = 0; i < loadedData.activeTaskDebts.Count; i++)
            {
                var debt = loadedData.activeTaskDebts[i];
                if (debt == null || debt.remainingBalance <= 0)
                {
                    continue;
                }

                _activeTaskDebts.Add(new FarmTaskDebtSave
                {
                    taskId = debt.taskId,
                    principal = debt.principal,
                    remainingBalance = debt.remainingBalance,
                    dailyInstallment = debt.dailyInstallment,
                    installmentsRemaining = debt.installmentsRemaining,
                    missedPayments = debt.missedPayments,
                    daysActive = debt.daysActive
                });
            }
        }

        // A save marked unowned still ends owned when the settings own the property by default or
        // any task is completed or running.
        if (!_isOwned && farmSettings != null)
        {
            _isOwned = farmSettings.ownedByDefault ||
                       _completedTaskIds.Count > 0 ||
                       _inProgressDaysRemaining.Count > 0;
        }

        CacheFarmInvestData();
        RecalculateYieldOnLoad();
        ReapplyAllWorldEffects();
    }

    /// <summary>
    /// Applies state from PropertiesStorage when it has an entry for these settings, passing
    /// includeDefaults through to TryGetState; returns false without storage or settings.
    /// </summary>
    private bool TryImportPropertyStateFromStorage(bool includeDefaults)
    {
        var storage = ResolvePropertiesStorage();
        if (storage == null || farmSettings == null)
        {
            return false;
        }

        if (!storage.TryGetState(farmSettings, out var state, includeDefaults))
        {
            return false;
        }

        ApplySaveData(state);
        _hasLoadedPersistentState = true;
        return true;
    }

    private void SavePropertyState(bool saveImmediately)
    {
        SavePropertyState(BuildSaveData(), saveImmediately);
    }

    private void SavePropertyState(FarmDataSave saveData, bool saveImmediately)
    {
        var storage = ResolvePropertiesStorage();
        // Skips the write without any warning when storage, settings or data are missing.
        if (storage == null || farmSettings == null || saveData == null)
        {
            return;
        }

        storage.SetState(farmSettings, saveData, saveImmediately);
    }

    private PropertiesStorage ResolvePropertiesStorage()
    {
        // Uses the assigned field first, otherwise GetOrCreate, and caches the result.
        if (propertiesStorage == null)
        {
            propertiesStorage = PropertiesStorage.GetOrCreate();
        }

        return propertiesStorage;
    }
    
    /// <summary>
    /// At Night the payout runs before tasks tick, so a productive task finishing tonight raises
    /// the yield from the next night on. At Dawn the financing debts are collected; other times of
    /// day do nothing.
    /// </summary>
    public void OnMMEvent(TimeOfDayEvent eventType)
    {
        if (eventType.EventType == TimeOfDay.Night)
        {
            ApplyNightlyPropertyYield(eventType.CurrentDay);

            // The tick result decides this save; ApplyNightlyPropertyYield saves on its own.
            if (TickInProgressTasks())
            {
                SavePersistentStateNow();
            }
        }

        if (eventType.EventType == TimeOfDay.Dawn)
        {
            ApplyDawnTaskFinancingCollections(eventType.CurrentDay);
        }
    }

    protected virtual void OnEnable()
    {
        // The subscription follows the enabled state, so a disabled farm skips nightly yield, task
        // ticks and dawn collections.
        this.MMEventStartListening<TimeOfDayEvent>();
        DisablePreviewCamera();
    }

    protected virtual void OnDisable()
    {
        this.MMEventStopListening<TimeOfDayEvent>();
        DisablePreviewCamera();
    }

    private void OnDestroy()
    {
        // Frees only the runtime texture; a texture from the settings is left alone.
        if (_runtimePreviewTexture != null)
        {
            _runtimePreviewTexture.Release();
            Destroy(_runtimePreviewTexture);
        }
    }
}
