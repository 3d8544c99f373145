// Stand-in for MoreMountains.Tools.MMLoadScene (MoreMountains Tools): the ways a scene can be loaded.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMLoadScene : MonoBehaviour
    {
        public enum LoadingSceneModes { MMSceneLoadingManager }
    }
}
