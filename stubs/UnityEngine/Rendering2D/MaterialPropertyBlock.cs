// Stand-in for UnityEngine.MaterialPropertyBlock (Unity engine): per-renderer property values kept by property id.
using System.Collections.Generic;

namespace UnityEngine
{
    public class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public void SetFloat(int nameID, float value) => _values[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(string name) => Get(name, 0f);

        public void SetInt(string name, int value) => _values[Shader.PropertyToID(name)] = value;
        public int GetInt(string name) => Get(name, 0);

        public void SetColor(int nameID, Color value) => _values[nameID] = value;

        /// <summary>Keeps a copy of the array, as Unity copies it into the block.</summary>
        public void SetVectorArray(string name, Vector4[] values) => _values[Shader.PropertyToID(name)] = (Vector4[])values.Clone();
        public Vector4[] GetVectorArray(string name) => Get<Vector4[]>(name, null);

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

        private T Get<T>(string name, T fallback)
        {
            // A value stored under another type gives the fallback. For example, SetInt then
            // GetFloat on the same name returns 0 here, whereas Unity stores ints set on a
            // property block as floats and would return the value.
            return _values.TryGetValue(Shader.PropertyToID(name), out object value) && value is T typed ? typed : fallback;
        }
    }
}
