// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes as handles kept by Engine; loading unloads the
// scene objects (not those kept with DontDestroyOnLoad), runs the scene's registered builder and raises the events.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        private readonly int _handle;

        internal Scene(int handle)
        {
            _handle = handle;
        }

        public string name => Engine.SceneName(_handle);

        public bool isLoaded => Engine.SceneLoaded(_handle);

        public bool IsValid() => _handle != 0 && Engine.SceneName(_handle) != null;

        public GameObject[] GetRootGameObjects()
        {
            int handle = _handle;
            return Engine.AllObjects(typeof(GameObject)).Cast<GameObject>()
                .Where(g => g._sceneHandle == handle && g.transform.parent == null).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a._handle == b._handle;

        public static bool operator !=(Scene a, Scene b) => a._handle != b._handle;

        public override bool Equals(object obj) => obj is Scene other && other._handle == _handle;

        public override int GetHashCode() => _handle;
    }

    /// <summary>
    /// Unlike Unity, this stub has no sceneUnloaded event, no UnloadSceneAsync, and no LoadScene
    /// overloads taking a build index or a LoadSceneMode.
    /// </summary>
    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => Engine.LoadedScenes().Count();

        public static Scene GetActiveScene() => Engine.ActiveScene;

        public static Scene GetSceneByName(string name) => Engine.FindScene(name);

        public static void LoadScene(string sceneName)
        {
            Engine.RequestLoad(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return Engine.RequestLoad(sceneName, mode);
        }

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode) => sceneLoaded?.Invoke(scene, mode);

        internal static void RaiseActiveSceneChanged(Scene previous, Scene next) => activeSceneChanged?.Invoke(previous, next);

        internal static void ClearHandlers()
        {
            sceneLoaded = null;
            activeSceneChanged = null;
        }
    }
}
