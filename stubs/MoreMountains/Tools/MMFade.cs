// Stand-in for MoreMountains.Tools.MMFade (MoreMountains Tools): fades a CanvasGroup's alpha to a target value over
// a duration (at once when the duration is zero or less).
using System.Collections;
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMFade
    {
        /// <summary>Coroutine that moves the group's alpha linearly to targetAlpha over duration seconds, in unscaled
        /// time when unscaled is true (so it also runs while the game is paused), else in scaled time.</summary>
        public static IEnumerator FadeCanvasGroup(CanvasGroup target, float duration, float targetAlpha, bool unscaled = true)
        {
            if (target == null)
            {
                yield break;
            }

            float startAlpha = target.alpha;
            if (duration <= 0f)
            {
                target.alpha = targetAlpha;
                yield break;
            }

            float elapsed = 0f;
            while (elapsed < duration)
            {
                yield return null;
                if (target == null)
                {
                    yield break;
                }
                elapsed += unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                target.alpha = Mathf.Lerp(startAlpha, targetAlpha, Mathf.Clamp01(elapsed / duration));
            }
            target.alpha = targetAlpha;
        }
    }
}
