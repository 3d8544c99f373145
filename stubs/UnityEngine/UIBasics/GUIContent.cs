// Stand-in for UnityEngine.GUIContent (Unity engine immediate-mode GUI): text and tooltip of a GUI element.
namespace UnityEngine
{
    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");

        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public GUIContent(string text, string tooltip)
        {
            this.text = text;
            this.tooltip = tooltip;
        }

        public string text { get; set; } = "";

        public string tooltip { get; set; } = "";
    }
}
