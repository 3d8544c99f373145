// Stand-in for UnityEngine.AudioClip (Unity engine): no samples are kept; a clip knows its length (samples over
// frequency) and whether its data is loaded. AudioClip.Create is how host/tests make one.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public float length { get; private set; }

        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Unloaded;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }

        public bool LoadAudioData()
        {
            loadState = AudioDataLoadState.Loaded;
            return true;
        }
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loaded = 2,
    }
}
