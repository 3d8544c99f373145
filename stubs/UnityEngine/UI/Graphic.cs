// Stand-in for UnityEngine.UI.Graphic (Unity UI): base of the visible UI elements: colour, raycast target, the canvas
// above it and its mesh, which is rebuilt into a VertexHelper (by Canvas.ForceUpdateCanvases once marked dirty).
// Raycast lets the CanvasGroups above refuse pointer events. Nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [SerializeField] protected Material m_Material;

        private bool _verticesDirty = true;
        private bool _materialDirty = true;
        private bool _layoutDirty = true;
        private VertexHelper _lastMesh;

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value)
                {
                    return;
                }
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public virtual Material material
        {
            get { return m_Material; }
            set
            {
                m_Material = value;
                SetMaterialDirty();
            }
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
        public Canvas canvas
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    foreach (var c in t.GetComponents<Canvas>())
                    {
                        if (c.enabled)
                        {
                            return c;
                        }
                    }
                }
                return null;
            }
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetVerticesDirty()
        {
            _verticesDirty = true;
        }

        public virtual void SetMaterialDirty()
        {
            _materialDirty = true;
        }

        public virtual void SetLayoutDirty()
        {
            _layoutDirty = true;
        }

        /// <summary>
        /// Whether a pointer event at the screen point may hit this graphic: it must be active and enabled, and no
        /// CanvasGroup (or other raycast filter) above it may refuse. The rectangle test is the raycaster's.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }
            for (var t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var component in t.GetComponents<Component>())
                {
                    if (component is Canvas c && c.enabled && c.overrideSorting)
                    {
                        stop = true;
                    }
                    if (!(component is ICanvasRaycastFilter filter) || (component is Behaviour b && !b.enabled))
                    {
                        continue;
                    }
                    if (!filter.IsRaycastLocationValid(sp, eventCamera))
                    {
                        return false;
                    }
                    if (component is CanvasGroup group && group.ignoreParentGroups)
                    {
                        stop = true;
                    }
                }
                if (stop)
                {
                    break;
                }
            }
            return true;
        }

        /// <summary>Rebuilds the mesh now: OnPopulateMesh fills a fresh VertexHelper, which is kept and returned.</summary>
        internal VertexHelper Rebuild()
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            _lastMesh = vh;
            _verticesDirty = false;
            _materialDirty = false;
            _layoutDirty = false;
            return vh;
        }

        /// <summary>The mesh of the last rebuild, or null if it was never built.</summary>
        internal VertexHelper lastMesh => _lastMesh;

        internal void RebuildIfDirty()
        {
            if (IsActive() && (_verticesDirty || _materialDirty || _layoutDirty))
            {
                Rebuild();
            }
        }

        /// <summary>Fills the mesh: by default one quad over the rectangle in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = rectTransform.rect;
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }
    }
}
