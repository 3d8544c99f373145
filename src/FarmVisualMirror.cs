/*
 * Mirrors saved farm task progress onto scene objects: on enable, and on a "Load" game event, it
 * first restores every referenced object to the active state it had when first cached. It then
 * looks up each completed task id from the saved farm state in the settings' task list, finds the
 * first world effect bound to that task, and enables and disables that effect's object lists. The
 * cached baseline is recorded once per object and never replaced, so repeated refreshes start from
 * the same state rather than from the last applied effects.
 */
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

/// <summary>
/// Applies saved farm task progress to local visual objects on whichever property system controls this prefab.
/// It only enables/disables objects assigned in this instance's Inspector.
/// </summary>
public class FarmVisualMirror : MonoBehaviour, MMEventListener<MMGameEvent>
{
    [Header("Saved Property")]
    [SerializeField] private FarmSettingsSO farmSettings;

    [Header("Local World Effects")]
    [Tooltip("Assign this scene or prefab instance's local visual objects. Do not reference objects from another scene.")]
    [SerializeField] private List<FarmTaskWorldEffect> taskWorldEffects = new List<FarmTaskWorldEffect>();

    [Header("Refresh")]
    [SerializeField] private bool refreshOnEnable = true;
    [SerializeField] private bool refreshOnLoadEvent = true;

    /// <summary>
    /// Maps each referenced object to its activeSelf when first seen; later caching skips keys
    /// already present, so the first observed value is kept as the baseline.
    /// </summary>
    private readonly Dictionary<GameObject, bool> _authoredActiveStates = new Dictionary<GameObject, bool>();

    private void Awake()
    {
        // Awake runs before OnEnable, so states are recorded before the first refresh changes any
        // object.
        CacheAuthoredActiveStates();
    }

    private void OnEnable()
    {
        EventRegister.MMEventStartListening(this);
        if (refreshOnEnable)
        {
            RefreshVisualState();
        }
    }

    private void OnDisable()
    {
        EventRegister.MMEventStopListening(this);
    }

    public void RefreshVisualState()
    {
        // Re-caching here picks up objects added to the effect lists after Awake, while objects
        // already cached keep their first recorded state.
        CacheAuthoredActiveStates();
        // The reset happens before any early return, so missing settings, storage or save state
        // leave objects in their cached state rather than with stale effects.
        ResetToAuthoredState();

        if (farmSettings == null)
        {
            return;
        }

        PropertiesStorage storage = PropertiesStorage.GetOrCreate();
        if (storage == null)
        {
            return;
        }

        FarmDataSave state = storage.GetState(farmSettings);
        if (state == null || state.completedTaskIds == null)
        {
            return;
        }

        // Effects apply in saved order, so if two completed tasks touch the same object, the later
        // id decides its final state; duplicate ids simply reapply the same effect.
        for (int i = 0; i < state.completedTaskIds.Count; i++)
        {
            FarmTaskSO task = FindTaskById(state.completedTaskIds[i]);
            ApplyWorldEffect(task);
        }
    }

    public void OnMMEvent(MMGameEvent eventType)
    {
        // The event name must equal "Load" exactly, since the comparison is case-sensitive.
        if (!refreshOnLoadEvent || eventType.EventName != "Load")
        {
            return;
        }

        RefreshVisualState();
    }

    private void CacheAuthoredActiveStates()
    {
        if (taskWorldEffects == null)
        {
            return;
        }

        for (int i = 0; i < taskWorldEffects.Count; i++)
        {
            FarmTaskWorldEffect effect = taskWorldEffects[i];
            if (effect == null)
            {
                continue;
            }

            CacheActiveStates(effect.objectsToEnable);
            CacheActiveStates(effect.objectsToDisable);
        }
    }

    private void CacheActiveStates(List<GameObject> objects)
    {
        if (objects == null)
        {
            return;
        }

        for (int i = 0; i < objects.Count; i++)
        {
            GameObject obj = objects[i];
            if (obj == null || _authoredActiveStates.ContainsKey(obj))
            {
                continue;
            }

            _authoredActiveStates.Add(obj, obj.activeSelf);
        }
    }

    private void ResetToAuthoredState()
    {
        foreach (KeyValuePair<GameObject, bool> entry in _authoredActiveStates)
        {
            if (entry.Key != null)
            {
                entry.Key.SetActive(entry.Value);
            }
        }
    }

    private FarmTaskSO FindTaskById(string taskId)
    {
        // A null or empty id, or missing settings, yields null, and ApplyWorldEffect then does
        // nothing.
        if (farmSettings == null || farmSettings.allTasks == null || string.IsNullOrEmpty(taskId))
        {
            return null;
        }

        for (int i = 0; i < farmSettings.allTasks.Count; i++)
        {
            FarmTaskSO task = farmSettings.allTasks[i];
            if (task != null && task.taskId == taskId)
            {
                return task;
            }
        }

        return null;
    }

    private void ApplyWorldEffect(FarmTaskSO task)
    {
        FarmTaskWorldEffect effect = FindWorldEffect(task);
        if (effect == null)
        {
            return;
        }

        SetObjectsActive(effect.objectsToEnable, true);
        // Disabling runs after enabling, so an object listed in both lists of one effect ends up
        // inactive.
        SetObjectsActive(effect.objectsToDisable, false);
    }

    private FarmTaskWorldEffect FindWorldEffect(FarmTaskSO task)
    {
        if (task == null || taskWorldEffects == null)
        {
            return null;
        }

        for (int i = 0; i < taskWorldEffects.Count; i++)
        {
            FarmTaskWorldEffect effect = taskWorldEffects[i];
            // Tasks are matched by reference to the same asset, and only the first effect bound to
            // a task is used.
            if (effect != null && effect.task == task)
            {
                return effect;
            }
        }

        return null;
    }

    private static void SetObjectsActive(List<GameObject> objects, bool active)
    {
        if (objects == null)
        {
            return;
        }

        for (int i = 0; i < objects.Count; i++)
        {
            if (objects[i] != null)
            {
                objects[i].SetActive(active);
            }
        }
    }
}
