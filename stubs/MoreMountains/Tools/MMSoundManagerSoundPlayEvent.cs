// Stand-in for MoreMountains.Tools.MMSoundManagerSoundPlayEvent (MoreMountains Tools): asks the sound manager to play
// a clip with options and hands back the AudioSource playing it (the sound manager is created when there is none).
using UnityEngine;

namespace MoreMountains.Tools
{
    public struct MMSoundManagerSoundPlayEvent
    {
        public static AudioSource Trigger(AudioClip audioClip, MMSoundManagerPlayOptions options)
        {
            return MMSoundManager.Instance.PlaySound(audioClip, options);
        }
    }
}
