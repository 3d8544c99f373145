using GallaTix.FuryCash.Handlers;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace GallaTix.FuryCash.Performance
{
    public sealed class FuryQualitySettingsManager : MonoBehaviour
    {
        private const string PlayerPrefsKeyPrefix = "FuryQualityPreset";

        [SerializeField]
        private FuryQualityPresetSet presetSet;
        [SerializeField]
        private bool applySavedPresetOnAwake = true;
        [SerializeField]
        private bool saveSelection = true;

        public static event System.Action<FuryQualityPreset> OnPresetApplied;

        public static FuryQualityPreset CurrentPreset { get; private set; }

        public static void ResetRuntimeState()
        {
            CurrentPreset = null;
        }

        public FuryQualityPresetSet PresetSet => presetSet;

        private void Awake()
        {
            if (applySavedPresetOnAwake)
            {
                ApplySavedOrDefaultPreset();
            }
        }

        public void ApplyPresetByIndex(int index)
        {
            if (presetSet == null)
            {
                return;
            }

            ApplyPreset(presetSet.GetPreset(index));
        }

        public void ApplyAvailablePresetByIndex(int index)
        {
            if (presetSet == null)
            {
                return;
            }

            ApplyPreset(presetSet.GetAvailablePreset(index));
        }

        public void ApplyPreset(FuryQualityPreset preset)
        {
            if (preset == null)
            {
                return;
            }

            if (!preset.IsAvailableForCurrentPlatform())
            {
                Debug.LogWarning($"Quality preset '{preset.DisplayName}' is not available on this platform.");
                return;
            }

            ApplyQualityLevel(preset);
            ApplyRenderPipeline(preset);
            ApplyFramePacing(preset);
            ApplyScreenResolution(preset);
            ApplyRenderScale(preset);

            CurrentPreset = preset;

            if (saveSelection)
            {
                PlayerPrefs.SetString(GetPlatformPlayerPrefsKey(), preset.PresetKey);
                PlayerPrefs.Save();
            }

            OnPresetApplied?.Invoke(preset);
        }

        public void ApplySavedOrDefaultPreset()
        {
            FuryQualityPreset presetToApply = null;

            if (presetSet != null)
            {
                string savedKey = PlayerPrefs.GetString(GetPlatformPlayerPrefsKey(), string.Empty);
                presetToApply = presetSet.FindByKey(savedKey);

                if (presetToApply == null || !presetToApply.IsAvailableForCurrentPlatform())
                {
                    presetToApply = presetSet.GetDefaultPresetForCurrentPlatform();
                }
            }

            ApplyPreset(presetToApply);
        }

        public int GetCurrentPresetIndex()
        {
            if (presetSet == null)
            {
                return -1;
            }

            return presetSet.IndexOf(CurrentPreset);
        }

        public int GetCurrentAvailablePresetIndex()
        {
            if (presetSet == null)
            {
                return -1;
            }

            return presetSet.AvailableIndexOf(CurrentPreset);
        }

        private static string GetPlatformPlayerPrefsKey()
        {
            return PlayerPrefsKeyPrefix + "_" + GetPlatformKey();
        }

        private static string GetPlatformKey()
        {
#if UNITY_ANDROID
            return "Android";
#else
            return "StandaloneWindows";
#endif
        }

        private static void ApplyQualityLevel(FuryQualityPreset preset)
        {
            if (!preset.OverrideQualityLevel || string.IsNullOrEmpty(preset.QualityLevelName))
            {
                return;
            }

            string[] qualityNames = QualitySettings.names;
            for (int i = 0; i < qualityNames.Length; i++)
            {
                if (qualityNames[i] == preset.QualityLevelName)
                {
                    QualitySettings.SetQualityLevel(i, true);
                    return;
                }
            }

            Debug.LogWarning($"Quality level '{preset.QualityLevelName}' was not found.");
        }

        private static void ApplyRenderPipeline(FuryQualityPreset preset)
        {
            if (preset.RenderPipelineAsset == null)
            {
                return;
            }

            QualitySettings.renderPipeline = preset.RenderPipelineAsset;

#if UNITY_EDITOR
            if (!Application.isPlaying)
            {
                GraphicsSettings.defaultRenderPipeline = preset.RenderPipelineAsset;
            }
#endif
        }

        private static void ApplyRenderScale(FuryQualityPreset preset)
        {
            if (!preset.OverrideRenderScale)
            {
                return;
            }

            UniversalRenderPipelineAsset urpAsset = preset.UniversalRenderPipelineAsset;
            if (urpAsset == null)
            {
                urpAsset = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
            }

            if (urpAsset == null)
            {
                Debug.LogWarning("No UniversalRenderPipelineAsset is active for this quality preset.");
                return;
            }

            urpAsset.renderScale = Mathf.Clamp(preset.RenderScale, 0.1f, 2f);
        }

        private static void ApplyFramePacing(FuryQualityPreset preset)
        {
            if (!preset.OverrideFrameRate)
            {
                return;
            }

            QualitySettings.vSyncCount = Mathf.Max(0, preset.VSyncCount);
            Application.targetFrameRate = preset.TargetFrameRate;
        }

        private static void ApplyScreenResolution(FuryQualityPreset preset)
        {
            if (!preset.OverrideScreenResolution)
            {
                return;
            }

            int scaledWidth = Mathf.RoundToInt(Screen.currentResolution.width * preset.ScreenResolutionScale);
            int scaledHeight = Mathf.RoundToInt(Screen.currentResolution.height * preset.ScreenResolutionScale);
            int width = Mathf.Clamp(scaledWidth, 1, preset.MaxScreenWidth);
            int height = Mathf.Clamp(scaledHeight, 1, preset.MaxScreenHeight);

            Screen.SetResolution(width, height, true);
        }
    }
}
