/*
 * Runs the game's onboarding tutorial in two tracks. One is a fixed sequence of dependent steps
 * (inventory, then map) that `Update` polls until each reports complete. The other is a set of
 * independent steps, started by id from dialogue Lua or from code, which execute only when
 * activated and when closed. The view state is set up lazily by the first activation call, not on
 * enable. Any scene references left unassigned are found by searching the scene. The Lua functions
 * stay registered only while the component is enabled.
 */
using System;
using System.Collections.Generic;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.InventoryEngine;
using Object = UnityEngine.Object;

public class OnBoardingController : MonoBehaviour
{
    /// <summary>
    /// When true, `OnEnable` calls `DisableOnboarding`, which deactivates this GameObject, and
    /// every public entry point that checks the flag returns early.
    /// </summary>
    [Header("Configuration")]
    [SerializeField] private bool isOnboardingDisabled = false;

    [Space]
    [SerializeField] private InventoryInputManager inventoryInputManager;
    /// <summary>
    /// Serialized references may be left empty; `ResolveReferences` fills only the null ones by
    /// searching the scene, including inactive objects.
    /// </summary>
    [SerializeField] private InventoryItem weaponReference;
    [SerializeField] private BaseElementInteractable pomiButton;
    [SerializeField] private BaseElementInteractable closeMapButton;

    [SerializeField] private Teleporter teleporter;
    [SerializeField] private Button closeTeleportButton;

    [SerializeField] private MinimapMissionUIView minimapMissionUIView;

    private OnBoardingView onBoardingView;

    /// <summary>
    /// Dependent sequence indexed by `CurrentTutorialStep`; list order is the order the player goes
    /// through them.
    /// </summary>
    private List<ITutorialStep> steps;
    private List<ITutorialStep> independentSteps;
    /// <summary>
    /// Keys are activation ids as sent from dialogue; each must point at the matching entry of
    /// `independentSteps`.
    /// </summary>
    private Dictionary<int, ITutorialStep> independentStepsByActivationId;
    /// <summary>
    /// Translates old list positions 0–4 into activation ids, e.g. legacy 2 → id 8 →
    /// `TeleportSteps`.
    /// </summary>
    private Dictionary<int, int> legacyIndependentStepIndexMap;

    /// <summary>
    /// Activation keys already started; `ActivateStep` ignores a repeat until `CloseOnboarding` or
    /// `DisableOnboarding` clears the set.
    /// </summary>
    private HashSet<int> activatedSteps = new HashSet<int>();

    public Action OnInvestmentOpen;

    private ITutorialStep currentTutorial;
    private ITutorialStep currentIndependentTutorial;

    private bool isEnabled;

    /// <summary>
    /// Set once the first activation has called `Initialize`; cleared by `OnEnable` and
    /// `CloseOnboarding` so the next activation reinitializes the view.
    /// </summary>
    private bool isInitializing; 
    
    /// <summary>
    /// Indication index handed to the view; `ActivateDependentStep` starts it at 1 while
    /// `CurrentTutorialStep` starts at 0, so the two stay one apart.
    /// </summary>
    public int CurrentStep { get; set; }
    /// <summary>
    /// Index into `steps`; reaching `steps.Count` ends the dependent track.
    /// </summary>
    public int CurrentTutorialStep { get; set; }

    private void Awake()
    {
        // LeanTween is given room for 800 simultaneous tweens before any step animates.
        LeanTween.init(800); 
        
        // Only null fields are searched, so calling this again on enable keeps earlier results and
        // inspector assignments.
        ResolveReferences();
    }

    private void OnEnable()
    {
        if (isOnboardingDisabled)
        {
            DisableOnboarding();
            return;
        }

        ResolveReferences();
        // Step objects are rebuilt on every enable, so their internal progress starts fresh each
        // time.
        InitializeSteps();
        isInitializing = false;

        // The lambda only selects the `double` overload, because Lua hands numbers over as
        // doubles; the call is bound to this instance.
        Lua.RegisterFunction("ActivateStepFromDialogue", this,
            SymbolExtensions.GetMethodInfo((OnBoardingController x) => x.ActivateStepFromDialogue(0.0)));
        Lua.RegisterFunction("CloseStepFromDialogue", this,
            SymbolExtensions.GetMethodInfo((OnBoardingController x) => x.CloseStepFromDialogue()));
    }

