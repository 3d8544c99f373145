// Stand-in for UnityEngine.Canvas (Unity engine UI module): the root of a UI tree, holding its render mode, sorting and
// camera. Nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0
    }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private float m_PlaneDistance = 100f;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private int m_TargetDisplay;

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; }
        }

        public Camera worldCamera
        {
            get { return m_Camera; }
            set { m_Camera = value; }
        }

        public float planeDistance
        {
            get { return m_PlaneDistance; }
            set { m_PlaneDistance = value; }
        }

        public bool overrideSorting
        {
            get { return m_OverrideSorting; }
            set { m_OverrideSorting = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        public int targetDisplay
        {
            get { return m_TargetDisplay; }
            set { m_TargetDisplay = value; }
        }

        /// <summary>The order the canvas is sorted by: its own when it overrides sorting or is the top canvas, else the top canvas's.</summary>
        internal int renderOrder
        {
            get
            {
                var root = this;
                if (!overrideSorting)
                {
                    for (var above = InParents(transform.parent); above != null; above = InParents(above.transform.parent))
                    {
                        root = above;
                    }
                }
                return root.sortingOrder;
            }
        }

        /// <summary>The nearest enabled canvas on the transform or above it.</summary>
        internal static Canvas InParents(Transform start)
        {
            for (var t = start; t != null; t = t.parent)
            {
                foreach (var canvas in t.GetComponents<Canvas>())
                {
                    if (canvas.enabled)
                    {
                        return canvas;
                    }
                }
            }
            return null;
        }

        /// <summary>Brings the canvases up to date before drawing; nothing is drawn here.</summary>
        public static void ForceUpdateCanvases()
        {
        }
    }
}
