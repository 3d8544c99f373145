using System;

/// <summary>
/// Investments tutorial: shows its indication until the investment screen opens
/// (OnBoardingController.OnInvestmentOpen), then calls onClose. An independent step.
/// </summary>
public class investmentsSteps : ITutorialStep
{
    private OnBoardingView onBoardingView;
    private int id;
    private OnBoardingController controller;
    private Action onClose;
    private bool isShowing;

    public investmentsSteps(OnBoardingView onBoardingView, int id, OnBoardingController controller, Action onClose)
    {
        this.onBoardingView = onBoardingView;
        this.id = id;
        this.controller = controller;
        this.onClose = onClose;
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

            if (controller != null)
            {
                controller.OnInvestmentOpen += OnInvestmentOpen;
            }
        }
        else
        {
            Stop();
            // A close is a one-off request, so the step can be shown again if it is restarted.
            IsClosed = false;
        }
    }

    private void OnInvestmentOpen()
    {
        if (!isShowing)
        {
            return;
        }

        Stop();
        IsComplete = true;
        onClose?.Invoke();
    }

    private void Stop()
    {
        if (controller != null)
        {
            controller.OnInvestmentOpen -= OnInvestmentOpen;
        }

        if (isShowing)
        {
            isShowing = false;
            EnableIndication(false);
        }
    }

    private void EnableIndication(bool value)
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
