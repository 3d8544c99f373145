// Stand-in for UnityEngine.Material (Unity engine): a shader plus property values kept in dictionaries by property id.
// color/mainTexture/mainTextureOffset/mainTextureScale are the _Color/_MainTex properties.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, Vector4> _vectors = new Dictionary<int, Vector4>();
        private readonly Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();
        private readonly Dictionary<int, Vector2> _textureOffsets = new Dictionary<int, Vector2>();
        private readonly Dictionary<int, Vector2> _textureScales = new Dictionary<int, Vector2>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get { return GetColor(ColorId); }
            set { SetColor(ColorId, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(MainTexId); }
            set { SetTexture(MainTexId, value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset(MainTexId); }
            set { SetTextureOffset(MainTexId, value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale(MainTexId); }
            set { SetTextureScale(MainTexId, value); }
        }

        public void CopyPropertiesFromMaterial(Material source)
        {
            Copy(source._floats, _floats);
            Copy(source._ints, _ints);
            Copy(source._colors, _colors);
            Copy(source._vectors, _vectors);
            Copy(source._textures, _textures);
            Copy(source._textureOffsets, _textureOffsets);
            Copy(source._textureScales, _textureScales);
        }

        public bool HasProperty(int nameID)
        {
            return _floats.ContainsKey(nameID) || _ints.ContainsKey(nameID) || _colors.ContainsKey(nameID)
                || _vectors.ContainsKey(nameID) || _textures.ContainsKey(nameID);
        }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public void SetFloat(int nameID, float value) => _floats[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int nameID) => _floats.TryGetValue(nameID, out float v) ? v : 0f;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        public void SetInt(int nameID, int value) => _ints[nameID] = value;
        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
        public int GetInt(int nameID) => _ints.TryGetValue(nameID, out int v) ? v : 0;
        public int GetInt(string name) => GetInt(Shader.PropertyToID(name));

        public void SetColor(int nameID, Color value) => _colors[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Color GetColor(int nameID) => _colors.TryGetValue(nameID, out Color v) ? v : (nameID == ColorId ? Color.white : new Color(0f, 0f, 0f, 0f));
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public void SetVector(int nameID, Vector4 value) => _vectors[nameID] = value;
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public Vector4 GetVector(int nameID) => _vectors.TryGetValue(nameID, out Vector4 v) ? v : Vector4.zero;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));

        public void SetTexture(int nameID, Texture value) => _textures[nameID] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public Texture GetTexture(int nameID) => _textures.TryGetValue(nameID, out Texture v) ? v : null;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        public void SetTextureOffset(int nameID, Vector2 value) => _textureOffsets[nameID] = value;
        public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Shader.PropertyToID(name), value);
        public Vector2 GetTextureOffset(int nameID) => _textureOffsets.TryGetValue(nameID, out Vector2 v) ? v : Vector2.zero;
        public Vector2 GetTextureOffset(string name) => GetTextureOffset(Shader.PropertyToID(name));

        public void SetTextureScale(int nameID, Vector2 value) => _textureScales[nameID] = value;
        public void SetTextureScale(string name, Vector2 value) => SetTextureScale(Shader.PropertyToID(name), value);
        public Vector2 GetTextureScale(int nameID) => _textureScales.TryGetValue(nameID, out Vector2 v) ? v : Vector2.one;
        public Vector2 GetTextureScale(string name) => GetTextureScale(Shader.PropertyToID(name));

        private static void Copy<TValue>(Dictionary<int, TValue> from, Dictionary<int, TValue> to)
        {
            to.Clear();
            foreach (var pair in from)
            {
                to[pair.Key] = pair.Value;
            }
        }
    }
}
