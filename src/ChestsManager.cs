/*
 * Counts how many of the level's chests have been opened and shows the result as "opened/total" on
 * a HUD view, along with a timed popup when a chest reports the inventory full. The chests are
 * gathered once in Awake from chestParent's children, inactive ones included, or from the whole
 * scene when no parent is set. On each Open or OpenSave event the count is rebuilt from every
 * chest's IsUsed flag rather than incremented. OpenSave also schedules a delayed flush of pending
 * save writes and PlayerPrefs, restarting the delay each time, so a burst of saves produces one
 * flush. The HUD view is looked up lazily when it is not assigned.
 */
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using System.Collections;
using UnityEngine;

public class ChestsManager : MonoBehaviour, MMEventListener<ChestEvent>
{
    [Header("Dependencies")]
    [SerializeField] protected ChestsHUDView hudView;
    [SerializeField] protected Transform chestParent;

    [Header("Settings")]
    [SerializeField] protected ChestManagerSettingsSO settings;
    /// <summary>
    /// A value of zero or below runs the flush immediately, inside the StartCoroutine call.
    /// </summary>
    [Tooltip("How long chest-triggered local persistence waits before flushing PlayerPrefs to disk.")]
    [SerializeField] protected float playerPrefsFlushDelay = 0.5f;

    protected GallaTix.FuryCash.Gameplay.Chest[] _levelChests;
    protected int _maxChest;
    protected int _chestCount;
    /// <summary>
    /// Blocks a new popup while one is showing, so repeated InventoryFilled events do not restart
    /// its timer.
    /// </summary>
    protected bool _showingChestPopUp;
    protected Coroutine _deferredFlushCoroutine;

    protected void Awake()
    {
        ResolveDependencies();
        _levelChests = ResolveLevelChests();
        // The total is fixed at Awake, so chests added to the scene later are never counted.
        _maxChest = _levelChests.Length;
        RefreshChestCounter();
        if (hudView != null && settings != null)
        {
            hudView.SetChestIconImage(settings.chestSprite);
        }
        _showingChestPopUp = false;
    }

    protected void Start()
    {
        UpdateUI();
    }

    protected void OnEnable()
    {
        EventRegister.MMEventStartListening(this);
    }

    protected void UpdateChestCounter(GallaTix.FuryCash.Gameplay.Chest chestOpened)
    {
        RefreshChestCounter();
        UpdateUI();
    }

    protected void RefreshChestCounter()
    {
        // Recounted from scratch, so a chest counts once however many Open events it sends.
        _chestCount = 0;

        if (_levelChests == null)
        {
            return;
        }

        for (int i = 0; i < _levelChests.Length; i++)
        {
            GallaTix.FuryCash.Gameplay.Chest chest = _levelChests[i];
            if (chest != null && chest.IsUsed)
            {
                _chestCount++;
            }
        }

        // For example, 3 used chests out of 5 gives a count of 3 and the text "3/5".
        _chestCount = Mathf.Clamp(_chestCount, 0, _maxChest);
    }

    protected void UpdateUI()
    {
        ResolveDependencies();

        if (hudView == null)
        {
            return;
        }

        string text = string.Format("{0}/{1}", _chestCount, _maxChest);
        hudView.SetChestCounterText(text);
    }

    protected void ShowChestPopUp()
    {
        ResolveDependencies();

        // Hiding is scheduled in the same call, so every popup shown is paired with one timed
        // hide.
        if (!_showingChestPopUp && hudView != null)
        {
            _showingChestPopUp = true;
            hudView.ShowChestPopUp();
            HideChestPopUp();
        }
    }

    protected void HideChestPopUp()
    {
        StartCoroutine(SubHidePopUp());
    }

    protected IEnumerator SubHidePopUp()
    {
        // Without settings the delay is zero. WaitForSeconds uses scaled time, so the popup stays
        // up while the game is paused.
        float timeShowing = settings != null ? settings.timeShowingPopUp : 0f;
        yield return new WaitForSeconds(timeShowing);

        if (hudView != null)
        {
            hudView.HideChestPopUp();
        }
        _showingChestPopUp = false;
    }

    public void OnMMEvent(ChestEvent eventType)
    {
        switch (eventType.EventType)
        {
            case ChestActionType.Open:
                UpdateChestCounter(eventType.ItemChest);
                break;

            case ChestActionType.OpenSave:
                UpdateChestCounter(eventType.ItemChest);
                ScheduleDeferredFlush();
                break;

            case ChestActionType.InventoryFilled:
                ShowChestPopUp();
                break;
        }
    }

    private void ScheduleDeferredFlush()
    {
        // Cancelling the pending flush restarts the delay, so only the last OpenSave in a burst
        // leads to a write.
        if (_deferredFlushCoroutine != null)
        {
            StopCoroutine(_deferredFlushCoroutine);
        }

        _deferredFlushCoroutine = StartCoroutine(DeferredFlush());
    }

    private IEnumerator DeferredFlush()
    {
        if (playerPrefsFlushDelay > 0f)
        {
            yield return new WaitForSecondsRealtime(playerPrefsFlushDelay);
        }

        // Coalesce chest-triggered local persistence into one PlayerPrefs save call.
        MMSaveLoadManagerMethodJson.FlushPendingWrites();
        // Comes after the pending writes have been flushed, so the PlayerPrefs save happens last.
        PlayerPrefs.Save();
        _deferredFlushCoroutine = null;
    }

    void ResolveDependencies()
    {
        if (hudView == null)
        {
            // The true argument lets an inactive HUD view be found as well.
            hudView = FindObjectOfType<ChestsHUDView>(true);
        }
    }

    GallaTix.FuryCash.Gameplay.Chest[] ResolveLevelChests()
    {
        if (chestParent != null)
        {
            return chestParent.GetComponentsInChildren<GallaTix.FuryCash.Gameplay.Chest>(true);
        }

        // With no parent set, every Chest in the loaded scenes is counted, inactive ones included.
        GallaTix.FuryCash.Gameplay.Chest[] fallbackChests = FindObjectsOfType<GallaTix.FuryCash.Gameplay.Chest>(true);

        if (fallbackChests.Length == 0)
        {
            Debug.LogWarning("ChestsManager on " + name + " couldn't find a chest parent or any chests in the scene.", this);
            return fallbackChests;
        }

        Debug.LogWarning("ChestsManager on " + name + " is missing its chest parent reference. Falling back to all scene chests.", this);
        return fallbackChests;
    }

    protected void OnDisable()
    {
        // A flush still waiting is dropped here, not run early.
        if (_deferredFlushCoroutine != null)
        {
            StopCoroutine(_deferredFlushCoroutine);
            _deferredFlushCoroutine = null;
        }

        EventRegister.MMEventStopListening(this);
    }
}
