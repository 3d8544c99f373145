/*
 * Lets the player sleep: it freezes the first player character, plays optional feedback, and then
 * on completion advances the time-of-day handler by passTimeInBed game hours, saves, revives and
 * unfreezes. The bed is then blocked until a fixed-step counter runs out. It also serves save
 * requests raised through the static SetAutoSave and SetImmediateSave actions. Autosaves wait a
 * realtime cooldown so that bursts collapse into one save, while immediate saves run at once.
 * Static flags shared by every instance mark a save in flight, and requests that arrive meanwhile
 * are queued and replayed from OnGameSavedInCloud, with immediate saves ahead of autosaves.
 */
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using GallaTix.FuryCash.Handlers;
using PixelCrushers;
using System.Collections;
using UnityEngine;

/// <summary>
/// Place on a sleeping bench or bed to recover health and pass the time of day.
/// </summary>
public class BedController : MonoBehaviour
{
    /// <summary>
    /// Converted to time-of-day units through RealTimePerGameHour in ExecuteSleepActions.
    /// </summary>
    [Header("Sleep Settings")]
    [Tooltip("Game hours to pass when the player sleeps.")]
    [SerializeField] private float passTimeInBed = 12f;

    [Header("References")]
    [SerializeField] private TimeOfDayHandler timeOfDayHandler;
    [SerializeField] private SaveSystemMethods saveSystemMethods;
    [SerializeField] private MMF_Player feedback;
    [SerializeField] private SaveSlotSelectorSO slotSelectorSO;

    /// <summary>
    /// Cached lazily on the first SetSleep from LevelManager's first player, and it stays null when
    /// there are no players.
    /// </summary>
    Character _character;

    [Header("Autosave Coalescing")]
    [Tooltip("How long gameplay autosave requests wait before saving; repeated requests in this window coalesce into one save.")]
    [SerializeField] private float autosaveCooldown = 1.0f;
    [Tooltip("Android-only startup delay before autosaves are allowed to run after this object is enabled.")]
    [SerializeField] private float androidAutosaveStartupDelay = 8.0f;
    [Tooltip("Extra realtime delay between autosave stages on Android.")]
    [SerializeField] private float androidAutosaveStageDelay = 0.15f;
    [Tooltip("When enabled, Android autosaves wait until scene loading and startup video playback are idle.")]
    [SerializeField] private bool deferAndroidAutosaveDuringStartupWork = true;

    // Real-time seconds considered equal to one game hour, used to derive the
    // real-time passed under beds when Sleep is interacted with.
    const float RealTimePerGameHour = 60.0f;

    // Real time required to sleep in a bed.
    const float RealTimeToPassInBed = 240.0f;

    /// <summary>
    /// Accumulates fixedDeltaTime in PassTimeCounter until it reaches RealTimeToPassInBed.
    /// </summary>
    float passTime;

    bool canUse = true;

    /// <summary>
    /// Static, so a save started by one bed makes requests handled by any other bed queue instead
    /// of overlapping.
    /// </summary>
    private static bool _pendingAutosave;
    private static bool _pendingImmediateSave;
    private static bool _isSaveInFlight;
    /// <summary>
    /// Per instance, so AutoSave restarts only this bed's own countdown.
    /// </summary>
    private Coroutine _autosaveCoroutine;
    /// <summary>
    /// True between a deferred autosave and its cloud upload, so that OnDisable can send the upload
    /// if its coroutine is stopped.
    /// </summary>
    private bool _cloudUploadPending;
    private float _enabledRealtime;

    private void OnEnable()
    {
        // OnDisable stops every coroutine, including PassTimeCounter, so without this reset a bed
        // disabled mid-cooldown would stay unusable.
        canUse = true;
        passTime = 0;
        _enabledRealtime = Time.realtimeSinceStartup;
        SetAutoSave += AutoSave;
        SetImmediateSave += SaveImmediately;
        GameDataSaveLoaderController.OnGameSavedInCloud += OnGameSavedInCloud;
    }

