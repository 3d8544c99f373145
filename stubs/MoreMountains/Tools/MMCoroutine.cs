// Stand-in for MoreMountains.Tools.MMCoroutine (MoreMountains Tools): coroutine helpers (waiting a scaled duration).
using System.Collections;
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMCoroutine
    {
        /// <summary>Waits for the given duration in scaled time.</summary>
        public static IEnumerator WaitFor(float seconds)
        {
            for (float timer = 0f; timer < seconds; timer += Time.deltaTime)
            {
                yield return null;
            }
        }
    }
}
