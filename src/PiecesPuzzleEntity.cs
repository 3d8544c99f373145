/*
 * Scene-side entity that the puzzle states drive. It owns the settings list, the created board
 * pieces, the success and boss-defeated flags and the solve timer, and passes display work to a
 * PiecesPuzzleUIController that it finds lazily. Opening the canvas starts the timer. A success
 * reports the win and the elapsed time, plays the victory sound and swaps the water material, and
 * CheckPuzzleSuccess then grants the item, advances the quest and toggles teleporters and boss
 * objects. Both flags are saved and loaded through the persistence base class. After a boss
 * defeat, the button zone stays reachable while the puzzle is unsolved.
 */
using PixelCrushers.DialogueSystem;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using System.Collections;
using MoreMountains.TopDownEngine;
using UnityEngine;
using System;

public class PiecesPuzzleEntity : MMPersistentBase
{
    /// <summary>
    /// Number of frames after EnsurePostBossPuzzleAccess during which the button zone is switched
    /// on again.
    /// </summary>
    private const int ButtonZoneRecoveryFrames = 5;

    [Header("Settings")]
    [SerializeField] private PiecesPuzzleSettingsSO[] settings;

    [Header("Victory Audio")]
    [SerializeField] private AudioSource victoryAudioSource;
    [SerializeField] private AudioClip victorySound;
    [SerializeField, Range(0f, 1f)] private float victoryVolume = 1f;

    [Header("Level State Visuals")]
    [SerializeField] private WaterMaterialSwap waterMaterialSwap;

    [Header("Dependencies")]
    [SerializeField]
    private Transform[] teleporterActivable;
    [SerializeField]
    private Transform[] bossElements;
    [SerializeField]
    private PiecesPuzzleUIController uiController;

    /// <summary>
    /// Filled by AddToBoardPieces and emptied by RestartBoard; the list holds references only,
    /// while the piece objects live under the board parent.
    /// </summary>
    private System.Collections.Generic.List<BoardPieceHandler> _boardPiecesCreated;
    private Character _character;

    private ButtonActivated _buttonActivator;
    public Transform BoardParent
    {
        get
        {
            // Resolved on each access, so callers still get the parent when the controller was not
            // assigned in the inspector.
            ResolveUIController();
            return uiController != null ? uiController.BoardParent : null;
        }
    }

    private int _settingsSelectionCount;

    public PiecesPuzzleSettingsSO Settings => GetSettings();
    public System.Collections.Generic.List<BoardPieceHandler> BoardPiecesCreated => _boardPiecesCreated;

    private bool _puzzleSuccess;
    private bool _bossDefeated;
    private float _startTime;
    private bool _isTimerRunning;
    private Coroutine _buttonZoneRecoveryCoroutine;
    private void Awake()
    {
        _boardPiecesCreated = new System.Collections.Generic.List<BoardPieceHandler>();
        ResolveUIController();
    }

    private void Start()
    {
        // Called from both Start and OnEnable, because the coroutine in EnsurePostBossPuzzleAccess
        // can only start on an active, enabled component.
        EnsurePostBossPuzzleAccess();
    }

    private void OnEnable()
    {
        EnsurePostBossPuzzleAccess();
    }
    public PiecesPuzzleSettingsSO GetSettings()
    {
        return settings[_settingsSelectionCount];
    }

    public void AddToSelectionBoard()
    {
        // With three settings the index goes 0, 1, 2, 0, so each call selects the next
        // configuration in a cycle.
        _settingsSelectionCount += 1;

        if (MaxSettingsReached())
        {
            _settingsSelectionCount = 0;
        }
    }
    private bool MaxSettingsReached()
    {
        return _settingsSelectionCount >= settings.Length;
    }

    public void SetActiveCharacter(bool isActive)
    {
        if (_character == null)
        {
            // Cached on first use from the level's first player. CheckPuzzleSuccess reads the
            // player ID from this field, so this method has to run first, as the initialize and
            // winning states make it do.
            _character = LevelManager.Instance.Players[0];
        }

        if (isActive)
        {
            _character.UnFreeze();
            // Freezing and unfreezing are paired with global PuzzleStarted and PuzzleEnded game
            // events for other listeners.
            MMGameEvent.Trigger("PuzzleEnded");
        }
        else
        {
            _character.Freeze();
            MMGameEvent.Trigger("PuzzleStarted");
        }
    }

