// Stand-in for UnityEngine.UI.ScrollRect (Unity UI): a content rectangle scrolled inside a viewport. The vertical
// normalized position is computed from where the content sits relative to the viewport (0 = bottom end, 1 = top end),
// and setting it moves the content. No drag or inertia runs.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// Unity's MovementType also has Unrestricted as its first value, so Elastic and Clamped
        /// are 0 and 1 here against 1 and 2 in Unity.
        /// </summary>
        public enum MovementType
        {
            Elastic,
            Clamped
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        /// <summary>
        /// Held only: unlike Unity, nothing here pulls content that has gone past the viewport's
        /// edges back into view, whether Elastic or Clamped.
        /// </summary>
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private bool m_Inertia = true;
        /// <summary>
        /// Held only: this stub handles no scroll-wheel events, while Unity's ScrollRect moves the
        /// content by the scroll delta times this value.
        /// </summary>
        [SerializeField] private float m_ScrollSensitivity = 1f;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public bool horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; }
        }

        public bool vertical
        {
            get { return m_Vertical; }
            set { m_Vertical = value; }
        }

        public MovementType movementType
        {
            get { return m_MovementType; }
            set { m_MovementType = value; }
        }

        public bool inertia
        {
            get { return m_Inertia; }
            set { m_Inertia = value; }
        }

        public float scrollSensitivity
        {
            get { return m_ScrollSensitivity; }
            set { m_ScrollSensitivity = value; }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        private RectTransform ViewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        /// <summary>The content's bounds in the viewport's local space (min and max corners).</summary>
        private bool GetBounds(out Vector2 viewMin, out Vector2 viewMax, out Vector2 contentMin, out Vector2 contentMax)
        {
            viewMin = viewMax = contentMin = contentMax = Vector2.zero;
            var view = ViewRect;
            if (m_Content == null || view == null)
            {
                return false;
            }
            Rect viewRect = view.rect;
            viewMin = viewRect.min;
            viewMax = viewRect.max;
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            contentMin = new Vector2(float.MaxValue, float.MaxValue);
            contentMax = new Vector2(float.MinValue, float.MinValue);
            foreach (var corner in corners)
            {
                Vector2 local = view.InverseTransformPoint(corner);
                contentMin = new Vector2(Mathf.Min(contentMin.x, local.x), Mathf.Min(contentMin.y, local.y));
                contentMax = new Vector2(Mathf.Max(contentMax.x, local.x), Mathf.Max(contentMax.y, local.y));
            }
            return true;
        }

        private float GetNormalizedPosition(int axis)
        {
            if (!GetBounds(out var viewMin, out var viewMax, out var contentMin, out var contentMax))
            {
                return 0f;
            }
            float contentSize = contentMax[axis] - contentMin[axis];
            float viewSize = viewMax[axis] - viewMin[axis];
            if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize))
            {
                return viewMin[axis] > contentMin[axis] ? 1f : 0f;
            }
            return (viewMin[axis] - contentMin[axis]) / (contentSize - viewSize);
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (!GetBounds(out var viewMin, out var viewMax, out var contentMin, out var contentMax))
            {
                return;
            }
            float contentSize = contentMax[axis] - contentMin[axis];
            float viewSize = viewMax[axis] - viewMin[axis];
            float hidden = contentSize - viewSize;
            float newContentMin = viewMin[axis] - value * hidden;
            float delta = newContentMin - contentMin[axis];
            if (Mathf.Abs(delta) <= 0.01f)
            {
                return;
            }
            // The move is measured in the viewport's space and applied in the content's parent space.
            var view = ViewRect;
            Vector3 step = axis == 0 ? new Vector3(delta, 0f, 0f) : new Vector3(0f, delta, 0f);
            Vector3 worldStep = view.TransformVector(step);
            Transform parent = m_Content.parent;
            Vector3 localStep = parent != null ? parent.InverseTransformPoint(parent.position + worldStep) : worldStep;
            m_Content.localPosition += localStep;
        }
    }
}
