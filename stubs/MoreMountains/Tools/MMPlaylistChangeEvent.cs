// Stand-in for MoreMountains.Tools.MMPlaylistChangeEvent (MoreMountains Tools): asks the playlist managers on a
// channel to switch to another playlist (and play it); raised through the MMEventManager.
namespace MoreMountains.Tools
{
    public struct MMPlaylistChangeEvent
    {
        public int Channel;
        public MMSMPlaylist NewPlaylist;
        public bool AndPlay;

        public MMPlaylistChangeEvent(int channel, MMSMPlaylist newPlaylist, bool andPlay)
        {
            Channel = channel;
            NewPlaylist = newPlaylist;
            AndPlay = andPlay;
        }

        private static MMPlaylistChangeEvent e;

        public static void Trigger(int channel, MMSMPlaylist newPlaylist, bool andPlay)
        {
            e.Channel = channel;
            e.NewPlaylist = newPlaylist;
            e.AndPlay = andPlay;
            MMEventManager.TriggerEvent(e);
        }
    }
}
