// Stand-in for UnityEngine.UI.RectMask2D (Unity UI): clips its children to its rectangle; as a raycast filter it lets
// pointer events through only inside that rectangle. Nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class RectMask2D : UIBehaviour, ICanvasRaycastFilter
    {
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return !isActiveAndEnabled || !(transform is RectTransform rect) || RectTransformUtility.RectangleContainsScreenPoint(rect, sp, eventCamera);
        }
    }
}
