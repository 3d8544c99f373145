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
public class PlayerMovementSteps : IndicationStep
{
    private const float MinDistance = 0.1f;

    private CharacterMovement characterMovement;
    private Coroutine watchCoroutine;

    public PlayerMovementSteps(CharacterMovement characterMovement, Action onComplete, OnBoardingView onBoardingView, int id)
        : base(onBoardingView, id, onComplete)
    {
        this.characterMovement = characterMovement;
    }

    /// <summary>
    /// Without an active player there is nothing to watch; the indication stays until closed.
    /// </summary>
    protected override void StartWatching()
    {
        if (characterMovement == null || !characterMovement.gameObject.activeInHierarchy)
        {
            Debug.LogWarning("PlayerMovementSteps has no active player CharacterMovement to watch.");
            return;
        }

        watchCoroutine = characterMovement.StartCoroutine(WatchMovement(characterMovement.transform.position));
    }

    protected override void StopWatching()
    {
        if (watchCoroutine != null && characterMovement != null)
        {
            characterMovement.StopCoroutine(watchCoroutine);
        }
        watchCoroutine = null;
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

            CharacterStates.MovementStates state = characterMovement.MovementState != null
                ? characterMovement.MovementState.CurrentState
                : CharacterStates.MovementStates.Idle;
            if (state == CharacterStates.MovementStates.Walking || state == CharacterStates.MovementStates.Running
                || Vector3.Distance(characterMovement.transform.position, startPosition) > MinDistance)
            {
                // Cleared first so StopWatching does not stop the coroutine that is running it.
                watchCoroutine = null;
                Complete();
                yield break;
            }
        }
    }
}
