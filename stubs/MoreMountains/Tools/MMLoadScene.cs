// Stand-in for MoreMountains.Tools.MMLoadScene (MoreMountains Tools): loads a scene by name with the chosen
// method (directly through SceneManager, or through MMSceneLoadingManager / MMAdditiveSceneLoadingManager).
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MoreMountains.Tools
{
    public class MMLoadScene : MonoBehaviour
    {
        public enum LoadingSceneModes { UnityNative, MMSceneLoadingManager, MMAdditiveSceneLoadingManager }

        [Tooltip("the name of the scene to load")]
        public string SceneName;
        [Tooltip("the way the scene is loaded")]
        public LoadingSceneModes LoadingSceneMode = LoadingSceneModes.UnityNative;

        /// <summary>Loads SceneName with the chosen method.</summary>
        public virtual void LoadScene()
        {
            switch (LoadingSceneMode)
            {
                case LoadingSceneModes.UnityNative:
                    SceneManager.LoadScene(SceneName);
                    break;
                case LoadingSceneModes.MMSceneLoadingManager:
                    MMSceneLoadingManager.LoadScene(SceneName);
                    break;
                case LoadingSceneModes.MMAdditiveSceneLoadingManager:
                    MMAdditiveSceneLoadingManager.LoadScene(SceneName);
                    break;
            }
        }
    }
}
