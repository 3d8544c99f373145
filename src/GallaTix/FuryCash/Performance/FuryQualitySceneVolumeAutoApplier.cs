/*
 * While enabled, listens for scene loads and for FuryQualitySettingsManager's preset event, then
 * pushes the current preset to the scene. Global Volumes receive the preset's profile, and every
 * TimeOfDayHandler has its volume and bloom overrides set or cleared. Bloom settings come from the
 * first FurySceneBloomOverrideSource whose override set yields a result for the preset. The
 * singleton check in Awake runs only when persistAcrossScenes is set; otherwise each instance
 * works on its own.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace GallaTix.FuryCash.Performance
{
    /// <summary>
    /// Applies the active quality preset volume to scene-level Volumes and Time Of Day handlers after each scene load.
    /// Put one instance in a bootstrap scene/object, or enable persistAcrossScenes on a persistent quality GameObject.
    /// This is separate from camera renderer selection.
    /// </summary>
    public sealed class FuryQualitySceneVolumeAutoApplier : MonoBehaviour
    {
        [SerializeField] private bool persistAcrossScenes = true;
        [SerializeField] private bool includeInactiveHandlers = true;
        [SerializeField] private bool applyToGlobalVolumes = true;
        [SerializeField] private bool includeInactiveVolumes = true;
        [SerializeField] private bool reapplyOneFrameAfterSceneLoad = true;

        private static FuryQualitySceneVolumeAutoApplier _instance;

        private void Awake()
        {
            if (!persistAcrossScenes)
            {
                return;
            }

            if (_instance != null && _instance != this)
            {
                Destroy(this);
                return;
            }

            _instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnEnable()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            FuryQualitySettingsManager.OnPresetApplied += ApplyPresetToLoadedScenes;
            // Applies at once on enable so scenes already loaded pick up the current preset, which
            // may be null.
            ApplyPresetToLoadedScenes(FuryQualitySettingsManager.CurrentPreset);
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            FuryQualitySettingsManager.OnPresetApplied -= ApplyPresetToLoadedScenes;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            ApplyPresetToLoadedScenes(FuryQualitySettingsManager.CurrentPreset);

            if (reapplyOneFrameAfterSceneLoad)
            {
                StartCoroutine(ApplyAfterFrame());
            }
        }

        /// <summary>
        /// A second pass one frame later reaches objects created or enabled after sceneLoaded
        /// fires, such as those spawned in Start.
        /// </summary>
        private System.Collections.IEnumerator ApplyAfterFrame()
        {
            yield return null;
            ApplyPresetToLoadedScenes(FuryQualitySettingsManager.CurrentPreset);
        }

        /// <summary>
        /// With a null preset or no volume profile, global Volumes are left unchanged, while
        /// ClearVolumeOverride is called on each handler with this component.
        /// </summary>
        private void ApplyPresetToLoadedScenes(FuryQualityPreset preset)
        {
            ApplyPresetToGlobalVolumes(preset);

            GallaTix.FuryCash.Handlers.TimeOfDayHandler[] handlers =
                FindObjectsOfType<GallaTix.FuryCash.Handlers.TimeOfDayHandler>(includeInactiveHandlers);

            for (int index = 0; index < handlers.Length; index++)
            {
                GallaTix.FuryCash.Handlers.TimeOfDayHandler handler = handlers[index];

                if (handler == null)
                {
                    continue;
                }

                if (preset != null && preset.VolumeProfile != null)
                {
                    handler.SetVolumeOverride(this, preset.VolumeProfile);
                }
                else
                {
                    handler.ClearVolumeOverride(this);
                }

                // TryGetBloomSettings rescans the scene for bloom sources once per handler, so
                // lookup cost grows with the number of handlers.
                GallaTix.FuryCash.Handlers.TimeOfDayBloomSettings bloomSettings;
                if (TryGetBloomSettings(preset, out bloomSettings))
                {
                    handler.SetBloomSettingsOverride(this, bloomSettings);
                }
                else
                {
                    handler.ClearBloomSettingsOverride(this);
                }
            }
        }

        /// <summary>
        /// Only global Volumes are replaced; local Volumes keep their own profile. A replaced
        /// profile is not reverted when a later preset has none.
        /// </summary>
        private void ApplyPresetToGlobalVolumes(FuryQualityPreset preset)
        {
            if (!applyToGlobalVolumes || preset == null || preset.VolumeProfile == null)
            {
                return;
            }

            Volume[] volumes = FindObjectsOfType<Volume>(includeInactiveVolumes);

            for (int index = 0; index < volumes.Length; index++)
            {
                Volume volume = volumes[index];

                if (volume == null || !volume.isGlobal)
                {
                    continue;
                }

                volume.profile = preset.VolumeProfile;
            }
        }

        /// <summary>
        /// Returns false with default settings when no source exists, a source has no override set,
        /// or no set produces settings for this preset. Otherwise the first success wins, in the
        /// order FindObjectsOfType returns the sources.
        /// </summary>
        private bool TryGetBloomSettings(
            FuryQualityPreset preset,
            out GallaTix.FuryCash.Handlers.TimeOfDayBloomSettings bloomSettings)
        {
            FurySceneBloomOverrideSource[] sources =
                FindObjectsOfType<FurySceneBloomOverrideSource>(includeInactiveHandlers);

            for (int index = 0; index < sources.Length; index++)
            {
                FurySceneBloomOverrideSource source = sources[index];
                FurySceneBloomOverrideSet overrideSet = source != null ? source.OverrideSet : null;

                if (overrideSet != null && overrideSet.TryGetBloomSettings(preset, out bloomSettings))
                {
                    return true;
                }
            }

            bloomSettings = default;
            return false;
        }
    }
}
