// Stand-in for MoreMountains.Tools.MMSMSong (MoreMountains Tools): one song of a playlist.
using System;
using UnityEngine;

namespace MoreMountains.Tools
{
    [Serializable]
    public class MMSMSong
    {
        public string Name;
        public AudioClip Clip;
        public MMSoundManagerPlayOptions Options = MMSoundManagerPlayOptions.Default;
        [MMReadOnly]
        public int PlayCount = 0;
    }
}