    private void OnDisable()
    {
        // Stopping coroutines drops any pending coalesced autosave for this bed; a deferred cloud
        // upload is sent right away instead.
        StopAllCoroutines();
        _autosaveCoroutine = null;
        if (_cloudUploadPending)
        {
            _cloudUploadPending = false;
            // This instance unsubscribes below and will never receive OnGameSavedInCloud, so it
            // releases the shared flag itself.
            _isSaveInFlight = false;
            GameDataSaveLoaderController.SaveGameInCloud?.Invoke();
        }
        SetAutoSave -= AutoSave;
        SetImmediateSave -= SaveImmediately;
        GameDataSaveLoaderController.OnGameSavedInCloud -= OnGameSavedInCloud;
        if (feedback != null)
        {
            // Drops a pending ExecuteSleepActions callback so that an interrupted sleep does not
            // finish later.
            feedback.Events.OnComplete.RemoveAllListeners();
        }
    }

    private void OnDestroy()
    {
        SetAutoSave -= AutoSave;
        SetImmediateSave -= SaveImmediately;
        GameDataSaveLoaderController.OnGameSavedInCloud -= OnGameSavedInCloud;
        // Resets the shared static state so that a destroyed bed cannot leave saving locked for
        // the others, and any queued requests are discarded.
        GameDataSaveLoaderController.IsSaving = false;
        _isSaveInFlight = false;
        _pendingAutosave = false;
        _pendingImmediateSave = false;
        _autosaveCoroutine = null;
    }

    public void SetSleep()
    {
        if (!canUse) return;

        canUse = false;
        if (_character == null && LevelManager.Instance != null && LevelManager.Instance.Players != null && LevelManager.Instance.Players.Count > 0)
        {
            _character = LevelManager.Instance.Players[0];
        }

        if (_character != null)
        {
            _character.Freeze();
        }

        if (feedback != null)
        {
            feedback.PlayFeedbacks();
            // Clearing before adding keeps exactly one ExecuteSleepActions listener, even after
            // repeated sleeps.
            feedback.Events.OnComplete.RemoveAllListeners();
            feedback.Events.OnComplete.AddListener(ExecuteSleepActions);
        }
        else
        {
            ExecuteSleepActions();
        }
    }

    public void AutoSave()
    {
        // A save already running would be wasted work. Queue exactly one
        // follow-up save and let it run after the in-flight save's cloud
        // upload completes.
        if (_isSaveInFlight || GameDataSaveLoaderController.IsSaving)
        {
            _pendingAutosave = true;
            return;
        }

        _pendingAutosave = false;

        // Restarting resets the wait: with a cooldown of 1, requests at 0s and 0.5s yield a single
        // save at about 1.5s.
        if (_autosaveCoroutine != null)
        {
            StopCoroutine(_autosaveCoroutine);
        }

        _autosaveCoroutine = StartCoroutine(CoalescedAutoSave());
    }

    public void SaveImmediately()
    {
        if (_autosaveCoroutine != null)
        {
            StopCoroutine(_autosaveCoroutine);
            _autosaveCoroutine = null;
        }

        // A pending autosave is absorbed by this save; when it is queued, OnGameSavedInCloud
        // replays only the immediate save.
        _pendingAutosave = false;

        if (_isSaveInFlight || GameDataSaveLoaderController.IsSaving)
        {
            _pendingImmediateSave = true;
            return;
        }

        if (slotSelectorSO != null)
        {
            saveSystemMethods.SaveSlot(slotSelectorSO.slotSelected);
        }
        SaveGame();
    }

    private IEnumerator CoalescedAutoSave()
    {
        if (autosaveCooldown > 0)
        {
            yield return new WaitForSecondsRealtime(autosaveCooldown);
        }

        // Checked again after the wait because another save may have started during the cooldown.
        if (_isSaveInFlight || GameDataSaveLoaderController.IsSaving)
        {
            _pendingAutosave = true;
            _autosaveCoroutine = null;
            yield break;
        }

        yield return WaitForAutosaveSafeWindow();

        if (slotSelectorSO != null)
        {
            saveSystemMethods.SaveSlot(slotSelectorSO.slotSelected);
            yield return WaitBetweenAutosaveStages();
        }

        // Only this autosave path defers the cloud upload; the sleep and immediate saves upload at
        // once.
        SaveGame(deferCloudUploadForAndroid: true);
        _autosaveCoroutine = null;
    }

