// Stand-in for UnityEngine.Video.VideoAudioOutputMode (Unity engine): where a VideoPlayer sends its audio.
namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode
    {
        AudioSource = 1,
        Direct = 2,
    }
}
