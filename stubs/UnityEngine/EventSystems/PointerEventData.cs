// Stand-in for UnityEngine.EventSystems.PointerEventData (Unity UI): where a pointer (touch or mouse) acted.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
    }
}
