/*
 * Drives two onboarding tutorial steps that show hints through a shared OnBoardingView. BankSteps
 * runs a staged bank sequence: Execute subscribes to UIEvent messages and watches the dialogue Lua
 * variable Variable['Bank'] every update. A change hides the hint, and once the variable turns
 * true the watcher is removed and, after two half-second unscaled delays, hint 2 appears. A Select
 * event then shows hint 3, and a Mortgage event after that shows hint 4 and completes the step six
 * seconds later; a CloseBank event completes it at any stage. InteractionStep shows one hint for
 * four seconds, then closes the screen and marks itself complete.
 */
using MoreMountains.Tools;
using PixelCrushers.DialogueSystem;

public class BankSteps : ITutorialStep, MMEventListener<UIEvent>
{
    private OnBoardingView onBoardingView;
    /// <summary>
    /// Stage counter, also passed to the view to choose which hint to show. Step2, Step3 and Step4
    /// each act only when it holds 1, 2 and 3 respectively, so events that arrive out of order are
    /// ignored.
    /// </summary>
    private int steps;
    private System.Action onComplete;

    public BankSteps(OnBoardingView onBoardingView, int steps, System.Action onComplete)
    {
        this.onBoardingView = onBoardingView;
        this.steps = steps;
        this.onComplete = onComplete;
    }

    public bool IsComplete { get; set; }
    public bool IsClosed { get; set; }
    public void Execute()
    {
        if (IsComplete == false)
        {
            EventRegister.MMEventStartListening<UIEvent>(this);
            Step1();
        }
        else
        {
            EnableIndication(false);
            EventRegister.MMEventStopListening<UIEvent>(this);
            DialogueManager.RemoveLuaObserver("Variable['Bank']", LuaWatchFrequency.EveryUpdate, OnDialogueChange);
        }
        
    }

    private void Step1()
    {
        EnableIndication(true);
        // Watches the Lua variable every update. The observer is removed once it turns true or the
        // step ends.
        DialogueManager.AddLuaObserver("Variable['Bank']", LuaWatchFrequency.EveryUpdate, OnDialogueChange);
    }

    private void OnDialogueChange(LuaWatchItem luaWatchItem, PixelCrushers.DialogueSystem.Lua.Result newValue)
    {
        EnableIndication(false);

        // Every change counts, including a change to false, so Step2 sees 1 only when this was the
        // first change and the step was built with 0.
        steps++;

        if (newValue.AsBool)
        {

            DialogueManager.RemoveLuaObserver("Variable['Bank']", LuaWatchFrequency.EveryUpdate, OnDialogueChange);

            // Unscaled delays keep the sequence moving while the game's time scale is zero.
            LeanTween.delayedCall(0.5f, () =>
            {
                Step2();
            }).setIgnoreTimeScale(true);
        }
    }

    private void Step2()
    {
        if (steps == 1)
        {
            LeanTween.delayedCall(0.5f, () =>
            {
                steps++;
                EnableIndication(true);

            }).setIgnoreTimeScale(true);
        }
    }

    private void Step3()
    {
        if (steps == 2)
        {
            steps++;
            EnableIndication(true);
        }
    }

    private void Step4()
    {
        if (steps == 3)
        {
            EnableIndication(false);
            steps++;

            LeanTween.delayedCall(0.5f, () =>
            {
                EnableIndication(true);
            }).setIgnoreTimeScale(true);

            // Timed from the same moment as the half-second call above, so hint 4 stays up about
            // 5.5 seconds before the step completes.
            LeanTween.delayedCall(6f, () =>
            {
                EnableIndication(false);
                IsComplete = true;
                onComplete?.Invoke();
            }).setIgnoreTimeScale(true);
        }
    }

    private void EnableIndication(bool value)
    {
        onBoardingView.CancelLeanTweens();
        if (value)
        {
            onBoardingView.SetIndication(steps);
            onBoardingView.Initialize();
        }
        else
        {
            onBoardingView.EnableIndication(value);
        }        
    }

    public void OnMMEvent(UIEvent eventType)
    {
        switch (eventType.EventType)
        {
            // Closing the bank completes the step and invokes onComplete at any stage, even before
            // the mortgage hint has been reached.
            case UIEventTypes.CloseBank:
                EnableIndication(false);
                IsComplete = true;
                onComplete?.Invoke();
                EventRegister.MMEventStopListening<UIEvent>(this);
                break;

            case UIEventTypes.Mortgage:
                Step4();
                break;

            case UIEventTypes.Select:
                Step3();
                break;
            default:
                break;
        }
    }
}

public class InteractionStep : ITutorialStep
{
    private OnBoardingView onBoardingView;

    private int currentStep;

    private bool tweenInProgress;

    public InteractionStep(OnBoardingView onBoardingView, int currentStep)
    {
        this.onBoardingView = onBoardingView;

        this.currentStep = currentStep;

        tweenInProgress = false;
    }

    public bool IsComplete { get; set; }
    public bool IsClosed { get; set; }

    public void Execute()
    {
        if (IsComplete == false)
        {
            // The flag is set by showing the hint and cleared by hiding it, so repeated Execute
            // calls during the four seconds don't queue another timer.
            if (tweenInProgress == false)
            {
                EnableIndication(true);

                LeanTween.delayedCall(4f, () =>
                {
                    EnableIndication(false);
                    onBoardingView.CloseScreen();
                    IsComplete = true;
                });
            }
        }
        else
        {
            onBoardingView.CloseScreen();
            EnableIndication(false);
        }
    }

    private void EnableIndication(bool value)
    {
        // Tweens on the view are cancelled only while this step's hint is showing.
        if (tweenInProgress)
        {
            onBoardingView.CancelLeanTweens();
        }

        if (value)
        {
            onBoardingView.SetIndication(currentStep);
            onBoardingView.Initialize();
            tweenInProgress = true;
        }
        else
        {
            onBoardingView.EnableIndication(value);
            tweenInProgress = false;
        }
    }
}
