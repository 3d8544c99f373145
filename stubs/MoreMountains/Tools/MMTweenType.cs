// Stand-in for MoreMountains.Tools.MMTweenType (MoreMountains Tools): a tween description (a preset curve).
using System;

namespace MoreMountains.Tools
{
    [Serializable]
    public class MMTweenType
    {
        public MMTween.MMTweenCurve MMTweenCurve;

        public MMTweenType(MMTween.MMTweenCurve newCurve)
        {
            MMTweenCurve = newCurve;
        }
    }
}
