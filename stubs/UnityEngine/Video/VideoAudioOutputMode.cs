// Stand-in for UnityEngine.Video.VideoAudioOutputMode (Unity engine): where a VideoPlayer sends its audio.
namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode
    {
        None = 0,
        AudioSource = 1,
        Direct = 2,
        APIOnly = 3,
    }
}
