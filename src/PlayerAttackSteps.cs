using System;
using System.Collections;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

/// <summary>
/// Attack tutorial: shows its indication until the player attacks, then calls onClose. An attack
/// is a press of the attack input that CharacterBattle reads (shoot or interact button, or the
/// shoot axis) or the player's movement state turning Attacking. The check runs each frame in a
/// coroutine on the player's CharacterMovement.
/// </summary>
public class PlayerAttackSteps : ITutorialStep
{
    private CharacterMovement characterMovement;
    private OnBoardingView onBoardingView;
    private int id;
    private Action onClose;
    private Coroutine watchCoroutine;
    private bool isShowing;

    public PlayerAttackSteps(CharacterMovement characterMovement, OnBoardingView onBoardingView, int id, Action onClose)
    {
        this.characterMovement = characterMovement;
        this.onBoardingView = onBoardingView;
        this.id = id;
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
            StartWatching();
        }
        else
        {
            Stop();
            // A close is a one-off request, so the step can be shown again if it is restarted.
            IsClosed = false;
        }
    }

    /// <summary>
    /// Without an active player there is nothing to watch; the indication stays until closed.
    /// </summary>
    private void StartWatching()
    {
        if (characterMovement == null || !characterMovement.gameObject.activeInHierarchy)
        {
            Debug.LogWarning("PlayerAttackSteps has no active player CharacterMovement to watch.");
            return;
        }

        watchCoroutine = characterMovement.StartCoroutine(WatchAttack());
    }

    private IEnumerator WatchAttack()
    {
        while (true)
        {
            yield return null;

            if (characterMovement == null)
            {
                watchCoroutine = null;
                yield break;
            }

            if (HasAttacked())
            {
                // Cleared first so Stop does not stop the coroutine that is running it.
                watchCoroutine = null;
                Stop();
                IsComplete = true;
                onClose?.Invoke();
                yield break;
            }
        }
    }

    private bool HasAttacked()
    {
        if (characterMovement.MovementState != null
            && characterMovement.MovementState.CurrentState == CharacterStates.MovementStates.Attacking)
        {
            return true;
        }

        InputManager inputManager = InputManager.Instance;
        if (inputManager == null)
        {
            return false;
        }

        return IsButtonDown(inputManager.ShootButton)
            || IsButtonDown(inputManager.InteractButton)
            || inputManager.ShootAxis == MMInput.ButtonStates.ButtonDown;
    }

    private static bool IsButtonDown(MMInput.IMButton button)
    {
        return button != null && button.State.CurrentState == MMInput.ButtonStates.ButtonDown;
    }

    private void Stop()
    {
        if (watchCoroutine != null && characterMovement != null)
        {
            characterMovement.StopCoroutine(watchCoroutine);
        }
        watchCoroutine = null;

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
