// Stand-in for PixelCrushers.CoroutineUtility (Pixel Crushers common library): shared yield instructions.
using UnityEngine;

namespace PixelCrushers
{
    /// <summary>Yield instructions kept once so that coroutines do not allocate them each time.</summary>
    public static class CoroutineUtility
    {
        /// <summary>Waits until the end of the current frame.</summary>
        public static WaitForEndOfFrame endOfFrame { get; } = new WaitForEndOfFrame();
    }
}
