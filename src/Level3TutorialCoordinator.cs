/*
 * Shows two one-time tutorials while a Level 3 scene is active: an intro shortly after the scene
 * becomes active, and an inflation tutorial after an exchange-rate change event. Entering the
 * scene records an entry day, and exchange-rate events can be ignored until a later day than that.
 * Each tutorial runs through a delayed coroutine that checks the scene and the shown flag again
 * before marking it in PlayerPrefs and raising the panel event. Flags are keyed per user and save,
 * so a different save sees the tutorials again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using MoreMountains.Tools;
using GallaTix.FuryCash.Gameplay;

public class Level3TutorialCoordinator : MonoBehaviour,
    MMEventListener<Level3ExchangeRateChangedEvent>,
    MMEventListener<TimeOfDayEvent>
{
    [Header("Scene Guard")]
    [SerializeField] private bool restrictToLevel3Scene = true;
    [SerializeField] private string level3SceneNameToken = "Level3";

    [Header("Tutorial IDs")]
    [SerializeField] private string level3IntroTutorialId = "LVL3_Intro";
    [SerializeField] private string level3InflationTutorialId = "LVL3_Inflation";

    [Header("Timing")]
    [SerializeField, Min(0f)] private float sceneEntryDelay = 0.35f;
    [SerializeField, Min(0f)] private float inflationDelay = 0.15f;
    [SerializeField] private bool requireInflationDayAfterEntry = true;

    [Header("Persistence")]
    [SerializeField] private string playerPrefsPrefix = "CashRPG.Level3Tutorial";
    
    private Coroutine _introRoutine;
    private Coroutine _inflationRoutine;
    /// <summary>
    /// -1 means not captured yet. It is reset to -1 outside Level 3 and filled by scene entry, the
    /// first Night event, or a read on demand.
    /// </summary>
    private int _level3EntryDay = -1;

    private void OnEnable()
    {
        EventRegister.MMEventStartListening<Level3ExchangeRateChangedEvent>(this);
        EventRegister.MMEventStartListening<TimeOfDayEvent>(this);
        SceneManager.activeSceneChanged += HandleActiveSceneChanged;

        // Covers a component enabled while the Level 3 scene is already active, because no scene
        // change will follow to trigger the intro.
        TryShowIntroForCurrentScene();
    }

    private void OnDisable()
    {
        EventRegister.MMEventStopListening<Level3ExchangeRateChangedEvent>(this);
        EventRegister.MMEventStopListening<TimeOfDayEvent>(this);
        SceneManager.activeSceneChanged -= HandleActiveSceneChanged;

        if (_introRoutine != null)
        {
            StopCoroutine(_introRoutine);
            _introRoutine = null;
        }

        if (_inflationRoutine != null)
        {
            StopCoroutine(_inflationRoutine);
            _inflationRoutine = null;
        }
    }

    public void OnMMEvent(Level3ExchangeRateChangedEvent eventType)
    {
        if (!IsLevel3Scene() || HasShown(level3InflationTutorialId))
            return;

        // Example: with entry on day 4, a change reported for day 4 is ignored and one for day 5
        // or later shows the tutorial.
        if (requireInflationDayAfterEntry && eventType.CurrentDay <= GetLevel3EntryDay())
            return;

        // The pending coroutine is restarted rather than stacked, so at most one inflation routine
        // waits.
        if (_inflationRoutine != null)
            StopCoroutine(_inflationRoutine);

        _inflationRoutine = StartCoroutine(ShowTutorialAfterDelay(level3InflationTutorialId, inflationDelay));
    }

    public void OnMMEvent(TimeOfDayEvent eventType)
    {
        if (!IsLevel3Scene() || eventType.EventType != TimeOfDay.Night)
            return;

        // This only fills a missing entry day and keeps one already captured at scene entry.
        if (_level3EntryDay < 0)
            _level3EntryDay = eventType.CurrentDay;
    }
    
    private void HandleActiveSceneChanged(Scene previousScene, Scene nextScene)
    {
        TryShowIntroForCurrentScene();
    }

    private void TryShowIntroForCurrentScene()
    {
        if (!IsLevel3Scene())
        {
            // Cleared here so that a later return to Level 3 captures a fresh entry day.
            _level3EntryDay = -1;
            return;
        }

        CaptureLevel3EntryDay();

        if (HasShown(level3IntroTutorialId))
            return;

        if (_introRoutine != null)
            StopCoroutine(_introRoutine);

        _introRoutine = StartCoroutine(ShowTutorialAfterDelay(level3IntroTutorialId, sceneEntryDelay));
    }

    private IEnumerator ShowTutorialAfterDelay(string tutorialId, float delay)
    {
        if (delay > 0f)
            yield return new WaitForSecondsRealtime(delay);
        else
            yield return null;

        // Checked again because the scene may have changed during the wait or the flag may have
        // been set since the coroutine started.
        if (!IsLevel3Scene() || HasShown(tutorialId))
            yield break;

        MarkShown(tutorialId);
        TutorialPanelEvent.Show(tutorialId, 0, true);
    }
    
    private bool IsLevel3Scene()
    {
        if (!restrictToLevel3Scene)
            return true;

        string activeSceneName = SceneManager.GetActiveScene().name;
        // The match is a substring test, so any scene whose name contains the token counts, and an
        // empty token matches nothing.
        return !string.IsNullOrEmpty(activeSceneName) &&
               !string.IsNullOrEmpty(level3SceneNameToken) &&
               activeSceneName.Contains(level3SceneNameToken);
    }

    private void CaptureLevel3EntryDay()
    {
        // Without a controller instance the entry day becomes 0, so under the after-entry rule a
        // change on day 1 or later passes.
        _level3EntryDay = Level3InflationController.Instance != null
            ? Level3InflationController.Instance.CurrentDay
            : 0;
    }

    private int GetLevel3EntryDay()
    {
        if (_level3EntryDay < 0)
            CaptureLevel3EntryDay();

        return _level3EntryDay;
    }

    private bool HasShown(string tutorialId)
    {
        return PlayerPrefs.GetInt(GetPrefsKey(tutorialId), 0) == 1;
    }

    private void MarkShown(string tutorialId)
    {
        PlayerPrefs.SetInt(GetPrefsKey(tutorialId), 1);
        PlayerPrefs.Save();
    }

    [ContextMenu("Reset Level 3 Tutorial Flags For Current Save")]
    public void ResetTutorialFlagsForCurrentSave()
    {
        PlayerPrefs.DeleteKey(GetPrefsKey(level3IntroTutorialId));
        PlayerPrefs.DeleteKey(GetPrefsKey(level3InflationTutorialId));
        PlayerPrefs.Save();
    }

    private string GetPrefsKey(string tutorialId)
    {
        // Each part falls back to a stored PlayerPrefs value and then to "unknown", so the flags
        // still get a key before login or save selection.
        string userEmail = !string.IsNullOrEmpty(ManagerLogin.UserEmail)
            ? ManagerLogin.UserEmail
            : PlayerPrefs.GetString("UserEmail", "unknown");

        string saveId = !string.IsNullOrEmpty(GameDataSaveLoaderController.SaveId)
            ? GameDataSaveLoaderController.SaveId
            : PlayerPrefs.GetString("saveId", "unknown");

        return $"{playerPrefsPrefix}.{userEmail}.{saveId}.{tutorialId}";
    }
}
