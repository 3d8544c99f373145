using System;

/// <summary>
/// A tutorial step that shows one indication until its trigger fires, then completes and calls
/// onComplete. Ordered steps get Execute every frame, so the indication is shown only once.
/// Execute with IsComplete or IsClosed set hides the indication and stops watching; a close is a
/// one-off request, so the step can be shown again if it is restarted.
/// </summary>
public abstract class IndicationStep : ITutorialStep
{
    protected readonly OnBoardingView onBoardingView;
    protected readonly int id;
    private Action onComplete;
    private bool isShowing;

    protected IndicationStep(OnBoardingView onBoardingView, int id, Action onComplete)
    {
        this.onBoardingView = onBoardingView;
        this.id = id;
        this.onComplete = onComplete;
    }

    public bool IsComplete { get; set; }
    public bool IsClosed { get; set; }

    public void Execute()
    {
        if (IsComplete == false && IsClosed == false)
        {
            if (isShowing)
            {
                return;
            }

            isShowing = true;
            EnableIndication(true);
            StartWatching();
        }
        else
        {
            Stop();
            IsClosed = false;
        }
    }

    /// <summary>
    /// Starts watching for the trigger, which then calls Complete.
    /// </summary>
    protected abstract void StartWatching();

    protected abstract void StopWatching();

    protected void Complete()
    {
        if (!isShowing)
        {
            return;
        }

        Stop();
        IsComplete = true;
        onComplete?.Invoke();
    }

    private void Stop()
    {
        StopWatching();

        if (isShowing)
        {
            isShowing = false;
            EnableIndication(false);
        }
    }

    protected virtual void EnableIndication(bool value)
    {
        if (onBoardingView == null)
        {
            return;
        }

        onBoardingView.CancelLeanTweens();
        if (value)
        {
            onBoardingView.SetIndication(id);
            onBoardingView.Initialize();
        }
        else
        {
            onBoardingView.EnableIndication(false);
        }
    }
}
