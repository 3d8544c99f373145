// Stand-in for UnityEngine.EventSystems.PointerEventData (Unity UI): where and how a pointer (touch or mouse) acted.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public int pointerId { get; set; } = -1;

        public Vector2 position { get; set; }

        public Vector2 pressPosition { get; set; }

        public InputButton button { get; set; } = InputButton.Left;

        public int clickCount { get; set; }

        public GameObject pointerEnter { get; set; }

        public GameObject pointerPress { get; set; }

        public override string ToString()
        {
            return "PointerEventData position " + position + ", button " + button;
        }
    }
}
