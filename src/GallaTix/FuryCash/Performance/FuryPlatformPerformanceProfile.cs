/*
 * Holds inspector-edited settings exposed through read-only properties, which
 * FuryPlatformPerformanceBootstrap reads. Each Override flag decides whether its group of values
 * is applied at all. The Min and Range attributes only constrain inspector editing, which is why
 * the bootstrap clamps render scale and vSync again.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace GallaTix.FuryCash.Performance
{
    [CreateAssetMenu(
        fileName = "Fury Platform Performance Profile",
        menuName = "Fury Cash/Performance/Platform Performance Profile")]
    public sealed class FuryPlatformPerformanceProfile : ScriptableObject
    {
        [Header("Quality")]
        [SerializeField] private bool overrideQualityLevel = true;
        [SerializeField] private string qualityLevelName = "Mobile";

        [Header("Frame Pacing")]
        [SerializeField] private bool overrideFrameRate = true;
        /// <summary>
        /// -1 is the lowest allowed value; Unity treats a target frame rate of -1 as the platform
        /// default.
        /// </summary>
        [SerializeField, Min(-1)] private int targetFrameRate = 30;
        [SerializeField, Min(0)] private int vSyncCount = 0;
        [SerializeField] private bool neverSleep = true;

        [Header("Rendering")]
        [SerializeField] private bool overrideRenderScale = true;
        [SerializeField, Range(0.1f, 2f)] private float renderScale = 0.66f;
        [SerializeField] private bool overrideScreenResolution = false;
        /// <summary>
        /// Fraction of the display's current resolution, applied before the max width and height
        /// limits.
        /// </summary>
        [SerializeField, Range(0.1f, 1f)] private float screenResolutionScale = 0.75f;
        [SerializeField, Min(1)] private int maxScreenWidth = 1280;
        [SerializeField, Min(1)] private int maxScreenHeight = 720;

        [Header("Post Processing")]
        [SerializeField] private VolumeProfile volumeProfile;

        public bool OverrideQualityLevel => overrideQualityLevel;
        public string QualityLevelName => qualityLevelName;

        public bool OverrideFrameRate => overrideFrameRate;
        public int TargetFrameRate => targetFrameRate;
        public int VSyncCount => vSyncCount;
        public bool NeverSleep => neverSleep;

        public bool OverrideRenderScale => overrideRenderScale;
        public float RenderScale => renderScale;

        public bool OverrideScreenResolution => overrideScreenResolution;
        public float ScreenResolutionScale => screenResolutionScale;
        public int MaxScreenWidth => maxScreenWidth;
        public int MaxScreenHeight => maxScreenHeight;

        public VolumeProfile VolumeProfile => volumeProfile;
    }
}
