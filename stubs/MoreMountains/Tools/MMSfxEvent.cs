// Stand-in for MoreMountains.Tools.MMSfxEvent (MoreMountains Tools): asks the sound manager to play a sound effect;
// raised through the MMEventManager.
using UnityEngine;

namespace MoreMountains.Tools
{
    public struct MMSfxEvent
    {
        public AudioClip ClipToPlay;

        private static MMSfxEvent e;

        public static void Trigger(AudioClip clipToPlay)
        {
            e.ClipToPlay = clipToPlay;
            MMEventManager.TriggerEvent(e);
        }
    }
}
