// Stand-in for UnityEngine.AudioSource (Unity engine): nothing is heard. It holds its settings and reports
// isPlaying for as long as its clip lasts in game time (length / |pitch|; for ever when looping), including the
// one-shots it plays. Pause freezes the clip's remaining time; UnPause resumes it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool _playing;
        private bool _paused;
        private float _playStart;
        private float _pausedAt;
        private float _oneShotsEnd = float.NegativeInfinity;
        private readonly List<AudioClip> _oneShots = new List<AudioClip>();

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public bool mute { get; set; }

        /// <summary>Clips passed to PlayOneShot, in order (what a check can read back).</summary>
        public IReadOnlyList<AudioClip> playedOneShots => _oneShots;

        public float time
        {
            get
            {
                if (!_playing || clip == null)
                {
                    return 0f;
                }
                float elapsed = ((_paused ? _pausedAt : Time.time) - _playStart) * Mathf.Abs(pitch);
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
                if (!_playing || _paused || clip == null)
                {
                    return false;
                }
                if (loop)
                {
                    return true;
                }
                if (Time.time - _playStart >= ClipDuration(clip))
                {
                    _playing = false;
                }
                return _playing;
            }
        }

        public void Play()
        {
            _playing = true;
            _paused = false;
            _playStart = Time.time;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _oneShotsEnd = float.NegativeInfinity;
        }

        public void Pause()
        {
            if (_playing && !_paused)
            {
                _paused = true;
                _pausedAt = Time.time;
            }
        }

        public void UnPause()
        {
            if (_paused)
            {
                _paused = false;
                _playStart += Time.time - _pausedAt;
            }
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
            _oneShots.Add(clip);
            _oneShotsEnd = Mathf.Max(_oneShotsEnd, Time.time + ClipDuration(clip));
        }

        /// <summary>Makes a temporary object with an AudioSource at the position that plays the clip and is destroyed after it.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            PlayClipAtPoint(clip, position, 1f);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null)
            {
                return;
            }
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, ClipDuration(clip, source.pitch));
        }

        private float ClipDuration(AudioClip c)
        {
            return ClipDuration(c, pitch);
        }

        private static float ClipDuration(AudioClip c, float pitch)
        {
            float p = Mathf.Abs(pitch);
            return p > 0f ? c.length / p : float.PositiveInfinity;
        }
    }
}
