// Stand-in for UnityEngine.GUIStyle (Unity engine immediate-mode GUI): a named style, held only.
namespace UnityEngine
{
    public class GUIStyle
    {
        public string name { get; set; } = "";
    }
}
