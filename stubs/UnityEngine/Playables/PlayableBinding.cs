// Stand-in for UnityEngine.Playables.PlayableBinding (Unity engine): one output of a playable asset, keyed by its
// source object (the track), with a stream name.
namespace UnityEngine.Playables
{
    public struct PlayableBinding
    {
        public PlayableBinding(string streamName, Object sourceObject)
        {
            this.streamName = streamName;
            this.sourceObject = sourceObject;
        }

        public string streamName { get; set; }

        public Object sourceObject { get; set; }
    }
}
