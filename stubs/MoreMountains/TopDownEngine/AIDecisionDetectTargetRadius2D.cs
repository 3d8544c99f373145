// Stand-in for MoreMountains.TopDownEngine.AIDecisionDetectTargetRadius2D (MoreMountains TopDownEngine): the detection
// decision. Plain: holds its radius.
namespace MoreMountains.TopDownEngine
{
    public class AIDecisionDetectTargetRadius2D : AIDecision
    {
        public float Radius = 3f;
    }
}
