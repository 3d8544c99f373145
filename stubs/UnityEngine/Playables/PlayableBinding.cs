// Stand-in for UnityEngine.Playables.PlayableBinding (Unity engine): one output of a playable asset, keyed by its
// source object (the track).
namespace UnityEngine.Playables
{
    public struct PlayableBinding
    {
        public Object sourceObject { get; }
    }
}
