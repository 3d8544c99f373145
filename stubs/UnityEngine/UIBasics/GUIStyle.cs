// Stand-in for UnityEngine.GUIStyle (Unity engine immediate-mode GUI): a named style, held only.
namespace UnityEngine
{
    public class GUIStyle
    {
        public static GUIStyle none => new GUIStyle { name = "none" };

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            if (other != null)
            {
                name = other.name;
                fontSize = other.fontSize;
                fontStyle = other.fontStyle;
                alignment = other.alignment;
                wordWrap = other.wordWrap;
                richText = other.richText;
            }
        }

        public string name { get; set; } = "";

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; }

        public TextAnchor alignment { get; set; }

        public bool wordWrap { get; set; }

        public bool richText { get; set; }

        public static implicit operator GUIStyle(string str)
        {
            return new GUIStyle { name = str };
        }
    }
}
