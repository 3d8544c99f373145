/*
 * Asset naming one video; IntroVideosDataSO can match entries by its videoName.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "VideoReference", menuName = "ScriptableObjects/Video/Video")]
public class VideoReferenceSO : ScriptableObject
{
    public string videoName;
}
