// Stand-in for MoreMountains.Tools.MMTween (MoreMountains Tools): the names of the easing curves.
namespace MoreMountains.Tools
{
    public static class MMTween
    {
        public enum MMTweenCurve { LinearTween, EaseInCubic, EaseInOutCubic }
    }
}
