/*
 * Saves this object's world position under a fixed key and restores it on load. The position is
 * set at once; a coroutine can then set it again one frame later and refreshes the active room for
 * that position. A further frame later, it sends camera refresh events.
 */
using System.Collections;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using GallaTix.FuryCash.Gameplay;
using UnityEngine;

public class PlayerPositionSaver : MMPersistentBase
{
    [SerializeField] private string saveKey = "PlayerPosition";
    [SerializeField] private bool restoreOnNextFrame = true;
    [SerializeField] private bool refreshCameraAfterLoad = true;

    private Coroutine _restoreCoroutine;

    /// <summary>
    /// The fixed key replaces a generated GUID, so components with the same saveKey share one saved
    /// entry.
    /// </summary>
    public override string GetGuid()
    {
        return saveKey;
    }

    public override void ValidateGuid()
    {
    }

    public override string OnSave()
    {
        EnvironmentDetail.ForceCloseAllActiveDetails(false);

        Vector3 position = transform.position;
        PlayerPositionSaveData saveData = new PlayerPositionSaveData
        {
            hasSavedPosition = true,
            x = position.x,
            y = position.y,
            z = position.z
        };

        return JsonUtility.ToJson(saveData);
    }

    public override void OnLoad(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return;
        }

        PlayerPositionSaveData saveData = JsonUtility.FromJson<PlayerPositionSaveData>(data);
        // Also returns when the JSON lacks the flag, because the bool then stays false.
        if (!saveData.hasSavedPosition)
        {
            return;
        }

        Vector3 position = new Vector3(saveData.x, saveData.y, saveData.z);
        ApplyPosition(position);

        // Stops any running recovery so two loads in a row do not both reapply positions.
        if (_restoreCoroutine != null)
        {
            StopCoroutine(_restoreCoroutine);
        }

        _restoreCoroutine = StartCoroutine(CompleteLoadRecovery(position));
    }

    protected virtual void ApplyPosition(Vector3 position)
    {
        transform.position = position;
    }

    private IEnumerator CompleteLoadRecovery(Vector3 position)
    {
        EnvironmentDetail.ResetDetailUIState();

        if (restoreOnNextFrame)
        {
            // Waiting one frame and setting the position again covers a position changed during
            // the load frame.
            yield return null;
            ApplyPosition(position);
        }

        Room.RefreshActiveRoom(position);

        if (refreshCameraAfterLoad)
        {
            yield return null;
            MMCameraEvent.Trigger(MMCameraEventTypes.RefreshPosition, null);
            MMCameraEvent.Trigger(MMCameraEventTypes.RefreshAutoFocus, null);
        }

        _restoreCoroutine = null;
    }
}
