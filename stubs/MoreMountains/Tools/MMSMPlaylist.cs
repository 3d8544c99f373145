// Stand-in for MoreMountains.Tools.MMSMPlaylist (MoreMountains Tools): a list of songs played on one sound track.
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMSMPlaylist : ScriptableObject
    {
        [Tooltip("the track the songs play on")]
        public MMSoundManager.MMSoundManagerTracks Track = MMSoundManager.MMSoundManagerTracks.Music;
        [Tooltip("the songs, in play order")]
        public List<MMSMSong> Songs = new List<MMSMSong>();
        [MMReadOnly]
        public int PlayCount = 0;
    }
}
