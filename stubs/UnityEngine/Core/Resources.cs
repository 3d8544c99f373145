// Stand-in for UnityEngine.Resources (Unity engine): a registry of the assets a build's Resources folders would hold,
// filled by the host or a test through Engine.RegisterResource; what nobody registered is not found.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly List<(string path, Object asset)> s_assets = new List<(string, Object)>();

        internal static void Register(string path, Object asset)
        {
            s_assets.Add((path.Trim('/'), asset));
        }

        internal static void Clear()
        {
            s_assets.Clear();
        }

        public static T Load<T>(string path) where T : Object
        {
            path = path.Trim('/');
            return s_assets.Where(a => a.path == path && a.asset).Select(a => a.asset).OfType<T>().FirstOrDefault();
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = path.Trim('/');
            return s_assets.Where(a => (path.Length == 0 || a.path == path || a.path.StartsWith(path + "/", StringComparison.Ordinal)) && a.asset)
                .Select(a => a.asset).OfType<T>().ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Engine.AllObjects(typeof(T)).OfType<T>().ToArray();
        }

        /// <summary>
        /// A path that nobody registered gets a new instance, named after the path and registered,
        /// unlike Unity, which only returns real built-in assets.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            var found = Load<T>(path);
            if (found == null)
            {
                found = (T)Activator.CreateInstance(typeof(T), true);
                found.name = path;
                Register(path, found);
            }
            return found;
        }

        /// <summary>
        /// Nothing is unloaded; the operation is already done when returned.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }
}
