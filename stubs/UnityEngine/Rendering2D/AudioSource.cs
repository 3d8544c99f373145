// Stand-in for UnityEngine.AudioSource (Unity engine): nothing is heard. It holds its settings and reports
// isPlaying for as long as its clip lasts in game time (length / |pitch|; for ever when looping), including the
// one-shots it plays.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool _playing;
        private float _playStart;
        private float _oneShotsEnd = float.NegativeInfinity;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        /// <summary>
        /// This getter is read-only, while Unity's time can also be set to seek. It is worked out
        /// from game time since Play, scaled by pitch, and it does not check AudioListener.pause,
        /// which pauses playback in Unity.
        /// </summary>
        public float time
        {
            get
            {
                if (!_playing || clip == null)
                {
                    return 0f;
                }
                float elapsed = (Time.time - _playStart) * Mathf.Abs(pitch);
                return loop && clip.length > 0f ? elapsed % clip.length : Mathf.Min(elapsed, clip.length);
            }
        }

        public bool isPlaying
        {
            get
            {
                if (_oneShotsEnd > Time.time)
                {
                    return true;
                }
                if (!_playing || clip == null)
                {
                    return false;
                }
                if (loop)
                {
                    return true;
                }
                if (Time.time - _playStart >= ClipDuration(clip, pitch))
                {
                    _playing = false;
                }
                return _playing;
            }
        }

        public void Play()
        {
            _playing = true;
            _playStart = Time.time;
        }

        public void Stop()
        {
            _playing = false;
            _oneShotsEnd = float.NegativeInfinity;
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            _oneShotsEnd = Mathf.Max(_oneShotsEnd, Time.time + ClipDuration(clip, pitch));
        }

        /// <summary>Makes a temporary object with an AudioSource at the position that plays the clip and is destroyed after it.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            if (clip == null)
            {
                return;
            }
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.Play();
            Object.Destroy(go, ClipDuration(clip, source.pitch));
        }

        private static float ClipDuration(AudioClip c, float pitch)
        {
            float p = Mathf.Abs(pitch);
            return p > 0f ? c.length / p : float.PositiveInfinity;
        }
    }
}
