// Stand-in for MoreMountains.Tools.MMSoundManagerPlayOptions (MoreMountains Tools): how the sound manager plays one
// sound (track, volume, pitch, looping, persistence). A struct, so a copy can be changed without touching the song's.
using System;

namespace MoreMountains.Tools
{
    [Serializable]
    public struct MMSoundManagerPlayOptions
    {
        public MMSoundManager.MMSoundManagerTracks MmSoundManagerTrack;
        public float Volume;
        public float Pitch;
        public bool Loop;
        public bool Persistent;
        public bool DoNotAutoRecycleIfNotDonePlaying;

        /// <summary>Options with volume and pitch 1, on the Sfx track.</summary>
        public static MMSoundManagerPlayOptions Default
        {
            get
            {
                MMSoundManagerPlayOptions options = new MMSoundManagerPlayOptions();
                options.MmSoundManagerTrack = MMSoundManager.MMSoundManagerTracks.Sfx;
                options.Volume = 1f;
                options.Pitch = 1f;
                return options;
            }
        }
    }
}
