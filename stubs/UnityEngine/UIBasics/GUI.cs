// Stand-in for UnityEngine.GUI (Unity engine immediate-mode GUI): nothing is drawn and no input reaches it.
namespace UnityEngine
{
    public class GUI
    {
        public delegate void WindowFunction(int id);

        private static GUISkin s_skin;

        public static GUISkin skin
        {
            get
            {
                if (s_skin == null)
                {
                    s_skin = ScriptableObject.CreateInstance<GUISkin>();
                }
                return s_skin;
            }
        }

        public static void DragWindow(Rect position)
        {
        }
    }
}
