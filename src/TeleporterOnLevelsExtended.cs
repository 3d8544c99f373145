/*
 * A level teleporter tagged with a TeleportNameSO so TeleportManager can map it by destination. It
 * can also hand movement back to the player after its sequence ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;


public class TeleporterOnLevelsExtended : Teleporter
{

    [Header("Settings")]
    [SerializeField] protected TeleportNameSO teleportReference;
    [SerializeField] bool restorePlayerControlAfterTeleport = true;
    public TeleportNameSO TeleportReference => teleportReference;

    protected override void SequenceEnd(GameObject collider)
    {
        base.SequenceEnd(collider);

        if (restorePlayerControlAfterTeleport)
        {
            StartCoroutine(RestorePlayerControlAfterTeleport(collider));
        }
    }

    /// <summary>
    /// Waits one frame, then takes the Character from the collider, falling back to _player. It
    /// unfreezes the character, clears its input, turns input detection and the movement ability
    /// back on, and zeroes the 2D controller's movement. If no character is found it stops.
    /// </summary>
    IEnumerator RestorePlayerControlAfterTeleport(GameObject collider)
    {
        yield return null;

        Character playerCharacter = null;
        if (collider != null)
        {
            playerCharacter = collider.GetComponent<Character>();
        }

        if (playerCharacter == null)
        {
            playerCharacter = _player;
        }

        if (playerCharacter == null)
        {
            yield break;
        }

        playerCharacter.UnFreeze();
        playerCharacter.ResetInput();

        if (playerCharacter.LinkedInputManager != null)
        {
            playerCharacter.LinkedInputManager.ResetMovementInputState();
            playerCharacter.LinkedInputManager.InputDetectionActive = true;
        }

        CharacterMovement characterMovement = playerCharacter.FindAbility<CharacterMovement>();
        if (characterMovement != null)
        {
            characterMovement.PermitAbility(true);
        }

        TopDownController2D topDownController = playerCharacter.GetComponent<TopDownController2D>();
        if (topDownController != null)
        {
            topDownController.SetMovement(Vector2.zero);
            topDownController.CurrentMovement = Vector3.zero;
        }
    }

}
