// Stand-in for UnityEngine.UI.LayoutGroup (Unity UI): base of the components that place their children; holds the
// padding and the alignment. The placing is done by LayoutRebuilder.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }

        public TextAnchor childAlignment
        {
            get { return m_ChildAlignment; }
            set { m_ChildAlignment = value; }
        }

        /// <summary>Alignment along x (0 left, 0.5 centre, 1 right) or y (0 top, 0.5 middle, 1 bottom).</summary>
        internal float GetAlignmentOnAxis(int axis)
        {
            return axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;
        }
    }
}
