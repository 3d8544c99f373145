/*
 * Holds quest sequence settings shared across scenes; fadeID is matched against incoming fade-out
 * events to trigger the NPC teleport.
 */
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

[CreateAssetMenu(fileName = "SequenceSettings",menuName = "ScriptableObjects/Quest/Settings")]
public class QuestSequenceSettingsSO : ScriptableObject
{
    #region Sequence Global Settings

    public bool ignoreTimeScale;

    public int fadeID;
    public float fadeInDuration;
    public float targetAlpha;
    public MMTweenType curve;

    #endregion
}
