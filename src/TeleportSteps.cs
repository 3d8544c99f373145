using System;
using MoreMountains.TopDownEngine;
using UnityEngine.UI;

/// <summary>
/// Teleport tutorial: shows its indication while the teleporter's destination menu is up and
/// completes when that menu's close button is clicked, then calls onClose. An independent step.
/// </summary>
public class TeleportSteps : ITutorialStep
{
    private OnBoardingView onBoardingView;
    private int id;
    private Button closeButton;
    private Action onClose;
    private bool isShowing;

    /// <summary>
    /// The teleporter is the one whose menu the close button belongs to; the step only needs the
    /// button.
    /// </summary>
    public TeleportSteps(OnBoardingView onBoardingView, Teleporter teleporter, int id, Button closeButton, Action onClose)
    {
        this.onBoardingView = onBoardingView;
        this.id = id;
        this.closeButton = closeButton;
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

            if (closeButton != null)
            {
                closeButton.onClick.AddListener(OnCloseClicked);
            }
        }
        else
        {
            Stop();
            // A close is a one-off request, so the step can be shown again if it is restarted.
            IsClosed = false;
        }
    }

    private void OnCloseClicked()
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
        if (closeButton != null)
        {
            closeButton.onClick.RemoveListener(OnCloseClicked);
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
