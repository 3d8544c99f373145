// Stand-in for UnityEngine.UI.Graphic (Unity UI): base of the visible UI elements: colour, raycast target, the canvas
// above it and its mesh, which OnPopulateMesh fills (built on request by Engine.BuildMesh). Raycast lets the
// CanvasGroups above refuse pointer events. Nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        /// <summary>The object's RectTransform (a plain Transform is turned into one, as UI objects always have it).</summary>
        public RectTransform rectTransform
        {
            get
            {
                if (transform is RectTransform rect)
                {
                    return rect;
                }
                return gameObject.AddComponent<RectTransform>();
            }
        }

        /// <summary>The nearest enabled Canvas on this object or above it.</summary>
        public Canvas canvas => Canvas.InParents(transform);

        /// <summary>Marks the mesh as changed; with nothing drawn there is no mesh to update.</summary>
        public void SetVerticesDirty()
        {
        }

        /// <summary>
        /// Whether a pointer event at the screen point may hit this graphic: it must be active and enabled, and no
        /// CanvasGroup above it may refuse. The rectangle test is the raycaster's.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            return isActiveAndEnabled && CanvasGroup.AllowsRaycasts(gameObject);
        }

        /// <summary>Builds the mesh now: OnPopulateMesh fills a fresh VertexHelper, which is returned.</summary>
        internal VertexHelper Rebuild()
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            return vh;
        }

        /// <summary>Fills the mesh; a graphic that does not draw its own shape leaves it empty here.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
        }
    }
}
