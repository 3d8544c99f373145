// Stand-in for UnityEngine.UI.AspectRatioFitter (Unity UI): resizes its rectangle to keep an aspect ratio (width /
// height); in FitInParent mode the largest such rectangle that fits in the parent, whenever the mode or ratio is set.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None,
            FitInParent
        }

        [SerializeField] private AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] private float m_AspectRatio = 1f;

        public AspectMode aspectMode
        {
            get { return m_AspectMode; }
            set
            {
                m_AspectMode = value;
                UpdateRect();
            }
        }

        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set
            {
                m_AspectRatio = value;
                UpdateRect();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateRect();
        }

        private void UpdateRect()
        {
            if (!IsActive() || m_AspectMode != AspectMode.FitInParent || m_AspectRatio <= 0f
                || !(transform is RectTransform rect) || !(rect.parent is RectTransform parent))
            {
                return;
            }
            Vector2 parentSize = parent.rect.size;
            if (parentSize.y <= 0f)
            {
                return;
            }
            rect.sizeDelta = parentSize.x / parentSize.y < m_AspectRatio
                ? new Vector2(parentSize.x, parentSize.x / m_AspectRatio)
                : new Vector2(parentSize.y * m_AspectRatio, parentSize.y);
        }
    }
}
