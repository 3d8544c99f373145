// Stand-in for MoreMountains.Tools.MMSfxEvent (MoreMountains Tools): asks the sound manager to play a sound effect;
// raised through the MMEventManager.
using UnityEngine;

namespace MoreMountains.Tools
{
    public struct MMSfxEvent
    {
        public AudioClip ClipToPlay;
        public float Volume;
        public float Pitch;

        public MMSfxEvent(AudioClip clipToPlay, float volume = 1f, float pitch = 1f)
        {
            ClipToPlay = clipToPlay;
            Volume = volume;
            Pitch = pitch;
        }

        private static MMSfxEvent e;

        public static void Trigger(AudioClip clipToPlay, float volume = 1f, float pitch = 1f)
        {
            e.ClipToPlay = clipToPlay;
            e.Volume = volume;
            e.Pitch = pitch;
            MMEventManager.TriggerEvent(e);
        }
    }
}
