/*
 * Runs a one-time, Android-only warm-up coroutine. It forces canvases and the active scene's root
 * canvas layout to update, then walks loaded renderers, particle systems and audio sources in
 * small batches. For each it reads material shader support or requests unloaded clip data, and
 * finally unloads unused assets. RunOnce is the only entry point and must be driven by the
 * caller's StartCoroutine; the helpers are nested enumerators it yields to. IsBusy blocks
 * overlapping runs, and HasRunThisSession blocks any run after one has finished.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GallaTix.FuryCash.Performance
{
    public static class FuryAndroidStartupWarmup
    {
        /// <summary>
        /// Loop iterations between frame yields in each pass. With 50 renderers, (index + 1)
        /// reaches 24 and 48, so the pass spreads over up to three frames. Entries skipped by a
        /// continue never reach the yield test, so a skipped 24th entry defers the pause to the
        /// 48th.
        /// </summary>
        private const int RendererBatchSize = 24;
        private const int ParticleBatchSize = 8;
        private const int AudioBatchSize = 16;

        public static bool IsBusy { get; private set; }
        public static bool HasRunThisSession { get; private set; }

        /// <summary>
        /// Returns at once without touching either flag when a run has finished, one is in
        /// progress, or the platform is not Android.
        /// </summary>
        public static IEnumerator RunOnce()
        {
            if (HasRunThisSession || IsBusy)
            {
                yield break;
            }

            if (Application.platform != RuntimePlatform.Android)
            {
                yield break;
            }

            IsBusy = true;

            // The finally block clears IsBusy whenever the iterator ends or is disposed.
            // HasRunThisSession is set only after the last step, so an interrupted run can be
            // started again.
            try
            {
                yield return null;

                Canvas.ForceUpdateCanvases();

                RectTransform rootCanvas = GetActiveRootRectTransform();
                if (rootCanvas != null)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(rootCanvas);
                }

                yield return null;

                yield return TouchLoadedRenderers();
                yield return TouchLoadedParticleSystems();
                yield return TouchLoadedAudioSources();

                Canvas.ForceUpdateCanvases();

                yield return new WaitForEndOfFrame();

                // Yielding the AsyncOperation holds the coroutine until the unload completes.
                yield return Resources.UnloadUnusedAssets();

                HasRunThisSession = true;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private static IEnumerator TouchLoadedRenderers()
        {
            Renderer[] renderers = Object.FindObjectsOfType<Renderer>(false);

            for (int index = 0; index < renderers.Length; index++)
            {
                Renderer renderer = renderers[index];
                if (renderer == null || !renderer.enabled || !renderer.gameObject.activeInHierarchy)
                {
                    continue;
                }

                Material[] materials = renderer.sharedMaterials;
                for (int materialIndex = 0; materialIndex < materials.Length; materialIndex++)
                {
                    Material material = materials[materialIndex];
                    if (material == null || material.shader == null)
                    {
                        continue;
                    }

                    // The value read is discarded; querying the shader is the only effect.
                    _ = material.shader.isSupported;
                }

                if ((index + 1) % RendererBatchSize == 0)
                {
                    yield return null;
                }
            }
        }

        private static IEnumerator TouchLoadedParticleSystems()
        {
            ParticleSystem[] particleSystems = Object.FindObjectsOfType<ParticleSystem>(false);

            for (int index = 0; index < particleSystems.Length; index++)
            {
                ParticleSystem particleSystem = particleSystems[index];
                if (particleSystem == null || !particleSystem.gameObject.activeInHierarchy)
                {
                    continue;
                }

                ParticleSystemRenderer renderer = particleSystem.GetComponent<ParticleSystemRenderer>();
                if (renderer != null)
                {
                    Material material = renderer.sharedMaterial;
                    if (material != null && material.shader != null)
                    {
                        _ = material.shader.isSupported;
                    }
                }

                if ((index + 1) % ParticleBatchSize == 0)
                {
                    yield return null;
                }
            }
        }

        private static IEnumerator TouchLoadedAudioSources()
        {
            AudioSource[] audioSources = Object.FindObjectsOfType<AudioSource>(false);

            for (int index = 0; index < audioSources.Length; index++)
            {
                AudioSource audioSource = audioSources[index];
                if (audioSource == null || !audioSource.gameObject.activeInHierarchy)
                {
                    continue;
                }

                AudioClip clip = audioSource.clip;
                // Only clips in the Unloaded state are requested, so clips already loading or
                // loaded are left alone.
                if (clip != null && clip.loadState == AudioDataLoadState.Unloaded)
                {
                    clip.LoadAudioData();
                }

                if ((index + 1) % AudioBatchSize == 0)
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Returns the RectTransform of the first active Canvas found under the active scene's root
        /// objects, searched root by root in GetRootGameObjects order. Returns null when the scene
        /// is invalid or has no active canvas.
        /// </summary>
        private static RectTransform GetActiveRootRectTransform()
        {
            Scene activeScene = SceneManager.GetActiveScene();
            if (!activeScene.IsValid())
            {
                return null;
            }

            GameObject[] rootObjects = activeScene.GetRootGameObjects();
            for (int index = 0; index < rootObjects.Length; index++)
            {
                Canvas canvas = rootObjects[index].GetComponentInChildren<Canvas>(false);
                if (canvas != null)
                {
                    return canvas.transform as RectTransform;
                }
            }

            return null;
        }
    }
}
