/*
 * Drives the teleport flow between level teleporters and the teleport menu. A "TeleportEntered"
 * game event freezes the player and opens the menu. A button press from TeleporterUIController
 * looks up the target teleporter by its TeleportNameSO and starts a timer that Update advances.
 * When the timer ends, TeleporterHandler points the teleporter given to SetCurrentTeleport at the
 * target and triggers it. A matching fade-out, a "TeleportExited" event or closing the menu all
 * end in RestartTeleporter, which clears the pending teleport and returns control. Unlock flags
 * from the settings' TeleportData list are saved and restored as JSON.
 */
using System;
using System.Collections.Generic;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;


public class TeleportManager : MMPersistentBase, MMEventListener<MMGameEvent>, MMEventListener<MMFadeOutEvent>, MMEventListener<TimeCounterEvent>
{
    private const string TeleportPointsParentName = "TeleportPoints";

    [Header("Dependencies")]
    [SerializeField] TeleporterUIController teleporterUIController;
    [SerializeField] InventoryInputManager inventoryInputManager;

    [Header("TeleportParent")]
    [SerializeField] Transform teleporPointsParent;

    [Header("Settings")]
    [SerializeField] TeleportSettingsSO settings;

    Character _character;
    TeleporterHandler _teleportHandler;

    Teleporter _currentTeleport;
    Teleporter _targetTeleport;

    TimerCounter _timerCounter;
    Dictionary<TeleportNameSO, TeleporterOnLevelsExtended> _teleportersMap;
    List<TeleportData> _teleportData;

    TeleporterOnLevelsExtended[] _teleportPoints;
    /// <summary>
    /// _isTeleporting gates the timer ticks in Update. _updatingTimer is true only during that
    /// tick, so OnMMEvent(TimeCounterEvent) reacts only to a timer end raised from inside this
    /// manager's own UpdateTimer call.
    /// </summary>
    bool _isTeleporting;
    bool _updatingTimer;
    bool _subscribedToUIController;

    void Awake()
    {
        ResolveDependencies();
        SubscribeToUIController();
        _teleportHandler = new TeleporterHandler();
        _timerCounter = new TimerCounter();
        _teleportersMap = new Dictionary<TeleportNameSO, TeleporterOnLevelsExtended>();
        _teleportData = new List<TeleportData>();
        RefreshTeleportPoints();

        // Replaces the empty list made above with the settings' list, so OnSave writes what that
        // list holds. Without settings it stays empty.
        _teleportData = settings != null ? settings.teleportData : new List<TeleportData>();
    }

    void Start()
    {
        ResolveDependencies();
        SubscribeToUIController();
        RefreshTeleportPoints();

        if (teleporterUIController != null && settings != null)
        {
            teleporterUIController.Initialize(settings.teleportData);
        }
    }

    void Update()
    {
        if (_isTeleporting)
        {
            _updatingTimer = true;
            _timerCounter.UpdateTimer();
            _updatingTimer = false;
        }
    }

    void OnEnable()
    {
        ResolveDependencies();
        SubscribeToUIController();
        EventRegister.MMEventStartListening<MMGameEvent>(this);
    }

    public void SetCurrentTeleport(Teleporter teleporter) { _currentTeleport = teleporter; }

    /// <summary>
    /// An empty map is rebuilt first. An ID missing from the map leaves _targetTeleport unchanged;
    /// after RestartTeleporter that value is null, so OnTimerEnded then cancels.
    /// </summary>
    public void SetTargetTeleport(TeleportNameSO teleporterID)
    {
        if (_teleportersMap == null || teleporterID == null)
        {
            return;
        }

        if (_teleportersMap.Count == 0)
        {
            RefreshTeleportPoints();
        }

        if (_teleportersMap.TryGetValue(teleporterID, out TeleporterOnLevelsExtended target))
        {
            _targetTeleport = target;
        }
    }

