/*
 * Registers a Lua function, CompletePropertyTask, that Dialogue System conversations can call to
 * mark a farm property's task as done. A single bridge object is created or found before the first
 * scene loads and is kept across scene loads. Each call first looks for a loaded
 * FarmUpgradeManager whose PropertyId or PropertyName matches and hands the task to it. If none
 * matches, it edits the saved FarmDataSave through PropertiesStorage directly. The static
 * _instance field is shared by all lifecycle hooks, so only one bridge subscribes to sceneLoaded
 * and owns the Lua registration.
 */
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FarmDialogueLuaBridge : MonoBehaviour
{
    private const string RuntimeObjectName = "FarmDialogueLuaBridge";
    private static FarmDialogueLuaBridge _instance;

    /// <summary>
    /// Runs before the first scene loads, so the Lua function is registered before any conversation
    /// in that scene can call it.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        EnsureInstance();
    }

    private static void EnsureInstance()
    {
        if (_instance != null)
        {
            return;
        }

        // A bridge placed in a scene by hand is reused rather than duplicated.
        _instance = FindObjectOfType<FarmDialogueLuaBridge>();
        if (_instance != null)
        {
            return;
        }

        var bridgeObject = new GameObject(RuntimeObjectName);
        _instance = bridgeObject.AddComponent<FarmDialogueLuaBridge>();
    }

    private void Awake()
    {
        // A second bridge destroys itself here, so the one held in _instance stays the only
        // persistent bridge.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnEnable()
    {
        // Destroy is deferred, so a duplicate destroyed in Awake still gets OnEnable; this guard
        // keeps it from subscribing or registering.
        if (_instance != this)
        {
            return;
        }

        SceneManager.sceneLoaded += OnSceneLoaded;
        RegisterLuaFunctions();
    }

    private void OnDisable()
    {
        if (_instance != this)
        {
            return;
        }

        SceneManager.sceneLoaded -= OnSceneLoaded;
        Lua.UnregisterFunction("CompletePropertyTask");
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        RegisterLuaFunctions();
    }

    private void RegisterLuaFunctions()
    {
        // Unregistering first lets the call made on every scene load rebind the name to this
        // instance.
        Lua.UnregisterFunction("CompletePropertyTask");
        // The lambda only supplies the MethodInfo; the empty strings are never passed to the
        // method.
        Lua.RegisterFunction("CompletePropertyTask", this, SymbolExtensions.GetMethodInfo(() => CompletePropertyTask(string.Empty, string.Empty)));
    }

    /// <summary>
    /// Arguments arrive from Lua. If the property is neither loaded nor completable from storage,
    /// including blank ids or an unowned property, the warning below is logged.
    /// </summary>
    public void CompletePropertyTask(string propertyId, string taskId)
    {
        var property = FindProperty(propertyId);
        if (property != null)
        {
            property.CompleteTaskByIdFromDialogue(taskId);
            return;
        }

        if (CompleteStoredPropertyTask(propertyId, taskId))
        {
            return;
        }

        Debug.LogWarning($"[{nameof(FarmDialogueLuaBridge)}] Could not find property '{propertyId}' to complete task '{taskId}'.", this);
    }

    /// <summary>
    /// Matches either id or display name, ignoring case, and returns the first match; returns null
    /// when no manager is loaded.
    /// </summary>
    private static FarmUpgradeManager FindProperty(string propertyId)
    {
        var properties = FindObjectsOfType<FarmUpgradeManager>();
        for (int i = 0; i < properties.Length; i++)
        {
            var property = properties[i];
            if (property == null)
            {
                continue;
            }

            if (string.Equals(property.PropertyId, propertyId, System.StringComparison.OrdinalIgnoreCase) ||
                string.Equals(property.PropertyName, propertyId, System.StringComparison.OrdinalIgnoreCase))
            {
                return property;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns true when the task is completed now or was already completed. Returns false for
    /// blank ids, missing storage, settings, task or state, or an unowned property.
    /// </summary>
    private static bool CompleteStoredPropertyTask(string propertyId, string taskId)
    {
        if (string.IsNullOrWhiteSpace(propertyId) || string.IsNullOrWhiteSpace(taskId))
        {
            return false;
        }

        var storage = PropertiesStorage.GetOrCreate();
        if (storage == null)
        {
            return false;
        }

        var settings = storage.GetSettings(propertyId);
        if (settings == null)
        {
            return false;
        }

        var task = FindTask(settings, taskId);
        if (task == null)
        {
            Debug.LogWarning($"[{nameof(FarmDialogueLuaBridge)}] Could not find task '{taskId}' in property settings '{PropertyCatalogSO.GetPropertyId(settings)}'.");
            return false;
        }

        var state = storage.GetState(settings);
        if (state == null)
        {
            return false;
        }

        // Properties flagged ownedByDefault count as owned even without a stored purchase.
        if (!state.isOwned && settings.ownedByDefault)
        {
            state.isOwned = true;
        }

        if (!state.isOwned)
        {
            Debug.LogWarning($"[{nameof(FarmDialogueLuaBridge)}] Cannot complete task '{taskId}' because property '{PropertyCatalogSO.GetPropertyId(settings)}' is not owned.");
            return false;
        }

        if (state.completedTaskIds == null)
        {
            state.completedTaskIds = new List<string>();
        }

        // A repeated call returns true without adding yield again, so the same dialogue line
        // cannot stack the increase.
        if (state.completedTaskIds.Contains(task.taskId))
        {
            return true;
        }

        state.completedTaskIds.Add(task.taskId);
        RemoveInProgressTask(state, task.taskId);

        // Only productive tasks raise yield; for example, a yield of 10 with dailyEarnedIncrease 5
        // becomes 15.
        if (task.taskType == FarmTaskType.Productive)
        {
            state.currentDailyYield += task.dailyEarnedIncrease;
        }

        storage.SetState(settings, state, true);
        return true;
    }

    /// <summary>
    /// Compares ids ignoring case and skips null entries in allTasks.
    /// </summary>
    private static FarmTaskSO FindTask(FarmSettingsSO settings, string taskId)
    {
        if (settings == null || settings.allTasks == null)
        {
            return null;
        }

        for (int i = 0; i < settings.allTasks.Count; i++)
        {
            var task = settings.allTasks[i];
            if (task != null && string.Equals(task.taskId, taskId, System.StringComparison.OrdinalIgnoreCase))
            {
                return task;
            }
        }

        return null;
    }

    private static void RemoveInProgressTask(FarmDataSave state, string taskId)
    {
        if (state == null || state.inProgressTasks == null)
        {
            return;
        }

        // Removes every in-progress entry with that id, ignoring case, so a duplicated entry
        // cannot linger.
        state.inProgressTasks.RemoveAll(task => task != null && string.Equals(task.taskId, taskId, System.StringComparison.OrdinalIgnoreCase));
    }
}
