// Stand-in for UnityEngine.Playables.PlayableDirector (Unity engine): nothing is evaluated. Unity's director is a
// Behaviour the engine drives; here it derives from MonoBehaviour so the frame loop calls its Update.
// Play() sets state Playing and raises played; time then advances with game time and, at the asset's duration,
// the director stops (time back to 0) and raises stopped. Stop() does the same at once; Pause/Resume hold the time.
// Generic bindings are kept in a dictionary keyed by the track object.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public class PlayableDirector : MonoBehaviour
    {
        private readonly Dictionary<Object, Object> _bindings = new Dictionary<Object, Object>();
        private bool _active;

        public event Action<PlayableDirector> played;

        public event Action<PlayableDirector> paused;

        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get; set; }

        public PlayState state { get; private set; } = PlayState.Paused;

        public double time { get; set; }

        public double duration => playableAsset != null ? playableAsset.duration : 0.0;

        public void Play()
        {
            if (playableAsset == null)
            {
                return;
            }
            _active = true;
            state = PlayState.Playing;
            played?.Invoke(this);
        }

        public void Play(PlayableAsset asset)
        {
            if (!ReferenceEquals(asset, playableAsset))
            {
                playableAsset = asset;
                time = 0.0;
            }
            Play();
        }

        public void Pause()
        {
            if (state != PlayState.Playing)
            {
                return;
            }
            state = PlayState.Paused;
            paused?.Invoke(this);
        }

        public void Resume()
        {
            if (_active && state == PlayState.Paused)
            {
                state = PlayState.Playing;
                played?.Invoke(this);
            }
        }

        public void Stop()
        {
            bool wasActive = _active;
            _active = false;
            state = PlayState.Paused;
            time = 0.0;
            if (wasActive)
            {
                stopped?.Invoke(this);
            }
        }

        public Object GetGenericBinding(Object key)
        {
            return key != null && _bindings.TryGetValue(key, out Object value) ? value : null;
        }

        public void SetGenericBinding(Object key, Object value)
        {
            if (key == null)
            {
                return;
            }
            _bindings[key] = value;
        }

        public void ClearGenericBinding(Object key)
        {
            if (key != null)
            {
                _bindings.Remove(key);
            }
        }

        private void Update()
        {
            if (state != PlayState.Playing)
            {
                return;
            }
            time += Time.deltaTime;
            if (time + 1e-6 >= duration)
            {
                Stop();
            }
        }
    }
}
