// Stand-in for MoreMountains.Tools.MMAdditiveSceneLoadingManager (MoreMountains Tools): tells whether a load through
// it is in progress; nothing here loads through it, so only a reset clears the flag.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMAdditiveSceneLoadingManager : MonoBehaviour
    {
        /// <summary>True while a scene load is in progress.</summary>
        public static bool LoadingInProgress = false;

        /// <summary>Forgets any load in progress (e.g. on return to the login screen).</summary>
        public static void ResetRuntimeState()
        {
            LoadingInProgress = false;
        }
    }
}
