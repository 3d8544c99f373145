// Stand-in for UnityEngine.MaterialPropertyBlock (Unity engine): per-renderer property values kept by property id.
using System.Collections.Generic;

namespace UnityEngine
{
    public class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public bool isEmpty => _values.Count == 0;

        public void Clear() => _values.Clear();

        public void SetFloat(int nameID, float value) => _values[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int nameID) => Get(nameID, 0f);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        public void SetInt(int nameID, int value) => _values[nameID] = value;
        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
        public int GetInt(int nameID) => Get(nameID, 0);
        public int GetInt(string name) => GetInt(Shader.PropertyToID(name));

        public void SetColor(int nameID, Color value) => _values[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Color GetColor(int nameID) => Get(nameID, new Color(0f, 0f, 0f, 0f));
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public void SetVector(int nameID, Vector4 value) => _values[nameID] = value;
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public Vector4 GetVector(int nameID) => Get(nameID, Vector4.zero);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));

        public void SetTexture(int nameID, Texture value) => _values[nameID] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public Texture GetTexture(int nameID) => Get<Texture>(nameID, null);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        /// <summary>Keeps a copy of the array, as Unity copies it into the block.</summary>
        public void SetVectorArray(int nameID, Vector4[] values) => _values[nameID] = values != null ? (Vector4[])values.Clone() : new Vector4[0];
        public void SetVectorArray(string name, Vector4[] values) => SetVectorArray(Shader.PropertyToID(name), values);
        public Vector4[] GetVectorArray(int nameID) => Get<Vector4[]>(nameID, null);
        public Vector4[] GetVectorArray(string name) => GetVectorArray(Shader.PropertyToID(name));

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            if (ReferenceEquals(other, this))
            {
                return;
            }
            _values.Clear();
            foreach (var pair in other._values)
            {
                _values[pair.Key] = pair.Value is Vector4[] array ? array.Clone() : pair.Value;
            }
        }

        private T Get<T>(int nameID, T fallback)
        {
            return _values.TryGetValue(nameID, out object value) && value is T typed ? typed : fallback;
        }
    }
}
