// Stand-in for MoreMountains.Tools.MMFadeOutEvent (MoreMountains Tools): asks the faders with the same ID to
// fades the screen back from black (transparent); raised through the MMEventManager, no fader draws anything here.
using UnityEngine;

namespace MoreMountains.Tools
{
    public struct MMFadeOutEvent
    {
        public int ID;
        public float Duration;
        public MMTweenType Curve;
        public bool IgnoreTimeScale;
        public Vector3 WorldPosition;

        public MMFadeOutEvent(float duration, MMTweenType tween, int id = 0, bool ignoreTimeScale = true, Vector3 worldPosition = new Vector3())
        {
            ID = id;
            Duration = duration;
            Curve = tween;
            IgnoreTimeScale = ignoreTimeScale;
            WorldPosition = worldPosition;
        }

        private static MMFadeOutEvent e;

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
