// Stand-in for UnityEngine.Renderer (Unity engine): holds materials, sorting settings and a property block.
// Reading `material` makes (once) a per-renderer copy of the shared material, as in Unity. `bounds` is the
// renderer's local bounds (a point for a plain renderer) carried through the transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private static readonly Dictionary<string, int> s_sortingLayerIds = new Dictionary<string, int> { { "Default", 0 } };
        private static readonly Dictionary<int, string> s_sortingLayerNames = new Dictionary<int, string> { { 0, "Default" } };

        private Material _sharedMaterial;
        private bool _materialInstanced;
        private readonly MaterialPropertyBlock _propertyBlock = new MaterialPropertyBlock();
        private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        /// <summary>Each new name gets the next id, as the project's sorting layers would.</summary>
        public string sortingLayerName
        {
            get { return s_sortingLayerNames.TryGetValue(sortingLayerID, out string name) ? name : string.Empty; }
            set
            {
                string name = value ?? string.Empty;
                // Unity adds no sorting layers at runtime. Here an unknown name is added with an
                // id equal to the number of names so far, so the first new name gets 1, since
                // Default holds 0.
                if (!s_sortingLayerIds.TryGetValue(name, out int id))
                {
                    id = s_sortingLayerIds.Count;
                    s_sortingLayerIds[name] = id;
                    s_sortingLayerNames[id] = name;
                }
                sortingLayerID = id;
            }
        }

        public Material sharedMaterial
        {
            get { return _sharedMaterial; }
            set
            {
                _sharedMaterial = value;
                _materialInstanced = false;
            }
        }

        /// <summary>
        /// This holds at most one material, the shared one, while Unity's renderers can hold
        /// several; each read builds a new array.
        /// </summary>
        public Material[] sharedMaterials => _sharedMaterial != null ? new[] { _sharedMaterial } : new Material[0];

        public Material material
        {
            get
            {
                if (_sharedMaterial != null && !_materialInstanced)
                {
                    _sharedMaterial = new Material(_sharedMaterial);
                    _materialInstanced = true;
                }
                return _sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                _materialInstanced = true;
            }
        }

        public Bounds bounds
        {
            get
            {
                Bounds local = localBounds;
                Transform t = transform;
                if (t == null)
                {
                    return local;
                }
                Vector3 min = local.min;
                Vector3 max = local.max;
                var result = new Bounds(t.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                    result.Encapsulate(t.TransformPoint(corner));
                }
                return result;
            }
        }

        /// <summary>Bounds in the renderer's own space; subclasses with a shape override it.</summary>
        public virtual Bounds localBounds => new Bounds(Vector3.zero, Vector3.zero);

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.CopyFrom(_propertyBlock);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _propertyBlock.CopyFrom(properties);
        }
    }
}
