// Stand-in for UnityEngine.EventSystems.BaseEventData (Unity UI): the data an event handler is given.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }
}
