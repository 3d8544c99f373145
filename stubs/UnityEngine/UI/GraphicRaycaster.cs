// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity UI): marks a canvas whose graphics pointer events can hit
// (see Engine.ClickAt).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
