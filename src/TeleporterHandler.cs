/*
 * Holds the teleporter the player is using. Once a different target is given, it points that
 * teleporter there and fires it. When the target is the same teleporter, the optional callback
 * runs instead.
 */
using System;
using UnityEngine;
using MoreMountains.TopDownEngine;
[System.Serializable]
public class TeleporterHandler
{
    protected Teleporter _currentTeleport;

    public void SetCurrentTeleport(Teleporter teleporter)
    {
        _currentTeleport = teleporter;
    }

    /// <summary>
    /// Does nothing when either teleporter is null. Destination and TargetRoom both come from the
    /// target before TriggerButtonAction fires the current teleporter.
    /// </summary>
    public void SetTeleportTarget(Teleporter targetTeleporter, Action CloseTeleportFrame = null)
    {
        if (_currentTeleport != null && targetTeleporter != null)
        {
            if (DifferentTeleportPoint(targetTeleporter))
            {
                _currentTeleport.Destination = targetTeleporter;
                _currentTeleport.TargetRoom = targetTeleporter.CurrentRoom;
                _currentTeleport.TriggerButtonAction();
            }
            else
            {
                CloseTeleportFrame?.Invoke();
            }
        }
    }

    /// <summary>
    /// Moves the given character at once, but only when the stored teleporter is a
    /// TeleporterExtended. Otherwise the cast yields null and nothing happens.
    /// </summary>
    public void SetTeleportTarget(TeleporterExtended targetTeleporter, GameObject character)
    {
        TeleporterExtended currentTeleporter = _currentTeleport as TeleporterExtended;
        if (currentTeleporter != null && targetTeleporter != null && DifferentTeleportPoint(targetTeleporter))
        {
            currentTeleporter.Destination = targetTeleporter;
            currentTeleporter.TargetRoom = targetTeleporter.CurrentRoom;
            currentTeleporter.TeleportCharacter(character);
        }
    }

    public void RestartTeleporter()
    {
        // The Destination left on the teleporter is cleared before the reference is dropped.
        if (_currentTeleport != null) _currentTeleport.Destination = null;
        _currentTeleport = null;

    }

    bool DifferentTeleportPoint(Teleporter targetTeleporter)
    {

        return _currentTeleport != targetTeleporter;
    }

}
