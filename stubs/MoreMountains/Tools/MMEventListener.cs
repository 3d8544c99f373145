// Stand-in for MoreMountains.Tools.MMEventListener<T> (MoreMountains Tools): a listener of one struct event type.
namespace MoreMountains.Tools
{
    public interface MMEventListener<T> : MMEventListenerBase
    {
        void OnMMEvent(T eventType);
    }
}
