// Stand-in for UnityEngine.UI.RectMask2D (Unity UI): clips its children to its rectangle. Nothing is drawn, so nothing
// is clipped.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class RectMask2D : UIBehaviour
    {
    }
}
