// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity UI): marks a canvas whose graphics pointer events can hit
// (see Engine.ClickAt); whether reversed graphics count is held.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : BaseRaycaster
    {
        [SerializeField] private bool m_IgnoreReversedGraphics = true;

        public bool ignoreReversedGraphics
        {
            get { return m_IgnoreReversedGraphics; }
            set { m_IgnoreReversedGraphics = value; }
        }
    }
}
