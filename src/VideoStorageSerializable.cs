/*
 * Keeps watched-video records in a serialized list that can be cleared or appended to. Entries are
 * added in order, and duplicates are not filtered out.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class VideoStorageSerializable
{
    [SerializeField] List<VideoWatchedDataSave> videoData = new List<VideoWatchedDataSave>();

    public List<VideoWatchedDataSave> VideoData => videoData;

    public void RestartData()
    {
        videoData.Clear();
    }

    public void AddToData(List<VideoWatchedDataSave> data)
    {
        videoData.AddRange(data);
    }

    public void AddSingleData(VideoWatchedDataSave data)
    {
        videoData.Add(data);
    }
}
