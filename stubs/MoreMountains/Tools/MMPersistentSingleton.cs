// Stand-in for MoreMountains.Tools.MMPersistentSingleton<T> (MoreMountains Tools): a singleton that survives scene
// loads (unparented, DontDestroyOnLoad); a later duplicate destroys itself and the first one stays. Instance and
// HasInstance work as in MMSingleton<T>.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMPersistentSingleton<T> : MMSingleton<T> where T : Component
    {
        /// <summary>The instance if there is one, without creating it.</summary>
        public static T Current => _instance;

        protected override void Awake()
        {
            transform.SetParent(null);
            if (_instance == null)
            {
                _instance = this as T;
            }
            if (this == _instance)
            {
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
