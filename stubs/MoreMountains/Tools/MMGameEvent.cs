// Stand-in for MoreMountains.Tools.MMGameEvent (MoreMountains Tools): a named game event sent through the MMEventManager.
namespace MoreMountains.Tools
{
    public struct MMGameEvent
    {
        public string EventName;

        public MMGameEvent(string newName)
        {
            EventName = newName;
        }

        private static MMGameEvent e;

        public static void Trigger(string newName)
        {
            e.EventName = newName;
            MMEventManager.TriggerEvent(e);
        }
    }
}
