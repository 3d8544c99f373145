// Stand-in for MoreMountains.Tools.MMSoundManagerSettings (MoreMountains Tools): the volume of each sound track, the
// on/off state of the master and music tracks, and the master volume kept while it is muted.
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

        public float SfxVolume = 1f;
        public float UIVolume = 1f;
    }
}
