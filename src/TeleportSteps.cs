using System;
using MoreMountains.TopDownEngine;
using UnityEngine.UI;

/// <summary>
/// Teleport tutorial: shows its indication while the teleporter's destination menu is up and
/// completes when that menu's close button is clicked, then calls onClose. An independent step.
/// </summary>
public class TeleportSteps : IndicationStep
{
    private Button closeButton;

    /// <summary>
    /// The teleporter is the one whose menu the close button belongs to; the step only needs the
    /// button.
    /// </summary>
    public TeleportSteps(OnBoardingView onBoardingView, Teleporter teleporter, int id, Button closeButton, Action onClose)
        : base(onBoardingView, id, onClose)
    {
        this.closeButton = closeButton;
    }

    protected override void StartWatching()
    {
        if (closeButton != null)
        {
            closeButton.onClick.AddListener(Complete);
        }
    }

    protected override void StopWatching()
    {
        if (closeButton != null)
        {
            closeButton.onClick.RemoveListener(Complete);
        }
    }
}
