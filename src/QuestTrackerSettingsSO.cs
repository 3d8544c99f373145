/*
 * Asset of quest tracker timings: seconds each track stays shown, and the cooldown before
 * replaying.
 */
#nullable enable
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/Quest/QuestTracker", fileName = "QuestTracker")]
public class QuestTrackerSettingsSO : ScriptableObject
{
    public float timeShowing = 0f;
    public float timeUntilShowAgain = 0f;
}
