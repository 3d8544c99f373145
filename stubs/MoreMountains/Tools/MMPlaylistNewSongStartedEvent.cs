// Stand-in for MoreMountains.Tools.MMPlaylistNewSongStartedEvent (MoreMountains Tools): raised through the
// MMEventManager when a playlist manager starts a song.
namespace MoreMountains.Tools
{
    public struct MMPlaylistNewSongStartedEvent
    {
        public int Channel;

        public MMPlaylistNewSongStartedEvent(int channel)
        {
            Channel = channel;
        }

        private static MMPlaylistNewSongStartedEvent e;

        public static void Trigger(int channel)
        {
            e.Channel = channel;
            MMEventManager.TriggerEvent(e);
        }
    }
}
