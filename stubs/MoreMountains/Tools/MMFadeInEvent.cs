// Stand-in for MoreMountains.Tools.MMFadeInEvent (MoreMountains Tools): asks the faders to fade the screen to black;
// raised through the MMEventManager, no fader draws anything here.
using UnityEngine;

namespace MoreMountains.Tools
{
    public struct MMFadeInEvent
    {
        public static void Trigger(float duration, MMTweenType tween, int id = 0, bool ignoreTimeScale = true, Vector3 worldPosition = new Vector3())
        {
            MMEventManager.TriggerEvent(new MMFadeInEvent());
        }
    }
}
