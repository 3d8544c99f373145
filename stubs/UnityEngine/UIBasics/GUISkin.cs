// Stand-in for UnityEngine.GUISkin (Unity engine immediate-mode GUI): the set of styles the GUI uses.
namespace UnityEngine
{
    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };

        public GUIStyle button { get; set; } = new GUIStyle { name = "button" };

        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };

        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };

        public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };

        public GUIStyle window { get; set; } = new GUIStyle { name = "window" };
    }
}
