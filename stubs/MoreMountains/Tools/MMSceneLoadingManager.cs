// Stand-in for MoreMountains.Tools.MMSceneLoadingManager (MoreMountains Tools): loads a scene asynchronously in
// place of the current one. No loading screen scene is shown here: the loader lives on a hidden object that survives
// the load, asks SceneManager for the destination and removes itself once the load is done.
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MoreMountains.Tools
{
    public class MMSceneLoadingManager : MonoBehaviour
    {
        /// <summary>Replaces the current scene with the given one.</summary>
        public static void LoadScene(string sceneToLoad)
        {
            GameObject loaderObject = new GameObject("[MMSceneLoadingManager]");
            DontDestroyOnLoad(loaderObject);
            MMSceneLoadingManager loader = loaderObject.AddComponent<MMSceneLoadingManager>();
            loader.StartCoroutine(loader.LoadAsynchronously(sceneToLoad));
        }

        /// <summary>Replaces the current scene with the given one; loadingSceneName names the loading screen.</summary>
        public static void LoadScene(string sceneToLoad, string loadingSceneName)
        {
            LoadScene(sceneToLoad);
        }

        private IEnumerator LoadAsynchronously(string sceneToLoad)
        {
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneToLoad, LoadSceneMode.Single);
            while (operation != null && !operation.isDone)
            {
                yield return null;
            }
            Destroy(gameObject);
        }
    }
}
