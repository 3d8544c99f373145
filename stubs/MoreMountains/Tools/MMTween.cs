// Stand-in for MoreMountains.Tools.MMTween (MoreMountains Tools): easing curves and tweening of a value by a
// curve over a normalized time.
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMTween
    {
        public enum MMTweenCurve
        {
            LinearTween,
            EaseInQuadratic, EaseOutQuadratic, EaseInOutQuadratic,
            EaseInCubic, EaseOutCubic, EaseInOutCubic
        }

        /// <summary>The eased value of t (0 to 1) for the curve.</summary>
        public static float Evaluate(float t, MMTweenCurve curve)
        {
            t = Mathf.Clamp01(t);
            switch (curve)
            {
                case MMTweenCurve.EaseInQuadratic:
                    return t * t;
                case MMTweenCurve.EaseOutQuadratic:
                    return 1f - (1f - t) * (1f - t);
                case MMTweenCurve.EaseInOutQuadratic:
                    return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
                case MMTweenCurve.EaseInCubic:
                    return t * t * t;
                case MMTweenCurve.EaseOutCubic:
                    return 1f - Mathf.Pow(1f - t, 3f);
                case MMTweenCurve.EaseInOutCubic:
                    return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
                default:
                    return t;
            }
        }

        /// <summary>The value between start and end at currentTime within [initialTime, endTime], eased by the curve.</summary>
        public static float Tween(float currentTime, float initialTime, float endTime, float startValue, float endValue, MMTweenCurve curve)
        {
            float duration = endTime - initialTime;
            float t = duration <= 0f ? 1f : (currentTime - initialTime) / duration;
            return Mathf.LerpUnclamped(startValue, endValue, Evaluate(t, curve));
        }
    }
}
