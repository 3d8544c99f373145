// Stand-in for UnityEngine.Playables.PlayableDirector (Unity engine): nothing is evaluated. Unity's director is a
// Behaviour the engine drives; here it derives from MonoBehaviour so the frame loop calls its Update.
// Play() sets state Playing and raises played; time then advances with game time and, at the asset's duration,
// the director stops (time back to 0) and raises stopped. Stop() does the same at once.
using System;

namespace UnityEngine.Playables
{
    public class PlayableDirector : MonoBehaviour
    {
        private double _time;

        public event Action<PlayableDirector> played;

        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get; set; }

        public PlayState state { get; private set; } = PlayState.Paused;

        public void Play()
        {
            if (playableAsset == null)
            {
                return;
            }
            state = PlayState.Playing;
            played?.Invoke(this);
        }

        public void Stop()
        {
            bool wasPlaying = state == PlayState.Playing;
            state = PlayState.Paused;
            _time = 0.0;
            if (wasPlaying)
            {
                stopped?.Invoke(this);
            }
        }

        /// <summary>The asset has no tracks here, so nothing is bound to them.</summary>
        public Object GetGenericBinding(Object key)
        {
            return null;
        }

        private void Update()
        {
            if (state != PlayState.Playing)
            {
                return;
            }
            _time += Time.deltaTime;
            if (_time + 1e-6 >= playableAsset.duration)
            {
                Stop();
            }
        }
    }
}