    public void SetActiveInventoryInput(bool isActive)
    {
        ResolveUIController();
        if (uiController == null)
        {
            Debug.LogWarning($"[{nameof(PiecesPuzzleEntity)}] Cannot toggle puzzle inventory input because no {nameof(PiecesPuzzleUIController)} was found.", this);
            return;
        }

        uiController.SetActiveInventoryInputManager(isActive);
    }

    public void AddToBoardPieces(BoardPieceHandler piece)
    {
        if (_boardPiecesCreated == null)
            _boardPiecesCreated = new System.Collections.Generic.List<BoardPieceHandler>();

        _boardPiecesCreated.Add(piece);
    }

    public void SetBoardPiecesActivate(bool isActive)
    {
        foreach (var piece in _boardPiecesCreated)
        {
            piece.SetPieceActive(isActive);
        }
    }

    public void RestartBoard()
    {
        ResolveUIController();
        if (uiController == null || uiController.BoardParent == null)
        {
            Debug.LogWarning($"[{nameof(PiecesPuzzleEntity)}] Cannot restart puzzle board because the UI board parent is missing.", this);
            return;
        }

        foreach (Transform child in uiController.BoardParent)
        {
            // Destroy takes effect at the end of the frame, so the old pieces are still children
            // for the rest of the current frame.
            Destroy(child.gameObject);
        }

        _boardPiecesCreated.Clear();
    }
    public void SetActivePuzzleCanvas(bool isActive)
    {
        ResolveUIController();
        if (uiController == null)
        {
            Debug.LogWarning($"[{nameof(PiecesPuzzleEntity)}] Cannot toggle puzzle canvas because no {nameof(PiecesPuzzleUIController)} was found.", this);
            return;
        }

        uiController.SetActivePuzzleCanvas(isActive);

        if (isActive)
        {
            // Opening the canvas starts the solve timer that ReportPuzzleCompletion measures;
            // closing it stops the timer.
            _startTime = Time.time;
            _isTimerRunning = true;
        }
        else
        {
            _isTimerRunning = false;
        }
    }
    public void SetBackgroundImage()
    {
        ResolveUIController();
        if (uiController == null)
        {
            Debug.LogWarning($"[{nameof(PiecesPuzzleEntity)}] Cannot set puzzle images because no {nameof(PiecesPuzzleUIController)} was found.", this);
            return;
        }

        uiController.SetBackgroundImage(Settings.boardPieceSettings.backgroundSprite);
        uiController.SetInitialConnectionImage(Settings.boardPieceSettings.initialConnectionSprite);
        uiController.SetFinalConnectionImage(Settings.boardPieceSettings.finalConnectionSprite);
    }
    public void SetActiveButtonZone(bool isActive)
    {
        if (_buttonActivator == null)
        {
            // Searches inactive children too, since the zone may be hidden when it is first
            // needed.
            _buttonActivator = GetComponentInChildren<ButtonActivated>(true);
        }

        if (_buttonActivator != null)
        {
            if (isActive)
            {
                // The zone cannot be active in the hierarchy while an ancestor is inactive, so the
                // ancestors below this entity are enabled first.
                SetParentsActive(_buttonActivator.transform);
            }

            _buttonActivator.gameObject.SetActive(isActive);
            _buttonActivator.Activable = isActive;
        }
        else if (isActive)
        {
            // Only activation warns; a missing zone is ignored when hiding it.
            Debug.LogWarning($"[{nameof(PiecesPuzzleEntity)}] Unable to activate puzzle button zone after boss defeat because no {nameof(ButtonActivated)} child was found.", this);
        }
    }

    public void SetActiveCloseButton(bool isActive)
    {
        ResolveUIController();
        if (uiController == null)
        {
            Debug.LogWarning($"[{nameof(PiecesPuzzleEntity)}] Cannot toggle puzzle close button because no {nameof(PiecesPuzzleUIController)} was found.", this);
            return;
        }

        uiController.SetActiveCloseButton(isActive);
        
        // Stops the timer so no time report is sent after the puzzle ends. The moving state calls
        // SetIsSucces(true) before it hides this button, so a win is still timed.
        if(!isActive)
            _isTimerRunning = false;
    }

