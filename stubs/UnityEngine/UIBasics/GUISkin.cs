// Stand-in for UnityEngine.GUISkin (Unity engine immediate-mode GUI): the set of styles the GUI uses.
namespace UnityEngine
{
    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; } = new GUIStyle();
    }
}