    /// <summary>
    /// Common exit for every path. It clears current and target, clears the handler's teleporter
    /// Destination, unfreezes the player and restores input, stops listening for fade-outs and
    /// hides the menu.
    /// </summary>
    public void RestartTeleporter()
    {
        _currentTeleport = null;
        _targetTeleport = null;
        _teleportHandler?.RestartTeleporter();
        SetActiveCharacter();
        EventRegister.MMEventStopListening<MMFadeOutEvent>(this);
        CloseTeleportFrame();
    }

    /// <summary>
    /// Every settings entry whose name asset equals teleporterID is marked active, and the full
    /// list is pushed to the UI, which shows or hides each button by its flag. An unknown ID
    /// changes nothing.
    /// </summary>
    public void SetActiveTeleport(TeleportNameSO teleporterID)
    {
        if (settings == null || settings.teleportData == null)
        {
            return;
        }

        foreach (TeleportData data in settings.teleportData)
        {
            if (data.teleportName == teleporterID)
            {
                data.isActived = true;
                ResolveDependencies();

                if (teleporterUIController != null)
                {
                    teleporterUIController.SetTeleportPoints(settings.teleportData);
                }
            }
        }
    }

    /// <summary>
    /// Hides the menu, hands the current teleporter to the handler and starts the timer with 1f;
    /// the travel itself waits for OnTimerEnded. A missing UI controller, handler or timer makes
    /// the press a no-op.
    /// </summary>
    void OnButtonPressed(TeleportNameSO buttonID)
    {
        ResolveDependencies();
        SubscribeToUIController();

        if (teleporterUIController == null || _teleportHandler == null || _timerCounter == null)
        {
            return;
        }

        SetTargetTeleport(buttonID);

        teleporterUIController.SetActiveTeleportCanvas(false);
        _teleportHandler.SetCurrentTeleport(_currentTeleport);
        EventRegister.MMEventStartListening<TimeCounterEvent>(this);
        _isTeleporting = true;
        _timerCounter.StartCounting(1f);
    }

    void OnTimerEnded()
    {
        // With no target, the pending teleport is cancelled and control is returned.
        if (_teleportHandler == null || _targetTeleport == null)
        {
            _isTeleporting = false;
            RestartTeleporter();
            return;
        }

        _isTeleporting = false;

        // Fade-out listening starts here and RestartTeleporter stops it, so matching fades outside
        // a teleport are ignored. RestartTeleporter is also the callback the handler runs when the
        // target is the current teleporter.
        EventRegister.MMEventStartListening<MMFadeOutEvent>(this);
        _teleportHandler.SetTeleportTarget(_targetTeleport, RestartTeleporter);
    }




    /// <summary>
    /// Without a UI controller nothing changes, the player included. Otherwise the player is frozen
    /// and inventory input is disabled before the canvas appears.
    /// </summary>
    void OpenTeleportFrame()
    {
        ResolveDependencies();

        if (teleporterUIController == null)
        {
            return;
        }

        DesactivateCharacter();
        teleporterUIController.SetActiveTeleportCanvas(true);
    }

    void CloseTeleportFrame()
    {
        ResolveDependencies();

        if (teleporterUIController != null)
        {
            teleporterUIController.SetActiveTeleportCanvas(false);
        }
    }

    void OnTeleporFrameClosed()
    {
        SetActiveCharacter();
        RestartTeleporter();
    }




    /// <summary>
    /// Caches the first player from LevelManager. With no level manager or players it stays null,
    /// and callers skip the character steps.
    /// </summary>
    void GetCharacter()
    {
        if (_character == null)
        {
            if (LevelManager.Instance == null || LevelManager.Instance.Players == null || LevelManager.Instance.Players.Count == 0)
            {
                return;
            }

            _character = LevelManager.Instance.Players[0];
        }

    }
    /// <summary>
    /// Undoes DesactivateCharacter. Each step is skipped when its reference is missing.
    /// </summary>
    void SetActiveCharacter()
    {
        ResolveDependencies();
        GetCharacter();

        if (_character != null)
        {
            _character.UnFreeze();
            if (_character.LinkedInputManager != null) _character.LinkedInputManager.InputDetectionActive = true;
        }

        if (inventoryInputManager != null) inventoryInputManager.enabled = true;
    }

