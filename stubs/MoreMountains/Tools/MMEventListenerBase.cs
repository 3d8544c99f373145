// Stand-in for MoreMountains.Tools.MMEventListenerBase (MoreMountains Tools): marker interface of event listeners.
namespace MoreMountains.Tools
{
    public interface MMEventListenerBase
    {
    }
}
