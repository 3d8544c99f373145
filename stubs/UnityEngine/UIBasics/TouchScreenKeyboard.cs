// Stand-in for UnityEngine.TouchScreenKeyboard (Unity engine): the on-screen keyboard. No keyboard shows here, so its
// area is empty unless the host sets it.
namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        public static Rect area { get; internal set; }

        public static bool visible => area.height > 0f;

        public static bool isSupported => false;

        public static bool hideInput { get; set; }
    }
}
