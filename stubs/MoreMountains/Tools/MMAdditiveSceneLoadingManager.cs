// Stand-in for MoreMountains.Tools.MMAdditiveSceneLoadingManager (MoreMountains Tools): loads a destination scene
// while a loader object survives the change, and tells whether a load is in progress. No loading screen is shown:
// the hidden loader asks SceneManager for the destination and removes itself once it is loaded.
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MoreMountains.Tools
{
    public class MMAdditiveSceneLoadingManager : MonoBehaviour
    {
        /// <summary>True from LoadScene until the destination scene is loaded.</summary>
        public static bool LoadingInProgress = false;

        protected static string _sceneToLoadName = "";
        protected static string _loadingScreenSceneName;
        protected static MMAdditiveSceneLoadingManager _loader;

        /// <summary>Loads the destination scene in place of the current one.</summary>
        public static void LoadScene(string sceneToLoadName, string loadingSceneName = "MMAdditiveLoadingScreen")
        {
            if (LoadingInProgress)
            {
                Debug.LogError("MMAdditiveSceneLoadingManager : a request to load a new scene was emitted while a scene load was already in progress");
                return;
            }
            _sceneToLoadName = sceneToLoadName;
            _loadingScreenSceneName = loadingSceneName;
            LoadingInProgress = true;

            GameObject loaderObject = new GameObject("[MMAdditiveSceneLoadingManager]");
            DontDestroyOnLoad(loaderObject);
            _loader = loaderObject.AddComponent<MMAdditiveSceneLoadingManager>();
            _loader.StartCoroutine(_loader.LoadSequence(sceneToLoadName));
        }

        /// <summary>Forgets any load in progress (e.g. on return to the login screen) and removes the loader.</summary>
        public static void ResetRuntimeState()
        {
            LoadingInProgress = false;
            _sceneToLoadName = "";
            if (_loader != null)
            {
                _loader.StopAllCoroutines();
                Destroy(_loader.gameObject);
            }
            _loader = null;
        }

        protected virtual IEnumerator LoadSequence(string sceneToLoadName)
        {
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneToLoadName, LoadSceneMode.Single);
            while (operation != null && !operation.isDone)
            {
                yield return null;
            }
            LoadingInProgress = false;
            if (_loader == this)
            {
                _loader = null;
            }
            Destroy(gameObject);
        }
    }
}
