/*
 * While enabled, listens for scene loads and for FuryQualitySettingsManager's preset event. On
 * each event, and once on enable, it sets the same rendererIndex on the URP camera data of every
 * camera it finds. With persistAcrossScenes, the first instance keeps its GameObject alive, and
 * later duplicates remove only their own component.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

namespace GallaTix.FuryCash.Performance
{
    /// <summary>
    /// Keeps scene cameras on the configured renderer after scene loads and preset changes.
    /// Add one instance in the first loaded gameplay/main scene.
    /// </summary>
    public sealed class FuryQualityCameraRendererAutoSync : MonoBehaviour
    {
        [SerializeField] private bool persistAcrossScenes = true;
        [SerializeField] private bool includeInactiveCameras = true;
        [SerializeField] private bool reapplyOneFrameAfterSceneLoad = true;

        /// <summary>
        /// Index into the active URP asset's renderer list; -1 selects the asset's default
        /// renderer.
        /// </summary>
        [SerializeField] private int rendererIndex = -1;

        private static FuryQualityCameraRendererAutoSync _instance;

        private void Awake()
        {
            if (persistAcrossScenes)
            {
                if (_instance != null && _instance != this)
                {
                    Destroy(this);
                    return;
                }

                _instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }

        private void OnEnable()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            FuryQualitySettingsManager.OnPresetApplied += OnPresetApplied;
            ApplyToLoadedCameras();
        }

        /// <summary>
        /// Unsubscribing matters because both events are static and would otherwise keep calling
        /// this component after it is disabled or destroyed.
        /// </summary>
        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            FuryQualitySettingsManager.OnPresetApplied -= OnPresetApplied;
        }

        private void OnPresetApplied(FuryQualityPreset preset)
        {
            ApplyToLoadedCameras();
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            ApplyToLoadedCameras();

            if (reapplyOneFrameAfterSceneLoad)
            {
                StartCoroutine(ApplyAfterFrame());
            }
        }

        /// <summary>
        /// sceneLoaded fires before Start runs on the new scene's objects, so this second pass
        /// catches cameras created or changed in that first frame.
        /// </summary>
        private System.Collections.IEnumerator ApplyAfterFrame()
        {
            yield return null;
            ApplyToLoadedCameras();
        }

        private void ApplyToLoadedCameras()
        {
            // The camera list is gathered fresh on every call, so cameras spawned after a pass are
            // updated only on the next event.
            Camera[] cameras = FindObjectsOfType<Camera>(includeInactiveCameras);

            for (int index = 0; index < cameras.Length; index++)
            {
                Camera camera = cameras[index];

                if (camera == null)
                {
                    continue;
                }

                UniversalAdditionalCameraData cameraData =
                    camera.GetUniversalAdditionalCameraData();

                if (cameraData == null)
                {
                    continue;
                }

                cameraData.SetRenderer(rendererIndex);
            }
        }
    }
}
