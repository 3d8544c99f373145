// Stand-in for UnityEngine.Shader (Unity engine): named shaders (Find returns one per name), stable property ids,
// and global values kept in dictionaries.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_propertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<int, string> s_propertyNames = new Dictionary<int, string>();
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, Vector4> s_globalVectors = new Dictionary<int, Vector4>();
        private static readonly Dictionary<int, float> s_globalFloats = new Dictionary<int, float>();
        private static readonly Dictionary<int, Color> s_globalColors = new Dictionary<int, Color>();

        private Shader(string name)
        {
            this.name = name;
            hideFlags = HideFlags.DontSave;
        }

        public bool isSupported => true;

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (!s_shaders.TryGetValue(name, out Shader shader) || shader == null)
            {
                shader = new Shader(name);
                s_shaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            name ??= string.Empty;
            if (!s_propertyIds.TryGetValue(name, out int id))
            {
                id = s_propertyIds.Count + 1;
                s_propertyIds[name] = id;
                s_propertyNames[id] = name;
            }
            return id;
        }

        internal static string PropertyName(int id)
        {
            return s_propertyNames.TryGetValue(id, out string name) ? name : null;
        }

        public static void SetGlobalVector(int nameID, Vector4 value)
        {
            s_globalVectors[nameID] = value;
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
            SetGlobalVector(PropertyToID(name), value);
        }

        public static Vector4 GetGlobalVector(int nameID)
        {
            return s_globalVectors.TryGetValue(nameID, out Vector4 v) ? v : Vector4.zero;
        }

        public static Vector4 GetGlobalVector(string name)
        {
            return GetGlobalVector(PropertyToID(name));
        }

        public static void SetGlobalFloat(int nameID, float value)
        {
            s_globalFloats[nameID] = value;
        }

        public static float GetGlobalFloat(int nameID)
        {
            return s_globalFloats.TryGetValue(nameID, out float v) ? v : 0f;
        }

        public static void SetGlobalColor(int nameID, Color value)
        {
            s_globalColors[nameID] = value;
        }

        public static Color GetGlobalColor(int nameID)
        {
            return s_globalColors.TryGetValue(nameID, out Color v) ? v : new Color(0f, 0f, 0f, 0f);
        }

        /// <summary>Forgets global values (shaders and property ids stay, as they are stable per name).</summary>
        internal static void ResetGlobals()
        {
            s_globalVectors.Clear();
            s_globalFloats.Clear();
            s_globalColors.Clear();
        }
    }
}
