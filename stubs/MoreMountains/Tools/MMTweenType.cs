// Stand-in for MoreMountains.Tools.MMTweenType (MoreMountains Tools): a tween description, either a preset curve or
// an animation curve.
using System;
using UnityEngine;

namespace MoreMountains.Tools
{
    public enum MMTweenDefinitionTypes { MMTween, AnimationCurve }

    [Serializable]
    public class MMTweenType
    {
        public MMTweenDefinitionTypes MMTweenDefinitionType = MMTweenDefinitionTypes.MMTween;
        public MMTween.MMTweenCurve MMTweenCurve = MMTween.MMTweenCurve.EaseInCubic;
        public AnimationCurve Curve;

        public MMTweenType(MMTween.MMTweenCurve newCurve)
        {
            MMTweenCurve = newCurve;
            MMTweenDefinitionType = MMTweenDefinitionTypes.MMTween;
        }

        public MMTweenType(AnimationCurve newCurve)
        {
            Curve = newCurve;
            MMTweenDefinitionType = MMTweenDefinitionTypes.AnimationCurve;
        }

        /// <summary>The eased value of t (0 to 1).</summary>
        public float Evaluate(float t)
        {
            if (MMTweenDefinitionType == MMTweenDefinitionTypes.AnimationCurve && Curve != null)
            {
                return Curve.Evaluate(t);
            }
            return MMTween.Evaluate(t, MMTweenCurve);
        }
    }
}
