/*
 * Applies one performance profile to global engine settings when the component awakes, in this
 * order: quality level, frame pacing, screen resolution, then URP render scale. A static flag
 * shared by every instance records that a profile was applied. With applyOnlyOnce set, later
 * instances skip the work until ResetRuntimeState clears that flag.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace GallaTix.FuryCash.Performance
{
    public sealed class FuryPlatformPerformanceBootstrap : MonoBehaviour
    {
        [Header("Profiles")]
        [SerializeField] private FuryPlatformPerformanceProfile defaultProfile;
        [SerializeField] private FuryPlatformPerformanceProfile androidProfile;
        [SerializeField] private bool applyOnlyOnce = true;

        private static bool _hasApplied;

        public static void ResetRuntimeState()
        {
            _hasApplied = false;
        }

        private void Awake()
        {
            if (applyOnlyOnce && _hasApplied)
            {
                return;
            }

            // A missing profile leaves _hasApplied false, so a later instance can still apply one.
            FuryPlatformPerformanceProfile profile = GetCurrentPlatformProfile();
            if (profile == null)
            {
                return;
            }

            ApplyProfile(profile);
            _hasApplied = true;
        }

        private FuryPlatformPerformanceProfile GetCurrentPlatformProfile()
        {
            return defaultProfile;
        }

        private static void ApplyProfile(FuryPlatformPerformanceProfile profile)
        {
            // Quality level goes first because SetQualityLevel loads that level's settings,
            // including vSyncCount, which ApplyFramePacing then overrides.
            ApplyQualityLevel(profile);
            ApplyFramePacing(profile);
            ApplyScreenResolution(profile);
            ApplyRenderScale(profile);
        }

        private static void ApplyQualityLevel(FuryPlatformPerformanceProfile profile)
        {
            if (!profile.OverrideQualityLevel || string.IsNullOrEmpty(profile.QualityLevelName))
            {
                return;
            }

            // Names are compared exactly and case-sensitively. The first match is applied with
            // expensive changes allowed, and no match only logs a warning.
            string[] names = QualitySettings.names;
            for (int index = 0; index < names.Length; index++)
            {
                if (names[index] != profile.QualityLevelName)
                {
                    continue;
                }

                QualitySettings.SetQualityLevel(index, true);
                return;
            }

            Debug.LogWarning($"Quality level '{profile.QualityLevelName}' was not found.");
        }

        private static void ApplyFramePacing(FuryPlatformPerformanceProfile profile)
        {
            if (!profile.OverrideFrameRate)
            {
                return;
            }

            int vSyncCount = Mathf.Max(0, profile.VSyncCount);
            QualitySettings.vSyncCount = vSyncCount;
            Application.targetFrameRate = profile.TargetFrameRate;

            // The sleep timeout is only set here, never restored, so a false NeverSleep keeps
            // whatever timeout was already active.
            if (profile.NeverSleep)
            {
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
            }
        }

        private static void ApplyRenderScale(FuryPlatformPerformanceProfile profile)
        {
            if (!profile.OverrideRenderScale)
            {
                return;
            }

            UniversalRenderPipelineAsset urpAsset =
                GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
            if (urpAsset == null)
            {
                Debug.LogWarning("The active render pipeline is not a UniversalRenderPipelineAsset.");
                return;
            }

            // The clamp repeats the profile's 0.1 to 2 inspector range for values set outside the
            // inspector.
            urpAsset.renderScale = Mathf.Clamp(profile.RenderScale, 0.1f, 2f);
        }

        private static void ApplyScreenResolution(FuryPlatformPerformanceProfile profile)
        {
            if (!profile.OverrideScreenResolution)
            {
                return;
            }

            // Example: a 2400x1080 display at scale 0.75 gives 1800x810, which the 1280x720 limits
            // clamp to 1280x720. Width and height are clamped separately, so the aspect ratio can
            // change. The lower bound of 1 keeps a tiny scale from producing a zero size.
            int scaledWidth = Mathf.RoundToInt(Screen.currentResolution.width * profile.ScreenResolutionScale);
            int scaledHeight = Mathf.RoundToInt(Screen.currentResolution.height * profile.ScreenResolutionScale);
            int width = Mathf.Clamp(scaledWidth, 1, profile.MaxScreenWidth);
            int height = Mathf.Clamp(scaledHeight, 1, profile.MaxScreenHeight);

            Screen.SetResolution(width, height, true);
        }
    }
}