    /// <summary>
    /// Requires an `OnBoardingView` on the same GameObject; without one it logs and returns with
    /// `isEnabled` still false.
    /// </summary>
    private void Initialize(int _currentStep)
    {
        if (isOnboardingDisabled)
        {
            return;
        }

        onBoardingView = GetComponent<OnBoardingView>();
        if (onBoardingView == null)
        {
            Debug.LogWarning($"OnBoardingController on {name} is missing OnBoardingView.", this);
            return;
        }

        onBoardingView.Initialize();
        CurrentStep = _currentStep;
        CurrentTutorialStep = _currentStep;
        currentTutorial = null;
        currentIndependentTutorial = null;
        isEnabled = true;
        // Ensures the GameObject is active so `Update` can poll the dependent step.
        gameObject.SetActive(true);
    }

    private void InitializeSteps()
    {
        ResolveReferences();
        // May be null if no "Player"-tagged object has a `CharacterMovement`; the movement and
        // attack steps receive it as is.
        var characterMovement = FindCharacterMovementWithTag("Player");
        onBoardingView = GetComponent<OnBoardingView>();

        // The integer given to each step is the indication id it shows; four `MapSteps` share the
        // map button but use different ids.
        steps = new List<ITutorialStep>
        {
            new InventorySteps(onBoardingView, weaponReference, 1, this, OnStepComplete),
            new MapSteps(onBoardingView, pomiButton, 5, minimapMissionUIView, this, OnStepComplete),
            new MapSteps(onBoardingView, pomiButton, 6, minimapMissionUIView, this, OnStepComplete),
            new MapSteps(onBoardingView, pomiButton, 7, minimapMissionUIView, this, OnStepComplete),
            new MapSteps(onBoardingView, pomiButton, 23, minimapMissionUIView, this, OnStepComplete),
            new MapSteps(onBoardingView, pomiButton, 24, minimapMissionUIView, this, OnStepComplete),
        };

        independentSteps = new List<ITutorialStep>
        {
            new PlayerMovementSteps(characterMovement, CloseIndependentStep, onBoardingView, 0),
            new InteractionStep(onBoardingView, 11),
            new TeleportSteps(onBoardingView, teleporter, 8, closeTeleportButton, CloseIndependentStep),
            new PlayerAttackSteps(characterMovement, onBoardingView, 10, CloseIndependentStep),
            new investmentsSteps(onBoardingView, 12, this, CloseIndependentStep),
        };

        // Entry order must match `independentSteps` positions, since values are taken by index.
        independentStepsByActivationId = new Dictionary<int, ITutorialStep>
        {
            { 0, independentSteps[0] },
            { 11, independentSteps[1] },
            { 8, independentSteps[2] },
            { 10, independentSteps[3] },
            { 12, independentSteps[4] },
        };

        legacyIndependentStepIndexMap = new Dictionary<int, int>
        {
            { 0, 0 },
            { 1, 11 },
            { 2, 8 },
            { 3, 10 },
            { 4, 12 },
        };
    }

    /// <summary>
    /// The map button is looked up as "MapButton" first and "PomiButton" only if that fails.
    /// </summary>
    private void ResolveReferences()
    {
        if (inventoryInputManager == null)
        {
            inventoryInputManager = FindObjectOfType<InventoryInputManager>(true);
        }

        if (pomiButton == null)
        {
            pomiButton = FindBaseElementInteractableByName("MapButton");
            if (pomiButton == null)
            {
                pomiButton = FindBaseElementInteractableByName("PomiButton");
            }
        }

        if (closeMapButton == null)
        {
            closeMapButton = FindBaseElementInteractableByName("CloseMapButton");
        }

        if (teleporter == null)
        {
            teleporter = FindObjectOfType<Teleporter>(true);
        }

        if (closeTeleportButton == null)
        {
            closeTeleportButton = FindTeleportCloseButton();
        }

        if (minimapMissionUIView == null)
        {
            minimapMissionUIView = FindObjectOfType<MinimapMissionUIView>(true);
        }
    }

    /// <summary>
    /// Returns the first object with an exact, case-sensitive name match in the order
    /// `FindObjectsOfType` lists them, or null.
    /// </summary>
    private BaseElementInteractable FindBaseElementInteractableByName(string objectName)
    {
        var interactables = FindObjectsOfType<BaseElementInteractable>(true);
        foreach (var interactable in interactables)
        {
            if (interactable != null && interactable.name == objectName)
            {
                return interactable;
            }
        }

        return null;
    }

    /// <summary>
    /// Picks the first child `Button` under the teleporter UI whose name contains "Close", "Exit"
    /// or "ButtonX" (case-sensitive), or null if there is no UI or no match.
    /// </summary>
    private Button FindTeleportCloseButton()
    {
        var teleporterUI = FindObjectOfType<TeleporterUIView>(true);
        if (teleporterUI == null)
        {
            return null;
        }

        var buttons = teleporterUI.GetComponentsInChildren<Button>(true);
        foreach (var button in buttons)
        {
            if (button == null)
            {
                continue;
            }

            var objectName = button.name;
            if (objectName.Contains("Close") || objectName.Contains("Exit") || objectName.Contains("ButtonX"))
            {
                return button;
            }
        }

        return null;
    }

