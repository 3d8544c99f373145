// Stand-in for MoreMountains.Tools.MMSingleton<T> (MoreMountains Tools): a scene singleton component; Instance
// finds the scene's component or creates a GameObject holding one.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMSingleton<T> : MonoBehaviour where T : Component
    {
        protected static T _instance;

        /// <summary>Whether an instance exists, without creating one.</summary>
        public static bool HasInstance => _instance != null;

        /// <summary>The instance: the registered one, else one found in the scene, else a new one.</summary>
        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null)
                    {
                        GameObject obj = new GameObject();
                        obj.name = typeof(T).Name + "_AutoCreated";
                        _instance = obj.AddComponent<T>();
                    }
                }
                return _instance;
            }
        }

        protected virtual void Awake()
        {
            _instance = this as T;
        }
    }
}
