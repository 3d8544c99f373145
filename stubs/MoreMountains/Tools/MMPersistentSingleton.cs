// Stand-in for MoreMountains.Tools.MMPersistentSingleton<T> (MoreMountains Tools): a singleton that survives scene
// loads (DontDestroyOnLoad); a later duplicate destroys itself and the first one stays.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMPersistentSingleton<T> : MonoBehaviour where T : Component
    {
        [Tooltip("if this is true, this singleton will auto detach if it finds itself parented on awake")]
        public bool AutomaticallyUnparentOnAwake = true;

        protected static T _instance;
        protected bool _enabled;

        /// <summary>Whether an instance exists, without creating one.</summary>
        public static bool HasInstance => _instance != null;

        /// <summary>The instance if there is one, without creating it.</summary>
        public static T Current => _instance;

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
            InitializeSingleton();
        }

        protected virtual void InitializeSingleton()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            if (AutomaticallyUnparentOnAwake)
            {
                transform.SetParent(null);
            }

            if (_instance == null)
            {
                _instance = this as T;
                DontDestroyOnLoad(transform.gameObject);
                _enabled = true;
            }
            else if (this != _instance)
            {
                Destroy(gameObject);
            }
            else
            {
                // The instance created itself through Instance before its Awake ran.
                DontDestroyOnLoad(transform.gameObject);
                _enabled = true;
            }
        }
    }
}