    public void SetIsSucces(bool isSuccess)
    {
        _puzzleSuccess = isSuccess;

        if (isSuccess)
        {
            // The win is posted first, then the timing report, which is sent only while the timer
            // is still running.
            ReportPuzzleAction("Riddles", "Win");
            ReportPuzzleCompletion();
            PlayVictorySound();
            ApplyCompletedWaterMaterial();
        }
    }

    private void PlayVictorySound()
    {
        if (victoryAudioSource == null || victorySound == null)
        {
            return;
        }

        victoryAudioSource.PlayOneShot(victorySound, victoryVolume);
    }

    public void SetBossDefeated(bool isBossDefeated)
    {
        _bossDefeated = isBossDefeated;
        EnsurePostBossPuzzleAccess();
    }

    public void CheckPuzzleSuccess()
    {
        if (_puzzleSuccess)
        {
            // Raises an inventory Pick event for itemGivenQuantity of the configured item, aimed
            // at the item's target inventory for this player. It then sends the quest event and
            // sets the teleporters and boss elements from the settings flags.
            var inventoryName = Settings.itemGiven.TargetInventoryName;
            var playerID = _character.PlayerID;
            Inventory inventoryToFill = Inventory.FindInventory(inventoryName, playerID);

            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, inventoryName, Settings.itemGiven, Settings.itemGivenQuantity, 0, playerID, ItemSourceType.Container);
            QuestEvent.Trigger(QuestState.ReturnToNPC, Settings.questName);
            ActivateTeleport(Settings.activeFinalPuzzleObject);
            ActivateBossElement(Settings.activeBossElement);
        }
    }

    private void PiecesPuzzleLoaded()
    {
        // Restores the solved look after loading: the teleporters follow the settings flag and the
        // water shows its completed material.
        if (_puzzleSuccess)
        {
            ActivateTeleport(Settings.activeFinalPuzzleObject);
            ApplyCompletedWaterMaterial();
        }

        // After a boss defeat, a solved puzzle hides the button zone, while an unsolved one keeps
        // it reachable.
        if (_bossDefeated)
        {
            if (_puzzleSuccess)
            {
                SetActiveButtonZone(false);
            }
            else
            {
                EnsurePostBossPuzzleAccess();
            }

            ActivateBossElement(Settings.activeBossElement);
        }
    }

    private void EnsurePostBossPuzzleAccess()
    {
        // Nothing happens before the boss is defeated, after the puzzle is solved, or while this
        // component is inactive, since StartCoroutine needs an active one.
        if (!_bossDefeated || _puzzleSuccess || !isActiveAndEnabled)
        {
            return;
        }

        SetActiveButtonZone(true);

        if (_buttonZoneRecoveryCoroutine != null)
        {
            // Restarting replaces any running recovery loop, so only one loop is active at a time.
            StopCoroutine(_buttonZoneRecoveryCoroutine);
        }

        _buttonZoneRecoveryCoroutine = StartCoroutine(ReassertButtonZoneAfterBossDefeat());
    }

    private IEnumerator ReassertButtonZoneAfterBossDefeat()
    {
        // Waits a frame before each of the five re-activations, and quits early if the boss flag
        // clears or the puzzle is solved in the meantime.
        for (int i = 0; i < ButtonZoneRecoveryFrames; i++)
        {
            yield return null;

            if (!_bossDefeated || _puzzleSuccess)
            {
                _buttonZoneRecoveryCoroutine = null;
                yield break;
            }

            SetActiveButtonZone(true);
        }

        _buttonZoneRecoveryCoroutine = null;
    }

    private void SetParentsActive(Transform child)
    {
        Transform currentParent = child.parent;

        // Walks up from the zone's parent and stops at this entity's own transform, which is left
        // as it is.
        while (currentParent != null && currentParent != transform)
        {
            if (!currentParent.gameObject.activeSelf)
            {
                currentParent.gameObject.SetActive(true);
            }

            currentParent = currentParent.parent;
        }
    }

    private void ActivateTeleport(bool isActive)
    {
        foreach (var teleporter in teleporterActivable)
        {
            if (teleporter != null) teleporter.gameObject.SetActive(isActive);
        }
    }

    private void ActivateBossElement(bool isActive)
    {
        foreach (var element in bossElements)
        {
            if (element != null) element.gameObject.SetActive(isActive);
        }
    }

    private void ApplyCompletedWaterMaterial()
    {
        if (waterMaterialSwap == null)
        {
            // Searched once in the scene when not assigned; if none exists, the call below is
            // skipped.
            waterMaterialSwap = FindObjectOfType<WaterMaterialSwap>();
        }

        waterMaterialSwap?.ApplyCompletedWater();
    }

    public void SetProgressBar(float progressValue)
    {
        ResolveUIController();
        if (uiController == null)
        {
            Debug.LogWarning($"[{nameof(PiecesPuzzleEntity)}] Cannot update puzzle progress bar because no {nameof(PiecesPuzzleUIController)} was found.", this);
            return;
        }

        uiController.SetProgressBar(progressValue);
    }
    
    public void SetProgressText(string text)
    {
        ResolveUIController();
        if (uiController == null)
        {
            Debug.LogWarning($"[{nameof(PiecesPuzzleEntity)}] Cannot update puzzle progress text because no {nameof(PiecesPuzzleUIController)} was found.", this);
            return;
        }

        uiController.SetProgressText(text);
    }
    
    public void InitializePercentageBar(float puzzleTime)
    {
    }

    private void ReportPuzzleAction(string type, string action)
    {
        var actionData = new ActionData
        {
            type = type,
            action = action,
            scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name,
            save_id = GameDataSaveLoaderController.SaveId,
            sourceId = Application.version
        };
        
        string actionJson = JsonUtility.ToJson(actionData);
        // Posts the action as JSON to the actions route through ApiManager.
        ApiManager.Instance.PostRequest("actions", actionJson, null, true);
    }

    private void ReportPuzzleCompletion()
    {
        if (_isTimerRunning)
        {
            // For example, a solve 90 seconds after the canvas opened gives minutes 1.5 and an
            // init time 90 seconds before end.
            float elapsedTime = Time.time - _startTime;
            
            var timeData = new TimeData
            {
                type = "Riddles",
                init = DateTime.Now.AddSeconds(-elapsedTime).ToString("o"), // Format ISO 8601
                end = DateTime.Now.ToString("o"),
                minutes = elapsedTime / 60f,
                scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name,
                save_id = GameDataSaveLoaderController.SaveId,
                sourceId = Application.version
            };
            
            string timeJson = JsonUtility.ToJson(timeData);
            ApiManager.Instance.PostRequest("time", timeJson, null, true);
            // Cleared so that a success is timed and reported once per opening.
            _isTimerRunning = false;
        }
    }

    public override string OnSave()
    {
        var data = new PiecesPuzzleData
        {
            isSuccess = _puzzleSuccess,
            isDefeated = _bossDefeated
        };
        // Only the two flags are persisted; the settings index and the board are not part of the
        // save.
        return JsonUtility.ToJson(data);
    }

    public override void OnLoad(string data)
    {
        // A null payload leaves the current flags as they are and skips the visual refresh.
        if (data == null)
        {
            return;
        }
        
        var piecesPuzzleData = JsonUtility.FromJson<PiecesPuzzleData>(data);
        _puzzleSuccess = piecesPuzzleData.isSuccess;
        _bossDefeated = piecesPuzzleData.isDefeated;
        
        // Reapplies the teleporters, water and boss elements to match the loaded flags.
        PiecesPuzzleLoaded();
    }

    private void ResolveUIController()
    {
        if (uiController != null)
        {
            return;
        }

        // Looks in this object's children first, including inactive ones, then anywhere in the
        // scene.
        uiController = GetComponentInChildren<PiecesPuzzleUIController>(true);
        if (uiController == null)
        {
            uiController = FindObjectOfType<PiecesPuzzleUIController>(true);
        }
    }
    
}
