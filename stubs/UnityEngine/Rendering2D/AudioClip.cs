// Stand-in for UnityEngine.AudioClip (Unity engine): no samples are kept; a clip knows its sample count, channels
// and frequency (so its length) and whether its data is loaded. AudioClip.Create is how host/tests make one.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private bool _loaded;

        private AudioClip()
        {
        }

        public int samples { get; private set; }

        public int channels { get; private set; } = 1;

        public int frequency { get; private set; } = 44100;

        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public bool preloadAudioData { get; set; } = true;

        public AudioDataLoadState loadState => _loaded || preloadAudioData ? AudioDataLoadState.Loaded : AudioDataLoadState.Unloaded;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0 || channels <= 0 || frequency <= 0)
            {
                throw new ArgumentException("AudioClip.Create needs a non-negative length and positive channels and frequency.");
            }
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
            };
        }

        public bool LoadAudioData()
        {
            _loaded = true;
            return true;
        }

        public bool UnloadAudioData()
        {
            _loaded = false;
            preloadAudioData = false;
            return true;
        }
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3,
    }
}
