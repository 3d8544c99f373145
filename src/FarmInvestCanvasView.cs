/*
 * Drives the farm investment screen as a Unity UI view. It builds and shows a screen-space overlay
 * canvas, renders a farm camera into a RenderTexture (or shows an override texture or fallback
 * sprite), and spawns a scrollable list of task items. It also shows the reward, decision and
 * alert panels. A controller calls Open, then UpdateFarmStatus and PopulateTaskList, and reacts to
 * the close, confirm and decline events, which come from button clicks or from
 * TriggerDecisionButtonByIndex. Coroutines for the delayed alert text, the coin/item requirement
 * cycle and the completion transition are kept in fields so ForceResetState can stop them; it runs
 * on Close, OnDisable and OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles Farm Invest UI presentation: live farm status, task list, reward, decisions, and alerts
/// </summary>
public class FarmInvestCanvasView : MonoBehaviour
{
    /// <summary>
    /// Enabled only between EnableFarmCamera and DisableFarmCamera; when assigned it also stops
    /// UpdateFarmStatus from showing the static farmImage sprite.
    /// </summary>
    [Header("Farm Live View")]
    [Tooltip("Camera positioned to frame the farm. Disabled by default, activated when the canvas opens.")]
    [SerializeField] private Camera farmCamera;
    /// <summary>
    /// Read only when EnableFarmCamera first creates the RenderTexture; the texture is then reused,
    /// so later changes to this size do not resize it.
    /// </summary>
    [Tooltip("Resolution for the RenderTexture. Higher = sharper but more expensive.")]
    [SerializeField] private Vector2Int renderTextureSize = new Vector2Int(512, 512);
    [Tooltip("RawImage in the UI that displays the farm camera's RenderTexture")]
    [SerializeField] private RawImage farmLiveView;
    /// <summary>
    /// Created lazily with a 16-bit depth buffer on the first camera-backed open, kept across
    /// opens, and released and destroyed in OnDestroy.
    /// </summary>
    private RenderTexture _farmRenderTexture;

    /// <summary>
    /// Shown only when there is neither a farm camera nor an override texture; EnableFarmCamera
    /// hides it whenever the live view takes over.
    /// </summary>
    [Header("Farm Status Panel (Fallback)")]
    [Tooltip("Static image fallback if no farm camera is assigned")]
    [SerializeField] private Image farmImage;
    [SerializeField] private TextMeshProUGUI farmNameText;
    [SerializeField] private TextMeshProUGUI farmLevelText;
    [SerializeField] private TextMeshProUGUI currentYieldText;
    [SerializeField] private TextMeshProUGUI farmDescriptionText;

    [Header("Task List")]
    [SerializeField] private Transform taskListContainer;
    /// <summary>
    /// Instantiated once per task by PopulateTaskList; every instance is tracked in _spawnedItems
    /// so it can be focused, restored or destroyed later.
    /// </summary>
    [SerializeField] private FarmTaskDisplayTemplate taskItemPrefab;

    [Header("Task Reward Panel")]
    [SerializeField] private TaskRewardPanelView taskRewardPanel;

    [Header("Decision Panel")]
    [SerializeField] private GameObject decisionPanel;
    /// <summary>
    /// Title text is replaced on every ShowDecisionPanel call.
    /// </summary>
    [SerializeField] private TextMeshProUGUI decisionTitleText;

    [Header("Decision Panel — Coin Requirement")]
    [SerializeField] private GameObject decisionRequirementContainer;
    [SerializeField] private GameObject decisionCoinContainer;
    [SerializeField] private TextMeshProUGUI decisionCostText;

    [Header("Decision Panel — Item Requirement")]
    [SerializeField] private GameObject decisionItemContainer;
    [SerializeField] private Image decisionItemIcon;
    [SerializeField] private TextMeshProUGUI decisionItemNameText;
    [SerializeField] private TextMeshProUGUI decisionItemQuantityText;

    [Header("Decision Panel — Buttons")]
    [SerializeField] private BaseElementInteractable confirmButton;
    [SerializeField] private BaseElementInteractable decisionCancelButton;
    [SerializeField] private BaseElementInteractable decisionCloseButton;

    [Header("Alert Panel")]
    [SerializeField] private GameObject alertPanel;
    [SerializeField] private TextMeshProUGUI alertTitleText;
    [SerializeField] private TextMeshProUGUI alertMessageText;
    /// <summary>
    /// A plain Unity Button wired straight to HideAlert, not to one of the public events.
    /// </summary>
    [SerializeField] private Button alertCloseButton;

    [Header("Shared Alert Sections")]
    [SerializeField] private GameObject loanSharkAlertRoot;
    [SerializeField] private GameObject defaultAlertMessageObject;
    [SerializeField] private GameObject alertDescriptionContainer;

    [Header("Alert Timing")]
    [SerializeField] private float alertMessageDelay = 1.5f;

    [Header("Close")]
    [SerializeField] private BaseElementInteractable closeButton;

    [Header("Canvas")]
    [SerializeField] private GameObject canvasRoot;

    [Header("Transitions")]
    [SerializeField] private float canvasFadeDuration = 0.25f;
    /// <summary>
    /// Used for the decision and alert panel pop-in and for each half of the completion fade (in,
    /// then out).
    /// </summary>
    [SerializeField] private float panelFadeDuration = 0.2f;
    /// <summary>
    /// Seconds the completion cover stays up after world effects run and before it fades out.
    /// </summary>
    [SerializeField] private float completionHoldDuration = 1.2f;

    /// <summary>
    /// Fires when the close button is clicked
    /// </summary>
    public event Action OnCloseButtonClicked;

    /// <summary>
    /// Fires when decision confirm is chosen
    /// </summary>
    public event Action OnDecisionConfirmed;

    /// <summary>
    /// Fires when decision decline is chosen
    /// </summary>
    public event Action OnDecisionDeclined;

    /// <summary>
    /// PopulateTaskList returns this same list instance, so callers holding it will see it emptied
    /// by the next ClearTaskList.
    /// </summary>
    private List<FarmTaskDisplayTemplate> _spawnedItems = new List<FarmTaskDisplayTemplate>();
    /// <summary>
    /// CanvasGroups from canvasRoot up to the root canvas, each kept once. Alpha, interactable and
    /// raycast blocking combine down the hierarchy, so all of them are faded together; otherwise an
    /// ancestor group could keep the view hidden or non-interactive.
    /// </summary>
    private readonly List<CanvasGroup> _visibilityCanvasGroups = new List<CanvasGroup>();
    private Coroutine _alertMessageCoroutine;
    private CanvasGroup _canvasGroup;
    private Canvas _rootCanvas;
    private RectTransform _taskListContent;
    private ScrollRect _taskListScrollRect;
    private RectTransform _decisionPanelRect;
    /// <summary>
    /// A direct child of the decision panel named "GloveSelector"; when it is missing, every glove
    /// show or move call does nothing.
    /// </summary>
    private RectTransform _decisionGloveRect;
    private ButtonVisualState _confirmButtonVisuals;
    private ButtonVisualState _decisionCancelButtonVisuals;
    private ButtonVisualState _decisionCloseButtonVisuals;
    /// <summary>
    /// Non-null only while the coin/item alternation coroutine is running.
    /// </summary>
    private Coroutine _decisionRequirementCycleCoroutine;
    private Coroutine _completionTransitionCoroutine;
    /// <summary>
    /// When set, EnableFarmCamera shows this texture instead of the camera feed, and
    /// UpdateFarmStatus skips the sprite fallback.
    /// </summary>
    private Texture _farmLiveViewTextureOverride;
    /// <summary>
    /// True from the start of CompletionTransitionRoutine until it finishes; ForceResetState reads
    /// it to clear a full-screen fade that may still be covering the screen.
    /// </summary>
    private bool _isTransitioning;

    /// <summary>
    /// Canvas setup runs only when canvasRoot is assigned. The closing SetCanvasVisible(false,
    /// true) starts the view hidden at once, without a fade, and with input blocked.
    /// </summary>
    private void Awake()
    {
        if (canvasRoot != null)
        {
            // Must run before the two Ensure calls and before any SetCanvasVisible, because it
            // fills _rootCanvas, _canvasGroup and the visibility group list they rely on.
            CacheCanvasReferences();
            EnsureCanvasSetup();
            EnsureGraphicRaycaster();
        }

        EnsureTaskListLayout();
        // Caches the glove rect and per-button active/inactive graphics that ShowDecisionPanel,
        // the hover handler and the index-focus methods read later.
        CacheDecisionPanelReferences();
        AutoResolveAlertReferences();

        if (alertCloseButton != null)
        {
            alertCloseButton.onClick.AddListener(HideAlert);
        }

        if (closeButton != null)
        {
            closeButton.OnButtonClicked += HandleCloseButtonClicked;
        }

        if (confirmButton != null)
        {
            confirmButton.OnButtonClicked += HandleDecisionConfirmed;
        }

        if (decisionCancelButton != null)
        {
            decisionCancelButton.OnButtonClicked += HandleDecisionDeclined;
        }

        if (decisionCloseButton != null)
        {
            // The close button reuses the decline handler, so closing the decision panel is
            // reported as a decline.
            decisionCloseButton.OnButtonClicked += HandleDecisionDeclined;
        }

        RegisterDecisionHoverCallbacks();
        SetCanvasVisible(false, true);
    }

    private void OnDestroy()
    {
        // Stops every coroutine and resets the UI before the button events are unsubscribed and
        // the render texture is freed.
        ForceResetState();

        if (closeButton != null)
        {
            closeButton.OnButtonClicked -= HandleCloseButtonClicked;
        }

        if (confirmButton != null)
        {
            confirmButton.OnButtonClicked -= HandleDecisionConfirmed;
        }

        if (decisionCancelButton != null)
        {
            decisionCancelButton.OnButtonClicked -= HandleDecisionDeclined;
        }

        if (decisionCloseButton != null)
        {
            decisionCloseButton.OnButtonClicked -= HandleDecisionDeclined;
        }

        UnregisterDecisionHoverCallbacks();
        StopDecisionRequirementCycle();

        if (_farmRenderTexture != null)
        {
            // Release frees the GPU memory; Destroy then removes the RenderTexture object itself,
            // since it was created in code and is not owned by a scene object.
            _farmRenderTexture.Release();
            Destroy(_farmRenderTexture);
        }
    }

    private void OnDisable()
    {
        // Returns to the hidden, empty state each time the component is disabled, so coroutine
        // fields and a half-finished transition fade do not carry over to the next enable.
        ForceResetState();
    }

    /// <summary>
    /// The sender is ignored; the public events carry no arguments.
    /// </summary>
    private void HandleCloseButtonClicked(BaseElementInteractable sender)
    {
        OnCloseButtonClicked?.Invoke();
    }

    private void HandleDecisionConfirmed(BaseElementInteractable sender)
    {
        OnDecisionConfirmed?.Invoke();
    }

    private void HandleDecisionDeclined(BaseElementInteractable sender)
    {
        OnDecisionDeclined?.Invoke();
    }

    private void RegisterDecisionHoverCallbacks()
    {
        RegisterDecisionHoverCallback(confirmButton);
        RegisterDecisionHoverCallback(decisionCancelButton);
        RegisterDecisionHoverCallback(decisionCloseButton);
    }

    private void UnregisterDecisionHoverCallbacks()
    {
        UnregisterDecisionHoverCallback(confirmButton);
        UnregisterDecisionHoverCallback(decisionCancelButton);
        UnregisterDecisionHoverCallback(decisionCloseButton);
    }

    private void RegisterDecisionHoverCallback(BaseElementInteractable button)
    {
        if (button == null)
        {
            return;
        }

        button.OnButtonHoverEntered += HandleDecisionButtonHoverEntered;
    }

    private void UnregisterDecisionHoverCallback(BaseElementInteractable button)
    {
        if (button == null)
        {
            return;
        }

        button.OnButtonHoverEntered -= HandleDecisionButtonHoverEntered;
    }

    /// <summary>
    /// Hovers are ignored while the decision panel is inactive, so the glove and highlight only
    /// follow the pointer while a decision is on screen.
    /// </summary>
    private void HandleDecisionButtonHoverEntered(BaseElementInteractable hoveredButton)
    {
        if (hoveredButton == null || decisionPanel == null || decisionPanel.activeSelf == false)
        {
            return;
        }

        SetDecisionGloveVisible(true);
        MoveDecisionGloveTo(hoveredButton);
        RefreshDecisionButtonVisuals(hoveredButton);
    }

    private void CacheCanvasReferences()
    {
        // The order matters: CacheVisibilityCanvasGroups reads both _rootCanvas and _canvasGroup.
        _rootCanvas = ResolveRootCanvas();
        _canvasGroup = ResolveCanvasGroup();
        CacheVisibilityCanvasGroups();
    }

    private void CacheDecisionPanelReferences()
    {
        _decisionPanelRect = decisionPanel != null ? decisionPanel.GetComponent<RectTransform>() : null;
        // Transform.Find with a plain name checks direct children only, and the cast gives null if
        // the child has no RectTransform.
        _decisionGloveRect = decisionPanel != null ? decisionPanel.transform.Find("GloveSelector") as RectTransform : null;
        _confirmButtonVisuals = BuildVisualState(confirmButton);
        _decisionCancelButtonVisuals = BuildVisualState(decisionCancelButton);
        _decisionCloseButtonVisuals = BuildVisualState(decisionCloseButton);
    }

    /// <summary>
    /// Tries three places in turn, including inactive objects: the nearest Canvas on canvasRoot or
    /// its ancestors, then canvasRoot itself, then the first Canvas among its descendants. Returns
    /// null only when none exists.
    /// </summary>
    private Canvas ResolveRootCanvas()
    {
        if (canvasRoot == null)
        {
            return null;
        }

        Canvas foundCanvas = canvasRoot.GetComponentInParent<Canvas>(true);

        if (foundCanvas == null)
        {
            foundCanvas = canvasRoot.GetComponent<Canvas>();
        }

        if (foundCanvas == null)
        {
            foundCanvas = canvasRoot.GetComponentInChildren<Canvas>(true);
        }

        return foundCanvas;
    }

    /// <summary>
    /// Looks for a CanvasGroup on canvasRoot, then in its descendants, and adds one to canvasRoot
    /// if none is found. With canvasRoot assigned it therefore never returns null.
    /// </summary>
    private CanvasGroup ResolveCanvasGroup()
    {
        if (canvasRoot == null)
        {
            return null;
        }

        CanvasGroup canvasGroup = canvasRoot.GetComponent<CanvasGroup>();

        if (canvasGroup == null)
        {
            canvasGroup = canvasRoot.GetComponentInChildren<CanvasGroup>(true);
        }

        if (canvasGroup == null)
        {
            canvasGroup = canvasRoot.AddComponent<CanvasGroup>();
        }

        return canvasGroup;
    }

    /// <summary>
    /// Example: canvasRoot under Panel under RootCanvas gives [canvasRoot group, Panel group if
    /// any, RootCanvas group]. The walk starts at canvasRoot's parent and stops after checking the
    /// root canvas transform. If the canvas was found below canvasRoot instead, the walk never
    /// meets it and collects groups from every ancestor up to the scene root.
    /// </summary>
    private void CacheVisibilityCanvasGroups()
    {
        _visibilityCanvasGroups.Clear();
        AddVisibilityCanvasGroup(_canvasGroup);

        if (_rootCanvas == null)
        {
            return;
        }

        CanvasGroup rootCanvasGroup = _rootCanvas.GetComponent<CanvasGroup>();
        if (rootCanvasGroup == null)
        {
            // Gives the root canvas its own group, so the fade covers the whole canvas even when
            // no group sits between it and canvasRoot.
            rootCanvasGroup = _rootCanvas.gameObject.AddComponent<CanvasGroup>();
        }

        Transform currentTransform = canvasRoot != null ? canvasRoot.transform.parent : null;
        while (currentTransform != null)
        {
            AddVisibilityCanvasGroup(currentTransform.GetComponent<CanvasGroup>());
            if (currentTransform == _rootCanvas.transform)
            {
                break;
            }

            currentTransform = currentTransform.parent;
        }

        // This is usually already in the list from the walk; AddVisibilityCanvasGroup skips it in
        // that case.
        AddVisibilityCanvasGroup(rootCanvasGroup);
    }

    /// <summary>
    /// The Contains check keeps each group once, so SetCanvasVisible never cancels and restarts
    /// tweens on the same group twice in one call.
    /// </summary>
    private void AddVisibilityCanvasGroup(CanvasGroup canvasGroup)
    {
        if (canvasGroup != null && !_visibilityCanvasGroups.Contains(canvasGroup))
        {
            _visibilityCanvasGroups.Add(canvasGroup);
        }
    }

    /// <summary>
    /// Forces Screen Space Overlay. worldCamera is cleared and planeDistance has no effect in
    /// overlay mode. MoveDecisionGloveTo passes a null camera to RectTransformUtility, which is
    /// correct only for an overlay canvas.
    /// </summary>
    private void EnsureCanvasSetup()
    {
        Canvas canvas = _rootCanvas != null ? _rootCanvas : ResolveRootCanvas();
        if (canvas == null)
        {
            return;
        }

        _rootCanvas = canvas;
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.worldCamera = null;
        canvas.planeDistance = 100f;
    }

    /// <summary>
    /// A GraphicRaycaster is needed for clicks and hover on this canvas to reach the UI elements;
    /// one is added if missing and switched on.
    /// </summary>
    private void EnsureGraphicRaycaster()
    {
        Canvas canvas = _rootCanvas != null ? _rootCanvas : ResolveRootCanvas();
        if (canvas == null)
        {
            return;
        }

        _rootCanvas = canvas;
        GraphicRaycaster raycaster = canvas.GetComponent<GraphicRaycaster>();

        if (raycaster == null)
        {
            raycaster = canvas.gameObject.AddComponent<GraphicRaycaster>();
        }

        raycaster.enabled = true;
    }

    /// <summary>
    /// Shows the canvas, enables the farm camera, and closes temporary panels
    /// </summary>
    public virtual void Open()
    {
        // The canvas becomes interactable at once and fades in. The transient reward, decision and
        // alert panels are then closed, so each open starts from the plain task view.
        SetCanvasVisible(true);
        EnableFarmCamera();
        HideTaskReward();
        HideDecisionPanel();
        HideAlert();
        ActivateButtons();
    }

    /// <summary>
    /// Overrides the farm panel with a static texture (for example, a state-specific world render).
    /// </summary>
    public virtual void SetFarmLiveViewTexture(Texture texture)
    {
        // Stored even when null; passing null clears the override, so the next EnableFarmCamera
        // falls back to the camera.
        _farmLiveViewTextureOverride = texture;

        if (farmLiveView != null && texture != null)
        {
            farmLiveView.texture = texture;
            farmLiveView.gameObject.SetActive(true);
            return;
        }

        // With no override and no camera there is nothing to display, so the live view is emptied
        // and hidden. With a camera, the texture is left for EnableFarmCamera to set on the next
        // open.
        if (farmLiveView != null && farmCamera == null)
        {
            farmLiveView.texture = null;
            farmLiveView.gameObject.SetActive(false);
        }
    }

    private void ActivateButtons()
    {
        if (closeButton != null)
        {
            closeButton.SetActive(true);
        }
        if (confirmButton != null)
        {
            confirmButton.SetActive(true);
        }
        if (decisionCancelButton != null)
        {
            decisionCancelButton.SetActive(true);
        }
        if (decisionCloseButton != null)
        {
            decisionCloseButton.SetActive(true);
        }
    }

    /// <summary>
    /// Hides the canvas, disables the farm camera, and disables all content
    /// </summary>
    public virtual void Close()
    {
        // Close and the lifecycle callbacks share one reset path, so a closed view is in the same
        // state as a freshly disabled one.
        ForceResetState();
    }

    /// <summary>
    /// Immediately clears all in-flight UI state and restores a hidden panel
    /// </summary>
    public void ForceResetState()
    {
        if (_alertMessageCoroutine != null)
        {
            StopCoroutine(_alertMessageCoroutine);
            _alertMessageCoroutine = null;
        }

        StopDecisionRequirementCycle();

        if (_completionTransitionCoroutine != null)
        {
            StopCoroutine(_completionTransitionCoroutine);
            _completionTransitionCoroutine = null;
        }

        // A transition stopped midway may have left the MoreMountains fader covering the screen; a
        // fade-out with zero duration removes it at once.
        if (_isTransitioning)
        {
            MMTweenType fadeTween = new MMTweenType(MMTween.MMTweenCurve.EaseInOutCubic);
            MMFadeOutEvent.Trigger(0f, fadeTween, 0, true, Vector3.zero);
        }

        _isTransitioning = false;
        HideDecisionPanel();
        HideTaskReward();
        HideAlert();
        SetCanvasVisible(false, true);
        DisableFarmCamera();
        // Spawned task items are destroyed here, so PopulateTaskList must run again after the next
        // Open.
        ClearTaskList();
    }

    /// <summary>
    /// When showing, input is turned on at once so clicks work during the fade-in. When hiding with
    /// a fade, input is turned off only in the completion callback, so the view still takes input
    /// until the fade ends. Without a CanvasGroup the root is simply toggled active.
    /// </summary>
    private void SetCanvasVisible(bool isVisible, bool immediate = false)
    {
        if (canvasRoot == null)
        {
            return;
        }

        if (_visibilityCanvasGroups.Count > 0)
        {
            float targetAlpha = isVisible ? 1f : 0f;
            float duration = immediate ? 0f : canvasFadeDuration;

            for (int i = 0; i < _visibilityCanvasGroups.Count; i++)
            {
                CanvasGroup canvasGroup = _visibilityCanvasGroups[i];
                if (canvasGroup == null)
                {
                    continue;
                }

                if (isVisible)
                {
                    canvasGroup.interactable = true;
                    canvasGroup.blocksRaycasts = true;
                }

                // Cancels any earlier tween on this group, so a quick open then close cannot let
                // an old fade finish later and override the new target alpha.
                LeanTween.cancel(canvasGroup.gameObject);

                if (duration > 0f)
                {
                    LeanTween.alphaCanvas(canvasGroup, targetAlpha, duration)
                        .setEaseOutQuad()
                        .setIgnoreTimeScale(true)
                        .setOnComplete(() =>
                        {
                            if (!isVisible)
                            {
                                canvasGroup.interactable = false;
                                canvasGroup.blocksRaycasts = false;
                            }
                        });
                }
                else
                {
                    // The immediate path sets alpha and input together; Awake and ForceResetState
                    // use it to hide at once.
                    canvasGroup.alpha = targetAlpha;
                    canvasGroup.interactable = isVisible;
                    canvasGroup.blocksRaycasts = isVisible;
                }
            }

            return;
        }

        canvasRoot.SetActive(isVisible);
    }

    /// <summary>
    /// The override texture takes priority over the camera. With neither present nothing changes,
    /// and the sprite fallback from UpdateFarmStatus stays as it was.
    /// </summary>
    private void EnableFarmCamera()
    {
        if (_farmLiveViewTextureOverride != null)
        {
            if (farmLiveView != null)
            {
                farmLiveView.texture = _farmLiveViewTextureOverride;
                farmLiveView.gameObject.SetActive(true);
            }

            if (farmImage != null)
            {
                farmImage.gameObject.SetActive(false);
            }

            return;
        }

        if (farmCamera == null)
        {
            return;
        }

        if (_farmRenderTexture == null)
        {
            _farmRenderTexture = new RenderTexture(renderTextureSize.x, renderTextureSize.y, 16);
        }

        // The camera renders into the texture instead of the screen, and the RawImage shows that
        // texture inside the UI.
        farmCamera.targetTexture = _farmRenderTexture;
        farmCamera.enabled = true;

        if (farmLiveView != null)
        {
            farmLiveView.texture = _farmRenderTexture;
            farmLiveView.gameObject.SetActive(true);
        }

        if (farmImage != null)
        {
            farmImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only stops rendering. The camera keeps its target texture, and the RenderTexture is kept for
    /// the next open.
    /// </summary>
    private void DisableFarmCamera()
    {
        if (farmCamera != null)
        {
            farmCamera.enabled = false;
        }
    }

    /// <summary>
    /// Updates farm identity and live status information
    /// </summary>
    public virtual void UpdateFarmStatus(string farmName, int farmLevel, int currentYield, Sprite farmSprite, string description)
    {
        if (farmNameText != null) farmNameText.text = farmName;
        // Example: farmLevel 3 shows "Lvl 3" and currentYield 250 shows "$ 250".
        if (farmLevelText != null) farmLevelText.text = $"Lvl {farmLevel}";
        if (currentYieldText != null) currentYieldText.text = $"$ {currentYield}";

        // The sprite is applied only in fallback mode; a null sprite leaves whatever image was
        // shown before.
        if (farmCamera == null && _farmLiveViewTextureOverride == null && farmImage != null && farmSprite != null)
        {
            farmImage.sprite = farmSprite;
            farmImage.gameObject.SetActive(true);
        }

        if (farmDescriptionText != null) farmDescriptionText.text = description;
    }

    /// <summary>
    /// Repopulates task display items for the current farm
    /// </summary>
    public virtual List<FarmTaskDisplayTemplate> PopulateTaskList(List<FarmTaskSO> tasks, FarmUpgradeManager manager)
    {
        // Existing items are destroyed first; the layout is then checked again in case the content
        // object is missing.
        ClearTaskList();
        EnsureTaskListLayout();

        // Items go under the generated scroll content when it exists, and directly under the
        // container otherwise.
        Transform taskParent = _taskListContent != null ? _taskListContent : taskListContainer;

        // tasks and manager must be non-null: iterating a null list or calling GetTaskState on a
        // null manager throws.
        foreach (var task in tasks)
        {
            FarmTaskDisplayTemplate displayItem = Instantiate(taskItemPrefab, taskParent);
            displayItem.gameObject.SetActive(true);
            FarmTaskState state = manager.GetTaskState(task);
            int daysRemaining = manager.GetDaysRemaining(task);
            displayItem.DisplayTask(task, state, manager, daysRemaining);

            RectTransform itemRect = displayItem.transform as RectTransform;
            if (itemRect != null)
            {
                // Resets the scale and anchored position of each new instance before the vertical
                // layout group places it.
                itemRect.localScale = Vector3.one;
                itemRect.anchoredPosition = Vector2.zero;
            }

            _spawnedItems.Add(displayItem);
        }

        if (_taskListContent != null)
        {
            // The layout is rebuilt now rather than at the end of the frame, so content height is
            // correct right away, for example for a ScrollToTaskIndex call made next.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_taskListContent);
        }

        RectTransform taskListContainerRect = taskListContainer as RectTransform;
        if (taskListContainerRect != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(taskListContainerRect);
        }

        return _spawnedItems;
    }

    /// <summary>
    /// Shows reward information for a focused task
    /// </summary>
    public virtual void ShowTaskReward(FarmTaskSO task)
    {
        if (taskRewardPanel != null)
        {
            taskRewardPanel.DisplayTask(task);
        }
    }

    /// <summary>
    /// Narrows the visible list to the selected template only
    /// </summary>
    public virtual void FocusTask(FarmTaskDisplayTemplate selectedTemplate)
    {
        // Every item except the selected one is hidden. Example: with three items and the second
        // selected, only the second stays active. A null or unknown template hides them all.
        for (int i = 0; i < _spawnedItems.Count; i++)
        {
            FarmTaskDisplayTemplate item = _spawnedItems[i];
            if (item == null)
            {
                continue;
            }

            item.gameObject.SetActive(item == selectedTemplate);
        }

        // The rebuild shrinks the content to the one visible item so the scroll view does not keep
        // the old height.
        if (_taskListContent != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_taskListContent);
        }
    }

    /// <summary>
    /// Restores all spawned task items
    /// </summary>
    public virtual void ShowAllTasks()
    {
        for (int i = 0; i < _spawnedItems.Count; i++)
        {
            FarmTaskDisplayTemplate item = _spawnedItems[i];
            if (item == null)
            {
                continue;
            }

            item.gameObject.SetActive(true);
        }

        if (_taskListContent != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_taskListContent);
        }
    }

    /// <summary>
    /// Hides the reward panel
    /// </summary>
    public virtual void HideTaskReward()
    {
        if (taskRewardPanel != null)
        {
            taskRewardPanel.Hide();
        }
    }

    /// <summary>
    /// Shows the decision panel for the focused task
    /// </summary>
    public virtual void ShowDecisionPanel(FarmTaskSO task, string title, FarmUpgradeManager manager, bool showRequirements = true)
    {
        if (confirmButton != null)
        {
            confirmButton.SetActive(true);
        }
        if (decisionCancelButton != null)
        {
            decisionCancelButton.SetActive(true);
        }
        if (decisionCloseButton != null)
        {
            decisionCloseButton.SetActive(true);
        }
        if (decisionPanel != null)
        {
            decisionPanel.SetActive(true);
            AnimatePanelIn(decisionPanel);
        }

        if (decisionTitleText != null)
        {
            decisionTitleText.text = title;
        }

        // The glove and highlight start on the confirm button each time the panel opens.
        SetDecisionGloveVisible(true);
        RefreshDecisionButtonVisuals(confirmButton);
        MoveDecisionGloveTo(confirmButton);

        // With requirements off, any running cycle is stopped and all three requirement containers
        // are hidden, leaving only the title and buttons.
        if (showRequirements == false)
        {
            StopDecisionRequirementCycle();

            if (decisionRequirementContainer != null)
            {
                decisionRequirementContainer.SetActive(false);
            }
            if (decisionCoinContainer != null)
            {
                decisionCoinContainer.SetActive(false);
            }
            if (decisionItemContainer != null)
            {
                decisionItemContainer.SetActive(false);
            }

            return;
        }

        // A cycle left over from an earlier task is stopped before the new requirements are read.
        StopDecisionRequirementCycle();

        FarmTaskMaterial foundItem = null;
        bool hasCoins = task != null && task.HasCoinRequirement();
        // foundItem is set only when TryGetFirstValidMaterial succeeds, and it is read below only
        // when hasItems is true.
        bool hasItems = task != null && task.TryGetFirstValidMaterial(out foundItem);

        // Cost text is set only when coins are required; otherwise the old text stays, but its
        // container is hidden.
        if (decisionCostText != null && hasCoins)
        {
            decisionCostText.text = task.coinsCost.ToString();
        }

        if (hasItems)
        {
            // With no manager the owned count shows as 0.
            int ownedQuantity = manager != null ? manager.GetOwnedMaterialQuantity(foundItem) : 0;

            if (decisionItemIcon != null)
            {
                decisionItemIcon.sprite = foundItem.item.Icon;
            }

            if (decisionItemNameText != null)
            {
                decisionItemNameText.text = foundItem.item.ItemName;
            }

            if (decisionItemQuantityText != null)
            {
                // Example: 2 owned against 5 required shows "2/5".
                decisionItemQuantityText.text = $"{ownedQuantity}/{foundItem.quantity}";
            }
        }

        // Initial state: coins only shows the coin container; items only shows the item container;
        // both shows the coin container first, and the cycle below then alternates; neither hides
        // the whole requirement area.
        ApplyDecisionRequirementVisibility(hasCoins, hasItems, hasCoins, !hasCoins && hasItems);

        if (hasCoins && hasItems)
        {
            _decisionRequirementCycleCoroutine = StartCoroutine(CycleDecisionRequirementVisibility());
        }
    }

    /// <summary>
    /// Hides the decision panel
    /// </summary>
    public virtual void HideDecisionPanel()
    {
        StopDecisionRequirementCycle();
        SetDecisionGloveVisible(false);

        if (decisionPanel != null)
        {
            decisionPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the alert panel with a title and message
    /// </summary>
    public virtual void ShowAlert(string title, string message, bool delayMessage = false)
    {
        // Stops a pending delayed message from an earlier alert, so it cannot overwrite this
        // alert's text when it fires.
        if (_alertMessageCoroutine != null)
        {
            StopCoroutine(_alertMessageCoroutine);
        }

        // Resets the shared alert layout to the default sections before the new content is shown.
        ConfigureDefaultAlertSections();

        if (alertPanel != null)
        {
            alertPanel.SetActive(true);
            AnimatePanelIn(alertPanel);
        }
        if (alertTitleText != null)
        {
            alertTitleText.text = title;
        }
        if (alertMessageText != null)
        {
            // The delay applies only to a non-empty message. The text object stays hidden until
            // the coroutine fills and shows it. An empty message hides the text at once.
            if (delayMessage && !string.IsNullOrEmpty(message))
            {
                alertMessageText.gameObject.SetActive(false);
                _alertMessageCoroutine = StartCoroutine(ShowAlertMessageDelayed(message));
            }
            else
            {
                alertMessageText.text = message;
                alertMessageText.gameObject.SetActive(!string.IsNullOrEmpty(message));
            }
        }
    }

    private IEnumerator ShowAlertMessageDelayed(string message)
    {
        // Uses scaled time, unlike the realtime waits in the completion transition.
        yield return new WaitForSeconds(alertMessageDelay);

        if (alertMessageText != null)
        {
            alertMessageText.text = message;
            alertMessageText.gameObject.SetActive(true);
        }

        _alertMessageCoroutine = null;
    }

    /// <summary>
    /// Hides the alert panel and restores the shared alert layout to its default message/description arrangement.
    /// </summary>
    public virtual void HideAlert()
    {
        if (_alertMessageCoroutine != null)
        {
            StopCoroutine(_alertMessageCoroutine);
            _alertMessageCoroutine = null;
        }

        if (alertPanel != null)
        {
            alertPanel.SetActive(false);
        }

        // The layout is reset after hiding, so the next alert opens with the default message and
        // description sections active.
        ConfigureDefaultAlertSections();
    }

    /// <summary>
    /// Runs the themed farm completion transition: hide decision, fade in panel,
    /// update frames behind it, hold, fade out, reveal new topic
    /// </summary>
    public void PlayCompletionTransition(string title, string message, Action onWorldEffectsReady)
    {
        // Starting again stops the previous run. _isTransitioning stays true, and the new routine
        // clears it when it finishes.
        if (_completionTransitionCoroutine != null)
        {
            StopCoroutine(_completionTransitionCoroutine);
        }

        _completionTransitionCoroutine = StartCoroutine(CompletionTransitionRoutine(title, message, onWorldEffectsReady));
    }

    public bool IsTransitioning => _isTransitioning;

    public bool IsDecisionPanelOpen
    {
        get
        {
            return decisionPanel != null && decisionPanel.activeSelf;
        }
    }

    public bool IsAlertVisible
    {
        get
        {
            return alertPanel != null && alertPanel.activeSelf;
        }
    }

    private IEnumerator CompletionTransitionRoutine(string title, string message, Action onWorldEffectsReady)
    {
        // HideDecisionPanel and HideTaskReward run first, so the cover fades in over the plain
        // task view.
        _isTransitioning = true;
        HideDecisionPanel();
        HideTaskReward();

        // Fade in to cover the world changes made behind it
        MMTweenType fadeTween = new MMTweenType(MMTween.MMTweenCurve.EaseInOutCubic);
        // With the defaults, the cover takes 0.2 s to fade in. onWorldEffectsReady then runs, the
        // cover holds 1.2 s and fades out over 0.2 s, about 1.6 s of real time in all before the
        // alert appears.
        MMFadeInEvent.Trigger(panelFadeDuration, fadeTween, 0, true, Vector3.zero);
        yield return new WaitForSecondsRealtime(panelFadeDuration);

        // Update UI behind panel
        onWorldEffectsReady?.Invoke();

        // Hold, and then fade out
        yield return new WaitForSecondsRealtime(completionHoldDuration);
        MMFadeOutEvent.Trigger(panelFadeDuration, fadeTween, 0, true, Vector3.zero);
        yield return new WaitForSecondsRealtime(panelFadeDuration);

        // Update alert text
        ShowAlert(title, message, true);
        _isTransitioning = false;
        _completionTransitionCoroutine = null;
    }

    /// <summary>
    /// Scales and fades a panel in using LeanTween
    /// </summary>
    private void AnimatePanelIn(GameObject panel)
    {
        if (panel == null)
        {
            return;
        }

        // Panels without a RectTransform are shown without animation.
        RectTransform rect = panel.GetComponent<RectTransform>();
        if (rect == null)
        {
            return;
        }

        // Cancels tweens still running on this panel from an earlier show, so the animation
        // restarts cleanly from 0.9 scale and zero alpha.
        LeanTween.cancel(panel);
        rect.localScale = Vector3.one * 0.9f;

        CanvasGroup cg = panel.GetComponent<CanvasGroup>();
        if (cg == null)
        {
            cg = panel.AddComponent<CanvasGroup>();
        }
        cg.alpha = 0f;

        // Both tweens run on unscaled time. With the default 0.2 s the panel grows from 90% to
        // full size while fading from 0 to 1.
        LeanTween.scale(panel, Vector3.one, panelFadeDuration)
            .setEaseOutQuad()
            .setIgnoreTimeScale(true);

        LeanTween.alphaCanvas(cg, 1f, panelFadeDuration)
            .setIgnoreTimeScale(true);
    }

    private void ClearTaskList()
    {
        // The null check skips items already destroyed elsewhere, which Unity reports as null.
        foreach (FarmTaskDisplayTemplate spawnedItem in _spawnedItems)
        {
            if (spawnedItem != null)
            {
                Destroy(spawnedItem.gameObject);
            }
        }

        _spawnedItems.Clear();
    }

    /// <summary>
    /// Each show flag counts only if the matching requirement exists, so an item container is never
    /// shown for a task without an item requirement.
    /// </summary>
    private void ApplyDecisionRequirementVisibility(bool hasCoins, bool hasItems, bool showCoin, bool showItem)
    {
        if (decisionRequirementContainer != null)
        {
            decisionRequirementContainer.SetActive(hasCoins || hasItems);
        }
        if (decisionCoinContainer != null)
        {
            decisionCoinContainer.SetActive(hasCoins && showCoin);
        }
        if (decisionItemContainer != null)
        {
            decisionItemContainer.SetActive(hasItems && showItem);
        }
    }

    /// <summary>
    /// Alternates the coin and item containers every 1.5 s of scaled time: coin at 0 s, item at 1.5
    /// s, coin at 3.0 s, and so on. It loops until StopDecisionRequirementCycle stops it.
    /// </summary>
    private IEnumerator CycleDecisionRequirementVisibility()
    {
        bool showCoin = true;

        while (true)
        {
            ApplyDecisionRequirementVisibility(true, true, showCoin, !showCoin);
            yield return new WaitForSeconds(1.5f);
            showCoin = !showCoin;
        }
    }

    private void StopDecisionRequirementCycle()
    {
        if (_decisionRequirementCycleCoroutine == null)
        {
            return;
        }

        StopCoroutine(_decisionRequirementCycleCoroutine);
        _decisionRequirementCycleCoroutine = null;
    }

    /// <summary>
    /// At most one button shows its active graphic, the one matching focusedButton; a null or
    /// unknown button leaves all three inactive.
    /// </summary>
    private void RefreshDecisionButtonVisuals(BaseElementInteractable focusedButton)
    {
        SetButtonVisualState(_confirmButtonVisuals, focusedButton == confirmButton);
        SetButtonVisualState(_decisionCancelButtonVisuals, focusedButton == decisionCancelButton);
        SetButtonVisualState(_decisionCloseButtonVisuals, focusedButton == decisionCloseButton);
    }

    /// <summary>
    /// Focuses a decision button by its visual order index.
    /// </summary>
    public void FocusDecisionButtonByIndex(int index)
    {
        // The index counts only visible buttons in the order confirm, cancel, close. Example: with
        // cancel hidden, index 1 means close.
        BaseElementInteractable[] buttons = GetAvailableDecisionButtons();
        if (buttons.Length == 0)
        {
            return;
        }

        // Out-of-range indices are clamped, not rejected: -1 becomes 0, and 5 with two visible
        // buttons becomes 1.
        int clampedIndex = Mathf.Clamp(index, 0, buttons.Length - 1);
        BaseElementInteractable focusedButton = buttons[clampedIndex];
        SetDecisionGloveVisible(true);
        MoveDecisionGloveTo(focusedButton);
        RefreshDecisionButtonVisuals(focusedButton);
    }

    /// <summary>
    /// Triggers a decision button by its visual order index.
    /// </summary>
    public void TriggerDecisionButtonByIndex(int index)
    {
        BaseElementInteractable[] buttons = GetAvailableDecisionButtons();
        if (buttons.Length == 0)
        {
            return;
        }

        int clampedIndex = Mathf.Clamp(index, 0, buttons.Length - 1);
        // Raises the events directly without going through the button click handlers. Confirm
        // raises OnDecisionConfirmed; any other visible button raises OnDecisionDeclined.
        if (buttons[clampedIndex] == confirmButton)
        {
            OnDecisionConfirmed?.Invoke();
            return;
        }

        OnDecisionDeclined?.Invoke();
    }

    /// <summary>
    /// Gets the number of currently visible decision buttons.
    /// </summary>
    public int GetAvailableDecisionButtonCount()
    {
        return GetAvailableDecisionButtons().Length;
    }

    private BaseElementInteractable[] GetAvailableDecisionButtons()
    {
        List<BaseElementInteractable> buttons = new List<BaseElementInteractable>(3);

        // activeInHierarchy means a button under an inactive parent, such as a hidden decision
        // panel, is left out.
        if (confirmButton != null && confirmButton.gameObject.activeInHierarchy)
        {
            buttons.Add(confirmButton);
        }

        if (decisionCancelButton != null && decisionCancelButton.gameObject.activeInHierarchy)
        {
            buttons.Add(decisionCancelButton);
        }

        if (decisionCloseButton != null && decisionCloseButton.gameObject.activeInHierarchy)
        {
            buttons.Add(decisionCloseButton);
        }

        return buttons.ToArray();
    }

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
    /// Looks for direct children named "ButtonActive" and "ButtonInactive"; either may be missing,
    /// and SetButtonVisualState then skips it.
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

    private GameObject FindChild(Transform parent, string childName)
    {
        if (parent == null)
        {
            return null;
        }

        Transform child = parent.Find(childName);
        return child != null ? child.gameObject : null;
    }

    private void AutoResolveAlertReferences()
    {
        // Searches under the alert panel when one is assigned, and under this view's own transform
        // otherwise.
        Transform alertSearchRoot = alertPanel != null ? alertPanel.transform : transform;

        if (loanSharkAlertRoot == null)
        {
            // Values set in the inspector win. Otherwise each candidate name is tried in order,
            // each with a full depth-first search, and the first name that matches anywhere
            // decides the result.
            loanSharkAlertRoot = FindChildRecursive(alertSearchRoot, "ElFixerAlert", "LoanSharkAlert", "LoanSharkSection", "DebtAlert");
        }

        if (defaultAlertMessageObject == null && alertMessageText != null)
        {
            // The default message object falls back to the alert text's own GameObject, so
            // ShowAlert's later toggling of that text also controls this section.
            defaultAlertMessageObject = alertMessageText.gameObject;
        }

        if (alertDescriptionContainer == null)
        {
            alertDescriptionContainer = FindChildRecursive(alertSearchRoot, "AlertDescription", "AlertDescriptionContainer", "TaskDescriptionContainer", "DescriptionContainer");
        }
    }

    private void ConfigureDefaultAlertSections()
    {
        // Default layout: the special alert section is hidden, and the message and description
        // sections are shown.
        if (loanSharkAlertRoot != null)
        {
            loanSharkAlertRoot.SetActive(false);
        }

        if (defaultAlertMessageObject != null)
        {
            defaultAlertMessageObject.SetActive(true);
        }

        if (alertDescriptionContainer != null)
        {
            alertDescriptionContainer.SetActive(true);
        }
    }

    private GameObject FindChildRecursive(Transform parent, params string[] childNames)
    {
        if (parent == null || childNames == null)
        {
            return null;
        }

        // The name order is the priority: a match for an earlier name wins even if a later name's
        // object sits closer to the root.
        for (int nameIndex = 0; nameIndex < childNames.Length; nameIndex++)
        {
            GameObject match = FindChildRecursive(parent, childNames[nameIndex]);
            if (match != null)
            {
                return match;
            }
        }

        return null;
    }

    /// <summary>
    /// Depth-first and pre-order, with the parent itself checked first. Example: with children A
    /// (containing X) and B (named X), the X inside A is found first.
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

        for (int childIndex = 0; childIndex < parent.childCount; childIndex++)
        {
            GameObject match = FindChildRecursive(parent.GetChild(childIndex), childName);
            if (match != null)
            {
                return match;
            }
        }

        return null;
    }

    private void MoveDecisionGloveTo(BaseElementInteractable targetButton)
    {
        if (_decisionGloveRect == null || _decisionPanelRect == null || targetButton == null)
        {
            return;
        }

        RectTransform buttonRect = targetButton.transform as RectTransform;
        if (buttonRect == null)
        {
            return;
        }

        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so the average of
        // the first two is the midpoint of the left edge.
        Vector3[] buttonCorners = new Vector3[4];
        buttonRect.GetWorldCorners(buttonCorners);

        // A null camera is correct for the overlay canvas set up in EnsureCanvasSetup.
        Vector2 leftEdgeScreen = RectTransformUtility.WorldToScreenPoint(null, (buttonCorners[0] + buttonCorners[1]) * 0.5f);
        Vector2 centerScreen = RectTransformUtility.WorldToScreenPoint(null, buttonRect.TransformPoint(buttonRect.rect.center));

        // Both points are converted into the decision panel's local space; if either conversion
        // fails, the glove stays where it was.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_decisionPanelRect, leftEdgeScreen, null, out Vector2 localLeftEdge) &&
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_decisionPanelRect, centerScreen, null, out Vector2 localCenter))
        {
            float gloveHalfWidth = _decisionGloveRect.rect.width * 0.5f;
            // The glove centre goes half the glove's width left of the button's left edge, then 52
            // units right. Example: edge at -120 and glove width 80 give -120 - 40 + 52 = -108.
            // The glove's y is the button's vertical centre.
            float anchoredX = localLeftEdge.x - gloveHalfWidth + 52f;
            float anchoredY = localCenter.y;
            _decisionGloveRect.anchoredPosition = new Vector2(anchoredX, anchoredY);
        }
    }

    private void SetDecisionGloveVisible(bool isVisible)
    {
        if (_decisionGloveRect != null)
        {
            _decisionGloveRect.gameObject.SetActive(isVisible);
        }
    }

    /// <summary>
    /// Runs in Awake and again on each PopulateTaskList, reusing existing components each time. If
    /// the container is not a RectTransform it returns early, _taskListContent stays null, and
    /// items are parented straight to the container.
    /// </summary>
    private void EnsureTaskListLayout()
    {
        RectTransform itemsContainerRect = taskListContainer as RectTransform;
        if (itemsContainerRect == null)
        {
            return;
        }

        if (_taskListContent == null)
        {
            // Reuses a direct child named "TaskListContent" if one exists, and creates it
            // otherwise.
            Transform existingContentTransform = itemsContainerRect.Find("TaskListContent");

            if (existingContentTransform != null)
            {
                _taskListContent = existingContentTransform as RectTransform;
            }
            else
            {
                GameObject contentObject = new GameObject("TaskListContent", typeof(RectTransform));
                _taskListContent = contentObject.GetComponent<RectTransform>();
                _taskListContent.SetParent(itemsContainerRect, false);
            }
        }

        if (_taskListContent == null)
        {
            return;
        }

        // Anchored across the top with a top pivot, so the content is full-width and grows
        // downward as its height increases.
        _taskListContent.anchorMin = new Vector2(0f, 1f);
        _taskListContent.anchorMax = new Vector2(1f, 1f);
        _taskListContent.pivot = new Vector2(0.5f, 1f);
        _taskListContent.anchoredPosition = Vector2.zero;
        _taskListContent.sizeDelta = new Vector2(0f, 0f);

        VerticalLayoutGroup contentLayoutGroup = _taskListContent.GetComponent<VerticalLayoutGroup>();
        if (contentLayoutGroup == null)
        {
            contentLayoutGroup = _taskListContent.gameObject.AddComponent<VerticalLayoutGroup>();
        }

        // The layout sets child widths but leaves heights alone, so each item keeps its own
        // height, with 12 units between items.
        contentLayoutGroup.childAlignment = TextAnchor.UpperCenter;
        contentLayoutGroup.childControlWidth = true;
        contentLayoutGroup.childControlHeight = false;
        contentLayoutGroup.childForceExpandWidth = true;
        contentLayoutGroup.childForceExpandHeight = false;
        contentLayoutGroup.spacing = 12f;

        ContentSizeFitter contentSizeFitter = _taskListContent.GetComponent<ContentSizeFitter>();
        if (contentSizeFitter == null)
        {
            contentSizeFitter = _taskListContent.gameObject.AddComponent<ContentSizeFitter>();
        }

        contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        // Content height follows the preferred size of the layout: the sum of the item heights
        // plus the spacing between them.
        contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        // Clips items to the container, which acts as the scroll viewport.
        RectMask2D taskViewportMask = itemsContainerRect.GetComponent<RectMask2D>();
        if (taskViewportMask == null)
        {
            itemsContainerRect.gameObject.AddComponent<RectMask2D>();
        }

        ScrollRect taskScrollRect = itemsContainerRect.GetComponent<ScrollRect>();
        if (taskScrollRect == null)
        {
            taskScrollRect = itemsContainerRect.gameObject.AddComponent<ScrollRect>();
        }

        // Vertical-only scrolling, clamped at both ends; ScrollToTaskIndex uses this cached
        // ScrollRect.
        _taskListScrollRect = taskScrollRect;
        taskScrollRect.content = _taskListContent;
        taskScrollRect.viewport = itemsContainerRect;
        taskScrollRect.horizontal = false;
        taskScrollRect.vertical = true;
        taskScrollRect.movementType = ScrollRect.MovementType.Clamped;
        taskScrollRect.scrollSensitivity = 30f;
        taskScrollRect.inertia = true;
    }

    /// <summary>
    /// Maps the index evenly over the scroll range instead of using actual item positions. Example:
    /// taskCount 5 and index 2 give 1 - 2/4 = 0.5, and index 4 gives 0, the bottom. An index past
    /// the end clamps to 0.
    /// </summary>
    public void ScrollToTaskIndex(int taskIndex, int taskCount)
    {
        if (_taskListScrollRect == null || taskCount <= 0)
        {
            return;
        }

        // Updates the canvases first so the content and viewport heights reflect items just added
        // or hidden.
        Canvas.ForceUpdateCanvases();

        if (_taskListContent == null || _taskListScrollRect.viewport == null)
        {
            return;
        }

        float contentHeight = _taskListContent.rect.height;
        float viewportHeight = _taskListScrollRect.viewport.rect.height;

        // If everything fits, or there is one task, the list stays at the top (1); this also
        // avoids dividing by zero when taskCount is 1.
        if (contentHeight <= viewportHeight || taskCount == 1)
        {
            _taskListScrollRect.verticalNormalizedPosition = 1f;
            return;
        }

        float normalizedPosition = 1f - ((float)taskIndex / (taskCount - 1));
        _taskListScrollRect.verticalNormalizedPosition = Mathf.Clamp01(normalizedPosition);
    }

    /// <summary>
    /// Holds the optional highlighted and normal graphics of one decision button; either may be
    /// null.
    /// </summary>
    private class ButtonVisualState
    {
        public GameObject ActiveGraphic;
        public GameObject InactiveGraphic;
    }
}
