/*
 * Drives a modal farm-management canvas. A FarmEvent carrying an owned FarmUpgradeManager opens
 * it, and the controller then pushes farm status and task rows into FarmInvestCanvasView and
 * reacts to callbacks from the view, the task rows and UIEvents. Selecting a task shows its action
 * buttons. Activate, finance and cancel requests are checked against the farm, then arm a pending
 * action and open a decision panel; ConfirmDecision sends that pending action to the matching
 * Execute method. Keyboard and gamepad input is polled in Update with a fixed priority: close,
 * then alert, then decision panel, then action buttons, then task list. A static flag stops
 * another canvas of this type from opening while one is open, and the first player character stays
 * frozen while it is open.
 */
using System.Collections.Generic;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

/// <summary>
/// Farm Canvas Controller — abre/cierra el canvas de granja (se abre con FarmEvent).
/// Muestra el estado de la granja y sus tareas.
/// </summary>
public class FarmInvestCanvasController : MonoBehaviour,
    MMEventListener<UIEvent>,
    MMEventListener<FarmEvent>
{
    /// <summary>
    /// If left unassigned in the inspector, Awake looks for the view on the same GameObject; most
    /// methods dereference it without a null check.
    /// </summary>
    [Header("Dependencies")]
    [SerializeField] private FarmInvestCanvasView view;

    /// <summary>
    /// Every clip is optional: PlaySfx silently skips a null clip or a missing AudioSource.
    /// </summary>
    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip sfxOpen;
    [SerializeField] private AudioClip sfxClose;
    [SerializeField] private AudioClip sfxSelect;
    [SerializeField] private AudioClip sfxConfirm;
    [SerializeField] private AudioClip sfxCancel;
    [SerializeField] private AudioClip sfxSpendCoins;
    [SerializeField] private AudioClip sfxTaskComplete;

    [Header("Navigation")]
    [SerializeField] private float navigationThreshold = 0.5f;

    /// <summary>
    /// Set only by OpenFarmCanvas and cleared on close or forced release, so it is non-null only
    /// while the canvas is open.
    /// </summary>
    private FarmUpgradeManager _activeFarm;
    private FarmTaskSO _selectedTask;
    private FarmTaskDisplayTemplate _selectedTemplate;
    /// <summary>
    /// Records which request opened the decision panel, so ConfirmDecision knows which Execute
    /// method to run; reset to None after every confirm or decline.
    /// </summary>
    private enum PendingAction { None, Activar, Financiar, Cancelar }
    private PendingAction _pendingAction = PendingAction.None;
    private bool _isOpen;
    private Character _character;
    /// <summary>
    /// Index into _taskItems of the highlighted row, clamped whenever the list is rebuilt or
    /// refocused.
    /// </summary>
    private int _focusedTaskIndex;
    private int _focusedActionButtonIndex;
    private int _focusedDecisionButtonIndex;
    /// <summary>
    /// Raw direction read on the previous navigation frame, used so a held stick produces only one
    /// step.
    /// </summary>
    private Vector2Int _lastNavigationDirection;
    /// <summary>
    /// Set on open so that a submit button still held when the canvas appears is ignored until it
    /// is released, instead of triggering the first row.
    /// </summary>
    private bool _waitingForSubmitRelease;
    /// <summary>
    /// Mirrors the templates returned by the view's PopulateTaskList, in display order, so focus
    /// indices map to rows.
    /// </summary>
    private readonly List<FarmTaskDisplayTemplate> _taskItems = new List<FarmTaskDisplayTemplate>();

    /// <summary>True when the farm canvas is currently open.</summary>
    public static bool IsAnyCanvasOpen { get; private set; }

    private void Awake()
    {
        // Falls back to a view component on the same GameObject.
        if (view == null)
            view = GetComponent<FarmInvestCanvasView>();

        if (view != null)
        {
            // These three subscriptions are undone in OnDestroy; any handler added here needs a
            // matching removal there.
            view.OnCloseButtonClicked += CloseFarmCanvas;
            view.OnDecisionConfirmed += ConfirmDecision;
            view.OnDecisionDeclined  += DeclineDecision;
        }
    }

    private void OnDestroy()
    {
        // Runs first so the static flag and the frozen character are released even if the canvas
        // was open when destroyed.
        ForceReleaseCanvasState();

        if (view != null)
        {
            view.OnCloseButtonClicked -= CloseFarmCanvas;
            view.OnDecisionConfirmed -= ConfirmDecision;
            view.OnDecisionDeclined  -= DeclineDecision;
        }
    }

    /// <summary>
    /// Guards, in order: no farm, another canvas already open, or a farm the player does not own;
    /// any of these leaves every field unchanged.
    /// </summary>
    public virtual void OpenFarmCanvas(FarmUpgradeManager farm)
    {
        if (farm == null) return;
        if (IsAnyCanvasOpen) return;
        if (!farm.IsOwned) return;

        // Resets selection, pending action and button focus from any earlier session;
        // _focusedTaskIndex is kept and clamped later by RefreshTaskList.
        _activeFarm = farm;
        _isOpen = true;
        IsAnyCanvasOpen = true;
        _selectedTask = null;
        _selectedTemplate = null;
        _pendingAction = PendingAction.None;
        _focusedActionButtonIndex = 0;
        _focusedDecisionButtonIndex = 0;
        _lastNavigationDirection = Vector2Int.zero;
        _waitingForSubmitRelease = true;

        FreezeCharacter();
        PlaySfx(sfxOpen);

        // Mostrar el RenderTexture en vivo
        view.SetFarmLiveViewTexture(farm.GetPreviewTexture(true));
        // The view is opened before the refreshes so the status and task rows are filled into an
        // open canvas.
        view.Open();
        RefreshFarmStatus();
        RefreshTaskList();
    }

    public virtual void CloseFarmCanvas()
    {
        // A close request that arrives while the view is transitioning is dropped, not queued.
        if (!_isOpen) return;
        if (view.IsTransitioning) return;

        _isOpen = false;
        IsAnyCanvasOpen = false;
        // DeselectTask runs while _activeFarm is still set and before the view closes, so buttons
        // and the reward panel are hidden first.
        DeselectTask();

        // Desactivar cámara al cerrar
        if (_activeFarm != null) _activeFarm.DisablePreviewCamera();
        _activeFarm = null;

        PlaySfx(sfxClose);
        view.Close();
        UnFreezeCharacter();
    }

    /// <summary>
    /// Teardown used by OnDisable and OnDestroy. It clears the static flag and resets the view even
    /// when this instance was not open. The rest mirrors CloseFarmCanvas but skips the transition
    /// check and the close sound.
    /// </summary>
    private void ForceReleaseCanvasState()
    {
        IsAnyCanvasOpen = false;
        if (view != null) view.ForceResetState();
        if (!_isOpen) return;

        _isOpen = false;
        DeselectTask();
        if (_activeFarm != null) _activeFarm.DisablePreviewCamera();
        _activeFarm = null;
        UnFreezeCharacter();
    }

    private void Update()
    {
        // No input is read while closed, without a view, or during a view transition.
        if (!_isOpen || view == null || view.IsTransitioning) return;

        if (_waitingForSubmitRelease)
        {
            // Update keeps returning, with no navigation, until the first frame submit is no
            // longer held.
            if (!IsSubmitHeld())
                _waitingForSubmitRelease = false;
            return;
        }

        HandleNavigationInput();
    }

    private void FreezeCharacter()
    {
        // If no player is found, the freeze is skipped without error.
        GetCharacter();
        if (_character != null) _character.Freeze();
    }

    private void UnFreezeCharacter()
    {
        GetCharacter();
        if (_character != null) _character.UnFreeze();
    }

    private void GetCharacter()
    {
        if (_character != null) return;
        // Caches the first player from LevelManager once; later calls reuse it, so freeze and
        // unfreeze act on the same character.
        if (LevelManager.Instance != null && LevelManager.Instance.Players != null && LevelManager.Instance.Players.Count > 0)
            _character = LevelManager.Instance.Players[0];
    }

    private void PlaySfx(AudioClip clip)
    {
        if (audioSource != null && clip != null) audioSource.PlayOneShot(clip);
    }

    // ──────────────────────────────────────────────────────────
    // Farm Status
    // ──────────────────────────────────────────────────────────

    private void RefreshFarmStatus()
    {
        // Each early return logs a warning and leaves the status panel as it was.
        if (_activeFarm == null)
        {
            Debug.LogWarning("[FarmCanvas] _activeFarm is null");
            return;
        }

        if (_activeFarm.Settings == null)
        {
            Debug.LogWarning("[FarmCanvas] FarmSettings SO is null on FarmUpgradeManager");
            return;
        }

        // Name and description come from the farm's settings asset; level, yield and sprite are
        // read from the manager at call time.
        var farmName = _activeFarm.Settings.farmName;
        var farmDescription = _activeFarm.Settings.farmDescription;
        var farmLevel = _activeFarm.FarmLevel;
        var currentYield = _activeFarm.CurrentYield;
        var farmSprite = _activeFarm.GetCurrentFarmSprite();

        // Continuar mostrando el RenderTexture en vivo
        view.SetFarmLiveViewTexture(_activeFarm.GetPreviewTexture(true));

        Debug.Log($"[FarmCanvas] RefreshFarmStatus: name={farmName}, level={farmLevel}, yield={currentYield}, sprite={farmSprite != null}");
        view.UpdateFarmStatus(farmName, farmLevel, currentYield, farmSprite, farmDescription);
    }

    // ──────────────────────────────────────────────────────────
    // Task List
    // ──────────────────────────────────────────────────────────

    private void RefreshTaskList()
    {
        if (_activeFarm == null) { Debug.LogWarning("[FarmCanvas] _activeFarm is null for task list"); return; }

        // Rebuilds the rows from the farm's display list each time; _taskItems is replaced, not
        // merged.
        var visibleTasks = _activeFarm.GetTasksForDisplay();
        Debug.Log($"[FarmCanvas] RefreshTaskList: {visibleTasks.Count} visible tasks found");

        // El View se encarga de instanciar y configurar cada plantilla
        var templates = view.PopulateTaskList(visibleTasks, _activeFarm);
        
        _taskItems.Clear();
        _taskItems.AddRange(templates);
        // Keeps focus on the same position when possible: with index 4 and a rebuilt list of 3
        // rows it becomes 2, and with no rows it becomes 0.
        _focusedTaskIndex = Mathf.Clamp(_focusedTaskIndex, 0, Mathf.Max(0, _taskItems.Count - 1));

        // Connects every returned row's C# events to this controller; this is how row clicks and
        // buttons reach the selection and request methods.
        foreach (var template in templates)
        {
            template.OnSelected += HandleTemplateSelected;
            template.OnActivateRequested += HandleTemplateActivateRequested;
            template.OnFinanceRequested += HandleTemplateFinanceRequested;
            template.OnCancelRequested += HandleTemplateCancelRequested;
            template.OnCloseButtonsRequested += HandleTemplateCloseButtonsRequested;
        }

        // Ends by highlighting and scrolling to the focused row.
        FocusCurrentTaskRow();
    }

    private void SelectTask(UIEvent eventType)
    {
        if (_activeFarm == null) return;
        // Resolves the row from the UIEvent sender's parents; events not raised from inside a row
        // with a task are ignored.
        FarmTaskDisplayTemplate template = eventType.EventSender.GetComponentInParent<FarmTaskDisplayTemplate>();
        if (template == null || template.Task == null) return;

        SelectTask(template);
    }

    private void SelectTask(FarmTaskDisplayTemplate template)
    {
        if (_activeFarm == null || template == null || template.Task == null) return;

        // Only one row shows its action buttons at a time, so switching rows hides the old row's
        // buttons.
        if (_selectedTemplate != null && _selectedTemplate != template)
            _selectedTemplate.HideButtons();

        _selectedTask = template.Task;
        _selectedTemplate = template;
        _pendingAction = PendingAction.None;
        // IndexOf gives -1 for a template not in _taskItems; Max turns that into row 0.
        _focusedTaskIndex = Mathf.Max(0, _taskItems.IndexOf(template));
        _focusedActionButtonIndex = 0;

        // Farm state is read fresh on each selection so the buttons match the current state.
        FarmTaskState state = _activeFarm.GetTaskState(_selectedTask);
        bool canAfford = _activeFarm.CanAffordTask(_selectedTask);
        bool canFinance = _activeFarm.CanFinanceTask(_selectedTask);
        bool hasTaskInProgress = _activeFarm.HasTaskInProgress();

        PlaySfx(sfxSelect);
        
        view.ShowTaskReward(_selectedTask);
        view.FocusTask(template);

        // Completed and in-progress tasks get no action buttons, so HandleNavigationInput stays in
        // task-list mode for them.
        if (state == FarmTaskState.Completed || state == FarmTaskState.InProgress)
        {
            template.HideButtons();
        }
        else
        {
            template.ShowButtons(state, canAfford, hasTaskInProgress, canFinance);
            template.FocusActionButtonByIndex(_focusedActionButtonIndex);
        }
    }

    private void HandleTemplateSelected(FarmTaskDisplayTemplate template)
    {
        SelectTask(template);
    }

    /// <summary>
    /// Sets the selection directly, without SelectTask, so no select sound, focus or reward display
    /// happens before the request runs.
    /// </summary>
    private void HandleTemplateActivateRequested(FarmTaskDisplayTemplate template)
    {
        if (template == null) return;
        _selectedTemplate = template;
        _selectedTask = template.Task;
        RequestActivateTask();
    }

    private void HandleTemplateFinanceRequested(FarmTaskDisplayTemplate template)
    {
        if (template == null) return;
        _selectedTemplate = template;
        _selectedTask = template.Task;
        RequestFinanceTask();
    }

    /// <summary>
    /// Sets the selection and then clears it through DeselectTask; no cancel decision panel opens
    /// from this path.
    /// </summary>
    private void HandleTemplateCancelRequested(FarmTaskDisplayTemplate template)
    {
        if (template == null) return;
        _selectedTemplate = template;
        _selectedTask = template.Task;
        DeselectTask();
    }

    private void HandleTemplateCloseButtonsRequested(FarmTaskDisplayTemplate template)
    {
        DeselectTask();
    }

    /// <summary>
    /// Restores the full list view: hides the selected row's buttons and the reward panel, clears
    /// the selection and pending action, and refocuses _focusedTaskIndex.
    /// </summary>
    private void DeselectTask()
    {
        if (_selectedTemplate != null)
        {
            _selectedTemplate.HideButtons();
        }

        view.ShowAllTasks();
        _selectedTask = null;
        _selectedTemplate = null;
        _pendingAction = PendingAction.None;
        view.HideTaskReward();
        FocusCurrentTaskRow();
    }

    /// <summary>
    /// Checks run in order: completed, in progress, another timed task already running, then
    /// affordability. Tasks with daysToComplete of 0 or less skip the running-task check.
    /// </summary>
    private void RequestActivateTask()
    {
        if (_selectedTask == null || _activeFarm == null) return;

        FarmTaskState state = _activeFarm.GetTaskState(_selectedTask);
        if (state == FarmTaskState.Completed)
        {
            view.ShowAlert("oh no...", "Esta tarea ya fue completada", false);
            return;
        }
        if (state == FarmTaskState.InProgress)
        {
            view.ShowAlert("oh no...", "Esta tarea ya está en progreso", false);
            return;
        }
        if (_selectedTask.daysToComplete > 0 && _activeFarm.HasTaskInProgress())
        {
            view.ShowAlert("oh no...", "Ya hay otra tarea en progreso", false);
            return;
        }
        // A task the player cannot pay for but can finance is sent on to the finance flow instead
        // of failing.
        if (!_activeFarm.CanAffordTask(_selectedTask))
        {
            if (_activeFarm.CanFinanceTask(_selectedTask))
            {
                RequestFinanceTask();
                return;
            }

            view.ShowAlert("oh no...", "No tienes los recursos suficientes", false);
            return;
        }

        // Only after every check passes is the action armed and the panel opened, with the first
        // decision button focused.
        _pendingAction = PendingAction.Activar;
        _focusedDecisionButtonIndex = 0;
        view.ShowDecisionPanel(_selectedTask, "¿Quieres entregar el requerimiento?", _activeFarm, true);
        view.FocusDecisionButtonByIndex(_focusedDecisionButtonIndex);
    }

    /// <summary>
    /// Same state and running-task checks as activation; the alert and panel texts come from the
    /// farm.
    /// </summary>
    private void RequestFinanceTask()
    {
        if (_selectedTask == null || _activeFarm == null) return;

        FarmTaskState state = _activeFarm.GetTaskState(_selectedTask);
        if (state == FarmTaskState.Completed)
        {
            view.ShowAlert("oh no...", "Esta tarea ya fue completada", false);
            return;
        }
        if (state == FarmTaskState.InProgress)
        {
            view.ShowAlert("oh no...", "Esta tarea ya está en progreso", false);
            return;
        }
        if (_selectedTask.daysToComplete > 0 && _activeFarm.HasTaskInProgress())
        {
            view.ShowAlert("oh no...", "Ya hay otra tarea en progreso", false);
            return;
        }
        if (!_activeFarm.CanFinanceTask(_selectedTask))
        {
            view.ShowAlert("oh no...", _activeFarm.GetTaskFinancingBlockedReason(_selectedTask), false);
            return;
        }

        _pendingAction = PendingAction.Financiar;
        _focusedDecisionButtonIndex = 0;
        view.ShowDecisionPanel(_selectedTask, _activeFarm.GetTaskFinancingOfferText(_selectedTask), _activeFarm, true);
        view.FocusDecisionButtonByIndex(_focusedDecisionButtonIndex);
    }

    /// <summary>
    /// The farm alone decides whether the task can be cancelled; the alert assumes only in-progress
    /// tasks qualify.
    /// </summary>
    private void RequestCancelTask()
    {
        if (_selectedTask == null || _activeFarm == null) return;
        if (!_activeFarm.CanCancelTask(_selectedTask))
        {
            view.ShowAlert("oh no...", "Solo puedes cancelar tareas en progreso", false);
            return;
        }

        _pendingAction = PendingAction.Cancelar;
        _focusedDecisionButtonIndex = 0;
        view.ShowDecisionPanel(_selectedTask, "¿Quieres cancelar la tarea?", _activeFarm, false);
        view.FocusDecisionButtonByIndex(_focusedDecisionButtonIndex);
    }

    // ──────────────────────────────────────────────────────────
    // Decision
    // ──────────────────────────────────────────────────────────

    private void ConfirmDecision()
    {
        // With no selected task there is nothing to act on, so the panel is just hidden.
        if (_selectedTask == null) { view.HideDecisionPanel(); return; }

        switch (_pendingAction)
        {
            case PendingAction.Activar:   ExecuteActivateTask();   break;
            case PendingAction.Financiar: ExecuteFinanceTask();    break;
            case PendingAction.Cancelar:  ExecuteCancelTask();     break;
            default:                      view.HideDecisionPanel(); break;
        }

        // Cleared after dispatch so a second confirm cannot repeat the same action.
        _pendingAction = PendingAction.None;
    }

    /// <summary>
    /// Declining leaves the task selected and its buttons shown; only the panel closes.
    /// </summary>
    private void DeclineDecision()
    {
        _pendingAction = PendingAction.None;
        PlaySfx(sfxCancel);
        view.HideDecisionPanel();
    }

    // ──────────────────────────────────────────────────────────
    // Execute Task
    // ──────────────────────────────────────────────────────────

    private void ExecuteActivateTask()
    {
        // Rechecks at confirm time with CanCompleteTask, since farm state may have changed after
        // the panel opened.
        if (_activeFarm == null || !_activeFarm.CanCompleteTask(_selectedTask))
        {
            view.HideDecisionPanel();
            view.ShowAlert("oh no...", "No tienes los recursos suficientes", false);
            return;
        }

        // daysToComplete of 0 or less finishes now, e.g. 0 gives true; 3 starts a timed task.
        bool completeImmediately = _selectedTask.daysToComplete <= 0;
        if (!completeImmediately && _activeFarm.HasTaskInProgress())
        {
            view.HideDecisionPanel();
            return;
        }

        PlaySfx(sfxSpendCoins);

        if (completeImmediately)
        {
            // Local copies keep the task and farm for this step, since the selection fields are
            // cleared right after this branch.
            var completedTask = _selectedTask;
            var farm = _activeFarm;
            string message = completedTask.completionMessage;

            farm.StartTask(completedTask);
            if (_selectedTemplate != null)
                _selectedTemplate.HideButtons();

            // The status and list refresh waits in the callback until the view's completion
            // transition reports back.
            view.PlayCompletionTransition("¡Tarea completada!", message, () => {
                PlaySfx(sfxTaskComplete);
                RefreshFarmStatus();
                RefreshTaskList();
            });
        }
        else
        {
            _activeFarm.StartTask(_selectedTask);
            
            view.HideDecisionPanel();
            view.HideTaskReward();
            PlaySfx(sfxConfirm);
            // A blank completionMessage falls back to a count text, e.g. daysToComplete 2 fills
            // the count with 2.
            string message = string.IsNullOrWhiteSpace(_selectedTask.completionMessage)
                ? $"La tarea comenzara a completarse en {_selectedTask.daysToComplete} noche(s)."
                : _selectedTask.completionMessage;
            view.ShowAlert("¡Tarea iniciada!", message, false);
            if (_selectedTemplate != null)
                _selectedTemplate.HideButtons();
            RefreshFarmStatus();
            RefreshTaskList();
        }

        // Clears the selection after both branches; the rebuilt list has no selected row.
        _selectedTask = null;
        _selectedTemplate = null;
    }

    /// <summary>
    /// Mirrors ExecuteActivateTask but starts the task through the farm's financed path and checks
    /// CanFinanceTask instead.
    /// </summary>
    private void ExecuteFinanceTask()
    {
        if (_activeFarm == null || !_activeFarm.CanFinanceTask(_selectedTask))
        {
            view.HideDecisionPanel();
            // Uses the farm's own blocked reason when a farm exists, otherwise a fixed message.
            view.ShowAlert("oh no...", _activeFarm != null ? _activeFarm.GetTaskFinancingBlockedReason(_selectedTask) : "No se pudo financiar la tarea", false);
            return;
        }

        bool completeImmediately = _selectedTask.daysToComplete <= 0;
        if (!completeImmediately && _activeFarm.HasTaskInProgress())
        {
            view.HideDecisionPanel();
            return;
        }

        PlaySfx(sfxSpendCoins);

        if (completeImmediately)
        {
            var completedTask = _selectedTask;
            var farm = _activeFarm;
            string message = completedTask.completionMessage;

            farm.StartFinancedTask(completedTask);
            if (_selectedTemplate != null)
                _selectedTemplate.HideButtons();

            view.PlayCompletionTransition("¡Tarea financiada!", message, () => {
                PlaySfx(sfxTaskComplete);
                RefreshFarmStatus();
                RefreshTaskList();
            });
        }
        else
        {
            _activeFarm.StartFinancedTask(_selectedTask);
            
            view.HideDecisionPanel();
            view.HideTaskReward();
            PlaySfx(sfxConfirm);
            string message = string.IsNullOrWhiteSpace(_selectedTask.completionMessage)
                ? $"La tarea comenzara a completarse en {_selectedTask.daysToComplete} noche(s)."
                : _selectedTask.completionMessage;
            view.ShowAlert("¡Tarea financiada!", message, false);
            if (_selectedTemplate != null)
                _selectedTemplate.HideButtons();
            RefreshFarmStatus();
            RefreshTaskList();
        }

        _selectedTask = null;
        _selectedTemplate = null;
    }

    private void ExecuteCancelTask()
    {
        view.HideDecisionPanel();
        view.HideTaskReward();
        // The name is read before cancelling so the alert can still show it.
        string taskName = _selectedTask.taskName;

        // Panel and reward are already hidden, so a failed cancel only leaves the alert shown.
        if (_activeFarm == null || !_activeFarm.CancelTask(_selectedTask))
        {
            view.ShowAlert("oh no...", "No se pudo cancelar la tarea", false);
            return;
        }

        PlaySfx(sfxCancel);
        if (_selectedTemplate != null)
            _selectedTemplate.HideButtons();
        view.ShowAlert("¡Tarea cancelada!", taskName, false);
        RefreshFarmStatus();
        RefreshTaskList();
        _selectedTask = null;
        _selectedTemplate = null;
    }

    private void DismissAlert()
    {
        view.HideAlert();
    }

    private void CloseTaskButtons()
    {
        DeselectTask();
    }

    // ──────────────────────────────────────────────────────────
    // Helpers
    // ──────────────────────────────────────────────────────────

    private InvestData GetFarmInvestData()
    {
        // Looks up the farm's entry in the investments map using the settings' farmNpcName as key;
        // returns null if the farm, settings, investments, map or entry is missing.
        if (_activeFarm == null || _activeFarm.Settings == null || _activeFarm.Investments == null) return null;

        var investDataMap = _activeFarm.Investments.InvestDataMap;
        if (investDataMap != null && investDataMap.TryGetValue(_activeFarm.Settings.farmNpcName, out InvestData data))
            return data;

        return null;
    }

    // ──────────────────────────────────────────────────────────
    // MMEventListener
    // ──────────────────────────────────────────────────────────

    public void OnMMEvent(FarmEvent eventType)
    {
        // A FarmEvent without a manager is ignored; all other open guards live in OpenFarmCanvas.
        if (eventType.FarmManager != null)
            OpenFarmCanvas(eventType.FarmManager);
    }

    public void OnMMEvent(UIEvent eventType)
    {
        // UIEvents are ignored entirely while this canvas is closed.
        if (!_isOpen) return;

        // Events sent from inside a task row do nothing here, because rows reach the controller
        // through the C# event handlers subscribed in RefreshTaskList.
        bool isTemplateEvent = IsTemplateEvent(eventType);
        switch (eventType.EventType)
        {
            case UIEventTypes.CloseFarm:
                CloseFarmCanvas();
                break;

            case UIEventTypes.SelectFarmTask:
                if (!isTemplateEvent) SelectTask(eventType);      
                break;

            case UIEventTypes.ActivateFarmTask:
                if (!isTemplateEvent) RequestActivateTask();               
                break;

            case UIEventTypes.CancelFarmTask:
                if (!isTemplateEvent) RequestCancelTask();               
                break;

            case UIEventTypes.CloseFarmTaskButtons:
                if (!isTemplateEvent) CloseTaskButtons();
                break;

            // Confirm and decline arrive through the view's OnDecisionConfirmed and
            // OnDecisionDeclined callbacks, so these UIEvents need no action.
            case UIEventTypes.ConfirmFarmTask:
            case UIEventTypes.DeclineFarmTask:
                break;
        }
    }

    private bool IsTemplateEvent(UIEvent eventType)
    {
        return eventType.EventSender != null &&
               eventType.EventSender.GetComponentInParent<FarmTaskDisplayTemplate>() != null;
    }

    /// <summary>
    /// Only one layer handles input per frame, in priority order; Escape closes the canvas even
    /// over an alert or decision panel.
    /// </summary>
    private void HandleNavigationInput()
    {
        if (WasClosePressed())
        {
            CloseFarmCanvas();
            return;
        }

        // While an alert is visible, every other input is consumed and only submit dismisses it.
        if (view.IsAlertVisible)
        {
            if (WasSubmitPressed())
                DismissAlert();
            return;
        }

        if (view.IsDecisionPanelOpen)
        {
            HandleDecisionNavigation();
            return;
        }

        if (_selectedTemplate != null && _selectedTemplate.AreButtonsVisible)
        {
            HandleActionButtonNavigation();
            return;
        }

        HandleTaskNavigation();
    }

    /// <summary>
    /// Left and right move between decision buttons with wraparound; submit triggers the focused
    /// one.
    /// </summary>
    private void HandleDecisionNavigation()
    {
        Vector2Int navigationDirection = GetNavigationDirectionDown();
        int availableButtonCount = view.GetAvailableDecisionButtonCount();

        if (availableButtonCount > 0 && navigationDirection.x != 0)
        {
            _focusedDecisionButtonIndex = WrapIndex(_focusedDecisionButtonIndex + navigationDirection.x, availableButtonCount);
            view.FocusDecisionButtonByIndex(_focusedDecisionButtonIndex);
        }

        if (WasSubmitPressed())
            view.TriggerDecisionButtonByIndex(_focusedDecisionButtonIndex);
    }

    /// <summary>
    /// Horizontal input cycles the row's action buttons. Vertical input deselects and moves to
    /// another row, and the return skips submit on that frame.
    /// </summary>
    private void HandleActionButtonNavigation()
    {
        Vector2Int navigationDirection = GetNavigationDirectionDown();
        int availableButtonCount = _selectedTemplate.GetAvailableActionButtonCount();

        if (availableButtonCount > 0 && navigationDirection.x != 0)
        {
            _focusedActionButtonIndex = WrapIndex(_focusedActionButtonIndex + navigationDirection.x, availableButtonCount);
            _selectedTemplate.FocusActionButtonByIndex(_focusedActionButtonIndex);
        }

        if (navigationDirection.y != 0)
        {
            DeselectTask();
            MoveTaskFocus(navigationDirection.y);
            return;
        }

        if (WasSubmitPressed())
            _selectedTemplate.TriggerActionButtonByIndex(_focusedActionButtonIndex);
    }

    /// <summary>
    /// Vertical input moves the row highlight; submit triggers the focused row, which normally
    /// leads to SelectTask through the row's event.
    /// </summary>
    private void HandleTaskNavigation()
    {
        Vector2Int navigationDirection = GetNavigationDirectionDown();
        if (navigationDirection.y != 0)
            MoveTaskFocus(navigationDirection.y);

        if (WasSubmitPressed() && _taskItems.Count > 0)
            _taskItems[_focusedTaskIndex].TriggerRow();
    }

    /// <summary>
    /// Up (step 1) lowers the index because rows run top to bottom. From row 0 with 4 rows, up
    /// gives -1, which wraps to 3.
    /// </summary>
    private void MoveTaskFocus(int verticalStep)
    {
        if (_taskItems.Count == 0) return;

        _focusedTaskIndex = WrapIndex(_focusedTaskIndex - verticalStep, _taskItems.Count);
        FocusCurrentTaskRow();
    }

    private void FocusCurrentTaskRow()
    {
        if (_taskItems.Count == 0) return;

        // Focus is cleared on every row first so only one stays highlighted.
        for (int index = 0; index < _taskItems.Count; index++)
        {
            if (_taskItems[index] != null) _taskItems[index].ClearFocus();
        }

        _focusedTaskIndex = Mathf.Clamp(_focusedTaskIndex, 0, _taskItems.Count - 1);
        
        // Focus el template actual visualmente
        _taskItems[_focusedTaskIndex].FocusRow();

        // Delegamos la matemática del scroll a la vista
        view.ScrollToTaskIndex(_focusedTaskIndex, _taskItems.Count);
    }

    /// <summary>
    /// Returns a direction only on the frame it begins: a stick held right at 0.8 gives (1,0) on
    /// the first frame and (0,0) after that until it returns under the threshold. Each axis is
    /// tracked on its own. It updates _lastNavigationDirection, so it must run at most once per
    /// frame.
    /// </summary>
    private Vector2Int GetNavigationDirectionDown()
    {
        Vector2 movement = Vector2.zero;
        if (InputManager.Instance != null)
            movement = InputManager.Instance.PrimaryMovement;

        Vector2Int currentDirection = Vector2Int.zero;

        // Positive values are checked first, so right wins over left and up over down when both
        // are active.
        if (movement.x >= navigationThreshold || Input.GetKeyDown(KeyCode.RightArrow))
            currentDirection.x = 1;
        else if (movement.x <= -navigationThreshold || Input.GetKeyDown(KeyCode.LeftArrow))
            currentDirection.x = -1;

        if (movement.y >= navigationThreshold || Input.GetKeyDown(KeyCode.UpArrow))
            currentDirection.y = 1;
        else if (movement.y <= -navigationThreshold || Input.GetKeyDown(KeyCode.DownArrow))
            currentDirection.y = -1;

        Vector2Int navigationDirection = Vector2Int.zero;
        if (currentDirection.x != 0 && _lastNavigationDirection.x == 0)
            navigationDirection.x = currentDirection.x;
        if (currentDirection.y != 0 && _lastNavigationDirection.y == 0)
            navigationDirection.y = currentDirection.y;

        _lastNavigationDirection = currentDirection;
        return navigationDirection;
    }

    /// <summary>
    /// True only on the first frame of the interact button or the X key.
    /// </summary>
    private bool WasSubmitPressed()
    {
        if (InputManager.Instance != null && InputManager.Instance.InteractButton != null &&
            InputManager.Instance.InteractButton.State.CurrentState == MMInput.ButtonStates.ButtonDown)
            return true;
        return Input.GetKeyDown(KeyCode.X);
    }

    /// <summary>
    /// Counts both the first frame and later held frames, so Update keeps waiting for a full
    /// release.
    /// </summary>
    private bool IsSubmitHeld()
    {
        if (InputManager.Instance != null && InputManager.Instance.InteractButton != null)
        {
            MMInput.ButtonStates currentState = InputManager.Instance.InteractButton.State.CurrentState;
            return currentState == MMInput.ButtonStates.ButtonDown || currentState == MMInput.ButtonStates.ButtonPressed;
        }
        return Input.GetKey(KeyCode.X);
    }

    private bool WasClosePressed()
    {
        return Input.GetKeyDown(KeyCode.Escape);
    }

    /// <summary>
    /// Wraps a one-step move: with count 3, -1 gives 2 and 3 gives 0. Any negative index gives the
    /// last item and any index at or beyond count gives 0.
    /// </summary>
    private int WrapIndex(int index, int count)
    {
        if (count <= 0) return 0;
        if (index < 0) return count - 1;
        if (index >= count) return 0;
        return index;
    }

    protected virtual void OnEnable()
    {
        // Listening only while enabled; OnDisable stops both listeners.
        this.MMEventStartListening<FarmEvent>();
        this.MMEventStartListening<UIEvent>();
    }

    protected virtual void OnDisable()
    {
        this.MMEventStopListening<FarmEvent>();
        this.MMEventStopListening<UIEvent>();
        // Releases the static flag and unfreezes the character when the component is disabled with
        // the canvas open.
        ForceReleaseCanvasState();
    }
}
