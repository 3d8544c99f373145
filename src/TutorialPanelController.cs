/*
 * Drives a UI panel that shows one tutorial at a time, built from a scene hierarchy where each
 * tutorial is a GameObject holding ordered explanation pages, which the player steps through with
 * back and next buttons. Setup is lazy: Initialize finds unassigned references by child name,
 * discovers or takes tutorial bindings, indexes them by id and wires the buttons, and the public
 * entry points call it first. Show turns on the chosen tutorial's objects, picks the start page
 * and positions the container, and RefreshExplanationState then activates only that page and
 * updates the buttons. Hiding either runs a shrink coroutine or resets the state at once.
 * Listeners on several event channels hide the panel when another panel opens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Listens on five event channels: TutorialPanelEvent asks for show or hide, and the other four
/// only close the panel when a competing panel opens.
/// </summary>
public class TutorialPanelController : MonoBehaviour,
    MMEventListener<TutorialPanelEvent>,
    MMEventListener<UIEvent>,
    MMEventListener<MMGameEvent>,
    MMEventListener<MinigameTutorialEvent>,
    MMEventListener<MoreMountains.InventoryEngine.MMInventoryEvent>
{
    [Header("Prefab References")]
    [SerializeField] private CanvasGroup panelCanvasGroup;
    [SerializeField] private Transform tutorialsRoot;
    [SerializeField] private Transform screenReferencePointsRoot;
    [SerializeField] private RectTransform tutorialContainer;
    [SerializeField] private Transform tutorialTitleContainer;
    [SerializeField] private Transform explanationContainer;
    [SerializeField] private Button backButton;
    [SerializeField] private Button nextButton;
    [SerializeField] private Button[] closeButtons;

    [Header("Discovery")]
    [SerializeField] private bool autoDiscoverTutorials = true;
    /// <summary>
    /// Name prefix that marks explanation pages; the text after it is parsed as the page's sort
    /// number, so "Explanation_3" sorts as 3.
    /// </summary>
    [SerializeField] private string explanationPrefix = "Explanation_";
    /// <summary>
    /// Bindings set in the inspector; auto-discovery clears and replaces them, and
    /// RebuildTutorialCache clears them even when discovery is off.
    /// </summary>
    [SerializeField] private List<TutorialBinding> tutorials = new List<TutorialBinding>();

    [Header("Startup")]
    [SerializeField] private bool hideOnAwake = true;
    [SerializeField] private bool warnWhenTutorialIsMissing = true;
    [SerializeField] private bool moveContainerToScreenReferencePoint = true;

    [Header("Canvas Priority")]
    [SerializeField] private Canvas panelCanvas;
    [Header("Panel Conflicts")]
    [SerializeField] private bool hideWhenOtherPanelsOpen = true;
    [SerializeField] private bool raiseCanvasWhileVisible = true;
    /// <summary>
    /// Sorting order applied to panelCanvas while the panel is visible; the canvas's own order is
    /// captured in Initialize and restored on hide.
    /// </summary>
    [SerializeField] private int visibleSortingOrder = 20;

    [Header("Presentation")]
    [SerializeField] private Transform animationTarget;
    [SerializeField] private bool animateScale = true;
    [SerializeField] private float showScaleDuration = 0.18f;
    [SerializeField] private float hideScaleDuration = 0.12f;
    /// <summary>
    /// Scale values are multiples of the resting scale captured in Initialize, e.g. a resting scale
    /// of 1 shrinks to 0.86 and overshoots to 1.04.
    /// </summary>
    [SerializeField] private float hiddenScale = 0.86f;
    [SerializeField] private float overshootScale = 1.04f;
    /// <summary>
    /// Unscaled time keeps the scale animation running while Time.timeScale is 0.
    /// </summary>
    [SerializeField] private bool useUnscaledTime = true;

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip showClip;
    [SerializeField] private AudioClip navigationClip;
    [SerializeField] private AudioClip closeClip;

    [Header("Events")]
    public UnityEvent<string> TutorialShown;
    public UnityEvent<string> TutorialHidden;
    /// <summary>
    /// Invoked with the tutorial id and the zero-based position of the active page in the sorted
    /// list.
    /// </summary>
    public UnityEvent<string, int> ExplanationChanged;

    /// <summary>
    /// Ids compare ordinally and case-sensitively, so "Intro" and "intro" are different tutorials.
    /// </summary>
    private readonly Dictionary<string, TutorialBinding> _tutorialsById = new Dictionary<string, TutorialBinding>(StringComparer.Ordinal);
    private TutorialBinding _currentTutorial;
    private int _currentExplanationIndex;
    private bool _initialized;
    private int _originalSortingOrder;
    /// <summary>
    /// Resting scale of animationTarget; every show, hide and reset is expressed relative to it.
    /// </summary>
    private Vector3 _animationTargetVisibleScale = Vector3.one;
    /// <summary>
    /// Handles of running coroutines, kept so a new animation or hide can stop the previous one;
    /// AnimateScale and HideAnimated clear them when they finish.
    /// </summary>
    private Coroutine _scaleAnimation;
    private Coroutine _hideAnimation;

    /// <summary>
    /// IsShowing stays true during an animated hide, since _currentTutorial is cleared only when
    /// the shrink ends.
    /// </summary>
    public string CurrentTutorialId => _currentTutorial == null ? string.Empty : _currentTutorial.tutorialId;
    public int CurrentExplanationIndex => _currentExplanationIndex;
    public bool IsShowing => _currentTutorial != null;

    private void Awake()
    {
        Initialize();

        if (hideOnAwake)
        {
            // No tutorial is open yet at Awake, so Hide takes the immediate path here and raises
            // no TutorialHidden event.
            Hide();
        }
    }

    private void OnEnable()
    {
        // A no-op right after Awake, but it runs fully after a disable because OnDisable clears
        // _initialized.
        Initialize();
        this.MMEventStartListening<TutorialPanelEvent>();
        this.MMEventStartListening<UIEvent>();
        this.MMEventStartListening<MMGameEvent>();
        this.MMEventStartListening<MinigameTutorialEvent>();
        this.MMEventStartListening<MoreMountains.InventoryEngine.MMInventoryEvent>();
    }

    private void OnDisable()
    {
        // Restoring the sorting order before clearing _initialized matters: the next Initialize
        // reads sortingOrder as the original value, so it must not still hold visibleSortingOrder.
        ApplyCanvasPriority(false);
        this.MMEventStopListening<TutorialPanelEvent>();
        this.MMEventStopListening<UIEvent>();
        this.MMEventStopListening<MMGameEvent>();
        this.MMEventStopListening<MinigameTutorialEvent>();
        this.MMEventStopListening<MoreMountains.InventoryEngine.MMInventoryEvent>();
        RemoveButtonListeners();
        _initialized = false;
    }

    public void OnMMEvent(TutorialPanelEvent eventType)
    {
        if (eventType.EventType == TutorialPanelEventType.Hide)
        {
            Hide();
            return;
        }

        // Any event type other than Hide is treated as a show request.
        Show(eventType.TutorialId, eventType.StartExplanationIndex, eventType.RestartIfAlreadyOpen);
    }

    public void OnMMEvent(UIEvent eventType)
    {
        // Conflict handlers act only while a tutorial is showing and hideWhenOtherPanelsOpen is
        // set.
        if (!ShouldAutoHideForPanelConflicts() || !IsPanelOpeningEvent(eventType.EventType))
        {
            return;
        }

        Hide();
    }

    public void OnMMEvent(MMGameEvent eventType)
    {
        if (!ShouldAutoHideForPanelConflicts() || !IsPanelOpeningEvent(eventType.EventName))
        {
            return;
        }

        Hide();
    }

    public void OnMMEvent(MinigameTutorialEvent eventType)
    {
        if (!ShouldAutoHideForPanelConflicts() || !IsPanelOpeningEvent(eventType.EventType))
        {
            return;
        }

        Hide();
    }

    public void OnMMEvent(MoreMountains.InventoryEngine.MMInventoryEvent eventType)
    {
        // Only InventoryOpens hides the panel; other inventory events are ignored.
        if (!ShouldAutoHideForPanelConflicts() || eventType.InventoryEventType != MoreMountains.InventoryEngine.MMInventoryEventType.InventoryOpens)
        {
            return;
        }

        Hide();
    }

    public void Show(string tutorialId)
    {
        // Starts at the first page and restarts if the same tutorial is already open.
        Show(tutorialId, 0, true);
    }

    public void Show(string tutorialId, int startExplanationIndex, bool restartIfAlreadyOpen = true)
    {
        Initialize();

        // A pending animated hide is cancelled first so it cannot clear the tutorial being shown
        // when its shrink finishes.
        if (_hideAnimation != null)
        {
            StopCoroutine(_hideAnimation);
            _hideAnimation = null;
        }

        // Null, empty or whitespace-only ids are ignored.
        if (string.IsNullOrEmpty(tutorialId) || string.IsNullOrEmpty(tutorialId.Trim()))
        {
            return;
        }

        if (!_tutorialsById.TryGetValue(tutorialId, out TutorialBinding binding))
        {
            if (warnWhenTutorialIsMissing)
            {
                Debug.LogWarning($"{nameof(TutorialPanelController)} could not find tutorial '{tutorialId}'.", this);
            }

            return;
        }

        // Asking again for the open tutorial with restart off keeps the current page and only
        // makes the panel visible again.
        if (_currentTutorial == binding && !restartIfAlreadyOpen)
        {
            SetVisible(true);
            return;
        }

        HideAllTutorialObjects();
        _currentTutorial = binding;
        // Clamps the start page into range: with 3 pages a request for 5 becomes 2 and -1 becomes
        // 0; with no pages the upper bound is Max(0, -1) = 0.
        _currentExplanationIndex = Mathf.Clamp(startExplanationIndex, 0, Mathf.Max(0, binding.explanations.Count - 1));

        // Places the container at the tutorial's reference point; RefreshExplanationState may then
        // move it again to a per-page point.
        MoveContainerToReferencePoint(binding);

        foreach (var tutorialObject in binding.tutorialObjects)
        {
            SetActive(tutorialObject, true);
        }

        // Makes the panel visible and starts the grow animation and show sound; TutorialShown
        // fires only after the page and buttons are set.
        SetVisible(true);
        RefreshExplanationState();
        TutorialShown?.Invoke(binding.tutorialId);
    }

    public void Hide()
    {
        Initialize();

        string previousTutorialId = CurrentTutorialId;
        // An animated hide needs scaling on, an active component to run coroutines, an open
        // tutorial and a panel that is currently visible (alpha above 0); otherwise the state is
        // reset at once.
        if (CanAnimateHide(previousTutorialId))
        {
            if (_hideAnimation != null)
            {
                StopCoroutine(_hideAnimation);
            }

            // Returns before any reset; HideAnimated clears the tutorial and raises TutorialHidden
            // after the shrink.
            _hideAnimation = StartCoroutine(HideAnimated(previousTutorialId));
            return;
        }

        HideImmediate(previousTutorialId);
    }

    private void HideImmediate(string previousTutorialId)
    {
        HideAllTutorialObjects();
        _currentTutorial = null;
        _currentExplanationIndex = 0;
        // Hiding without animation snaps animationTarget back to its resting scale so the next
        // show starts from a known size.
        SetVisible(false, false);
        RefreshNavigationButtons();

        // TutorialHidden fires only if a tutorial was actually open.
        if (!string.IsNullOrEmpty(previousTutorialId))
        {
            TutorialHidden?.Invoke(previousTutorialId);
        }
    }

    private bool CanAnimateHide(string previousTutorialId)
    {
        return animateScale &&
               animationTarget != null &&
               isActiveAndEnabled &&
               !string.IsNullOrEmpty(previousTutorialId) &&
               panelCanvasGroup != null &&
               panelCanvasGroup.alpha > 0f;
    }

    private IEnumerator HideAnimated(string previousTutorialId)
    {
        if (panelCanvasGroup != null)
        {
            // Input is blocked right away so buttons can't be pressed during the shrink, while
            // alpha stays at 1 until the end.
            panelCanvasGroup.interactable = false;
            panelCanvasGroup.blocksRaycasts = false;
        }

        // Keeps the canvas raised so the shrinking panel still draws above other canvases.
        ApplyCanvasPriority(true);
        PlayPresentation(false);

        // Waits frame by frame until AnimateScale clears _scaleAnimation at the end of the shrink.
        while (_scaleAnimation != null)
        {
            yield return null;
        }

        HideAllTutorialObjects();
        _currentTutorial = null;
        _currentExplanationIndex = 0;
        // Passing false for animation resets the scale to rest instead of starting another
        // animation.
        SetVisible(false, false);
        RefreshNavigationButtons();
        _hideAnimation = null;

        TutorialHidden?.Invoke(previousTutorialId);
    }

    public void Next()
    {
        // With 4 pages the last index is 3, so Next at 3 does nothing; neither direction wraps
        // around.
        if (_currentTutorial == null || _currentExplanationIndex >= _currentTutorial.explanations.Count - 1)
        {
            return;
        }

        _currentExplanationIndex++;
        RefreshExplanationState();
    }

    public void Back()
    {
        if (_currentTutorial == null || _currentExplanationIndex <= 0)
        {
            return;
        }

        _currentExplanationIndex--;
        RefreshExplanationState();
    }

    public void RebuildTutorialCache()
    {
        // Bindings are rebuilt from scratch; with autoDiscoverTutorials off the list stays empty
        // afterwards, leaving nothing to show.
        _initialized = false;
        tutorials.Clear();
        Initialize();
    }

    private void Initialize()
    {
        // Runs once per enable; OnDisable and RebuildTutorialCache clear the flag to force a
        // rerun.
        if (_initialized)
        {
            return;
        }

        if (tutorialsRoot == null)
        {
            // Transform.Find checks direct children only, while FindChildRecursive searches the
            // whole subtree.
            tutorialsRoot = transform.Find("Tutorials");
        }

        if (screenReferencePointsRoot == null)
        {
            screenReferencePointsRoot = transform.Find("ScreenReferencePoints");
        }

        if (tutorialContainer == null)
        {
            Transform container = FindChildRecursive(transform, "Tutorial_Container");
            tutorialContainer = container != null ? container.GetComponent<RectTransform>() : null;
        }

        if (animationTarget == null)
        {
            // Falls back to the container, then to this object's own transform.
            animationTarget = tutorialContainer != null ? tutorialContainer : transform;
        }

        if (animationTarget != null)
        {
            // Whatever scale the target has at setup becomes the resting scale for all later
            // animations.
            _animationTargetVisibleScale = animationTarget.localScale;
        }

        if (tutorialTitleContainer == null)
        {
            tutorialTitleContainer = FindChildRecursive(transform, "TutorialTitleContainer");
        }

        if (explanationContainer == null)
        {
            explanationContainer = FindChildRecursive(transform, "ExplanationContainer");
        }

        if (panelCanvasGroup == null)
        {
            panelCanvasGroup = GetComponent<CanvasGroup>();
            if (panelCanvasGroup == null)
            {
                // A CanvasGroup is added if missing, so SetVisible fades by alpha rather than
                // deactivating the GameObject.
                panelCanvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }

        if (panelCanvas == null)
        {
            panelCanvas = GetComponent<Canvas>();
        }

        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        if (panelCanvas != null)
        {
            // Captured at each initialization and restored whenever the panel is hidden.
            _originalSortingOrder = panelCanvas.sortingOrder;
        }

        if (backButton == null)
        {
            backButton = FindButton("BackButton");
        }

        if (nextButton == null)
        {
            nextButton = FindButton("NextButton");
        }

        // Close buttons are looked up only when none were assigned: a child named CloseButton,
        // else one named ParrotButton, giving at most one button.
        if (closeButtons == null || closeButtons.Length == 0)
        {
            Button closeButton = FindButton("CloseButton");
            if (closeButton == null)
            {
                closeButton = FindButton("ParrotButton");
            }

            if (closeButton != null)
            {
                closeButtons = new[] { closeButton };
            }
        }

        // Discovery requires tutorialsRoot even when it then scans explanationContainer instead.
        if (autoDiscoverTutorials && tutorialsRoot != null)
        {
            DiscoverTutorials();
        }

        // BuildLookup runs whether or not discovery ran, so inspector bindings are indexed too.
        BuildLookup();
        WireButtons();
        _initialized = true;
    }

    private void DiscoverTutorials()
    {
        // With an explanation container, each direct child of it is a tutorial; otherwise
        // tutorials are found anywhere below tutorialsRoot.
        if (explanationContainer != null)
        {
            DiscoverTutorialsFromContainers();
            return;
        }

        DiscoverTutorialsFromDescendants();
    }

    private void DiscoverTutorialsFromContainers()
    {
        tutorials.Clear();

        foreach (Transform child in explanationContainer)
        {
            // A child counts as a tutorial only if some descendant carries explanationPrefix;
            // layout objects are skipped by name.
            if (child == null || IsInfrastructureObject(child) || !HasExplanationDescendant(child))
            {
                continue;
            }

            TutorialBinding binding = new TutorialBinding
            {
                tutorialId = child.name,
                screenReferencePoint = FindScreenReferencePoint(child.name)
            };
            binding.tutorialObjects.Add(child.gameObject);

            // A title object with the same name under tutorialTitleContainer is shown and hidden
            // together with the tutorial.
            Transform title = FindDirectChild(tutorialTitleContainer, child.name);
            if (title != null)
            {
                binding.tutorialObjects.Add(title.gameObject);
            }

            AddExplanations(child, binding.explanations);
            SortExplanations(binding.explanations);
            tutorials.Add(binding);
        }
    }

    private void DiscoverTutorialsFromDescendants()
    {
        Dictionary<string, TutorialBinding> discovered = new Dictionary<string, TutorialBinding>(StringComparer.Ordinal);
        List<Transform> tutorialRoots = new List<Transform>();

        // GetComponentsInChildren(true) includes inactive objects and lists parents before their
        // children, so the outermost qualifying object becomes the tutorial and IsInsideAnyRoot
        // skips everything beneath it.
        foreach (Transform child in tutorialsRoot.GetComponentsInChildren<Transform>(true))
        {
            // Skips the root itself, layout objects, explanation pages, anything inside a found
            // tutorial, objects with no pages, and any later object reusing a found name, so the
            // first object with a name wins.
            if (child == tutorialsRoot ||
                IsInfrastructureObject(child) ||
                child.name.StartsWith(explanationPrefix, StringComparison.Ordinal) ||
                IsInsideAnyRoot(child, tutorialRoots) ||
                !HasExplanationDescendant(child) ||
                discovered.ContainsKey(child.name))
            {
                continue;
            }

            TutorialBinding binding = new TutorialBinding
            {
                tutorialId = child.name,
                screenReferencePoint = FindScreenReferencePoint(child.name)
            };
            binding.tutorialObjects.Add(child.gameObject);
            AddExplanations(child, binding.explanations);
            discovered.Add(child.name, binding);
            tutorialRoots.Add(child);
        }

        tutorials.Clear();
        tutorials.AddRange(discovered.Values);
        foreach (TutorialBinding binding in tutorials)
        {
            SortExplanations(binding.explanations);
        }
    }

    private void BuildLookup()
    {
        _tutorialsById.Clear();

        foreach (TutorialBinding binding in tutorials)
        {
            // Bindings with null or blank ids are left out of the lookup; for a duplicate id the
            // later binding replaces the earlier one.
            if (binding == null || string.IsNullOrEmpty(binding.tutorialId) || string.IsNullOrEmpty(binding.tutorialId.Trim()))
            {
                continue;
            }

            // Sorted here as well so inspector-made bindings, which never pass through discovery,
            // get page order.
            SortExplanations(binding.explanations);
            _tutorialsById[binding.tutorialId] = binding;
        }
    }

    private void WireButtons()
    {
        // Listeners are removed before being added because Initialize can run several times on the
        // same buttons; without this a press would fire Back, Next or Hide more than once.
        RemoveButtonListeners();

        if (backButton != null)
        {
            backButton.onClick.AddListener(OnBackButtonPressed);
        }

        if (nextButton != null)
        {
            nextButton.onClick.AddListener(OnNextButtonPressed);
        }

        if (closeButtons == null)
        {
            return;
        }

        foreach (Button button in closeButtons)
        {
            if (button != null)
            {
                button.onClick.AddListener(OnCloseButtonPressed);
            }
        }
    }

    private void RemoveButtonListeners()
    {
        if (backButton != null)
        {
            backButton.onClick.RemoveListener(OnBackButtonPressed);
        }

        if (nextButton != null)
        {
            nextButton.onClick.RemoveListener(OnNextButtonPressed);
        }

        if (closeButtons == null)
        {
            return;
        }

        foreach (Button button in closeButtons)
        {
            if (button != null)
            {
                button.onClick.RemoveListener(OnCloseButtonPressed);
            }
        }
    }

    private void OnBackButtonPressed()
    {
        // The sound plays even when Back or Next is already at the end and does nothing.
        PlayClip(navigationClip);
        Back();
    }

    private void OnNextButtonPressed()
    {
        PlayClip(navigationClip);
        Next();
    }

    private void OnCloseButtonPressed()
    {
        PlayClip(closeClip);
        Hide();
    }

    private void RefreshExplanationState()
    {
        if (_currentTutorial == null)
        {
            return;
        }

        // Only the page whose list position equals the current index is active; with no pages
        // nothing is activated.
        for (int index = 0; index < _currentTutorial.explanations.Count; index++)
        {
            SetActive(_currentTutorial.explanations[index], index == _currentExplanationIndex);
        }

        MoveContainerToCurrentExplanationReferencePoint();

        RefreshNavigationButtons();
        ExplanationChanged?.Invoke(_currentTutorial.tutorialId, _currentExplanationIndex);
    }

    private void MoveContainerToReferencePoint(TutorialBinding tutorial)
    {
        if (!moveContainerToScreenReferencePoint || tutorialContainer == null || tutorial == null || tutorial.screenReferencePoint == null)
        {
            return;
        }

        tutorialContainer.position = tutorial.screenReferencePoint.position;
    }

    private void MoveContainerToCurrentExplanationReferencePoint()
    {
        if (!moveContainerToScreenReferencePoint || tutorialContainer == null || _currentTutorial == null)
        {
            return;
        }

        // Looks for a child named prefix plus list position under the tutorial's reference point:
        // if the pages are Explanation_1 and Explanation_2, page 0 looks for "Explanation_0", not
        // "Explanation_1".
        RectTransform explanationReferencePoint = FindExplanationScreenReferencePoint(_currentTutorial.tutorialId, _currentExplanationIndex);
        if (explanationReferencePoint != null)
        {
            tutorialContainer.position = explanationReferencePoint.position;
            return;
        }

        // Without a per-page point the container returns to the tutorial-level point if one
        // exists, so a page doesn't keep the previous page's position.
        MoveContainerToReferencePoint(_currentTutorial);
    }

    private void RefreshNavigationButtons()
    {
        int explanationCount = _currentTutorial != null ? _currentTutorial.explanations.Count : 0;
        // Buttons show only with two or more pages: with 3 pages, index 0 shows only Next, index 2
        // only Back, index 1 both; after hiding the count is 0 and both are hidden.
        SetActive(backButton != null ? backButton.gameObject : null, explanationCount > 1 && _currentExplanationIndex > 0);
        SetActive(nextButton != null ? nextButton.gameObject : null, explanationCount > 1 && _currentExplanationIndex < explanationCount - 1);
    }

    private bool ShouldAutoHideForPanelConflicts()
    {
        return hideWhenOtherPanelsOpen && IsShowing;
    }

    private bool IsPanelOpeningEvent(UIEventTypes eventType)
    {
        // UI event types that count as another panel opening; every other type leaves the tutorial
        // open.
        switch (eventType)
        {
            case UIEventTypes.Open:
            case UIEventTypes.OpenAudio:
            case UIEventTypes.OpenMissionsPanel:
            case UIEventTypes.TravelToSun:
            case UIEventTypes.TravelToWater:
            case UIEventTypes.TravelToFire:
            case UIEventTypes.TravelToEarth:
            case UIEventTypes.ConfirmDestination:
            case UIEventTypes.OpenForge:
            case UIEventTypes.ShowQuests:
            case UIEventTypes.OpenMinimap:
            case UIEventTypes.OpenFarm:
                return true;
            default:
                return false;
        }
    }

    private bool IsInsideAnyRoot(Transform child, List<Transform> roots)
    {
        foreach (Transform root in roots)
        {
            // IsChildOf is also true when child is the root itself.
            if (child.IsChildOf(root))
            {
                return true;
            }
        }

        return false;
    }

    private bool IsPanelOpeningEvent(MinigameTutorialType eventType)
    {
        return eventType == MinigameTutorialType.Open ||
               eventType == MinigameTutorialType.OpeningDelayed ||
               eventType == MinigameTutorialType.ShowPanelPopUp;
    }

    private bool IsPanelOpeningEvent(string eventName)
    {
        if (string.IsNullOrEmpty(eventName))
        {
            return false;
        }

        // Names compare exactly and case-sensitively against this fixed list, spelled as they
        // stand.
        return eventName == "MinimapOpened" ||
               eventName == "MinimapOpenning" ||
               eventName == "StoreOpens" ||
               eventName == "inventoryOpenning" ||
               eventName == "Pause";
    }

    private void HideAllTutorialObjects()
    {
        // Turns off every tutorial's objects, not only the current one, so at most one tutorial is
        // active after Show.
        foreach (TutorialBinding tutorial in tutorials)
        {
            foreach (GameObject tutorialObject in tutorial.tutorialObjects)
            {
                SetActive(tutorialObject, false);
            }
        }
    }

    private void SetVisible(bool visible, bool animatePresentation = true)
    {
        // Without a CanvasGroup, visibility toggles the whole GameObject; deactivating it also
        // runs OnDisable, which stops event listening and clears _initialized.
        if (panelCanvasGroup == null)
        {
            ApplyCanvasPriority(visible);
            gameObject.SetActive(visible);
            return;
        }

        panelCanvasGroup.alpha = visible ? 1f : 0f;
        panelCanvasGroup.interactable = visible;
        panelCanvasGroup.blocksRaycasts = visible;
        ApplyCanvasPriority(visible);

        // When hiding without animation the scale snaps back to rest so a partly shrunk target
        // does not carry into the next show.
        if (animatePresentation)
        {
            PlayPresentation(visible);
        }
        else if (!visible && animationTarget != null)
        {
            animationTarget.localScale = _animationTargetVisibleScale;
        }
    }

    private void PlayPresentation(bool visible)
    {
        // Without a scale animation the show clip plays directly; with one, AnimateScale plays it.
        // No sound plays for hiding here.
        if (!animateScale || animationTarget == null)
        {
            if (visible)
            {
                PlayClip(showClip);
            }

            return;
        }

        // Any running scale animation is stopped so two coroutines never write localScale at once.
        if (_scaleAnimation != null)
        {
            StopCoroutine(_scaleAnimation);
        }

        _scaleAnimation = StartCoroutine(AnimateScale(visible));
    }

    private IEnumerator AnimateScale(bool visible)
    {
        if (visible)
        {
            PlayClip(showClip);
            animationTarget.localScale = _animationTargetVisibleScale * hiddenScale;
            // Grows from 0.86× to 1.04× over 65% of the duration, then settles to 1× over the
            // other 35%; with 0.18 s that is about 0.117 s and 0.063 s. Max(0.01, ...) keeps each
            // duration positive.
            yield return ScaleOverTime(_animationTargetVisibleScale * hiddenScale, _animationTargetVisibleScale * overshootScale, Mathf.Max(0.01f, showScaleDuration * 0.65f));
            yield return ScaleOverTime(_animationTargetVisibleScale * overshootScale, _animationTargetVisibleScale, Mathf.Max(0.01f, showScaleDuration * 0.35f));
        }
        else
        {
            // Shrinks from the current scale, which may be mid-animation, to hiddenScale.
            yield return ScaleOverTime(animationTarget.localScale, _animationTargetVisibleScale * hiddenScale, Mathf.Max(0.01f, hideScaleDuration));
        }

        // Clearing the handle is what ends HideAnimated's wait loop.
        _scaleAnimation = null;
    }

    private IEnumerator ScaleOverTime(Vector3 from, Vector3 to, float duration)
    {
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            float normalizedTime = Mathf.Clamp01(elapsed / duration);
            // Cubic ease-out: quick start, slow finish; at half the time the progress is 1 − 0.5³
            // = 0.875.
            float easedTime = 1f - Mathf.Pow(1f - normalizedTime, 3f);
            animationTarget.localScale = Vector3.LerpUnclamped(from, to, easedTime);
            yield return null;
        }

        // Ensures the target value is set exactly once the time is up.
        animationTarget.localScale = to;
    }

    private void PlayClip(AudioClip clip)
    {
        if (audioSource == null || clip == null)
        {
            return;
        }

        // PlayOneShot lets clips overlap instead of cutting off one still playing.
        audioSource.PlayOneShot(clip);
    }

    private void ApplyCanvasPriority(bool visible)
    {
        if (!raiseCanvasWhileVisible || panelCanvas == null)
        {
            return;
        }

        panelCanvas.sortingOrder = visible ? visibleSortingOrder : _originalSortingOrder;
    }

    private bool IsInfrastructureObject(Transform child)
    {
        // Layout objects matched by exact name; discovery never treats them as tutorials.
        return child.name == "Tutorial_Container" ||
               child.name == "TutorialTitleContainer" ||
               child.name == "ExplanationContainer" ||
               child.name == "Back/Next_Buttons" ||
               child.name == "BackButton" ||
               child.name == "NextButton";
    }

    private Button FindButton(string buttonName)
    {
        Transform buttonTransform = FindChildRecursive(transform, buttonName);
        return buttonTransform != null ? buttonTransform.GetComponent<Button>() : null;
    }

    private RectTransform FindScreenReferencePoint(string tutorialId)
    {
        if (screenReferencePointsRoot == null)
        {
            return null;
        }

        // Only direct children are matched; returns null if the match has no RectTransform.
        foreach (Transform child in screenReferencePointsRoot)
        {
            if (child.name == tutorialId)
            {
                return child.GetComponent<RectTransform>();
            }
        }

        return null;
    }

    private RectTransform FindExplanationScreenReferencePoint(string tutorialId, int explanationIndex)
    {
        RectTransform tutorialReferencePoint = FindScreenReferencePoint(tutorialId);
        if (tutorialReferencePoint == null)
        {
            return null;
        }

        string explanationReferencePointName = $"{explanationPrefix}{explanationIndex}";
        foreach (Transform child in tutorialReferencePoint)
        {
            if (child.name == explanationReferencePointName)
            {
                return child.GetComponent<RectTransform>();
            }
        }

        return null;
    }

    private Transform FindChildRecursive(Transform root, string childName)
    {
        // Depth-first: a match deep in an earlier sibling's subtree wins over a shallower one
        // under a later sibling.
        foreach (Transform child in root)
        {
            if (child.name == childName)
            {
                return child;
            }

            Transform match = FindChildRecursive(child, childName);
            if (match != null)
            {
                return match;
            }
        }

        return null;
    }

    private Transform FindDirectChild(Transform root, string childName)
    {
        if (root == null)
        {
            return null;
        }

        foreach (Transform child in root)
        {
            if (child.name == childName)
            {
                return child;
            }
        }

        return null;
    }

    private bool HasExplanationDescendant(Transform root)
    {
        // Includes inactive descendants, so hidden pages still count.
        foreach (Transform child in root.GetComponentsInChildren<Transform>(true))
        {
            if (child != root && child.name.StartsWith(explanationPrefix, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }

    private void AddExplanations(Transform root, List<GameObject> explanations)
    {
        foreach (Transform child in root.GetComponentsInChildren<Transform>(true))
        {
            // The root itself is added if its name starts with the prefix; Contains keeps a page
            // from being added twice.
            if (child.name.StartsWith(explanationPrefix, StringComparison.Ordinal) && !explanations.Contains(child.gameObject))
            {
                explanations.Add(child.gameObject);
            }
        }
    }

    private void SortExplanations(List<GameObject> explanations)
    {
        // Sorts by the number after the prefix, so Explanation_10 comes after Explanation_2, not
        // before it as plain text would. List.Sort is not stable, so pages with equal or
        // unparsable numbers have no fixed order.
        explanations.Sort((left, right) => GetExplanationIndex(left).CompareTo(GetExplanationIndex(right)));
    }

    private int GetExplanationIndex(GameObject explanation)
    {
        if (explanation == null)
        {
            return int.MaxValue;
        }

        // Discovery filters on explanationPrefix, but inspector-made bindings may hold shorter
        // names, which sort last.
        if (explanation.name.Length < explanationPrefix.Length)
        {
            return int.MaxValue;
        }

        string indexText = explanation.name.Substring(explanationPrefix.Length);
        // A non-numeric suffix such as "Explanation_A" also sorts to the end as int.MaxValue.
        return int.TryParse(indexText, out int index) ? index : int.MaxValue;
    }

    private void SetActive(GameObject target, bool active)
    {
        // Skips null targets and calls that would not change the object's own active state.
        if (target != null && target.activeSelf != active)
        {
            target.SetActive(active);
        }
    }

    /// <summary>
    /// Serializable so bindings can be edited in the inspector list; both object lists start empty
    /// so discovery can add to them directly.
    /// </summary>
    [Serializable]
    private class TutorialBinding
    {
        public string tutorialId;
        public RectTransform screenReferencePoint;
        /// <summary>
        /// tutorialObjects are switched together on show and hide, explanations one at a time by
        /// page index.
        /// </summary>
        public List<GameObject> tutorialObjects = new List<GameObject>();
        public List<GameObject> explanations = new List<GameObject>();
    }
}
