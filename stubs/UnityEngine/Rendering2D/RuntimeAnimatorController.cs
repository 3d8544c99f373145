// Stand-in for UnityEngine.RuntimeAnimatorController (Unity engine): the clips and layer count a controller asset
// declares, held.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];

        public int layerCount { get; set; } = 1;
    }
}