    private void Update()
    {
        if (isOnboardingDisabled)
        {
            return;
        }

        if (!isEnabled || currentTutorial == null)
        {
            return;
        }

        // The step is executed every frame and its completion is checked right after, so a step
        // can finish within the frame it is executed.
        currentTutorial.Execute();
        
        if (currentTutorial.IsComplete && currentTutorial != null)
        {
            OnStepComplete();
        }
    }

    /// <summary>
    /// Past the end of `steps` the dependent track is switched off instead of indexing out of
    /// range.
    /// </summary>
    private void SetCurrentStep()
    {
        if (isOnboardingDisabled)
        {
            return;
        }

        if (CurrentTutorialStep < steps.Count)
        {
            currentTutorial = steps[CurrentTutorialStep];
            EnableIndication(true);
        }
        else
        {
            currentTutorial = null;
            isEnabled = false;
        }
    }

    /// <summary>
    /// Example: finishing the inventory step with `CurrentStep` 1 gives `CurrentTutorialStep` 1
    /// (map id 5) and a transition to step 2. Finishing the sixth step makes the index 6 =
    /// `steps.Count`, which hides the indication.
    /// </summary>
    private void OnStepComplete()
    {
        CurrentStep++;
        CurrentTutorialStep++;
        
        // Ensure onBoardingView is not null
        if (onBoardingView == null)
        {
            onBoardingView = GetComponent<OnBoardingView>();
        }
        
        if (CurrentTutorialStep < steps.Count)
        {
            currentTutorial = steps[CurrentTutorialStep];
            // While an independent step is still showing, the next dependent step is selected but
            // its view transition is skipped.
            if (currentIndependentTutorial != null && !currentIndependentTutorial.IsComplete)
            {
                return;
            }

            onBoardingView.TransitionToStep(CurrentStep, null);
        }
        else
        {
            currentTutorial = null;
            isEnabled = false;
            onBoardingView.EnableIndication(false);
        }
    }

    /// <summary>
    /// Tweens are cancelled first so a previous indication's animation stops before the new one is
    /// built; `SetIndication` must run before `Initialize`.
    /// </summary>
    private void EnableIndication(bool value)
    {
        if (onBoardingView == null)
        {
            onBoardingView = GetComponent<OnBoardingView>();
        }

        // Cancel any ongoing animations or LeanTweens
        onBoardingView.CancelLeanTweens();

        if (value)
        {
            // Rebuild and enable indication
            onBoardingView.SetIndication(CurrentStep);
            onBoardingView.Initialize();
        }
        else
        {
            onBoardingView.EnableIndication(false);
        }
    }
    
    /// <summary>
    /// Entry point for C# callers; the `double` overload below serves Lua.
    /// </summary>
    public void ActivateStepFromDialogue(int step)
    {
        ActivateStep(step);
    }

    public void ActivateStepFromDialogue(double step)
    {
        // The cast truncates toward zero, e.g. 8.9 becomes step 8.
        ActivateStepFromDialogue((int)step);
    }

    public void CloseStepFromDialogue()
    {
        CloseIndependentStep();
    }

    /// <summary>
    /// Flow: lazy view setup, id resolution, and two skips (a key already used, or the same step
    /// still running). Any other open independent step is closed before the new one is reset to
    /// incomplete, executed once to show it, and its key recorded. `isInitializing` is set even
    /// when `Initialize` bailed for a missing view.
    /// </summary>
    public void ActivateStep(int value)
    {
        if (isOnboardingDisabled)
        {
            return;
        }

        if (!isInitializing)
        {
            Initialize(0);
            isInitializing = true;
        }

        if (TryResolveIndependentStep(value, out var tutorialStep, out var resolvedActivationKey))
        {
            if (activatedSteps.Contains(resolvedActivationKey))
            {
                return;
            }

            if (currentIndependentTutorial == tutorialStep && !tutorialStep.IsComplete)
            {
                return;
            }

            if (currentIndependentTutorial != null && !currentIndependentTutorial.IsComplete)
            {
                CloseIndependentStep();
            }

            currentIndependentTutorial = tutorialStep;
            currentIndependentTutorial.IsComplete = false;
            currentIndependentTutorial.Execute();
            activatedSteps.Add(resolvedActivationKey);
        }
        else
        {
            Debug.LogError($"Invalid independent step activation: {value}");
        }
    }

