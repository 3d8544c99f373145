// Stand-in for MoreMountains.Tools.MMConeOfVision2D (MoreMountains Tools): a 2D vision cone's radius; no mesh and no sight tests.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMConeOfVision2D : MonoBehaviour
    {
        [Tooltip("how far the cone sees")]
        public float VisionRadius = 5f;
    }
}
