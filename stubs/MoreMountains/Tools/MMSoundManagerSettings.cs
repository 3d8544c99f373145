// Stand-in for MoreMountains.Tools.MMSoundManagerSettings (MoreMountains Tools): the on/off state and volume of each
// sound track, and the volumes kept while a track is muted.
using System;

namespace MoreMountains.Tools
{
    [Serializable]
    public class MMSoundManagerSettings
    {
        public bool MasterOn = true;
        public float MasterVolume = 1f;
        public float MutedMasterVolume = 1f;

        public bool MusicOn = true;
        public float MusicVolume = 1f;
        public float MutedMusicVolume = 1f;

        public bool SfxOn = true;
        public float SfxVolume = 1f;
        public float MutedSfxVolume = 1f;

        public bool UIOn = true;
        public float UIVolume = 1f;
        public float MutedUIVolume = 1f;
    }
}
