/*
 * Keeps one saved state per farm property, keyed by a property id compared without regard to case,
 * and writes the states to and reads them from a file through the MoreMountains save manager. A
 * single instance survives scene loads. The file is loaded lazily on first use, and every catalog
 * property without a stored state gets a generated default. A second set remembers ids that came
 * from the file or were given meaningful state, and only those ids plus owned properties are
 * written back. States are cloned on the way in and out, and one gate flag is stored alongside
 * them.
 */
using System;
using System.Collections.Generic;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using UnityEngine;

public class PropertiesStorage : MonoBehaviour, MMEventListener<MMGameEvent>
{
    public static string SaveFolderName = "InventoryEngine/";
    public static string SaveFileExtension = ".properties";

    [SerializeField] private bool persistent = true;
    [SerializeField] private PropertyCatalogSO catalog;

    /// <summary>
    /// Holds generated defaults as well as loaded and set states. Lookups ignore case, so 'FarmA'
    /// and 'farma' share one entry.
    /// </summary>
    private readonly Dictionary<string, FarmDataSave> _propertyStates = new Dictionary<string, FarmDataSave>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Ids whose state came from the save file or was set with meaningful content. Entries are
    /// removed only when LoadProperties clears the set.
    /// </summary>
    private readonly HashSet<string> _explicitPropertyIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    private SaveFileAndFolderGetter _saveFileAndFolderGetter;
    private bool _loaded;
    private bool _taskFinancingNetWorthGateReached;

    public static PropertiesStorage Instance { get; private set; }
    public PropertyCatalogSO Catalog => ResolveCatalog();
    public bool TaskFinancingNetWorthGateReached => _taskFinancingNetWorthGateReached;

    private void Awake()
    {
        // A later copy destroys its whole GameObject, so Instance keeps pointing at the first one.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
        _saveFileAndFolderGetter = new SaveFileAndFolderGetter(gameObject.name);
        ResolveCatalog();
        EnsureLoaded();
    }

    /// <summary>
    /// Prefers the static instance, then any instance in the scene, and only then builds a new
    /// host. AddComponent runs Awake on that host, which registers Instance and loads the file.
    /// </summary>
    public static PropertiesStorage GetOrCreate()
    {
        if (Instance != null)
        {
            return Instance;
        }

        PropertiesStorage existing = FindObjectOfType<PropertiesStorage>();
        if (existing != null)
        {
            return existing;
        }

        GameObject host = new GameObject("PropertiesStorage");
        return host.AddComponent<PropertiesStorage>();
    }

    public FarmDataSave GetState(FarmSettingsSO settings)
    {
        EnsureLoaded();

        string propertyId = PropertyCatalogSO.GetPropertyId(settings);
        // An id that resolves empty, as it does for null settings, gets a fresh default that is
        // not stored.
        if (string.IsNullOrEmpty(propertyId))
        {
            return CreateDefaultState(settings);
        }

        // A missing or null entry is replaced by a default and stored but not marked explicit, so
        // it is saved only if it is owned by default.
        if (!_propertyStates.TryGetValue(propertyId, out FarmDataSave state) || state == null)
        {
            state = CreateDefaultState(settings);
            _propertyStates[propertyId] = state;
        }

        // The copy lets callers edit the result without changing the stored state until they pass
        // it back through SetState.
        return CloneState(state);
    }

    public bool TryGetState(FarmSettingsSO settings, out FarmDataSave state, bool includeDefaults = true)
    {
        EnsureLoaded();

        state = null;
        string propertyId = PropertyCatalogSO.GetPropertyId(settings);
        if (string.IsNullOrEmpty(propertyId))
        {
            return false;
        }

        if (!_propertyStates.TryGetValue(propertyId, out FarmDataSave storedState) || storedState == null)
        {
            return false;
        }

        // With includeDefaults false, generated entries are hidden even when present. A true
        // result then means the state came from the file or from a meaningful SetState.
        if (!includeDefaults && !_explicitPropertyIds.Contains(propertyId))
        {
            return false;
        }

        state = CloneState(storedState);
        return true;
    }

    public void SetState(FarmSettingsSO settings, FarmDataSave state, bool saveImmediately = false)
    {
        if (settings == null || state == null)
        {
            return;
        }

        EnsureLoaded();

        string propertyId = PropertyCatalogSO.GetPropertyId(settings);
        if (string.IsNullOrEmpty(propertyId))
        {
            return;
        }

        _propertyStates[propertyId] = CloneState(state);
        // Once an id is marked explicit it stays marked, so a later SetState that returns to
        // default values is still saved. Daily yield alone does not count: a state that differs
        // from the default only in currentDailyYield is stored but not marked.
        if (HasMeaningfulState(state))
        {
            _explicitPropertyIds.Add(propertyId);
        }

        if (saveImmediately)
        {
            SaveProperties();
        }
    }

