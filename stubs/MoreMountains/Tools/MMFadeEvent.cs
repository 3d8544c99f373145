// Stand-in for MoreMountains.Tools.MMFadeEvent (MoreMountains Tools): asks the faders to fade to a target alpha;
// raised through the MMEventManager, no fader draws anything here.
using UnityEngine;

namespace MoreMountains.Tools
{
    public struct MMFadeEvent
    {
        public float TargetAlpha;

        private static MMFadeEvent e;

        public static void Trigger(float duration, float targetAlpha, MMTweenType tween, int id = 0, bool ignoreTimeScale = true, Vector3 worldPosition = new Vector3())
        {
            e.TargetAlpha = targetAlpha;
            MMEventManager.TriggerEvent(e);
        }
    }
}
