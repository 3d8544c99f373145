/*
 * Turns off 2D light shadows, volumetric light and camera shadow rendering for every Light2D and
 * URP camera data in the loaded scenes, including inactive objects, while this component is
 * enabled. The overrides run at once on enable, again after each scene load, and then every two
 * real-time seconds from a coroutine, so lights or cameras spawned later are also caught.
 * OnDisable drops the scene hook and stops the loop.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

namespace GallaTix.FuryCash.Performance
{
    public sealed class FuryAndroid2DLightRuntimeOptimizer : MonoBehaviour
    {
        /// <summary>
        /// Measured in unscaled time through WaitForSecondsRealtime, so setting timeScale to 0 does
        /// not pause the reapply loop.
        /// </summary>
        private const float ReapplyIntervalSeconds = 2f;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Bootstrap()
        {
        }

        private void OnEnable()
        {
            // The scene hook is a static event; OnDisable removes it so a destroyed instance is
            // not called on later loads.
            SceneManager.sceneLoaded += OnSceneLoaded;
            ApplyAndroidLightOverrides();
            StartCoroutine(ReapplyAndroidLightOverrides());
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            // Ends the reapply loop; the next OnEnable starts a fresh one.
            StopAllCoroutines();
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            ApplyAndroidLightOverrides();
        }

        private IEnumerator ReapplyAndroidLightOverrides()
        {
            // Created once and yielded on every pass, so the endless loop does not allocate a new
            // wait each time.
            WaitForSecondsRealtime wait = new WaitForSecondsRealtime(ReapplyIntervalSeconds);
            while (true)
            {
                yield return wait;
                ApplyAndroidLightOverrides();
            }
        }

        private static void ApplyAndroidLightOverrides()
        {
            // Passing true includes inactive objects, so a light is already overridden before it
            // is switched on.
            Light2D[] lights = FindObjectsOfType<Light2D>(true);
            foreach (Light2D light2D in lights)
            {
                if (light2D == null)
                {
                    continue;
                }

                light2D.shadowsEnabled = false;
                light2D.shadowIntensity = 0f;
                light2D.volumetricShadowsEnabled = false;
                light2D.shadowVolumeIntensity = 0f;
                light2D.volumeIntensityEnabled = false;
                light2D.volumeIntensity = 0f;
            }

            // Turns off shadow rendering per camera, in addition to the per-light switches above.
            UniversalAdditionalCameraData[] cameras = FindObjectsOfType<UniversalAdditionalCameraData>(true);
            for (int i = 0; i < cameras.Length; i++)
            {
                if (cameras[i] != null)
                {
                    cameras[i].renderShadows = false;
                }
            }
        }
    }
}
