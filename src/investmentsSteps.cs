using System;

/// <summary>
/// Investments tutorial: shows its indication until the investment screen opens
/// (OnBoardingController.OnInvestmentOpen), then calls onClose. An independent step.
/// </summary>
public class investmentsSteps : IndicationStep
{
    private OnBoardingController controller;

    public investmentsSteps(OnBoardingView onBoardingView, int id, OnBoardingController controller, Action onClose)
        : base(onBoardingView, id, onClose)
    {
        this.controller = controller;
    }

    protected override void StartWatching()
    {
        if (controller != null)
        {
            controller.OnInvestmentOpen += Complete;
        }
    }

    protected override void StopWatching()
    {
        if (controller != null)
        {
            controller.OnInvestmentOpen -= Complete;
        }
    }
}
