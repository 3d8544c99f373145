/// <summary>
/// Serializable record of one video's name and whether it was watched.
/// </summary>
[System.Serializable]
public class VideoWatchedDataSave
{
    public string videoName;
    public bool videoWatched;
}
