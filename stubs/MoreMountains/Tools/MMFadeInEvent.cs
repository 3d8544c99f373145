// Stand-in for MoreMountains.Tools.MMFadeInEvent (MoreMountains Tools): asks the faders with the same ID to
// fades the screen to black (full opacity); raised through the MMEventManager, no fader draws anything here.
using UnityEngine;

namespace MoreMountains.Tools
{
    public struct MMFadeInEvent
    {
        public int ID;
        public float Duration;
        public MMTweenType Curve;
        public bool IgnoreTimeScale;
        public Vector3 WorldPosition;

        public MMFadeInEvent(float duration, MMTweenType tween, int id = 0, bool ignoreTimeScale = true, Vector3 worldPosition = new Vector3())
        {
            ID = id;
            Duration = duration;
            Curve = tween;
            IgnoreTimeScale = ignoreTimeScale;
            WorldPosition = worldPosition;
        }

        private static MMFadeInEvent e;

        public static void Trigger(float duration, MMTweenType tween, int id = 0, bool ignoreTimeScale = true, Vector3 worldPosition = new Vector3())
        {
            e.ID = id;
            e.Duration = duration;
            e.Curve = tween;
            e.IgnoreTimeScale = ignoreTimeScale;
            e.WorldPosition = worldPosition;
            MMEventManager.TriggerEvent(e);
        }
    }
}
