// Stand-in for UnityEngine.RectOffset (Unity engine): left, right, top and bottom insets (layout padding).
namespace UnityEngine
{
    [System.Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left;
        [SerializeField] private int m_Right;
        [SerializeField] private int m_Top;
        [SerializeField] private int m_Bottom;

        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            m_Left = left;
            m_Right = right;
            m_Top = top;
            m_Bottom = bottom;
        }

        /// <summary>
        /// Unity also has right, bottom and setters.
        /// </summary>
        public int left => m_Left;

        public int top => m_Top;

        public int horizontal => m_Left + m_Right;

        public int vertical => m_Top + m_Bottom;
    }
}
