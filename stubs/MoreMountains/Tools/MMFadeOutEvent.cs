// Stand-in for MoreMountains.Tools.MMFadeOutEvent (MoreMountains Tools): asks the faders with the same ID to fade the
// screen back from black; raised through the MMEventManager, no fader draws anything here.
using UnityEngine;

namespace MoreMountains.Tools
{
    public struct MMFadeOutEvent
    {
        public int ID;

        private static MMFadeOutEvent e;

        public static void Trigger(float duration, MMTweenType tween, int id = 0, bool ignoreTimeScale = true, Vector3 worldPosition = new Vector3())
        {
            e.ID = id;
            MMEventManager.TriggerEvent(e);
        }
    }
}
