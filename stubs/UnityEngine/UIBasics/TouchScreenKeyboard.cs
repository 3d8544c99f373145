// Stand-in for UnityEngine.TouchScreenKeyboard (Unity engine): the on-screen keyboard. No keyboard shows here, so its
// area is empty.
namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        public static Rect area { get; }
    }
}
