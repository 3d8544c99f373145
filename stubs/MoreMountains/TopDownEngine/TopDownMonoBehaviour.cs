// Stand-in for MoreMountains.TopDownEngine.TopDownMonoBehaviour (MoreMountains TopDownEngine): the base component of
// the engine's scripts.
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class TopDownMonoBehaviour : MonoBehaviour
    {
    }
}
