// Stand-in for MoreMountains.TopDownEngine.AIActionMoveTowardsTarget2D (MoreMountains TopDownEngine): the chase action.
// Plain: holds its settings.
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class AIActionMoveTowardsTarget2D : MonoBehaviour
    {
        public float MinimumXDistance = 1f;
    }
}