    public List<PropertyDataSave> GetOwnedProperties()
    {
        EnsureLoaded();
        // Catalog defaults are added first, so properties owned by default appear even when they
        // were never saved.
        EnsureCatalogDefaults();

        List<PropertyDataSave> ownedProperties = new List<PropertyDataSave>();
        foreach (KeyValuePair<string, FarmDataSave> savedState in _propertyStates)
        {
            if (savedState.Value == null || !savedState.Value.isOwned)
            {
                continue;
            }

            ownedProperties.Add(new PropertyDataSave
            {
                propertyId = savedState.Key,
                state = CloneState(savedState.Value)
            });
        }

        // Sorting by id gives callers a stable order, because dictionary enumeration order is not
        // guaranteed.
        ownedProperties.Sort((a, b) => string.Compare(a.propertyId, b.propertyId, StringComparison.OrdinalIgnoreCase));
        return ownedProperties;
    }

    public bool HasOwnedProperty()
    {
        EnsureLoaded();
        EnsureCatalogDefaults();

        foreach (KeyValuePair<string, FarmDataSave> savedState in _propertyStates)
        {
            if (savedState.Value != null && savedState.Value.isOwned)
            {
                return true;
            }
        }

        return false;
    }

    public int GetOwnedPropertyCount()
    {
        EnsureLoaded();
        EnsureCatalogDefaults();

        int ownedCount = 0;
        foreach (KeyValuePair<string, FarmDataSave> savedState in _propertyStates)
        {
            if (savedState.Value != null && savedState.Value.isOwned)
            {
                ownedCount += 1;
            }
        }

        return ownedCount;
    }

    public void MarkTaskFinancingNetWorthGateReached(bool saveImmediately = true)
    {
        EnsureLoaded();

        // Once set, the flag is never cleared here; only LoadProperties resets it before reading
        // the file.
        if (_taskFinancingNetWorthGateReached)
        {
            return;
        }

        _taskFinancingNetWorthGateReached = true;

        if (saveImmediately)
        {
            SaveProperties();
        }
    }

    public FarmSettingsSO GetSettings(string propertyId)
    {
        PropertyCatalogSO resolvedCatalog = ResolveCatalog();
        return resolvedCatalog != null ? resolvedCatalog.GetSettings(propertyId) : null;
    }

    public void SaveProperties()
    {
        // Defaults are filled in first, so owned-by-default properties are written even if nothing
        // touched them.
        EnsureCatalogDefaults();

        PropertiesStorageSave save = new PropertiesStorageSave();
        save.taskFinancingNetWorthGateReached = _taskFinancingNetWorthGateReached;

        foreach (KeyValuePair<string, FarmDataSave> savedState in _propertyStates)
        {
            if (savedState.Value == null)
            {
                continue;
            }

            // Unowned properties that hold only generated defaults are left out of the file; on
            // load they are recreated from the catalog.
            bool shouldPersist = savedState.Value.isOwned || _explicitPropertyIds.Contains(savedState.Key);
            if (!shouldPersist)
            {
                continue;
            }

            save.properties.Add(new PropertyDataSave
            {
                propertyId = savedState.Key,
                state = CloneState(savedState.Value)
            });
        }

        string fileName = _saveFileAndFolderGetter.DetermineSaveName(SaveFileExtension);
        string folderName = _saveFileAndFolderGetter.DetermineUserNameFolder(SaveFolderName);
        MMSaveLoadManager.Save(save, fileName, folderName);
    }

    public void LoadProperties()
    {
        // Everything is cleared before reading, so states set since the last save are discarded.
        _propertyStates.Clear();
        _explicitPropertyIds.Clear();
        _taskFinancingNetWorthGateReached = false;

        string fileName = _saveFileAndFolderGetter.DetermineSaveName(SaveFileExtension);
        string folderName = _saveFileAndFolderGetter.DetermineUserNameFolder(SaveFolderName);
        PropertiesStorageSave save =
            (PropertiesStorageSave)MMSaveLoadManager.Load(typeof(PropertiesStorageSave), fileName, folderName);

        // The gate flag is restored only when the file has a property list; otherwise it stays
        // false.
        if (save != null && save.properties != null)
        {
            _taskFinancingNetWorthGateReached = save.taskFinancingNetWorthGateReached;

            for (int i = 0; i < save.properties.Count; i++)
            {
                PropertyDataSave entry = save.properties[i];
                if (entry == null || string.IsNullOrWhiteSpace(entry.propertyId))
                {
                    continue;
                }

                _propertyStates[entry.propertyId] = CloneState(entry.state);
                // Every entry read from the file counts as explicit, so it keeps being saved even
                // if it later holds only default values.
                _explicitPropertyIds.Add(entry.propertyId);
            }
        }

        EnsureCatalogDefaults();
        _loaded = true;
    }

    public void OnMMEvent(MMGameEvent eventType)
    {
        if (eventType.EventName == "Save" && persistent)
        {
            SaveProperties();
        }

        // After the first load, a Load event does not reread the file. In-memory states are kept,
        // and only catalog defaults are topped up.
        if (eventType.EventName == "Load" && persistent)
        {
            if (!_loaded)
            {
                LoadProperties();
            }
            else
            {
                EnsureCatalogDefaults();
            }
        }
    }