    /// <summary>
    /// Order of lookup: direct id, then legacy index, then a fresh `InteractionStep` if the view
    /// has an indication for that value. Examples: 8 matches directly; 1 maps to 11; 5 falls
    /// through to a new `InteractionStep` on each call, keyed 5. Failure yields null and key -1.
    /// </summary>
    private bool TryResolveIndependentStep(int value, out ITutorialStep tutorialStep, out int activationKey)
    {
        if (independentStepsByActivationId != null &&
            independentStepsByActivationId.TryGetValue(value, out tutorialStep))
        {
            activationKey = value;
            return true;
        }

        if (legacyIndependentStepIndexMap != null &&
            legacyIndependentStepIndexMap.TryGetValue(value, out var mappedActivationId) &&
            independentStepsByActivationId != null &&
            independentStepsByActivationId.TryGetValue(mappedActivationId, out tutorialStep))
        {
            activationKey = mappedActivationId;
            return true;
        }

        if (onBoardingView == null)
        {
            onBoardingView = GetComponent<OnBoardingView>();
        }

        if (onBoardingView != null && onBoardingView.HasIndication(value))
        {
            tutorialStep = new InteractionStep(onBoardingView, value);
            activationKey = value;
            return true;
        }

        tutorialStep = null;
        activationKey = -1;
        return false;
    }
    
    /// <summary>
    /// Ignored while a dependent step is running. Otherwise it restarts the sequence from
    /// `steps[0]` with indication 1, and the `Initialize(1)` counter values are immediately
    /// overwritten.
    /// </summary>
    public void ActivateDependentStep()
    {
        if (isOnboardingDisabled)
        {
            return;
        }

        if (isEnabled && currentTutorial != null)
        {
            return;
        }

        if (!isInitializing)
        {
            Initialize(1);
            isInitializing = true;
        }

        CurrentStep = 1;
        CurrentTutorialStep = 0;
        SetCurrentStep();
    }

    /// <summary>
    /// Marks the step complete and executes it once so it can hide itself. The reference stays, so
    /// later checks read its `IsComplete`.
    /// </summary>
    public void CloseIndependentStep()
    {
        if (currentIndependentTutorial != null)
        {
            currentIndependentTutorial.IsComplete = true;
            currentIndependentTutorial.Execute();
        }
    }

    public void CloseOnboarding()
    {
        if (isOnboardingDisabled)
        {
            return;
        }

        // The dependent step is told it was closed and executed once so it can react before the
        // reference is dropped.
        if (currentTutorial != null && !currentTutorial.IsComplete)
        {
            currentTutorial.IsClosed = true;
            currentTutorial.Execute();
        }

        if (currentIndependentTutorial != null && !currentIndependentTutorial.IsComplete)
        {
            CloseIndependentStep();
        }
        
        onBoardingView.CancelLeanTweens();
        isInitializing = false;
        currentTutorial = null;
        currentIndependentTutorial = null;
        isEnabled = false;
        // Clearing the set lets every independent step be activated again.
        activatedSteps.Clear();
    }
    
    /// <summary>
    /// Deactivating the GameObject triggers `OnDisable`, which unregisters the Lua functions; the
    /// flag keeps later calls inert.
    /// </summary>
    public void DisableOnboarding()
    {
        if (onBoardingView == null)
        {
            onBoardingView = GetComponent<OnBoardingView>();
        }

        isOnboardingDisabled = true;
        isEnabled = false;
        currentTutorial = null;
        currentIndependentTutorial = null;
        activatedSteps.Clear();
        onBoardingView.EnableIndication(false);
        onBoardingView.CancelLeanTweens();

        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Forwards to whoever subscribed to `OnInvestmentOpen`; does nothing when there are no
    /// subscribers.
    /// </summary>
    public void InvestmentOpen()
    {
        OnInvestmentOpen?.Invoke();
    }
    
    /// <summary>
    /// Returns the first tagged object that has a `CharacterMovement`, or null.
    /// </summary>
    private CharacterMovement FindCharacterMovementWithTag(string tag)
    {
        var playerObjects = GameObject.FindGameObjectsWithTag(tag);

        foreach (var playerObject in playerObjects)
        {
            var characterMovement = playerObject.GetComponent<CharacterMovement>();
            if (characterMovement != null)
            {
                return characterMovement;
            }
        }

        return null;
    }
    
    private void OnDisable()
    {
        StopAllCoroutines();

        if (onBoardingView != null)
        {
            onBoardingView.CancelLeanTweens();
        }

        // After unregistering, dialogue calls to these names no longer reach this instance.
        Lua.UnregisterFunction("ActivateStepFromDialogue");
        Lua.UnregisterFunction("CloseStepFromDialogue");
    }
}