    private IEnumerator WaitForAutosaveSafeWindow()
    {
        yield break;
    }

    private IEnumerator WaitBetweenAutosaveStages()
    {
        yield return null;
    }

    private void ExecuteSleepActions()
    {
        if (feedback != null)
        {
            feedback.Events.OnComplete.RemoveAllListeners();
        }

        // Example: 12 game hours times 60 adds 720 to ElapsedTime, wrapped past midnight (20:00 → 08:00).
        float finalElapsedTime = (timeOfDayHandler.ElapsedTime + (passTimeInBed * RealTimePerGameHour)) % (24f * RealTimePerGameHour);
        timeOfDayHandler.SetTime(finalElapsedTime);
        if (slotSelectorSO != null)
        {
            saveSystemMethods.SaveSlot(slotSelectorSO.slotSelected);
        }
        // If a save is already in flight this only queues an autosave, and the character is still
        // revived.
        SaveGame();
        if (_character != null)
        {
            _character.CharacterHealth.Revive();
            _character.UnFreeze();
        }
        passTime = 0;
        // Starts the reuse cooldown that eventually sets canUse back to true.
        StartCoroutine(PassTimeCounter());
    }

    private void SaveGame(bool deferCloudUploadForAndroid = false)
    {
        // Never start an overlapping save. Queue this request for the next
        // save instead.
        if (_isSaveInFlight || GameDataSaveLoaderController.IsSaving)
        {
            _pendingAutosave = true;
            return;
        }

        // Both flags are set before the Save event fires, so any request raised by its listeners
        // is queued rather than run.
        GameDataSaveLoaderController.IsSaving = true;
        _isSaveInFlight = true;
        if (slotSelectorSO != null)
        {
            slotSelectorSO.gameSaved = true;
        }
        MMSaveLoadManagerMethodJson.BeginBatch();
        try
        {
            MMGameEvent.Trigger("Save");
        }
        finally
        {
            // The finally block closes the batch even if a Save listener throws.
            MMSaveLoadManagerMethodJson.EndBatch();
        }
        StorageIconsController.SetStorageIcons?.Invoke(StorageIcons.LocalIcon);
        if (deferCloudUploadForAndroid)
        {
            _cloudUploadPending = true;
            StartCoroutine(InvokeCloudSaveAfterAndroidDelay());
            return;
        }
        // The flags stay set until the cloud callback arrives.
        GameDataSaveLoaderController.SaveGameInCloud?.Invoke();
    }

    private IEnumerator InvokeCloudSaveAfterAndroidDelay()
    {
        // WaitBetweenAutosaveStages yields a single frame.
        yield return WaitBetweenAutosaveStages();
        _cloudUploadPending = false;
        GameDataSaveLoaderController.SaveGameInCloud?.Invoke();
    }

    private void OnGameSavedInCloud(bool success)
    {
        // The success value is ignored, so a failed upload still unlocks saving and replays the
        // queue.
        GameDataSaveLoaderController.IsSaving = false;
        _isSaveInFlight = false;

        // Only one queued request replays per completion, and an immediate save wins over an
        // autosave.
        if (_pendingImmediateSave)
        {
            _pendingImmediateSave = false;
            SaveImmediately();
        }
        else if (_pendingAutosave)
        {
            _pendingAutosave = false;
            AutoSave();
        }
    }

    IEnumerator PassTimeCounter()
    {
        while (passTime < RealTimeToPassInBed)
        {
            // With a 0.02s fixed step, 240 takes 12000 fixed updates.
            passTime += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        canUse = true;
    }

    /// <summary>
    /// Each enabled BedController subscribes, so every invocation reaches all of them.
    /// </summary>
    public static System.Action SetAutoSave;
    public static System.Action SetImmediateSave;
}
