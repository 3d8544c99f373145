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
public class PlayerAttackSteps : IndicationStep
{
    private CharacterMovement characterMovement;
    private Coroutine watchCoroutine;

    public PlayerAttackSteps(CharacterMovement characterMovement, OnBoardingView onBoardingView, int id, Action onClose)
        : base(onBoardingView, id, onClose)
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
            Debug.LogWarning("PlayerAttackSteps has no active player CharacterMovement to watch.");
            return;
        }

        watchCoroutine = characterMovement.StartCoroutine(WatchAttack());
    }

    protected override void StopWatching()
    {
        if (watchCoroutine != null && characterMovement != null)
        {
            characterMovement.StopCoroutine(watchCoroutine);
        }
        watchCoroutine = null;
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
                // Cleared first so StopWatching does not stop the coroutine that is running it.
                watchCoroutine = null;
                Complete();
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
}
