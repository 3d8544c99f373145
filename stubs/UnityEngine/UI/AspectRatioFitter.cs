// Stand-in for UnityEngine.UI.AspectRatioFitter (Unity UI): resizes its rectangle to keep an aspect ratio (width /
// height) in the way the mode says, whenever the mode or the ratio is set.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth,
            FitInParent,
            EnvelopeParent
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
            if (!IsActive() || m_AspectRatio <= 0f || !(transform is RectTransform rect))
            {
                return;
            }
            Vector2 size = rect.rect.size;
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight:
                    rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.x / m_AspectRatio);
                    break;
                case AspectMode.HeightControlsWidth:
                    rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.y * m_AspectRatio);
                    break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    if (!(rect.parent is RectTransform parent))
                    {
                        break;
                    }
                    Vector2 parentSize = parent.rect.size;
                    if (parentSize.y <= 0f)
                    {
                        break;
                    }
                    bool widthLimits = parentSize.x / parentSize.y < m_AspectRatio;
                    if (m_AspectMode == AspectMode.EnvelopeParent)
                    {
                        widthLimits = !widthLimits;
                    }
                    rect.sizeDelta = widthLimits
                        ? new Vector2(parentSize.x, parentSize.x / m_AspectRatio)
                        : new Vector2(parentSize.y * m_AspectRatio, parentSize.y);
                    break;
            }
        }
    }
}
