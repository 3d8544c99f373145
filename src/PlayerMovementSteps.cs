using System;
using System.Collections;
using MoreMountains.TopDownEngine;
using UnityEngine;

/// <summary>
/// Movement tutorial: shows its indication until the player moves, then calls onComplete. The
/// player counts as moving once its movement state is Walking or Running, or once it stands more
/// than MinDistance away from where it was when the indication appeared. The check runs each frame
/// in a coroutine on the player's CharacterMovement.
/// </summary>
public class PlayerMovementSteps : ITutorialStep
{
    private const float MinDistance = 0.1f;

    private CharacterMovement characterMovement;
    private Action onComplete;
    private OnBoardingView onBoardingView;
    private int id;
    private Coroutine watchCoroutine;
    private bool isShowing;

    public PlayerMovementSteps(CharacterMovement characterMovement, Action onComplete, OnBoardingView onBoardingView, int id)
    {
        this.characterMovement = characterMovement;
        this.onComplete = onComplete;
        this.onBoardingView = onBoardingView;
        this.id = id;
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
            Debug.LogWarning("PlayerMovementSteps has no active player CharacterMovement to watch.");
            return;
        }

        watchCoroutine = characterMovement.StartCoroutine(WatchMovement(characterMovement.transform.position));
    }

    private IEnumerator WatchMovement(Vector3 startPosition)
    {
        while (true)
        {
            yield return null;

            if (characterMovement == null)
            {
                watchCoroutine = null;
                yield break;
            }

            if (HasMoved(startPosition))
            {
                // Cleared first so Stop does not stop the coroutine that is running it.
                watchCoroutine = null;
                Stop();
                IsComplete = true;
                onComplete?.Invoke();
                yield break;
            }
        }
    }

    private bool HasMoved(Vector3 startPosition)
    {
        if (characterMovement.MovementState != null)
        {
            CharacterStates.MovementStates state = characterMovement.MovementState.CurrentState;
            if (state == CharacterStates.MovementStates.Walking || state == CharacterStates.MovementStates.Running)
            {
                return true;
            }
        }

        return Vector3.Distance(characterMovement.transform.position, startPosition) > MinDistance;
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
