/*
 * Describes one menu-selectable quality option: a key and display label, per-platform availability
 * flags, and optional overrides. The overrides cover quality level, render pipeline asset and
 * scale, frame pacing, screen resolution and a post-processing volume profile.
 * FuryQualityPresetSet filters presets through IsAvailableForCurrentPlatform and looks them up by
 * PresetKey.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace GallaTix.FuryCash.Performance
{
    [CreateAssetMenu(fileName = "Fury Quality Preset", menuName = "Fury Cash/Performance/Quality Preset")]
    public sealed class FuryQualityPreset : ScriptableObject
    {
        [Header("Menu")]
        [SerializeField] private string presetKey = "balanced";
        [SerializeField] private string displayName = "Balanced";

        [Header("Platform Availability")]
        [SerializeField] private bool availableOnAndroid = true;
        [SerializeField] private bool availableOniOS = true;
        [SerializeField] private bool availableOnWebGL = true;
        [SerializeField] private bool availableOnStandalone = true;

        [Header("Unity Quality")]
        [SerializeField] private bool overrideQualityLevel = true;
        [SerializeField] private string qualityLevelName = "Mobile";
        [Header("Render Pipeline")]
        [SerializeField] private RenderPipelineAsset renderPipelineAsset;
        [SerializeField] private bool overrideRenderScale = true;
        [SerializeField, Range(0.1f, 2f)] private float renderScale = 0.75f;

        [Header("Frame Pacing")]
        [SerializeField] private bool overrideFrameRate = true;
        [SerializeField, Min(-1)] private int targetFrameRate = 30;
        /// <summary>
        /// Defaults to 0, leaving frame timing to targetFrameRate.
        /// </summary>
        [SerializeField, Min(0)] private int vSyncCount;

        [Header("Resolution")]
        [SerializeField] private bool overrideScreenResolution;
        [SerializeField, Range(0.1f, 1f)] private float screenResolutionScale = 0.75f;
        [SerializeField, Min(1)] private int maxScreenWidth = 1280;
        [SerializeField, Min(1)] private int maxScreenHeight = 720;

        [Header("Post Processing")]
        [SerializeField] private VolumeProfile volumeProfile;

        /// <summary>
        /// An empty key or label falls back to the asset's name, so a preset with blank text still
        /// has a usable key. Two presets with blank keys collide only if their asset names match.
        /// </summary>
        public string PresetKey => string.IsNullOrEmpty(presetKey) ? name : presetKey;
        public string DisplayName => string.IsNullOrEmpty(displayName) ? name : displayName;
        public bool AvailableOnAndroid => availableOnAndroid;
        public bool AvailableOniOS => availableOniOS;
        public bool AvailableOnWebGL => availableOnWebGL;
        public bool AvailableOnStandalone => availableOnStandalone;

        public bool OverrideQualityLevel => overrideQualityLevel;
        public string QualityLevelName => qualityLevelName;
        public RenderPipelineAsset RenderPipelineAsset => renderPipelineAsset;
        public bool OverrideRenderScale => overrideRenderScale;
        public float RenderScale => renderScale;

        public bool OverrideFrameRate => overrideFrameRate;
        public int TargetFrameRate => targetFrameRate;
        public int VSyncCount => vSyncCount;

        public bool OverrideScreenResolution => overrideScreenResolution;
        public float ScreenResolutionScale => screenResolutionScale;
        public int MaxScreenWidth => maxScreenWidth;
        public int MaxScreenHeight => maxScreenHeight;

        public VolumeProfile VolumeProfile => volumeProfile;
        /// <summary>
        /// Null when no pipeline asset is set or the asset is not a URP asset.
        /// </summary>
        public UniversalRenderPipelineAsset UniversalRenderPipelineAsset => renderPipelineAsset as UniversalRenderPipelineAsset;

        /// <summary>
        /// The result comes from availableOnStandalone alone. GetAvailablePreset,
        /// GetAvailablePresetCount, AvailableIndexOf and the default lookup in FuryQualityPresetSet
        /// all depend on it.
        /// </summary>
        public bool IsAvailableForCurrentPlatform()
        {
            return availableOnStandalone;
        }
    }
}
