// Stand-in for UnityEngine.TextAnchor (Unity engine): where text or layout children sit in their box (the value's
// column is left/centre/right, its row upper/middle/lower).
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        MiddleCenter = 4
    }
}
