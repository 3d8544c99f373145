// Stand-in for UnityEngine.Grid (Unity engine): a grid layout whose cell size and gap are set on it.
namespace UnityEngine
{
    public class Grid : GridLayout
    {
        [SerializeField]
        private Vector3 m_CellSize = new Vector3(1f, 1f, 0f);
        [SerializeField]
        private Vector3 m_CellGap = Vector3.zero;

        public new Vector3 cellSize
        {
            get { return m_CellSize; }
            set { m_CellSize = value; }
        }

        public new Vector3 cellGap
        {
            get { return m_CellGap; }
            set { m_CellGap = value; }
        }

        internal override Vector3 LayoutCellSize => m_CellSize;

        internal override Vector3 LayoutCellGap => m_CellGap;
    }
}
