// Stand-in for UnityEngine.GUIStyle (Unity engine immediate-mode GUI): a style, passed by reference only.
namespace UnityEngine
{
    public class GUIStyle
    {
    }
}
