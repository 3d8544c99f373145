/*
 * Tests the performance and quality components. A one-shot platform bootstrap applies quality
 * level, frame rate, vsync, sleep timeout, render scale and resolution. A quality preset manager's
 * presets drive post-processing volumes and bloom, and runtime components turn 2D light shadows
 * off and keep cameras on one renderer. The constructor resets the static runtime state of the
 * quality manager and the bootstrap so each test starts as if neither had run. Profile, Preset and
 * ProfileWithBloom build assets and fill their fields through Engine.SetField.
 * Engine.RegisterScene and LoadSceneNow simulate scene loads to check that surviving objects apply
 * their settings to the new scene.
 */
using System;
using Object = UnityEngine.Object;
using System.Reflection;
using GallaTix.FuryCash.Handlers;
using GallaTix.FuryCash.Performance;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Game.Tests
{
    public class PerformanceBootstrapTests : GameTest
    {
        /// <summary>
        /// xUnit constructs a new instance for every test, so this reset runs before each one.
        /// Without it, the once-per-run bootstrap from one test would block the bootstrap in the
        /// next.
        /// </summary>
        public PerformanceBootstrapTests()
        {
            FuryQualitySettingsManager.ResetRuntimeState();
            FuryPlatformPerformanceBootstrap.ResetRuntimeState();
        }

        /// <summary>
        /// Only the quality name, frame rate, render scale and the resolution override differ
        /// between the tests' profiles; vSync and max width are the same in every profile.
        /// </summary>
        private static FuryPlatformPerformanceProfile Profile(string quality, int frameRate, float renderScale, bool resolution)
        {
            return Engine.CreateAsset<FuryPlatformPerformanceProfile>(p =>
            {
                Engine.SetField(p, "qualityLevelName", quality);
                Engine.SetField(p, "targetFrameRate", frameRate);
                Engine.SetField(p, "vSyncCount", -1);
                Engine.SetField(p, "renderScale", renderScale);
                Engine.SetField(p, "overrideScreenResolution", resolution);
                Engine.SetField(p, "maxScreenWidth", 1600);
            });
        }

        /// <summary>
        /// A null profile gives a preset with no volume profile, which the second test uses to show
        /// a handler's override being released.
        /// </summary>
        private static FuryQualityPreset Preset(string key, VolumeProfile profile)
        {
            return Engine.CreateAsset<FuryQualityPreset>(p =>
            {
                Engine.SetField(p, "presetKey", key);
                Engine.SetField(p, "qualityLevelName", "Medium");
                Engine.SetField(p, "overrideRenderScale", false);
                Engine.SetField(p, "volumeProfile", profile);
            });
        }

        /// <summary>
        /// Each call returns a distinct profile with one Bloom override, so tests can compare
        /// profiles by reference and read bloom values from a specific one.
        /// </summary>
        private static VolumeProfile ProfileWithBloom()
        {
            var profile = Engine.CreateAsset<VolumeProfile>();
            profile.Add<Bloom>();
            return profile;
        }

        [Fact]
        public void TheFirstBootstrapAppliesItsProfileOnceForTheWholeRun()
        {
            // A URP asset is installed as the default pipeline so the profile's render scale has
            // an asset to land on; the test then reads it back from urp.
            var urp = Engine.CreateAsset<UniversalRenderPipelineAsset>();
            GraphicsSettings.defaultRenderPipeline = urp;
            Engine.Build(() => Engine.SetField(new GameObject("Bootstrap").AddComponent<FuryPlatformPerformanceBootstrap>(), "defaultProfile", Profile("Low", 30, 0.66f, true)));

            // Reads the name of the active quality level rather than its index.
            Assert.Equal("Low", QualitySettings.names[QualitySettings.GetQualityLevel()]);
            Assert.Equal(30, Application.targetFrameRate);
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
            Assert.Equal(0.66f, urp.renderScale);
            // 1920x1080 at 0.75 is 1440x810; only the height reaches its cap (720).
            Assert.Equal(1440, Screen.width);
            Assert.Equal(720, Screen.height);

            // A bootstrap in a later scene changes nothing.
            Engine.Build(() => Engine.SetField(new GameObject("Bootstrap2").AddComponent<FuryPlatformPerformanceBootstrap>(), "defaultProfile", Profile("High", 60, 1f, false)));
            Assert.Equal("Low", QualitySettings.names[QualitySettings.GetQualityLevel()]);
            Assert.Equal(30, Application.targetFrameRate);

            // Once reset, an unknown quality level and a pipeline that is not URP only warn; the rest still applies.
            FuryPlatformPerformanceBootstrap.ResetRuntimeState();
            GraphicsSettings.defaultRenderPipeline = null;
            Engine.Build(() => Engine.SetField(new GameObject("Bootstrap3").AddComponent<FuryPlatformPerformanceBootstrap>(), "defaultProfile", Profile("Mobile", 45, 1f, false)));
            // The quality level stays Low because 'Mobile' is not a defined level, while the frame
            // rate 45 from the same profile still takes effect.
            Assert.Equal("Low", QualitySettings.names[QualitySettings.GetQualityLevel()]);
            Assert.Equal(45, Application.targetFrameRate);
            // The warnings are matched as substrings of the captured log lines.
            Assert.Contains(Engine.Logs, l => l.Contains("Quality level 'Mobile' was not found."));
            Assert.Contains(Engine.Logs, l => l.Contains("not a UniversalRenderPipelineAsset"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void PresetVolumesAndBloomReachGlobalVolumesAndDayNightHandlersAlsoAfterASceneLoad()
        {
            var lowProfile = ProfileWithBloom();
            // Only the low preset carries a profile; high has none and is also the set's default.
            FuryQualityPreset low = Preset("low", lowProfile), high = Preset("high", null);
            var set = Engine.CreateAsset<FuryQualityPresetSet>(s =>
            {
                Engine.SetField(s, "defaultPreset", high);
                Engine.SetField(s, "presets", new[] { high, low });
            });
            // Entry is a nested non-public type, so it is created by reflection and filled by
            // field name; its PresetKey "low" ties these bloom values to the low preset.
            var entryType = typeof(FurySceneBloomOverrideSet).GetNestedType("Entry", BindingFlags.NonPublic);
            var entry = Activator.CreateInstance(entryType);
            Engine.SetField(entry, "PresetKey", "low");
            // The assertions below find threshold 0.4 and intensity 3, from the first of these two
            // settings, on the low profile's bloom.
            Engine.SetField(entry, "BloomSettings", new TimeOfDayBloomSettings(
                new BloomTargetSettings(0.4f, 3f, 0.5f, Color.white), new BloomTargetSettings(0.2f, 6f, 0.5f, Color.blue)));
            var bloomSet = Engine.CreateAsset<FurySceneBloomOverrideSet>(s => Engine.SetField(s, "entries", new[] { entry }));

            FuryQualitySettingsManager manager = null;
            FuryQualityVolumeProfileSelector selector = null;
            Volume handlerVolume = null, global = null, local = null;
            GameObject applierGo = null;
            // Creates a TimeOfDayHandler with its own bloom volume and profile and an initialTime
            // of 720 (12 * 60). It is used for the first scene's clock and again inside the Town
            // scene.
            TimeOfDayHandler CreateHandler(string name, out Volume volume)
            {
                volume = new GameObject(name + "Volume").AddComponent<Volume>();
                volume.sharedProfile = ProfileWithBloom();
                var handler = new GameObject(name).AddComponent<TimeOfDayHandler>();
                Engine.SetField(handler, "bloomVolume", volume);
                Engine.SetField(handler, "initialTime", 12 * 60);
                return handler;
            }
            Engine.Build(() =>
            {
                manager = new GameObject("Quality").AddComponent<FuryQualitySettingsManager>();
                Engine.SetField(manager, "presetSet", set);
                var handler = CreateHandler("Clock", out handlerVolume);
                selector = handler.gameObject.AddComponent<FuryQualityVolumeProfileSelector>();
                Engine.SetField(selector, "timeOfDayHandler", handler);
                global = new GameObject("PostFX").AddComponent<Volume>();
                local = new GameObject("CaveFX").AddComponent<Volume>();
                local.isGlobal = false;
                new GameObject("Bloom").AddComponent<FurySceneBloomOverrideSource>();
                Engine.SetField(Object.FindObjectOfType<FurySceneBloomOverrideSource>(), "overrideSet", bloomSet);
                applierGo = new GameObject("VolumeApplier");
                // The applier object starts inactive, so the selector's effect is checked alone
                // first; the applier only runs once the object is activated.
                applierGo.SetActive(false);
                applierGo.AddComponent<FuryQualitySceneVolumeAutoApplier>();
            });
            Engine.Step();
            // The handler volume's profile after one frame is the one expected back whenever the
            // preset override is released.
            VolumeProfile clockDefault = handlerVolume.profile;

            // The selector alone points the day/night handler at the preset's profile, and lets go when disabled.
            manager.ApplyPreset(low);
            Assert.Same(lowProfile, handlerVolume.profile);
            selector.enabled = false;
            Assert.Same(clockDefault, handlerVolume.profile);

            // The applier sets global volumes (not local ones) and the preset's bloom from the scene's set (day values).
            applierGo.SetActive(true);
            Assert.Same(lowProfile, global.profile);
            Assert.Null(local.profile);
            Assert.Same(lowProfile, handlerVolume.profile);
            // The bloom is read from lowProfile itself, so the expected values end up in the
            // preset's shared profile asset, not in a per-volume copy.
            lowProfile.TryGet(out Bloom bloom);
            Assert.Equal(3f, bloom.intensity.value);
            Assert.Equal(0.4f, bloom.threshold.value);

            // A preset without a profile clears the handler's override; global volumes keep theirs.
            manager.ApplyPreset(high);
            Assert.Same(clockDefault, handlerVolume.profile);
            Assert.Same(lowProfile, global.profile);

            // After a scene load the surviving applier sets the new scene's volumes and handlers; the scene's own applier goes.
            manager.ApplyPreset(low);
            Volume townVolume = null, townGlobal = null;
            Engine.RegisterScene("Town", () =>
            {
                CreateHandler("TownClock", out townVolume);
                townGlobal = new GameObject("TownFX").AddComponent<Volume>();
                new GameObject("TownApplier").AddComponent<FuryQualitySceneVolumeAutoApplier>();
            });
            Engine.LoadSceneNow("Town");
            Engine.RunFrames(2);
            Assert.Same(lowProfile, townGlobal.profile);
            Assert.Same(lowProfile, townVolume.profile);
            // Exactly one applier component remains, while the TownApplier GameObject itself is
            // still found.
            Assert.Single(Object.FindObjectsOfType<FuryQualitySceneVolumeAutoApplier>());
            Assert.NotNull(GameObject.Find("TownApplier"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void LightShadowsStayOffAndCamerasKeepTheirRendererThroughSpawnsSceneLoadsAndPresetChanges()
        {
            Light2D sun = null, lamp = null;
            Camera camera = null;
            FuryQualitySettingsManager manager = null;
            Engine.Build(() =>
            {
                manager = new GameObject("Quality").AddComponent<FuryQualitySettingsManager>();
                sun = new GameObject("Sun").AddComponent<Light2D>();
                sun.shadowsEnabled = true;
                lamp = new GameObject("Lamp").AddComponent<Light2D>();
                lamp.volumeIntensityEnabled = true;
                // The lamp is inactive at build time yet still expected to be changed, so inactive
                // lights are included.
                lamp.gameObject.SetActive(false);
                camera = new GameObject("Main Camera").AddComponent<Camera>();
                camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
                var keeper = new GameObject("Performance");
                keeper.AddComponent<FuryAndroid2DLightRuntimeOptimizer>();
                // Renderer index 1 is the one every camera, including the Town camera, is expected
                // to end up on.
                Engine.SetField(keeper.AddComponent<FuryQualityCameraRendererAutoSync>(), "rendererIndex", 1);
            });

            Assert.False(sun.shadowsEnabled);
            Assert.Equal(0f, sun.shadowIntensity);
            Assert.False(lamp.volumeIntensityEnabled);
            Assert.Equal(0f, lamp.volumeIntensity);
            var cameraData = camera.GetComponent<UniversalAdditionalCameraData>();
            Assert.False(cameraData.renderShadows);
            Assert.Equal(1, cameraData.rendererIndex);

            // A light spawned later is covered within two seconds.
            var torch = new GameObject("Torch").AddComponent<Light2D>();
            torch.shadowsEnabled = true;
            Engine.RunSeconds(2.1f);
            Assert.False(torch.shadowsEnabled);

            // A preset change puts a camera back on the chosen renderer.
            cameraData.SetRenderer(0);
            manager.ApplyPreset(Preset("balanced", null));
            Assert.Equal(1, cameraData.rendererIndex);

            // In a newly loaded scene, cameras and lights are set at once.
            Camera townCamera = null;
            Light2D townLight = null;
            Engine.RegisterScene("Town", () =>
            {
                townCamera = new GameObject("TownCamera").AddComponent<Camera>();
                townLight = new GameObject("TownLight").AddComponent<Light2D>();
                townLight.shadowsEnabled = true;
            });
            // No frames run after the load, so the Town assertions require the camera and light
            // settings to be applied during the load itself.
            Engine.LoadSceneNow("Town");
            Assert.Equal(1, townCamera.GetComponent<UniversalAdditionalCameraData>().rendererIndex);
            Assert.False(townLight.shadowsEnabled);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
