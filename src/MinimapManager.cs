/*
 * Drives an in-game minimap. A button press opens or closes it, each toggle starts a cooldown
 * before the next one, and the player's icon follows the stage the character last entered. Opening
 * and closing go through MMGameEvent messages ("MinimapOpened"/"MinimapClosed"), so this component
 * and any other listener react to the same signal. The open path fills the mission view from
 * Dialogue System quests, and the closed path tears the UI back down. Pause, store, inventory and
 * cinematic events switch input handling off and on, while dialogue events hide interest
 * locations. UI references left unset in the Inspector are looked up before use, and Awake must
 * find settings, gender data and a camera controller for input to be enabled.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using System.Collections.Generic;

/// <summary>
/// Implements four MMEventListener interfaces: TimeCounterEvent is subscribed only while a cooldown
/// runs, the other three from OnEnable to OnDisable.
/// </summary>
public class MinimapManager : MonoBehaviour,
    MMEventListener<MMGameEvent>,
    MMEventListener<TimeCounterEvent>,
    MMEventListener<UIEvent>,
    MMEventListener<TopDownEngineEvent>
{
    [Header("Dependencies")]
    [SerializeField] private QuestManagerWithDialogueSystem questManager;
    [SerializeField] private MinimapUIController minimapUIcontroller;
    [SerializeField] private MinimapCameraController cameraController;
    [SerializeField] private MinimapMissionUIView missionUIview;
    [SerializeField] private MinimapStageLocation[] minimapLocations;
    [SerializeField] private Transform minimapQuestLocationParent;
    [SerializeField] private SpriteRenderer minimapCharacterIcon;
    [SerializeField] private Transform minimapLevelIcon;
    [Header("Quest Filter")]
    [Tooltip("If empty, all trackable quests can appear. Add quest names here to limit this minimap to quests that belong to this level.")]
    [SerializeField] private List<string> levelQuestNames = new List<string>();
    [Header("Settings")]
    [SerializeField] private MinimapSettingsSO settings;
    [SerializeField] private CharacterGenderSelectedSO characterGenderSelected;
    [SerializeField] private KingdomName currentKingdom;
    //Private
    private Dictionary<MinimapStage, Transform> _minimapStageMap;
    private List<MinimapQuestLocationData> _questLocationData;
    /// <summary>
    /// Counts the toggle cooldown; Update advances it only while opening is blocked.
    /// </summary>
    private TimerCounter _timerCounter;
    /// <summary>
    /// True only while Update is inside UpdateTimer, so the TimeCounterEvent handler accepts a
    /// TimerEnded raised during that call and ignores ones raised at any other moment.
    /// </summary>
    private bool _updatingTimer;
    /// <summary>
    /// Null until Awake picks the first valid location or a stage reports the character entering.
    /// </summary>
    private MinimapStage _currentStage;
    private string _kingdomName;
    /// <summary>
    /// 0 selects the male icon, any other value the female icon.
    /// </summary>
    private int _genderSelection;
    //Debug
    [Header("Debug")]
    [MMReadOnly]
    [SerializeField] private bool _isActive;
    [MMReadOnly]
    [SerializeField] private bool _canOpenMinimap;
    [MMReadOnly]
    [SerializeField] private bool _minimapOpened;

    private void Awake()
    {
        // Runs before the null check so a camera controller found in children or in the scene can
        // satisfy it.
        ResolveDependencies();
        _timerCounter = new TimerCounter();
        _questLocationData = new List<MinimapQuestLocationData>();
        if (settings == null || characterGenderSelected == null || cameraController == null)
        {
            Debug.LogWarning($"{nameof(MinimapManager)} on {name} is missing required dependencies and will stay disabled.", this);
            // Leaves _isActive false so Update ignores input; _canOpenMinimap also stays at its
            // default false.
            SetMinimapCanvasControllerActive(false);
            return;
        }
        _kingdomName = settings.GetKingdomName(currentKingdom);
        _genderSelection = characterGenderSelected.LoadData();
        SetCanOpenMinimap(true);
        SetMinimapOpened(false);
        SetMinimapCanvasControllerActive(true);
        cameraController.Initialize(settings);
        // Starts the icon at the first usable location until a stage reports the character.
        MinimapStageLocation _firstValidLocation = GetFirstValidLocation();
        if (_firstValidLocation != null)
        {
            _currentStage = _firstValidLocation.minimapStage;
        }
        // The first call also builds the stage map and subscribes to each stage's entry event,
        // which reads settings and so must come after the check above.
        SetCharacterIconPosition();
    }

    private void Start()
    {
        ResolveDependencies();
        if (minimapQuestLocationParent == null)
        {
            return;
        }
        // Collected once here; MinimapOpen hands this list to the mission view on every open.
        MinimapQuestLocationReference[] questLocations = minimapQuestLocationParent
            .GetComponentsInChildren<MinimapQuestLocationReference>();
        for (int _i = 0; _i < questLocations.Length; _i++)
        {
            _questLocationData.Add(questLocations[_i].MinimapData);
        }
    }

    private void OnEnable()
    {
        // TimeCounterEvent is left out here; CoolDownToggleMinimap subscribes to it only for the
        // length of a cooldown.
        this.MMEventStartListening<MMGameEvent>();
        this.MMEventStartListening<UIEvent>();
        this.MMEventStartListening<TopDownEngineEvent>();
    }

    void Update()
    {
        if (!_isActive)
        {
            return;
        }
        if (InputManager.Instance == null || InputManager.Instance.SwitchWeaponButton == null)
        {
            return;
        }
        // Both checks read the same button state in one frame; opening raises MinimapOpened, whose
        // handler starts the cooldown and clears _canOpenMinimap, so the close check below then
        // fails instead of closing in the same frame.
        if (InputManager.Instance.SwitchWeaponButton.State.CurrentState == MMInput.ButtonStates.ButtonDown
            && _canOpenMinimap
            && !_minimapOpened)
        {
            MinimapOpen();
        }
        // Closing only raises MinimapClosed; the MinimapClosed case in OnMMEvent does the teardown
        // and clears the opened flag.
        if (InputManager.Instance.SwitchWeaponButton.State.CurrentState == MMInput.ButtonStates.ButtonDown
            && _canOpenMinimap
            && _minimapOpened)
        {
            MinimapClosing();
        }
        // While toggling is blocked, the cooldown timer is advanced each frame until its
        // TimerEnded event reaches OnCoolDownEnded.
        if (!_canOpenMinimap)
        {
            _updatingTimer = true;
            _timerCounter.UpdateTimer();
            _updatingTimer = false;
        }
    }

    private void MinimapOpen()
    {
        ResolveDependencies();
        // Any missing UI piece aborts before any state changes, logging which ones via
        // GetMissingUIDependencyNames.
        if (missionUIview == null
            || cameraController == null
            || minimapUIcontroller == null
            || minimapUIcontroller.MinimapView == null
            || minimapUIcontroller.MinimapInterestHandler == null)
        {
            Debug.LogWarning($"{nameof(MinimapManager)} on {name} cannot open because UI dependencies are missing: {GetMissingUIDependencyNames()}.", this);
            return;
        }
        // The mission list is rebuilt from current quest states on every open.
        missionUIview.Initialize(GetQuests(), _questLocationData ?? new List<MinimapQuestLocationData>());
        SetCharacterGenderIcon();
        cameraController.SetPlayer(minimapLevelIcon);
        cameraController.MinimapCameraActive();
        missionUIview.SetActiveOpenButton(true);
        minimapUIcontroller.MinimapView.SetActiveCloseButton(true);
        SetMinimapOpened(true);
        // This component's own handler shows the panel, sets the kingdom name and starts the
        // cooldown.
        MMGameEvent.Trigger("MinimapOpened");
    }

    /// <summary>
    /// Only broadcasts; the MinimapClosed case of OnMMEvent performs the close, so any other sender
    /// of that event closes the map the same way.
    /// </summary>
    private void MinimapClosing()
    {
        MMGameEvent.Trigger("MinimapClosed");
    }

    private void SetCanOpenMinimap(bool isActive)
    {
        _canOpenMinimap = isActive;
    }

    private void SetMinimapOpened(bool isOpened)
    {
        _minimapOpened = isOpened;
    }

    private void SetMinimapCanvasControllerActive(bool isActive)
    {
        _isActive = isActive;
    }

    /// <summary>
    /// Walks every QuestState value and asks QuestLog for quests in that state, keeping those the
    /// level filter allows; the description is set to the quest name, and state and tracking flag
    /// are read again per quest.
    /// </summary>
    private List<QuestsData> GetQuests()
    {
        List<QuestsData> quests = new List<QuestsData>();
        foreach(QuestState state in System.Enum.GetValues(typeof(QuestState)))
        {
            foreach (string aQuest in QuestLog.GetAllQuests(state))
            {
                if (!CanQuestAppearInCurrentLevel(aQuest))
                {
                    continue;
                }
                QuestsData questData = new QuestsData();
                questData.questName = aQuest;
                questData.questDescription = aQuest;
                questData.questState = QuestLog.GetQuestState(aQuest);
                questData.questTrackable = QuestLog.IsQuestTrackingEnabled(aQuest);
                quests.Add(questData);
            }
        }
        return quests;
    }

    /// <summary>
    /// Example: with levelQuestNames = {"Q1"}, "Q1" passes and "Q2" is skipped; with an empty list
    /// both pass.
    /// </summary>
    private bool CanQuestAppearInCurrentLevel(string questName)
    {
        if (levelQuestNames == null || levelQuestNames.Count == 0)
        {
            return true;
        }
        return levelQuestNames.Contains(questName);
    }

    /// <summary>
    /// Called after both opening and closing, so each toggle blocks the next one for
    /// settings.coolDownToggle as counted by TimerCounter.
    /// </summary>
    private void CoolDownToggleMinimap()
    {
        // Without a timer or settings no cooldown starts and toggling stays allowed.
        if (_timerCounter == null || settings == null)
        {
            return;
        }
        SetCanOpenMinimap(false);
        // Listening starts here and stops in OnCoolDownEnded; only this cooldown's own timer end
        // counts.
        this.MMEventStartListening<TimeCounterEvent>();
        _timerCounter.StartCounting(settings.coolDownToggle);
    }

    /// <summary>
    /// Unsubscribes first so timer events raised after this cooldown no longer reach the handler.
    /// </summary>
    private void OnCoolDownEnded()
    {
        this.MMEventStopListening<TimeCounterEvent>();
        SetCanOpenMinimap(true);
    }

    /// <summary>
    /// Subscribed to each stage in SetCharacterIconPosition; records the stage and moves the icon
    /// to its mapped location.
    /// </summary>
    private void OnCharacterEnteredStage(MinimapStage minimapStage)
    {
        _currentStage = minimapStage;
        SetCharacterIconPosition();
    }

    private void SetCharacterIconPosition()
    {
        // Returns before the map is built, so with no icon assigned no stage entry events are
        // subscribed.
        if (minimapCharacterIcon == null)
        {
            return;
        }
        // Built once; later changes to minimapLocations are not picked up.
        if (_minimapStageMap == null)
        {
            _minimapStageMap = new Dictionary<MinimapStage, Transform>();
            int _locationsCount = minimapLocations == null ? 0 : minimapLocations.Length;
            for (int _j = 0; _j < _locationsCount; _j++)
            {
                if (!IsValidLocation(minimapLocations[_j]))
                {
                    Debug.LogWarning($"{nameof(MinimapManager)} on {name} has an invalid minimap location at index {_j}. It will be ignored.", this);
                    continue;
                }
                MinimapStage _minimapStage = minimapLocations[_j].minimapStage;
                // The room ID is the array index and still counts skipped invalid entries, so the
                // third array entry gets 2 even if the first is invalid.
                MinimapStageData _minimapStageData = new MinimapStageData(
                    _j,
                    settings.characterLayerMask
                );
                _minimapStage.SetMinimapRoomID(_minimapStageData);
                _minimapStage.CharacterEnteredStage += OnCharacterEnteredStage;
                // A stage listed twice maps to its later location.
                _minimapStageMap[_minimapStage] = minimapLocations[_j].minimapLocation;
            }
        }
        // If the current stage is null or unknown to the map, the icon falls back to the first
        // valid location.
        if (_currentStage != null && _minimapStageMap.TryGetValue(_currentStage, out Transform _characterTransform))
        {
            minimapCharacterIcon.transform.position = _characterTransform.position;
            return;
        }
        MinimapStageLocation _firstValidLocation = GetFirstValidLocation();
        if (_firstValidLocation != null)
        {
            minimapCharacterIcon.transform.position = _firstValidLocation.minimapLocation.position;
        }
    }

    /// <summary>
    /// Returns the first entry with both stage and location set, or null for a null or all-invalid
    /// array.
    /// </summary>
    private MinimapStageLocation GetFirstValidLocation()
    {
        if (minimapLocations == null)
        {
            return null;
        }
        for (int _i = 0; _i < minimapLocations.Length; _i++)
        {
            if (IsValidLocation(minimapLocations[_i]))
            {
                return minimapLocations[_i];
            }
        }
        return null;
    }

    private bool IsValidLocation(MinimapStageLocation location)
    {
        return location != null
            && location.minimapStage != null
            && location.minimapLocation != null;
    }

    private void SetCharacterGenderIcon()
    {
        if (minimapCharacterIcon == null || settings == null)
        {
            return;
        }
        minimapCharacterIcon.sprite = _genderSelection == 0 ? settings.maleIcon : settings.femaleIcon;
    }

    /// <summary>
    /// Event names are matched exactly as written, including "MinimapOpenning" and the lower-case
    /// "inventoryOpens"/"inventoryCloses".
    /// </summary>
    public void OnMMEvent(MMGameEvent gameEvent)
    {
        switch (gameEvent.EventName)
        {
            case "MinimapOpened":
                {
                    // A missing controller, view or interest handler skips the rest, including the
                    // cooldown.
                    ResolveDependencies();
                    if (minimapUIcontroller == null)
                    {
                        return;
                    }
                    if (minimapUIcontroller.MinimapView == null || minimapUIcontroller.MinimapInterestHandler == null)
                    {
                        return;
                    }
                    minimapUIcontroller.MinimapView.SetActiveMinimapPanel(true);
                    minimapUIcontroller.MinimapView.SetKingdomName(_kingdomName);
                    minimapUIcontroller.MinimapInterestHandler.SetIsActive(true);
                    CoolDownToggleMinimap();
                    break;
                }
            case "MinimapClosed":
                {
                    ResolveDependencies();
                    // If anything is missing, only the opened flag is reset, so the next press
                    // tries to open again and no cooldown starts.
                    if (
                        minimapUIcontroller == null
                        || missionUIview == null
                        || cameraController == null
                        || minimapUIcontroller.MinimapView == null
                        || minimapUIcontroller.MinimapInterestHandler == null)
                    {
                        SetMinimapOpened(false);
                        return;
                    }
                    minimapUIcontroller.MinimapView.SetActiveMinimapPanel(false);
                    minimapUIcontroller.MinimapView.SetActivePausePanel(false);
                    cameraController.MinimapCameraInactive();
                    missionUIview.SetActiveOpenButton(false);
                    minimapUIcontroller.MinimapView.SetActiveCloseButton(false);
                    missionUIview.HideMission();
                    missionUIview.ShowMissionMenu(false);
                    missionUIview.SetIsOpen(false);
                    minimapUIcontroller.MinimapInterestHandler.SetIsActive(false);
                    minimapUIcontroller.MinimapInterestHandler.DesactivateLocations();
                    CoolDownToggleMinimap();
                    SetMinimapOpened(false);
                    break;
                }
            // Lets other components request opening or closing through the same checks the button
            // uses.
            case "MinimapOpenning":
                {
                    MinimapOpen();
                    break;
                }
            case "MinimapClosing":
                {
                    MinimapClosing();
                    break;
                }
            // These only gate button input in Update; a map that is already open stays open.
            case "inventoryOpens":
            case "StoreOpens":
            case "ShowCinematic":
                {
                    SetMinimapCanvasControllerActive(false);
                    break;
                }
            case "StoreCloses":
            case "CloseCinematic":
            case "inventoryCloses":
                {
                    SetMinimapCanvasControllerActive(true);
                    break;
                }
        }
    }

    /// <summary>
    /// A TimerEnded is acted on only when it arrives during this component's own UpdateTimer call
    /// in Update.
    /// </summary>
    public void OnMMEvent(TimeCounterEvent eventType)
    {
        if (eventType.EventType == TimeCounterTypes.TimerEnded && _updatingTimer)
        {
            OnCoolDownEnded();
        }
    }

    /// <summary>
    /// Dialogue windows and the missions panel deactivate the map's interest locations without
    /// closing the map.
    /// </summary>
    public void OnMMEvent(UIEvent eventType)
    {
        switch (eventType.EventType)
        {
            case UIEventTypes.CommonDialogueOpen:
            case UIEventTypes.ChoiceDialogueOpen:
            case UIEventTypes.OpenMissionsPanel:
                {
                    ResolveDependencies();
                    if (minimapUIcontroller == null || minimapUIcontroller.MinimapInterestHandler == null)
                    {
                        break;
                    }
                    minimapUIcontroller.MinimapInterestHandler.DesactivateLocations();
                    break;
                }
        }
    }

    /// <summary>
    /// Pause and unpause only gate button input in Update.
    /// </summary>
    public void OnMMEvent(TopDownEngineEvent eventType)
    {
        switch(eventType.EventType)
        {
            case TopDownEngineEventTypes.Pause:
                {
                    SetMinimapCanvasControllerActive(false);
                    break;
                }
            case TopDownEngineEventTypes.UnPause:
                {
                    SetMinimapCanvasControllerActive(true);
                    break;
                }
        }
    }

    /// <summary>
    /// Unsubscribes from every valid stage; removing a handler that was never added is a no-op for
    /// C# events.
    /// </summary>
    private void OnDisable()
    {
        this.MMEventStopListening<MMGameEvent>();
        this.MMEventStopListening<UIEvent>();
        this.MMEventStopListening<TopDownEngineEvent>();
        if (minimapLocations == null)
        {
            return;
        }
        for (int _i = 0; _i < minimapLocations.Length; _i++)
        {
            if (IsValidLocation(minimapLocations[_i]))
            {
                minimapLocations[_i].minimapStage.CharacterEnteredStage -= OnCharacterEnteredStage;
            }
        }
    }

    /// <summary>
    /// Fills only null references, first from children and then from the whole scene, both
    /// including inactive objects; references set in the Inspector are never replaced.
    /// </summary>
    private void ResolveDependencies()
    {
        if (minimapUIcontroller == null)
        {
            minimapUIcontroller = GetComponentInChildren<MinimapUIController>(true);
            if (minimapUIcontroller == null)
            {
                minimapUIcontroller = FindObjectOfType<MinimapUIController>(true);
            }
        }
        if (cameraController == null)
        {
            cameraController = GetComponentInChildren<MinimapCameraController>(true);
            if (cameraController == null)
            {
                cameraController = FindObjectOfType<MinimapCameraController>(true);
            }
        }
        if (missionUIview == null)
        {
            missionUIview = GetComponentInChildren<MinimapMissionUIView>(true);
            if (missionUIview == null)
            {
                missionUIview = FindObjectOfType<MinimapMissionUIView>(true);
            }
        }
    }

    /// <summary>
    /// Example: with no mission view and a controller lacking its view, returns "missionUIview,
    /// minimapUIcontroller.MinimapView"; with nothing missing, returns "none". View and interest
    /// handler are checked only when the controller exists.
    /// </summary>
    private string GetMissingUIDependencyNames()
    {
        List<string> missingDependencies = new List<string>();
        if (missionUIview == null)
        {
            missingDependencies.Add(nameof(missionUIview));
        }
        if (cameraController == null)
        {
            missingDependencies.Add(nameof(cameraController));
        }
        if (minimapUIcontroller == null)
        {
            missingDependencies.Add(nameof(minimapUIcontroller));
        }
        else
        {
            if (minimapUIcontroller.MinimapView == null)
            {
                missingDependencies.Add($"{nameof(minimapUIcontroller)}.{nameof(minimapUIcontroller.MinimapView)}");
            }
            if (minimapUIcontroller.MinimapInterestHandler == null)
            {
                missingDependencies.Add($"{nameof(minimapUIcontroller)}.{nameof(minimapUIcontroller.MinimapInterestHandler)}");
            }
        }
        return missingDependencies.Count > 0 ? string.Join(", ", missingDependencies) : "none";
    }
}
