/*
 * Drives one task row in a farm-task list: it shows a task's name, its coin and item costs, a
 * state icon and a countdown, and it turns button clicks into events raised with the row itself.
 * DisplayTask fills the row from a task, its state and a manager, then starts two coroutines: one
 * alternates the coin and item costs when both exist, and one polls the manager each second for
 * state and days remaining. ShowButtons opens an action panel whose buttons depend on state,
 * affordability and financing, and a glove graphic marks the focused button. Mouse hover and the
 * public Focus and Trigger methods move that glove and fire the same events as clicks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GallaTix.FuryCash.Handlers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FarmTaskDisplayTemplate : MonoBehaviour
{
    [Header("Display")]
    [SerializeField] protected TextMeshProUGUI taskNameText;

    [Header("Coin Requirement")]
    [SerializeField] protected GameObject coinRequirementContainer;
    [SerializeField] protected TextMeshProUGUI taskCostText;

    [Header("Item Requirement")]
    [SerializeField] protected GameObject itemRequirementContainer;
    [SerializeField] protected Image itemRequirementIcon;
    [SerializeField] protected TextMeshProUGUI itemNameText;
    [SerializeField] protected TextMeshProUGUI itemQuantityText;

    [Header("State Icons")]
    [SerializeField] protected GameObject taskDefaultIcon;
    [SerializeField] protected GameObject taskActiveIcon;
    [SerializeField] protected GameObject taskCompletedIcon;

    [Header("Completion Time")]
    [SerializeField] private GameObject timeRemainingForTaskCompletion;
    [SerializeField] private TextMeshProUGUI countdownValueText;

    [Header("Selection")]
    [SerializeField] protected BaseElementInteractable selectButton;
    [SerializeField] protected GameObject gloveSelector;

    [Header("Action Buttons")]
    [SerializeField] protected GameObject buttonsPanel;
    [SerializeField] protected BaseElementInteractable activarButton;
    [SerializeField] protected BaseElementInteractable financiarButton;
    [SerializeField] protected BaseElementInteractable cancelarButton;
    [SerializeField] protected BaseElementInteractable taskCloseButton;

    /// <summary>
    /// Set by DisplayTask. While a manager and task are both present, _state and _daysRemaining are
    /// overwritten with the manager's values on each countdown refresh.
    /// </summary>
    protected FarmTaskSO _task;
    protected FarmTaskState _state;
    protected bool _canAfford;
    protected FarmUpgradeManager _manager;
    /// <summary>
    /// Seconds each requirement container stays visible before the cycle switches to the other one.
    /// </summary>
    [SerializeField] private float requirementCycleInterval = 1.5f;
    /// <summary>
    /// Added in the parent's local units after the glove is placed against an action button's left
    /// edge. taskRowGloveOffset is used instead when the target is the row's select button.
    /// </summary>
    [SerializeField] private Vector2 gloveOffset = new Vector2(-46f, -25f);
    [SerializeField] private Vector2 taskRowGloveOffset = new Vector2(-56f, -25f);
    protected RectTransform _gloveRect;
    protected RectTransform _parentRect;
    /// <summary>
    /// Active and inactive child graphics of each action button, found once in Awake. They are null
    /// when the button field is empty.
    /// </summary>
    private ButtonVisualState _activarVisuals;
    private ButtonVisualState _financiarVisuals;
    private ButtonVisualState _cancelarVisuals;
    private ButtonVisualState _closeVisuals;
    /// <summary>
    /// Coroutine handles double as "running" flags. The Stop methods null them so that the matching
    /// Start…IfNeeded can start the coroutine again.
    /// </summary>
    private Coroutine _requirementCycleCoroutine;
    private Coroutine _countdownCoroutine;
    private bool _shouldCycleRequirements;
    /// <summary>
    /// Starts as true. SetInteractionEnabled turns it off, and while it is off ShowButtons does
    /// nothing and the select button is set inactive.
    /// </summary>
    private bool _allowInteraction = true;
    private bool _realEstateSummaryMode;
    private int _daysRemaining;
    private TimeOfDayHandler _timeOfDayHandler;

    /// <summary>
    /// Each event passes this row, so one listener can serve many rows and know which row sent the
    /// request.
    /// </summary>
    public event Action<FarmTaskDisplayTemplate> OnSelected;
    public event Action<FarmTaskDisplayTemplate> OnActivateRequested;
    public event Action<FarmTaskDisplayTemplate> OnFinanceRequested;
    public event Action<FarmTaskDisplayTemplate> OnCancelRequested;
    public event Action<FarmTaskDisplayTemplate> OnCloseButtonsRequested;

    public FarmTaskSO Task => _task;
    public FarmTaskState State => _state;
    /// <summary>
    /// True only while the action panel object is itself active. Hover handling uses the same test
    /// to leave the glove on the action buttons.
    /// </summary>
    public bool AreButtonsVisible => buttonsPanel != null && buttonsPanel.activeSelf;

    /// <summary>
    /// Builds the button visuals and resolves the countdown references before the callbacks are
    /// registered. Unregistration in OnDestroy removes the same handler methods from the same
    /// buttons.
    /// </summary>
    protected virtual void Awake()
    {
        _gloveRect = gloveSelector != null ? gloveSelector.GetComponent<RectTransform>() : null;
        _parentRect = _gloveRect != null ? _gloveRect.parent as RectTransform : transform as RectTransform;
        _activarVisuals = BuildVisualState(activarButton);
        _financiarVisuals = BuildVisualState(financiarButton);
        _cancelarVisuals = BuildVisualState(cancelarButton);
        _closeVisuals = BuildVisualState(taskCloseButton);
        AutoResolveCountdownReferences();
        RegisterHoverCallbacks();
        RegisterClickCallbacks();
    }

    protected virtual void OnDestroy()
    {
        StopRequirementCycle();
        StopCountdown();
        UnregisterHoverCallbacks();
        UnregisterClickCallbacks();
    }

    /// <summary>
    /// Restarts the coroutines when the row comes back into view. The Start methods check
    /// isActiveAndEnabled themselves, because StartCoroutine cannot run on an inactive object.
    /// </summary>
    protected virtual void OnEnable()
    {
        StartRequirementCycleIfNeeded();
        StartCountdownIfNeeded();
    }

    protected virtual void OnDisable()
    {
        StopRequirementCycle();
        StopCountdown();
    }

    /// <summary>
    /// Both coroutines are stopped first because the Start methods skip any coroutine whose handle
    /// is still set. Without that, a row reused for another task would keep cycling or counting
    /// down with the old settings. daysRemaining is clamped to zero or more.
    /// </summary>
    public virtual void DisplayTask(FarmTaskSO task, FarmTaskState state, FarmUpgradeManager manager, int daysRemaining = 0)
    {
        _task = task;
        _state = state;
        _manager = manager;
        _daysRemaining = Mathf.Max(0, daysRemaining);
        StopRequirementCycle();
        StopCountdown();

        SetTextState(taskNameText, task.taskName, state == FarmTaskState.Completed);

        FarmTaskMaterial validMaterial = null;
        // Both flags are false when task is null. validMaterial is only read when hasItems is
        // true.
        bool hasCoins = task != null && task.HasCoinRequirement();
        bool hasItems = task != null && task.TryGetFirstValidMaterial(out validMaterial);

        if (taskCostText != null && hasCoins)
        {
            SetTextState(taskCostText, task.coinsCost.ToString(), state == FarmTaskState.Completed);
        }

        if (hasItems)
        {
            if (itemRequirementIcon != null)
            {
                itemRequirementIcon.sprite = validMaterial.item.Icon;
            }

            if (itemNameText != null)
            {
                SetTextState(itemNameText, validMaterial.item.ItemName, state == FarmTaskState.Completed);
            }

            if (itemQuantityText != null)
            {
                // InProgress and Completed both show the required quantity over itself with
                // strikethrough, so the cost reads as already paid. Other states show owned over
                // required without strikethrough, for example owned 3 of 5 gives "3/5". Without a
                // manager the owned count is 0.
                bool isCompletedState = state == FarmTaskState.InProgress || state == FarmTaskState.Completed;
                int ownedQuantity = manager != null ? manager.GetOwnedMaterialQuantity(validMaterial) : 0;
                if (isCompletedState)
                {
                    SetTextState(itemQuantityText, string.Format("{0}/{1}", validMaterial.quantity, validMaterial.quantity), true);
                }
                else
                {
                    SetTextState(itemQuantityText, string.Format("{0}/{1}", ownedQuantity, validMaterial.quantity), false);
                }
            }
        }

        // Only a task with both costs alternates between them. Otherwise the one cost that exists
        // is shown statically. When both exist the coin container is visible first, matching the
        // first step of the cycle.
        _shouldCycleRequirements = hasCoins && hasItems;
        ApplyRequirementVisibility(hasCoins, hasItems, hasCoins, !hasCoins && hasItems);
        StartRequirementCycleIfNeeded();

        // UpdateCountdownDisplay may replace _state from the manager and refresh the icons and
        // select button again. StartCountdownIfNeeded comes after it so the decision uses the
        // refreshed state. HideButtons runs last, so a freshly displayed row always starts with
        // the panel closed.
        UpdateStateIcons(state);
        UpdateSelectButton(state);
        UpdateCountdownDisplay();
        StartCountdownIfNeeded();
        HideButtons();
    }

    /// <summary>
    /// The select button is switched off while the panel is open. Each action button's object is
    /// kept active, and its availability goes through the interactable's own SetActive, which
    /// GetAvailableActionButtons later reads through IsActive.
    /// </summary>
    public virtual void ShowButtons(FarmTaskState state, bool canAfford, bool hasTaskInProgress, bool canFinance = false)
    {
        if (!_allowInteraction)
        {
            return;
        }

        _canAfford = canAfford;
        if (buttonsPanel != null)
        {
            buttonsPanel.SetActive(true);
        }

        SetGloveVisible(true);

        if (selectButton != null)
        {
            selectButton.SetActive(false);
        }

        if (activarButton != null)
        {
            activarButton.gameObject.SetActive(true);
            // When there is no separate finance button, the activate button also covers financing.
            // A task that is available, unaffordable but financeable can then still be activated.
            // Either way, any task already in progress blocks both activate and finance.
            bool showEmbeddedFinanceActivar = financiarButton == null && canFinance;
            activarButton.SetActive(state == FarmTaskState.Available && (canAfford || showEmbeddedFinanceActivar) && !hasTaskInProgress);
        }

        if (financiarButton != null)
        {
            financiarButton.gameObject.SetActive(true);
            financiarButton.SetActive(state == FarmTaskState.Available && canFinance && !hasTaskInProgress);
        }

        if (cancelarButton != null)
        {
            cancelarButton.gameObject.SetActive(true);
            cancelarButton.SetActive(state == FarmTaskState.InProgress);
        }

        if (taskCloseButton != null)
        {
            taskCloseButton.gameObject.SetActive(true);
            taskCloseButton.SetActive(true);
        }

        // Focus starts on the first available button in the order activate, finance, cancel,
        // close. For example, an in-progress task gets cancel.
        BaseElementInteractable defaultFocusedButton = GetDefaultFocusedButton();
        RefreshButtonVisuals(defaultFocusedButton);
        MoveGloveTo(defaultFocusedButton);
    }

    /// <summary>
    /// UpdateSelectButton hands the row's own select button back once the panel is closed.
    /// </summary>
    public virtual void HideButtons()
    {
        if (buttonsPanel != null)
        {
            buttonsPanel.SetActive(false);
        }

        SetGloveVisible(false);
        UpdateSelectButton(_state);
    }

    /// <summary>
    /// Summary mode shows only the completed icon and never the default or active icon. In normal
    /// mode Locked shares the default icon with Available.
    /// </summary>
    protected virtual void UpdateStateIcons(FarmTaskState state)
    {
        if (_realEstateSummaryMode)
        {
            if (taskDefaultIcon != null)
            {
                taskDefaultIcon.SetActive(false);
            }

            if (taskActiveIcon != null)
            {
                taskActiveIcon.SetActive(false);
            }

            if (taskCompletedIcon != null)
            {
                taskCompletedIcon.SetActive(state == FarmTaskState.Completed);
            }

            return;
        }

        if (taskDefaultIcon != null)
        {
            taskDefaultIcon.SetActive(state == FarmTaskState.Available || state == FarmTaskState.Locked);
        }

        if (taskActiveIcon != null)
        {
            taskActiveIcon.SetActive(state == FarmTaskState.InProgress);
        }

        if (taskCompletedIcon != null)
        {
            taskCompletedIcon.SetActive(state == FarmTaskState.Completed);
        }
    }

    /// <summary>
    /// While interaction is allowed, the row object stays active in every state so it can still
    /// receive hover. Only Available and InProgress rows are made interactable, so Locked and
    /// Completed rows show without being selectable.
    /// </summary>
    protected virtual void UpdateSelectButton(FarmTaskState state)
    {
        if (selectButton == null)
        {
            return;
        }

        if (!_allowInteraction)
        {
            selectButton.SetActive(false);
            return;
        }

        // La fila es entrada de interacción: siempre queda activa y el glove solo se muestra en hover.
        bool isInteractable = state == FarmTaskState.Available || state == FarmTaskState.InProgress;
        selectButton.SetActive(isInteractable);
        selectButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Disabling closes the panel and hides the glove. Re-enabling only restores the select button,
    /// so the panel must be opened again through ShowButtons.
    /// </summary>
    public void SetInteractionEnabled(bool enabled)
    {
        _allowInteraction = enabled;

        if (!enabled)
        {
            HideButtons();
            if (selectButton != null)
            {
                selectButton.SetActive(false);
            }
        }
        else
        {
            UpdateSelectButton(_state);
        }
    }

    /// <summary>
    /// No method in this class clears _realEstateSummaryMode, so the row stays in summary mode from
    /// then on. It disables interaction, stops the cost cycle and hides both cost containers, which
    /// leaves only the name and the completed icon.
    /// </summary>
    public void SetRealEstateSummaryMode()
    {
        _realEstateSummaryMode = true;
        SetInteractionEnabled(false);

        _shouldCycleRequirements = false;
        StopRequirementCycle();
        if (coinRequirementContainer != null)
        {
            coinRequirementContainer.SetActive(false);
        }

        if (itemRequirementContainer != null)
        {
            itemRequirementContainer.SetActive(false);
        }

        UpdateStateIcons(_state);
    }

    /// <summary>
    /// Completed tasks are shown struck through. The style is set on every call, so a reused row
    /// loses any strikethrough left from an earlier task.
    /// </summary>
    private void SetTextState(TextMeshProUGUI textComponent, string value, bool isStruckThrough)
    {
        if (textComponent == null)
        {
            return;
        }

        textComponent.fontStyle = isStruckThrough ? FontStyles.Strikethrough : FontStyles.Normal;
        textComponent.text = value;
    }

    /// <summary>
    /// Each container is shown only if the task has that cost and the current step selects it. A
    /// missing container field is skipped.
    /// </summary>
    private void ApplyRequirementVisibility(bool hasCoins, bool hasItems, bool showCoin, bool showItem)
    {
        if (coinRequirementContainer != null)
        {
            coinRequirementContainer.SetActive(hasCoins && showCoin);
        }

        if (itemRequirementContainer != null)
        {
            itemRequirementContainer.SetActive(hasItems && showItem);
        }
    }

    /// <summary>
    /// Passes true for both flags because it only runs when both costs exist. The loop never ends
    /// on its own, and it stops only through StopRequirementCycle or when the object is disabled.
    /// </summary>
    private IEnumerator CycleRequirementVisibility()
    {
        bool showCoin = true;
        while (true)
        {
            ApplyRequirementVisibility(true, true, showCoin, !showCoin);
            yield return new WaitForSeconds(requirementCycleInterval);
            showCoin = !showCoin;
        }
    }

    private void StopRequirementCycle()
    {
        if (_requirementCycleCoroutine == null)
        {
            return;
        }

        StopCoroutine(_requirementCycleCoroutine);
        _requirementCycleCoroutine = null;
    }

    /// <summary>
    /// Requires the cycle flag, no running instance and an active, enabled component. Without the
    /// second check, repeated OnEnable or DisplayTask calls would stack several coroutines that
    /// flip the containers against each other.
    /// </summary>
    private void StartRequirementCycleIfNeeded()
    {
        if (!_shouldCycleRequirements || _requirementCycleCoroutine != null || !isActiveAndEnabled)
        {
            return;
        }

        _requirementCycleCoroutine = StartCoroutine(CycleRequirementVisibility());
    }

    /// <summary>
    /// Polls once a second. Each pass also re-reads the state from the manager, so the icons and
    /// select button follow a task that finishes while the row is open. The loop keeps running
    /// after the countdown is hidden until it is stopped.
    /// </summary>
    private IEnumerator RefreshCountdown()
    {
        while (true)
        {
            UpdateCountdownDisplay();
            yield return new WaitForSeconds(1f);
        }
    }

    private void StopCountdown()
    {
        if (_countdownCoroutine == null)
        {
            return;
        }

        StopCoroutine(_countdownCoroutine);
        _countdownCoroutine = null;
    }

    private void StartCountdownIfNeeded()
    {
        if (!ShouldShowCountdown() || _countdownCoroutine != null || !isActiveAndEnabled)
        {
            return;
        }

        _countdownCoroutine = StartCoroutine(RefreshCountdown());
    }

    /// <summary>
    /// Refreshes state before deciding, then shows the countdown container only for an in-progress
    /// task with days left. The text is left unchanged while the container is hidden.
    /// </summary>
    private void UpdateCountdownDisplay()
    {
        RefreshCountdownStateFromManager();
        bool showCountdown = ShouldShowCountdown();

        if (timeRemainingForTaskCompletion != null)
        {
            timeRemainingForTaskCompletion.SetActive(showCountdown);
        }

        if (!showCountdown || countdownValueText == null)
        {
            return;
        }

        countdownValueText.text = FormatTimeRemaining(_daysRemaining);
    }

    private bool ShouldShowCountdown()
    {
        return _state == FarmTaskState.InProgress && _daysRemaining > 0;
    }

    /// <summary>
    /// Skipped when the manager or task is missing, which leaves the values given to DisplayTask in
    /// place.
    /// </summary>
    private void RefreshCountdownStateFromManager()
    {
        if (_manager == null || _task == null)
        {
            return;
        }

        _state = _manager.GetTaskState(_task);
        _daysRemaining = Mathf.Max(0, _manager.GetDaysRemaining(_task));
        UpdateStateIcons(_state);
        UpdateSelectButton(_state);
    }

    /// <summary>
    /// Splits the total hours into days and hours with two-digit padding. For example, 33 hours
    /// gives "01 días - 09 horas".
    /// </summary>
    private string FormatTimeRemaining(int daysRemaining)
    {
        int totalHours = GetHoursUntilTaskCompletion(daysRemaining);
        int totalDays = totalHours / 24;
        int remainingHours = totalHours % 24;

        return string.Format("{0:00} días - {1:00} horas", totalDays, remainingHours);
    }

    /// <summary>
    /// The completion moment is taken as hour 19 of the day that is daysRemaining − 1 days after
    /// the next such hour. The current hour is ElapsedTime / 60 wrapped into 0–24. At hour 10 with
    /// 2 days left: 9 + 24 = 33 hours. At hour 21.5 with 1 day left: 24 − 21.5 + 19 = 21.5, rounded
    /// up to 22. Exactly at hour 19 the result is 24. Without a time handler it falls back to whole
    /// days, so 2 days gives 48.
    /// </summary>
    private int GetHoursUntilTaskCompletion(int daysRemaining)
    {
        daysRemaining = Mathf.Max(0, daysRemaining);
        if (daysRemaining <= 0)
        {
            return 0;
        }

        TimeOfDayHandler timeOfDayHandler = GetTimeOfDayHandler();
        if (timeOfDayHandler == null)
        {
            return daysRemaining * 24;
        }

        float currentHour = Mathf.Repeat(timeOfDayHandler.ElapsedTime / 60f, 24f);
        float hoursUntilCompletionTime = (currentHour < 19f ? 19f - currentHour : 24f - currentHour + 19f)
            + (Mathf.Max(0, daysRemaining - 1) * 24f);

        return Mathf.Max(0, Mathf.CeilToInt(hoursUntilCompletionTime));
    }

    /// <summary>
    /// Caches the first handler found in the scene. While none exists, every call searches the
    /// scene again.
    /// </summary>
    private TimeOfDayHandler GetTimeOfDayHandler()
    {
        if (_timeOfDayHandler == null)
        {
            _timeOfDayHandler = FindObjectOfType<TimeOfDayHandler>();
        }

        return _timeOfDayHandler;
    }

    /// <summary>
    /// Name-based fallbacks for when the serialized fields are empty. The value text is searched
    /// under the countdown container if one was found, and under the whole row otherwise.
    /// </summary>
    private void AutoResolveCountdownReferences()
    {
        if (timeRemainingForTaskCompletion == null)
        {
            timeRemainingForTaskCompletion = FindChildRecursive(transform, "TimeRemainingForTaskCompletion");
        }

        if (countdownValueText == null)
        {
            Transform countdownRoot = timeRemainingForTaskCompletion != null ? timeRemainingForTaskCompletion.transform : transform;
            GameObject countdownObject = FindChildRecursive(countdownRoot, "Countdown_VALUE");
            if (countdownObject != null)
            {
                countdownValueText = countdownObject.GetComponent<TextMeshProUGUI>();
            }
        }
    }

    private void RegisterHoverCallbacks()
    {
        RegisterHoverCallback(selectButton);
        RegisterHoverCallback(activarButton);
        RegisterHoverCallback(financiarButton);
        RegisterHoverCallback(cancelarButton);
        RegisterHoverCallback(taskCloseButton);
    }

    private void UnregisterHoverCallbacks()
    {
        UnregisterHoverCallback(selectButton);
        UnregisterHoverCallback(activarButton);
        UnregisterHoverCallback(financiarButton);
        UnregisterHoverCallback(cancelarButton);
        UnregisterHoverCallback(taskCloseButton);
    }

    private void RegisterHoverCallback(BaseElementInteractable button)
    {
        if (button == null)
        {
            return;
        }

        button.OnButtonHoverEntered += HandleButtonHoverEntered;
        button.OnButtonHoverExited += HandleButtonHoverExited;
    }

    private void UnregisterHoverCallback(BaseElementInteractable button)
    {
        if (button == null)
        {
            return;
        }

        button.OnButtonHoverEntered -= HandleButtonHoverEntered;
        button.OnButtonHoverExited -= HandleButtonHoverExited;
    }

    /// <summary>
    /// Hovering the row while the panel is open is ignored, so the glove stays on the action
    /// buttons. With the panel closed, entering the row shows the glove and moves it there.
    /// Hovering an action button also makes that button the highlighted one.
    /// </summary>
    private void HandleButtonHoverEntered(BaseElementInteractable hoveredButton)
    {
        if (hoveredButton == null)
        {
            return;
        }

        if (hoveredButton == selectButton && buttonsPanel != null && buttonsPanel.activeSelf)
        {
            return;
        }

        if (hoveredButton == selectButton)
        {
            if (buttonsPanel == null || !buttonsPanel.activeSelf)
            {
                SetGloveVisible(true);
            }
        }

        MoveGloveTo(hoveredButton);

        if (hoveredButton != selectButton)
        {
            RefreshButtonVisuals(hoveredButton);
        }
    }

    /// <summary>
    /// Only leaving the row with the panel closed hides the glove. Leaving an action button changes
    /// nothing, so the last hovered button stays highlighted.
    /// </summary>
    private void HandleButtonHoverExited(BaseElementInteractable hoveredButton)
    {
        if (hoveredButton == null)
        {
            return;
        }

        if (hoveredButton == selectButton && buttonsPanel != null && buttonsPanel.activeSelf)
        {
            return;
        }

        if (hoveredButton == selectButton)
        {
            if (buttonsPanel == null || !buttonsPanel.activeSelf)
            {
                SetGloveVisible(false);
            }
        }
    }

    private void RegisterClickCallbacks()
    {
        RegisterClickCallback(selectButton, HandleSelectClicked);
        RegisterClickCallback(activarButton, HandleActivateClicked);
        RegisterClickCallback(financiarButton, HandleFinanceClicked);
        RegisterClickCallback(cancelarButton, HandleCancelClicked);
        RegisterClickCallback(taskCloseButton, HandleCloseButtonsClicked);
    }

    private void UnregisterClickCallbacks()
    {
        UnregisterClickCallback(selectButton, HandleSelectClicked);
        UnregisterClickCallback(activarButton, HandleActivateClicked);
        UnregisterClickCallback(financiarButton, HandleFinanceClicked);
        UnregisterClickCallback(cancelarButton, HandleCancelClicked);
        UnregisterClickCallback(taskCloseButton, HandleCloseButtonsClicked);
    }

    /// <summary>
    /// Click handlers are attached once in Awake and removed in OnDestroy with the same method
    /// groups. Delegate equality by target and method lets -= find them.
    /// </summary>
    private void RegisterClickCallback(BaseElementInteractable button, BaseElementInteractable.ButtonClickedHandler handler)
    {
        if (button == null)
        {
            return;
        }

        button.OnButtonClicked += handler;
    }

    private void UnregisterClickCallback(BaseElementInteractable button, BaseElementInteractable.ButtonClickedHandler handler)
    {
        if (button == null)
        {
            return;
        }

        button.OnButtonClicked -= handler;
    }

    private void HandleSelectClicked(BaseElementInteractable sender)
    {
        OnSelected?.Invoke(this);
    }

    private void HandleActivateClicked(BaseElementInteractable sender)
    {
        OnActivateRequested?.Invoke(this);
    }

    private void HandleFinanceClicked(BaseElementInteractable sender)
    {
        OnFinanceRequested?.Invoke(this);
    }

    private void HandleCancelClicked(BaseElementInteractable sender)
    {
        OnCancelRequested?.Invoke(this);
    }

    private void HandleCloseButtonsClicked(BaseElementInteractable sender)
    {
        OnCloseButtonsRequested?.Invoke(this);
    }

    /// <summary>
    /// Activate also shows its active graphic when none of finance, cancel or close is focused.
    /// This holds for a null focus or the select button as well, so with nothing focused activate
    /// looks selected. The other buttons look active only when they are the focused one.
    /// </summary>
    private void RefreshButtonVisuals(BaseElementInteractable focusedButton)
    {
        bool activarFocused = focusedButton == activarButton && activarButton != null;
        bool financiarFocused = focusedButton == financiarButton && financiarButton != null;
        bool cancelarFocused = focusedButton == cancelarButton && cancelarButton != null;
        bool closeFocused = focusedButton == taskCloseButton && taskCloseButton != null;

        if (activarButton != null)
        {
            SetButtonVisualState(_activarVisuals, activarFocused || !AnyActionVisualIsFocused(financiarFocused, cancelarFocused, closeFocused));
        }

        if (financiarButton != null)
        {
            SetButtonVisualState(_financiarVisuals, financiarFocused);
        }

        if (cancelarButton != null)
        {
            SetButtonVisualState(_cancelarVisuals, cancelarFocused);
        }

        if (taskCloseButton != null)
        {
            SetButtonVisualState(_closeVisuals, closeFocused);
        }
    }

    private bool AnyActionVisualIsFocused(bool financiarFocused, bool cancelarFocused, bool closeFocused)
    {
        return financiarFocused || cancelarFocused || closeFocused;
    }

    /// <summary>
    /// The two graphics are always set to opposite states. Either one may be missing.
    /// </summary>
    private void SetButtonVisualState(ButtonVisualState visualState, bool showActive)
    {
        if (visualState == null)
        {
            return;
        }

        if (visualState.ActiveGraphic != null)
        {
            visualState.ActiveGraphic.SetActive(showActive);
        }

        if (visualState.InactiveGraphic != null)
        {
            visualState.InactiveGraphic.SetActive(!showActive);
        }
    }

    /// <summary>
    /// Expects the child objects "ButtonActive" and "ButtonInactive" directly under each button. A
    /// missing child leaves that field null.
    /// </summary>
    private ButtonVisualState BuildVisualState(BaseElementInteractable button)
    {
        if (button == null)
        {
            return null;
        }

        return new ButtonVisualState
        {
            ActiveGraphic = FindChild(button.transform, "ButtonActive"),
            InactiveGraphic = FindChild(button.transform, "ButtonInactive")
        };
    }

    /// <summary>
    /// Transform.Find with a plain name checks direct children only, not deeper levels.
    /// </summary>
    private GameObject FindChild(Transform parent, string childName)
    {
        if (parent == null)
        {
            return null;
        }

        Transform child = parent.Find(childName);
        return child != null ? child.gameObject : null;
    }

    /// <summary>
    /// Depth-first search that includes parent itself and returns the first match in child order.
    /// It gives null for an empty name or when nothing matches.
    /// </summary>
    private GameObject FindChildRecursive(Transform parent, string childName)
    {
        if (parent == null || string.IsNullOrEmpty(childName))
        {
            return null;
        }

        if (parent.name == childName)
        {
            return parent.gameObject;
        }

        for (int i = 0; i < parent.childCount; i++)
        {
            GameObject match = FindChildRecursive(parent.GetChild(i), childName);
            if (match != null)
            {
                return match;
            }
        }

        return null;
    }

    private BaseElementInteractable GetDefaultFocusedButton()
    {
        BaseElementInteractable[] availableButtons = GetAvailableActionButtons();
        if (availableButtons.Length == 0)
        {
            return null;
        }

        return availableButtons[0];
    }

    /// <summary>
    /// Lets outside code focus the row the same way hovering it does. It does nothing unless the
    /// select button's object is active in the hierarchy.
    /// </summary>
    public void FocusRow()
    {
        if (selectButton == null || !selectButton.gameObject.activeInHierarchy)
        {
            return;
        }

        SetGloveVisible(true);
        MoveGloveTo(selectButton);
    }

    public void ClearFocus()
    {
        SetGloveVisible(false);
    }

    /// <summary>
    /// Raises OnSelected just as a click on the select button would.
    /// </summary>
    public void TriggerRow()
    {
        if (selectButton == null || !selectButton.gameObject.activeInHierarchy)
        {
            return;
        }

        OnSelected?.Invoke(this);
    }

    /// <summary>
    /// Indices refer to the currently available buttons only and are clamped. With three available,
    /// index 5 gives the last button and −1 the first. The visuals are refreshed so the chosen
    /// button looks active.
    /// </summary>
    public void FocusActionButtonByIndex(int index)
    {
        BaseElementInteractable[] availableButtons = GetAvailableActionButtons();
        if (availableButtons.Length == 0)
        {
            return;
        }

        int clampedIndex = Mathf.Clamp(index, 0, availableButtons.Length - 1);
        BaseElementInteractable targetButton = availableButtons[clampedIndex];
        SetGloveVisible(true);
        MoveGloveTo(targetButton);
        RefreshButtonVisuals(targetButton);
    }

    /// <summary>
    /// Uses the same clamped index as FocusActionButtonByIndex and raises the event that matches
    /// the chosen button, as its click would.
    /// </summary>
    public void TriggerActionButtonByIndex(int index)
    {
        BaseElementInteractable[] availableButtons = GetAvailableActionButtons();
        if (availableButtons.Length == 0)
        {
            return;
        }

        int clampedIndex = Mathf.Clamp(index, 0, availableButtons.Length - 1);
        BaseElementInteractable targetButton = availableButtons[clampedIndex];

        if (targetButton == activarButton)
        {
            OnActivateRequested?.Invoke(this);
            return;
        }

        if (targetButton == financiarButton)
        {
            OnFinanceRequested?.Invoke(this);
            return;
        }

        if (targetButton == cancelarButton)
        {
            OnCancelRequested?.Invoke(this);
            return;
        }

        if (targetButton == taskCloseButton)
        {
            OnCloseButtonsRequested?.Invoke(this);
        }
    }

    public int GetAvailableActionButtonCount()
    {
        return GetAvailableActionButtons().Length;
    }

    /// <summary>
    /// A button counts only when its object is active in the hierarchy and the interactable reports
    /// IsActive. The fixed order is activate, finance, cancel, close, and the index-based methods
    /// and the default focus all depend on it.
    /// </summary>
    private BaseElementInteractable[] GetAvailableActionButtons()
    {
        List<BaseElementInteractable> availableButtons = new List<BaseElementInteractable>(4);

        if (activarButton != null && activarButton.gameObject.activeInHierarchy && activarButton.IsActive)
        {
            availableButtons.Add(activarButton);
        }

        if (financiarButton != null && financiarButton.gameObject.activeInHierarchy && financiarButton.IsActive)
        {
            availableButtons.Add(financiarButton);
        }

        if (cancelarButton != null && cancelarButton.gameObject.activeInHierarchy && cancelarButton.IsActive)
        {
            availableButtons.Add(cancelarButton);
        }

        if (taskCloseButton != null && taskCloseButton.gameObject.activeInHierarchy && taskCloseButton.IsActive)
        {
            availableButtons.Add(taskCloseButton);
        }

        return availableButtons.ToArray();
    }

    /// <summary>
    /// Places the glove just left of the target. x is the target's left-edge midpoint minus half
    /// the glove width plus the offset, and y is the glove reference point plus the offset. The
    /// null camera in the screen conversions fits a screen-space overlay canvas.
    /// </summary>
    private void MoveGloveTo(BaseElementInteractable targetButton)
    {
        if (_gloveRect == null || _parentRect == null || targetButton == null)
        {
            return;
        }

        bool isTaskRowTarget = targetButton == selectButton;

        RectTransform targetRect = targetButton.transform as RectTransform;
        if (targetRect == null)
        {
            return;
        }

        Vector3[] worldCorners = new Vector3[4];
        targetRect.GetWorldCorners(worldCorners);

        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so corners 0
        // and 1 give the midpoint of the left edge.
        Vector3 left = (worldCorners[0] + worldCorners[1]) * 0.5f;

        Vector2 leftScreenPoint = RectTransformUtility.WorldToScreenPoint(null, left);
        Vector2 gloveCenterScreenPoint = GetGloveCenterScreenPoint(targetRect, isTaskRowTarget);
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentRect, leftScreenPoint, null, out Vector2 leftLocalPoint)
            && RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentRect, gloveCenterScreenPoint, null, out Vector2 gloveCenterLocalPoint))
        {
            Vector2 offset = targetButton == selectButton ? taskRowGloveOffset : gloveOffset;
            float gloveHalfWidth = _gloveRect.rect.width * 0.5f;
            float x = leftLocalPoint.x - gloveHalfWidth + offset.x;
            float y = gloveCenterLocalPoint.y + offset.y;

            // Mantener el cuadro completo dentro del área activa de la fila al hacer hover.
            float minX = _parentRect.rect.xMin + gloveHalfWidth;
            // For example, with a parent from −200 to 200 and a glove 40 wide, x is limited to
            // −180…180. A left edge at −150 gives −150 − 20 − 46 = −216, which is clamped to −180.
            float maxX = _parentRect.rect.xMax - gloveHalfWidth;
            x = Mathf.Clamp(x, minX, maxX);

            _gloveRect.anchoredPosition = new Vector2(x, y);
        }
    }

    /// <summary>
    /// The row uses its own center. Action buttons share one reference height from
    /// TryGetButtonsReferenceScreenPoint, so moving between them changes only x. A button's own
    /// center is used only when none of activate, cancel or finance exists.
    /// </summary>
    private Vector2 GetGloveCenterScreenPoint(RectTransform targetRect, bool isTaskRowTarget)
    {
        if (isTaskRowTarget)
        {
            Vector3 rowCenterWorld = targetRect.TransformPoint(targetRect.rect.center);
            return RectTransformUtility.WorldToScreenPoint(null, rowCenterWorld);
        }

        if (TryGetButtonsReferenceScreenPoint(out Vector2 centerByButtons))
        {
            return centerByButtons;
        }

        Vector3 centerWorld = targetRect.TransformPoint(targetRect.rect.center);
        return RectTransformUtility.WorldToScreenPoint(null, centerWorld);
    }

    /// <summary>
    /// When both activate and cancel exist, their midpoint is used and finance is not considered.
    /// Otherwise the first present of activate, finance and cancel is used. The close button never
    /// takes part.
    /// </summary>
    private bool TryGetButtonsReferenceScreenPoint(out Vector2 screenPoint)
    {
        screenPoint = default;

        RectTransform activarRect = activarButton != null ? activarButton.transform as RectTransform : null;
        RectTransform cancelarRect = cancelarButton != null ? cancelarButton.transform as RectTransform : null;
        RectTransform financiarRect = financiarButton != null ? financiarButton.transform as RectTransform : null;

        if (activarRect == null && cancelarRect == null && financiarRect == null)
        {
            return false;
        }

        if (activarRect != null && cancelarRect != null)
        {
            Vector3 activarCenterWorld = activarRect.TransformPoint(activarRect.rect.center);
            Vector3 cancelarCenterWorld = cancelarRect.TransformPoint(cancelarRect.rect.center);
            Vector3 midpoint = (activarCenterWorld + cancelarCenterWorld) * 0.5f;
            screenPoint = RectTransformUtility.WorldToScreenPoint(null, midpoint);
            return true;
        }

        RectTransform chosenRect = activarRect != null ? activarRect : (financiarRect != null ? financiarRect : cancelarRect);
        Vector3 chosenCenterWorld = chosenRect.TransformPoint(chosenRect.rect.center);
        screenPoint = RectTransformUtility.WorldToScreenPoint(null, chosenCenterWorld);
        return true;
    }

    private void SetGloveVisible(bool isVisible)
    {
        if (gloveSelector != null)
        {
            gloveSelector.SetActive(isVisible);
        }
    }

    /// <summary>
    /// The pair of child graphics that SetButtonVisualState switches for one action button. Either
    /// reference may be null.
    /// </summary>
    private class ButtonVisualState
    {
        public GameObject ActiveGraphic;
        public GameObject InactiveGraphic;
    }
}
