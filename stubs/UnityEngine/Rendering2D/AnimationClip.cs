// Stand-in for UnityEngine.AnimationClip (Unity engine): a named clip asset (no curves).
namespace UnityEngine
{
    public class AnimationClip : Motion
    {
    }
}
