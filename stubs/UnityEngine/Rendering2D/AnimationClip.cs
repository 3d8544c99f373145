// Stand-in for UnityEngine.AnimationClip (Unity engine): a named clip with a length in seconds (no curves).
namespace UnityEngine
{
    public class AnimationClip : Motion
    {
        public float length { get; set; }

        public float frameRate { get; set; } = 60f;

        public bool isLooping { get; set; }
    }
}
