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

        private Material[] _sharedMaterials = new Material[0];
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

        public string sortingLayerName
        {
            get { return SortingLayerName(sortingLayerID); }
            set { sortingLayerID = SortingLayerId(value); }
        }

        public Material sharedMaterial
        {
            get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
            set
            {
                if (_sharedMaterials.Length == 0)
                {
                    _sharedMaterials = new Material[1];
                }
                _sharedMaterials[0] = value;
                _materialInstanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])_sharedMaterials.Clone(); }
            set
            {
                _sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
                _materialInstanced = false;
            }
        }

        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (shared != null && !_materialInstanced)
                {
                    var instance = new Material(shared) { name = shared.name + " (Instance)" };
                    _sharedMaterials[0] = instance;
                    _materialInstanced = true;
                }
                return sharedMaterial;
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

        public bool HasPropertyBlock()
        {
            return !_propertyBlock.isEmpty;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.CopyFrom(_propertyBlock);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                _propertyBlock.Clear();
                return;
            }
            _propertyBlock.CopyFrom(properties);
        }

        internal static int SortingLayerId(string name)
        {
            name ??= string.Empty;
            if (!s_sortingLayerIds.TryGetValue(name, out int id))
            {
                id = s_sortingLayerIds.Count;
                s_sortingLayerIds[name] = id;
                s_sortingLayerNames[id] = name;
            }
            return id;
        }

        internal static string SortingLayerName(int id)
        {
            return s_sortingLayerNames.TryGetValue(id, out string name) ? name : string.Empty;
        }
    }
}
