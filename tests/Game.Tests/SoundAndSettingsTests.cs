/*
 * Covers the audio settings panel, the vibration switch, quality presets and a music trigger zone,
 * each built in a scripted scene. In the audio test, a slider handler drives the music track
 * through a settings asset and only changes volume while the panel is open. The vibration toggle
 * writes a saved preference that is read again after a restart. The quality test builds its preset
 * assets twice, before and after a restart, and expects the chosen preset to come back by its key.
 * The zone test checks that enter and exit are counted per player, not per collider.
 */
using GallaTix.FuryCash.Performance;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SoundAndSettingsTests : GameTest
    {
        public SoundAndSettingsTests()
        {
            // Each test gets a new instance, so static quality state chosen by an earlier test is
            // cleared before each one.
            FuryQualitySettingsManager.ResetRuntimeState();
        }

        [Fact]
        public void AudioPanelSetsTrackVolumesAndVibrationToggleIsSaved()
        {
            Slider slider = null;
            Toggle vibration = null;
            Health health = null;
            TextMeshProUGUI percent = null;
            GameObject frame = null;
            Engine.Build(() =>
            {
                new GameObject("SoundManager").AddComponent<MMSoundManager>();
                frame = new GameObject("SoundFrame");
                // The slider and toggle are children of the frame, so hiding the frame hides them
                // too.
                var sliderGo = new GameObject("MusicSlider", typeof(RectTransform));
                sliderGo.transform.SetParent(frame.transform);
                slider = sliderGo.AddComponent<Slider>();
                percent = new GameObject("Percent", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
                var handler = sliderGo.AddComponent<AudioSliderHandlerInteractable>();
                Engine.SetField(handler, "slider", slider);
                Engine.SetField(handler, "audioSliderTagText", new GameObject("Tag", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
                Engine.SetField(handler, "audioPercentageText", percent);
                // The settings asset maps the slider's 0 to 1 range onto the music track volume.
                Engine.SetField(handler, "settings", Engine.CreateAsset<AudioSliderSettingsSO>(s =>
                {
                    s.minValue = 0f;
                    s.maxValue = 1f;
                    s.track = new SoundTracksToString { trackName = "Música", track = MMSoundManager.MMSoundManagerTracks.Music };
                }));
                var toggleGo = new GameObject("VibrationsToggle", typeof(RectTransform));
                toggleGo.transform.SetParent(frame.transform);
                vibration = toggleGo.AddComponent<Toggle>();
                var player = new GameObject("Player");
                health = player.AddComponent<Health>();
                player.AddComponent<PlayerHitHapticFeedback>();

                var audio = new GameObject("AudioUI").AddComponent<UIAudioController>();
                Engine.SetField(audio, "soundFrame", frame.transform);
                // An empty array rather than null, so the controller has no sound buttons to walk
                // over.
                Engine.SetField(audio, "soundButtons", new BaseElementInteractable[0]);
                Engine.SetField(audio, "audioButtons", new[] { handler });
            });
            Engine.Step();
            // The frame starts hidden, and vibration starts switched on.
            Assert.False(frame.activeSelf);
            Assert.True(vibration.isOn);
            // A hit with vibration on gives one vibration through the haptic feedback on the
            // player.
            health.Damage(5f, null, 0f, 0f, Vector3.up);
            Assert.Equal(1, Engine.Vibrations);

            // Moving the slider while the panel is closed changes nothing.
            slider.value = 0.2f;
            // The slider change made while the panel was closed is ignored, so music volume stays
            // at its full value of 1.
            Assert.Equal(1f, MMSoundManager.Instance.GetTrackVolume(MMSoundManager.MMSoundManagerTracks.Music, false));

            UIEvent.Trigger(UIEventTypes.OpenAudio, null);
            Assert.True(frame.activeSelf);
            // Opening the panel reads the track volume back into the slider, overwriting the 0.2
            // set while it was closed.
            Assert.Equal(1f, slider.value);
            Assert.Equal("100 %", percent.text);
            slider.value = 0.35f;
            // With min 0 and max 1, the slider value is used as the volume directly; 0.35 shows as
            // "35 %" with a space before the percent sign.
            Assert.Equal(0.35f, MMSoundManager.Instance.GetTrackVolume(MMSoundManager.MMSoundManagerTracks.Music, false));
            Assert.Equal("35 %", percent.text);

            vibration.isOn = false;
            // The toggle writes through to the global haptics switch at once.
            Assert.False(MobileHaptics.IsEnabled);
            // Half a second passes, so the second hit comes later than the first; the count
            // staying at 1 then comes from the switch being off.
            Engine.RunSeconds(0.5f);
            health.Damage(5f, null, 0f, 0f, Vector3.up);
            Assert.Equal(1, Engine.Vibrations);
            UIEvent.Trigger(UIEventTypes.CloseAudio, null);
            Assert.False(frame.activeSelf);

            Restart();
            // After the restart the saved key reads 0; the default of 1 passed here would show if
            // nothing had been saved.
            Assert.Equal(0, PlayerPrefs.GetInt(MobileHaptics.PlayerPrefsKey, 1));
            // Turned back on so the global setting after this test matches its start.
            MobileHaptics.SetEnabled(true);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void QualityPresetIsAppliedSavedAndRestoredOnTheNextStart()
        {
            VolumeProfile lowProfile = null;
            FuryQualityPreset low = null, high = null, hidden = null;
            FuryQualityPresetSet set = null;
            // A local function, so the same presets can be made again after the restart as new
            // asset instances.
            void CreateAssets()
            {
                lowProfile = Engine.CreateAsset<VolumeProfile>();
                low = Engine.CreateAsset<FuryQualityPreset>(p =>
                {
                    Engine.SetField(p, "presetKey", "low");
                    Engine.SetField(p, "qualityLevelName", "Low");
                    Engine.SetField(p, "targetFrameRate", 30);
                    Engine.SetField(p, "volumeProfile", lowProfile);
                });
                high = Engine.CreateAsset<FuryQualityPreset>(p =>
                {
                    Engine.SetField(p, "presetKey", "high");
                    Engine.SetField(p, "qualityLevelName", "High");
                    Engine.SetField(p, "targetFrameRate", 60);
                });
                // This preset has no key or frame rate set; only its standalone availability is
                // turned off.
                hidden = Engine.CreateAsset<FuryQualityPreset>(p => Engine.SetField(p, "availableOnStandalone", false));
                set = Engine.CreateAsset<FuryQualityPresetSet>(s =>
                {
                    Engine.SetField(s, "defaultPreset", high);
                    // The order is high, hidden, low; the standalone list leaves out hidden, so
                    // high is at available index 0 and low at index 1.
                    Engine.SetField(s, "presets", new[] { high, hidden, low });
                });
            }

            CreateAssets();
            FuryQualitySettingsManager manager = null;
            Volume volume = null;
            // Also a local function, so the scene can be rebuilt after the restart with the same
            // wiring.
            void BuildScene() => Engine.Build(() =>
            {
                var go = new GameObject("Quality");
                manager = go.AddComponent<FuryQualitySettingsManager>();
                Engine.SetField(manager, "presetSet", set);
                volume = go.AddComponent<Volume>();
                Engine.SetField(go.AddComponent<FuryQualityVolumeProfileSelector>(), "targetVolume", volume);
            });

            BuildScene();
            // With nothing saved, the default preset applies: quality level High at 60 frames per
            // second.
            Assert.Same(high, FuryQualitySettingsManager.CurrentPreset);
            Assert.Equal("High", QualitySettings.names[QualitySettings.GetQualityLevel()]);
            Assert.Equal(60, Application.targetFrameRate);

            // The available index skips the preset this platform may not use.
            manager.ApplyAvailablePresetByIndex(1);
            Assert.Same(low, FuryQualitySettingsManager.CurrentPreset);
            Assert.Equal("Low", QualitySettings.names[QualitySettings.GetQualityLevel()]);
            Assert.Equal(30, Application.targetFrameRate);
            // The volume profile selector puts the low preset's profile on the target volume when
            // the preset changes.
            Assert.Same(lowProfile, volume.profile);
            // A preset not available on this platform is refused, and the current one stays low.
            manager.ApplyPreset(hidden);
            Assert.Same(low, FuryQualitySettingsManager.CurrentPreset);

            Restart();
            // Clears static state as if the game had just started, so only the saved choice can
            // bring low back.
            FuryQualitySettingsManager.ResetRuntimeState();
            CreateAssets();
            BuildScene();
            // low now points to a new asset, so the match has to come through the saved key "low",
            // not the old object.
            Assert.Same(low, FuryQualitySettingsManager.CurrentPreset);
            Assert.Same(lowProfile, volume.profile);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void MusicZonePlaysOnceForAPlayerWithSeveralCollidersAndPlaysTheExitMusicOnLeaving()
        {
            MusicZoneTrigger zone = null;
            Collider2D body = null, feet = null;
            Engine.Build(() =>
            {
                var player = new GameObject("Player");
                player.AddComponent<Character>().CharacterType = Character.CharacterTypes.Player;
                body = player.AddComponent<BoxCollider2D>();
                var feetGo = new GameObject("Feet");
                feetGo.transform.SetParent(player.transform);
                feet = feetGo.AddComponent<BoxCollider2D>();
                // The player is placed far away because triggers are sent by hand rather than by
                // physics.
                player.transform.position = new Vector3(50f, 0f, 0f);

                zone = new GameObject("Cave").AddComponent<MusicZoneTrigger>();
                zone.MusicFeedback = new GameObject("CaveMusic").AddComponent<MMF_Player>();
                zone.ExitMusicFeedback = new GameObject("ForestMusic").AddComponent<MMF_Player>();
            });
            // Two frames let the zone and the player finish their start-up before the messages are
            // sent.
            Engine.RunFrames(2);

            Engine.Send(zone.gameObject, "OnTriggerEnter2D", body);
            // The same player's second collider entering does not play the cave music again.
            Engine.Send(zone.gameObject, "OnTriggerEnter2D", feet);
            Assert.Equal(1, zone.MusicFeedback.PlayCount);
            Engine.Send(zone.gameObject, "OnTriggerExit2D", feet);
            // Leaving with one collider while the other is still inside plays no exit music.
            Assert.Equal(0, zone.ExitMusicFeedback.PlayCount);
            Engine.Send(zone.gameObject, "OnTriggerExit2D", body);
            Assert.Equal(1, zone.ExitMusicFeedback.PlayCount);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
