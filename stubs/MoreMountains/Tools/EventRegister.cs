// Stand-in for MoreMountains.Tools.EventRegister (MoreMountains Tools): extension methods that register a
// listener with the MMEventManager and remove it again.
namespace MoreMountains.Tools
{
    public static class EventRegister
    {
        public static void MMEventStartListening<EventType>(this MMEventListener<EventType> caller) where EventType : struct
        {
            MMEventManager.AddListener<EventType>(caller);
        }

        public static void MMEventStopListening<EventType>(this MMEventListener<EventType> caller) where EventType : struct
        {
            MMEventManager.RemoveListener<EventType>(caller);
        }
    }
}
