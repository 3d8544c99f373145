// Stand-in for UnityEngine.Playables.PlayableAsset (Unity engine): a timeline-like asset with a duration and the
// output bindings registered on it (AddOutput is the stand-in's way to author them, for host/tests).
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public class PlayableAsset : ScriptableObject
    {
        private readonly List<PlayableBinding> _outputs = new List<PlayableBinding>();
        private double _duration;

        public virtual double duration => _duration;

        public virtual IEnumerable<PlayableBinding> outputs => _outputs.ToArray();

        /// <summary>Sets the duration in seconds (stand-in only).</summary>
        public void SetDuration(double seconds)
        {
            _duration = seconds < 0.0 ? 0.0 : seconds;
        }

        /// <summary>Registers an output track: its key object and stream name (stand-in only).</summary>
        public PlayableBinding AddOutput(string streamName, Object sourceObject)
        {
            var binding = new PlayableBinding(streamName, sourceObject);
            _outputs.Add(binding);
            return binding;
        }
    }
}
