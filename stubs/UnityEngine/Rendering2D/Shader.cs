// Stand-in for UnityEngine.Shader (Unity engine): named shaders (Find returns one per name), stable property ids,
// and global vectors kept in a dictionary.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_propertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, Vector4> s_globalVectors = new Dictionary<int, Vector4>();

        private Shader(string name)
        {
            this.name = name;
        }

        public bool isSupported => true;

        public static Shader Find(string name)
        {
            if (!s_shaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader(name);
                s_shaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!s_propertyIds.TryGetValue(name, out int id))
            {
                id = s_propertyIds.Count + 1;
                s_propertyIds[name] = id;
            }
            return id;
        }

        public static void SetGlobalVector(int nameID, Vector4 value)
        {
            s_globalVectors[nameID] = value;
        }

        public static Vector4 GetGlobalVector(string name)
        {
            return s_globalVectors.TryGetValue(PropertyToID(name), out Vector4 v) ? v : Vector4.zero;
        }

        /// <summary>Forgets global values (shaders and property ids stay, as they are stable per name).</summary>
        internal static void ResetGlobals()
        {
            s_globalVectors.Clear();
        }
    }
}
