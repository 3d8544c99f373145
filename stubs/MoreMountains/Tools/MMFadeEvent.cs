// Stand-in for MoreMountains.Tools.MMFadeEvent (MoreMountains Tools): asks the faders with the same ID to fade to a
// target alpha; raised through the MMEventManager, no fader draws anything here.
using UnityEngine;

namespace MoreMountains.Tools
{
    public struct MMFadeEvent
    {
        public int ID;
        public float Duration;
        public float TargetAlpha;
        public MMTweenType Curve;
        public bool IgnoreTimeScale;
        public Vector3 WorldPosition;

        public MMFadeEvent(float duration, float targetAlpha, MMTweenType tween, int id = 0, bool ignoreTimeScale = true, Vector3 worldPosition = new Vector3())
        {
            ID = id;
            Duration = duration;
            TargetAlpha = targetAlpha;
            Curve = tween;
            IgnoreTimeScale = ignoreTimeScale;
            WorldPosition = worldPosition;
        }

        private static MMFadeEvent e;

        public static void Trigger(float duration, float targetAlpha, MMTweenType tween, int id = 0, bool ignoreTimeScale = true, Vector3 worldPosition = new Vector3())
        {
            e.ID = id;
            e.Duration = duration;
            e.TargetAlpha = targetAlpha;
            e.Curve = tween;
            e.IgnoreTimeScale = ignoreTimeScale;
            e.WorldPosition = worldPosition;
            MMEventManager.TriggerEvent(e);
        }
    }
}
