/*
 * Runs the level-two onboarding with the same dependent/independent split, but the dependent list
 * is empty and the only independent step is a `BankSteps` at index 0. `Initialize` therefore ends
 * the dependent track at once: `SetCurrentStep` finds index 0 not below a count of 0. Independent
 * steps are chosen by list position, executed once when activated and once more when closed via
 * `CloseStep`.
 */
using System.Collections.Generic;
using UnityEngine;

public class OnBoardingLevel2Controller : MonoBehaviour
{
    public int maxSteps;
    public int currentStep;

    private OnBoardingView onBoardingView;

    private List<ITutorialStep> steps;
    private List<ITutorialStep> independentSteps;

    private ITutorialStep currentTutorial;
    private ITutorialStep currentIndependentTutorial;

    private int currentTutorialStep;

    private bool isEnabled;
    public bool isOnboardingDisabled;

    /// <summary>
    /// Steps are rebuilt on every enable, resetting their state.
    /// </summary>
    private void OnEnable()
    {
        if (isOnboardingDisabled)
        {
            DisableOnboarding();
            return;
        }

        InitializeSteps();
    }

    /// <summary>
    /// Resets counters and the view, then selects the first dependent step; with the empty list
    /// this leaves `isEnabled` false.
    /// </summary>
    public void Initialize()
    {
        if (isOnboardingDisabled)
        {
            return;
        }

        onBoardingView = GetComponent<OnBoardingView>();
        onBoardingView.Initialize();
        currentStep = 0;
        currentTutorialStep = 0;
        currentTutorial = null;
        currentIndependentTutorial = null;
        isEnabled = true;
        gameObject.SetActive(true);
        SetCurrentStep();
    }
    
    private void InitializeSteps()
    {
        onBoardingView = GetComponent<OnBoardingView>();

        steps = new List<ITutorialStep>();

        independentSteps = new List<ITutorialStep>
        {
            new BankSteps(onBoardingView, 0, CloseStep),
        };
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

        // The step is polled each frame; completion immediately advances to the next one.
        currentTutorial.Execute();
        if (currentTutorial.IsComplete)
        {
            OnStepComplete();
        }
    }

    private void SetCurrentStep()
    {
        if (isOnboardingDisabled)
        {
            return;
        }

        if (currentTutorialStep < steps.Count)
        {
            currentTutorial = steps[currentTutorialStep];
            EnableIndication(true);
        }
        else
        {
            currentTutorial = null;
            isEnabled = false;
        }
    }

    /// <summary>
    /// The old indication is hidden before the counters advance and the next step's indication is
    /// built.
    /// </summary>
    private void OnStepComplete()
    {
        EnableIndication(false);
        currentStep++;
        currentTutorialStep++;
        SetCurrentStep();
    }

    private void EnableIndication(bool value)
    {
        if (onBoardingView == null)
        {
            onBoardingView = GetComponent<OnBoardingView>();
        }

        onBoardingView.CancelLeanTweens();

        if (value)
        {
            onBoardingView.SetIndication(currentStep);
            onBoardingView.Initialize();
        }
        else
        {
            onBoardingView.EnableIndication(value);
        }
    }

    /// <summary>
    /// Builds the steps lazily if `OnEnable` has not run yet. The value is a list index, so only 0
    /// is accepted here; anything else logs a warning. There is no guard against re-activating a
    /// step.
    /// </summary>
    public void ActivateStep(int value)
    {
        if (isOnboardingDisabled)
        {
            return;
        }

        if (independentSteps == null)
        {
            InitializeSteps();
        }

        if (value < 0 || value >= independentSteps.Count)
        {
            Debug.LogWarning($"{nameof(OnBoardingLevel2Controller)} on {name} received invalid step index {value}.", this);
            return;
        }

        currentIndependentTutorial = independentSteps[value];
        currentIndependentTutorial.IsComplete = false;
        currentIndependentTutorial.Execute();
    }

    public void CloseStep()
    {
        if (currentIndependentTutorial != null)
        {
            currentIndependentTutorial.IsComplete = true;
            currentIndependentTutorial.Execute();
        }
    }
    
    /// <summary>
    /// Only flags the dependent step as closed and finishes the independent one; counters and
    /// `isEnabled` are left as they are.
    /// </summary>
    public void CloseOnboarding()
    {
        if (isOnboardingDisabled)
        {
            return;
        }

        if (currentTutorial != null && !currentTutorial.IsComplete)
        {
            currentTutorial.IsClosed = true;
        }

        if (currentIndependentTutorial != null && !currentIndependentTutorial.IsComplete)
        {
            CloseStep();
        }
    }
    
    /// <summary>
    /// Sets the flag so later calls return early and hides any indication; the GameObject remains
    /// active.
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
        if (onBoardingView != null)
        {
            onBoardingView.EnableIndication(false);
        }

        gameObject.SetActive(true);
    }
}
