// Stand-in for MoreMountains.TopDownEngine.AIDecisionDetectTargetRadius2D (MoreMountains TopDownEngine): the detection
// decision. Plain: holds its radius.
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class AIDecisionDetectTargetRadius2D : MonoBehaviour
    {
        public float Radius = 3f;
    }
}