    void DesactivateCharacter()
    {
        ResolveDependencies();
        GetCharacter();

        if (_character != null)
        {
            _character.Freeze();
            if (_character.LinkedInputManager != null) _character.LinkedInputManager.InputDetectionActive = false;
        }

        if (inventoryInputManager != null) inventoryInputManager.enabled = false;
    }

    public void OnMMEvent(MMGameEvent gameEvent)
    {
        switch (gameEvent.EventName)
        {
            case "TeleportEntered":
                OpenTeleportFrame();
                break;
            case "TeleportExited":
                RestartTeleporter();
                break;
        }
    }

    /// <summary>
    /// Only fade-outs carrying the settings' fadeID end a teleport. RefreshTeleportPoints gives
    /// every level teleporter that same FaderID.
    /// </summary>
    public void OnMMEvent(MMFadeOutEvent eventType)
    {
        if (settings != null && eventType.ID == settings.fadeID)
        {
            RestartTeleporter();
        }
    }

    /// <summary>
    /// OnEnable re-adds the game event and UI handlers, while the timer and fade listeners are
    /// added again per teleport.
    /// </summary>
    void OnDisable()
    {
        EventRegister.MMEventStopListening<MMGameEvent>(this);
        EventRegister.MMEventStopListening<TimeCounterEvent>(this);
        EventRegister.MMEventStopListening<MMFadeOutEvent>(this);

        if (teleporterUIController != null)
        {
            teleporterUIController.ButtonPressed -= OnButtonPressed;
            teleporterUIController.TeleportFrameClosed -= OnTeleporFrameClosed;
        }

        _subscribedToUIController = false;
    }

    public void OnMMEvent(TimeCounterEvent eventType)
    {
        if (eventType.EventType == TimeCounterTypes.TimerEnded && _updatingTimer)
        {
            OnTimerEnded();
        }
    }

    /// <summary>
    /// Writes one TeleportDataSave per entry that has a name asset, storing the asset's
    /// teleportName string rather than the asset. Example: three entries, one with a null name
    /// asset, give a JSON list of two items. A null list gives an empty list.
    /// </summary>
    public override string OnSave()
    {
        SaveTeleportData data = new SaveTeleportData();
        data.saveTeleportData = new SerializableList<TeleportDataSave>();

        if (_teleportData == null)
        {
            return JsonUtility.ToJson(data);
        }

        for (int i = 0; i < _teleportData.Count; i++)
        {
            if (_teleportData[i] == null || _teleportData[i].teleportName == null)
            {
                continue;
            }

            TeleportDataSave save = new TeleportDataSave();
            save.teleportName = _teleportData[i].teleportName.teleportName;
            save.teleportID = _teleportData[i].teleportID;
            save.isActived = _teleportData[i].isActived;
            data.saveTeleportData.AddSingleDataToList(save);
        }

        return JsonUtility.ToJson(data);
    }

    /// <summary>
    /// Fills missing references by searching this object's children, inactive ones included, then
    /// the whole scene. References already set are never replaced, so the repeated calls in this
    /// class only search while something is still missing.
    /// </summary>
    void ResolveDependencies()
    {
        if (teleporterUIController == null)
        {
            teleporterUIController = GetComponentInChildren<TeleporterUIController>(true);

            if (teleporterUIController == null)
            {
                teleporterUIController = FindObjectOfType<TeleporterUIController>(true);
            }
        }

        if (inventoryInputManager == null)
        {
            inventoryInputManager = GetComponentInChildren<InventoryInputManager>(true);

            if (inventoryInputManager == null)
            {
                inventoryInputManager = FindObjectOfType<InventoryInputManager>(true);
            }
        }

        if (teleporPointsParent == null)
        {
            teleporPointsParent = FindTeleportPointsParent();
        }
    }