    private void OnEnable()
    {
        EventRegister.MMEventStartListening(this);
    }

    private void OnDisable()
    {
        EventRegister.MMEventStopListening(this);
    }

    private void EnsureLoaded()
    {
        // Covers calls that arrive before Awake has created the helper, such as calls made from
        // another object's Awake.
        if (_saveFileAndFolderGetter == null)
        {
            _saveFileAndFolderGetter = new SaveFileAndFolderGetter(gameObject.name);
        }

        if (!_loaded)
        {
            LoadProperties();
        }
    }

    private PropertyCatalogSO ResolveCatalog()
    {
        if (catalog == null)
        {
            // Falls back to a Resources asset named PropertyCatalog and caches it in the field, so
            // the lookup repeats only while it keeps failing.
            catalog = Resources.Load<PropertyCatalogSO>("PropertyCatalog");
        }

        return catalog;
    }

    private void EnsureCatalogDefaults()
    {
        PropertyCatalogSO resolvedCatalog = ResolveCatalog();
        if (resolvedCatalog == null || resolvedCatalog.Properties == null)
        {
            return;
        }

        for (int i = 0; i < resolvedCatalog.Properties.Count; i++)
        {
            FarmSettingsSO settings = resolvedCatalog.Properties[i] != null ? resolvedCatalog.Properties[i].settings : null;
            string propertyId = PropertyCatalogSO.GetPropertyId(settings);
            if (string.IsNullOrEmpty(propertyId))
            {
                continue;
            }

            // Existing entries, whether loaded or set, are never overwritten by defaults.
            if (!_propertyStates.ContainsKey(propertyId))
            {
                _propertyStates[propertyId] = CreateDefaultState(settings);
            }
        }
    }

    /// <summary>
    /// lastYieldDay -1 marks that no yield day has been recorded, which HasMeaningfulState treats
    /// as default.
    /// </summary>
    private FarmDataSave CreateDefaultState(FarmSettingsSO settings)
    {
        return new FarmDataSave
        {
            isOwned = settings != null && settings.ownedByDefault,
            currentDailyYield = settings != null ? settings.baseDailyEarned : 0,
            unpaidMaintenanceDebt = 0,
            lastYieldDay = -1,
            completedTaskIds = new List<string>(),
            inProgressTasks = new List<FarmTaskInProgress>(),
            activeTaskDebts = new List<FarmTaskDebtSave>()
        };
    }

    private FarmDataSave CloneState(FarmDataSave source)
    {
        // A null source, such as a save entry without a state, becomes a new FarmDataSave rather
        // than null.
        if (source == null)
        {
            return new FarmDataSave();
        }

        // Lists are copied into new objects element by element, so later edits on either side do
        // not reach the other; null list items are dropped.
        FarmDataSave clone = new FarmDataSave
        {
            isOwned = source.isOwned,
            currentDailyYield = source.currentDailyYield,
            unpaidMaintenanceDebt = source.unpaidMaintenanceDebt,
            lastYieldDay = source.lastYieldDay,
            completedTaskIds = source.completedTaskIds != null
                ? new List<string>(source.completedTaskIds)
                : new List<string>(),
            inProgressTasks = new List<FarmTaskInProgress>(),
            activeTaskDebts = new List<FarmTaskDebtSave>()
        };

        if (source.inProgressTasks != null)
        {
            for (int i = 0; i < source.inProgressTasks.Count; i++)
            {
                FarmTaskInProgress task = source.inProgressTasks[i];
                if (task == null)
                {
                    continue;
                }

                clone.inProgressTasks.Add(new FarmTaskInProgress
                {
                    taskId = task.taskId,
                    daysRemaining = task.daysRemaining
                });
            }
        }

        if (source.activeTaskDebts != null)
        {
            for (int i = 0; i < source.activeTaskDebts.Count; i++)
            {
                FarmTaskDebtSave debt = source.activeTaskDebts[i];
                if (debt == null)
                {
                    continue;
                }

                clone.activeTaskDebts.Add(new FarmTaskDebtSave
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

        return clone;
    }

    /// <summary>
    /// Decides whether an unowned state differs enough from a generated default to be marked for
    /// saving; currentDailyYield is not checked.
    /// </summary>
    private bool HasMeaningfulState(FarmDataSave state)
    {
        if (state == null)
        {
            return false;
        }

        return state.isOwned ||
               state.unpaidMaintenanceDebt != 0 ||
               state.lastYieldDay >= 0 ||
               (state.completedTaskIds != null && state.completedTaskIds.Count > 0) ||
               (state.inProgressTasks != null && state.inProgressTasks.Count > 0) ||
               (state.activeTaskDebts != null && state.activeTaskDebts.Count > 0);
    }
}
