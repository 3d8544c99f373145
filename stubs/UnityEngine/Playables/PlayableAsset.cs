// Stand-in for UnityEngine.Playables.PlayableAsset (Unity engine): a timeline-like asset with a duration
// (SetDuration is the stand-in's way to author it, for host/tests). No tracks are authored here, so it has no outputs.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public class PlayableAsset : ScriptableObject
    {
        public double duration { get; private set; }

        public IEnumerable<PlayableBinding> outputs => new PlayableBinding[0];

        /// <summary>Sets the duration in seconds (stand-in only).</summary>
        public void SetDuration(double seconds)
        {
            duration = seconds;
        }
    }
}