    /// <summary>
    /// Removing before adding keeps each handler attached at most once to this controller.
    /// </summary>
    void SubscribeToUIController()
    {
        if (_subscribedToUIController || teleporterUIController == null)
        {
            return;
        }

        teleporterUIController.ButtonPressed -= OnButtonPressed;
        teleporterUIController.TeleportFrameClosed -= OnTeleporFrameClosed;

        teleporterUIController.ButtonPressed += OnButtonPressed;
        teleporterUIController.TeleportFrameClosed += OnTeleporFrameClosed;
        _subscribedToUIController = true;
    }

    /// <summary>
    /// First gives each teleporter the settings' fadeID so its fades match
    /// OnMMEvent(MMFadeOutEvent). Teleporters without a reference are left out of the map. When two
    /// teleporters share a reference, the later one in the array wins.
    /// </summary>
    void RefreshTeleportPoints()
    {
        if (_teleportersMap == null)
        {
            _teleportersMap = new Dictionary<TeleportNameSO, TeleporterOnLevelsExtended>();
        }
        else
        {
            _teleportersMap.Clear();
        }

        _teleportPoints = ResolveTeleportPoints();

        foreach (Teleporter teleporter in _teleportPoints)
        {
            if (teleporter != null && settings != null)
            {
                teleporter.FaderID = settings.fadeID;
            }
        }

        foreach (TeleporterOnLevelsExtended teleporter in _teleportPoints)
        {
            if (teleporter == null || teleporter.TeleportReference == null)
            {
                continue;
            }

            _teleportersMap[teleporter.TeleportReference] = teleporter;
        }
    }

    /// <summary>
    /// Search order: children of teleporPointsParent, inactive included; then every such teleporter
    /// in the scene, with a warning; then an empty array with a warning, which leaves the map
    /// empty.
    /// </summary>
    TeleporterOnLevelsExtended[] ResolveTeleportPoints()
    {
        if (teleporPointsParent != null)
        {
            return teleporPointsParent.GetComponentsInChildren<TeleporterOnLevelsExtended>(true);
        }

        TeleporterOnLevelsExtended[] foundTeleporters = FindObjectsOfType<TeleporterOnLevelsExtended>(true);
        if (foundTeleporters.Length > 0)
        {
            Debug.LogWarning($"{nameof(TeleportManager)} on {name} is missing its {nameof(teleporPointsParent)} reference. Falling back to all scene teleporters.", this);
            return foundTeleporters;
        }

        Debug.LogWarning($"{nameof(TeleportManager)} on {name} couldn't resolve any level teleport points.", this);
        return Array.Empty<TeleporterOnLevelsExtended>();
    }

    /// <summary>
    /// Returns the first Transform named TeleportPointsParentName in the order FindObjectsOfType
    /// gives, inactive ones included, or null.
    /// </summary>
    Transform FindTeleportPointsParent()
    {
        Transform[] allTransforms = FindObjectsOfType<Transform>(true);

        foreach (Transform currentTransform in allTransforms)
        {
            if (currentTransform != null && currentTransform.name == TeleportPointsParentName)
            {
                return currentTransform;
            }
        }

        return null;
    }

    /// <summary>
    /// Each saved item is matched to a settings entry through GetTeleportData using its saved name
    /// string, and that entry's ID and active flag are overwritten. Null data, null settings or
    /// JSON without a list leave everything as it is.
    /// </summary>
    public override void OnLoad(string data)
    {
        if (data == null || settings == null)
        {
            return;
        }

        SaveTeleportData savedData = JsonUtility.FromJson<SaveTeleportData>(data);

        if (savedData.saveTeleportData == null)
        {
            return;
        }

        TeleportData teleportData = new TeleportData();

        foreach (TeleportDataSave item in savedData.saveTeleportData.GetList())
        {
            teleportData = settings.GetTeleportData(item.teleportName);
            teleportData.teleportID = item.teleportID;
            teleportData.isActived = item.isActived;
        }

    }
}
