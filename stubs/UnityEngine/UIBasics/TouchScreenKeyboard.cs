// Stand-in for UnityEngine.TouchScreenKeyboard (Unity engine): the on-screen keyboard. No keyboard shows here, so its
// area is empty unless the host sets it (Engine.SetTouchScreenKeyboardArea).
namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        public static Rect area { get; internal set; }
    }
}
