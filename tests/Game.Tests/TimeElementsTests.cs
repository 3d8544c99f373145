/*
 * Checks that a level's time-driven props follow a TimeOfDayHandler clock from late afternoon
 * through night to the next morning. BuildLevel wires the clock and the props, registers the
 * teleporter, the stall and the lamp with a TimeOfDayLevelEventsHandler, and adds mask, light and
 * forest shade elements outside that list, then steps once. The test moves time with RunUntil and
 * RunSeconds and reads each prop: the teleporter's Activable flag, the stall objects' activity,
 * the lamp animator's state name, mask alpha, light intensity and the forest's _EffectStrength.
 */
using GallaTix.FuryCash.Handlers;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Fields keep the props BuildLevel creates so the test can read them after each time step.
    /// </summary>
    public class TimeElementsTests : GameTest
    {
        private Teleporter _teleporter;
        private GameObject _popUp;
        private GameObject _popUpZone;
        private GameObject _dayStall;
        private Animator _lampPost;
        private SpriteRenderer _plainMask;
        private SpriteRenderer _brokenMask;
        private Light2D _brokenLight;
        private SpriteRenderer _forest;

        private static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            return go;
        }

        /// <summary>A level clock (one game hour per real second) and the time-driven props of a level: a teleporter, a night
        /// pop-up stall, an animated lamp post, glow masks (one flickering), a flickering street light and the forest shade.</summary>
        private void BuildLevel(int startMinutes)
        {
            Engine.Build(() =>
            {
                var clock = new GameObject("TimeOfDayHandler").AddComponent<TimeOfDayHandler>();
                Engine.SetField(clock, "ambientLight", new GameObject("GlobalLight").AddComponent<Light2D>());
                // The start time is in minutes, matching Hour(), which divides ElapsedTime by 60.
                Engine.SetField(clock, "initialTime", startMinutes);
                Engine.SetField(clock, "timeCountingMultiplier", 60);

                var teleporterGo = new GameObject("MinistryTeleporter");
                _teleporter = teleporterGo.AddComponent<Teleporter>();
                // The time element sits on the teleporter's own object; the test reads
                // Teleporter.Activable to see its effect.
                teleporterGo.AddComponent<TeleporterTimeElement>();

                var stall = new GameObject("NightStall");
                var popUpElement = stall.AddComponent<PopUpTimeElement>();
                _popUp = Child("PopUp", stall.transform);
                _popUpZone = Child("Zone", stall.transform);
                _popUpZone.AddComponent<BoxCollider2D>().isTrigger = true;
                _dayStall = new GameObject("DayStall");
                Engine.SetField(popUpElement, "popUpObject", _popUp.transform);
                // The day stall is a separate object that the pop-up element turns off at night
                // and back on by day.
                Engine.SetField(popUpElement, "elementsToDesactivate", new[] { _dayStall.transform });

                var lamp = new GameObject("LampPost");
                _lampPost = lamp.AddComponent<Animator>();
                var swap = lamp.AddComponent<SpriteSwapTimeElement>();
                Engine.SetField(swap, "entries", new[]
                {
                    new SpriteSwapTimeElement.AnimatedSpriteEntry
                    {
                        // The clip names are what LampState returns, so the assertions compare
                        // against "LampOff" and "LampOn".
                        animator = _lampPost, dayAnimation = new AnimationClip { name = "LampOff" }, nightAnimation = new AnimationClip { name = "LampOn" },
                    },
                });

                var events = new GameObject("TimeEvents").AddComponent<TimeOfDayLevelEventsHandler>();
                // Only these three are registered with the events handler; the masks, light and
                // shade are wired on their own below.
                Engine.SetField(events, "timeEventElements", new[] { teleporterGo.transform, stall.transform, lamp.transform });

                // A broken mask light whose flicker holds full strength (sine with its floor at 1).
                var brokenMaskGo = new GameObject("BrokenWindowGlow");
                // The broken glow renderer is a child of the flicker component and is also listed
                // in maskRenderers, so two components touch its color.
                _brokenMask = Child("Glow", brokenMaskGo.transform).AddComponent<SpriteRenderer>();
                var brokenMask = brokenMaskGo.AddComponent<BrokenMaskLight2D>();
                Engine.SetField(brokenMask, "flickerMode", BrokenMaskLight2D.FlickerMode.Sine);
                Engine.SetField(brokenMask, "waveFloor", 1f);
                Engine.SetField(brokenMask, "smoothing", 1000f);
                _plainMask = new GameObject("WindowGlow").AddComponent<SpriteRenderer>();
                var masks = new GameObject("WindowGlows").AddComponent<MaskLightTimeElement>();
                Engine.SetField(masks, "nightGlowColor", new Color(1f, 0.8f, 0.4f, 1f));
                Engine.SetField(masks, "maskRenderers", new[] { _plainMask, _brokenMask });

                _brokenLight = new GameObject("BrokenStreetLight").AddComponent<Light2D>();
                // Intensity starts at 1, yet the first check at 16:50 expects 0, so the light
                // element sets it from the clock on start.
                _brokenLight.intensity = 1f;
                var brokenLight = _brokenLight.gameObject.AddComponent<BrokenLight2D>();
                Engine.SetField(brokenLight, "flickerMode", BrokenLight2D.FlickerMode.Sine);
                Engine.SetField(brokenLight, "waveFloor", 1f);
                Engine.SetField(brokenLight, "smoothing", 1000f);
                var lights = new GameObject("StreetLights").AddComponent<LightTimeElement>();
                Engine.SetField(lights, "lights", new[] { _brokenLight });

                _forest = new GameObject("ForestCanopy").AddComponent<SpriteRenderer>();
                _forest.gameObject.AddComponent<ForestShadowTimeElement>();
            });
            Engine.Step();
        }

        /// <summary>
        /// The shade is read from a MaterialPropertyBlock, so the element is expected to write
        /// _EffectStrength there rather than into the material.
        /// </summary>
        private float ForestEffect()
        {
            var block = new MaterialPropertyBlock();
            _forest.GetPropertyBlock(block);
            return block.GetFloat("_EffectStrength");
        }

        /// <summary>
        /// Converts minutes to hours, for example 1010 minutes at the start gives about 16.83.
        /// </summary>
        private static float Hour() => Object.FindObjectOfType<TimeOfDayHandler>().ElapsedTime / 60f;

        private string LampState() => Engine.GetField<string>(_lampPost, "_currentStateName");

        [Fact]
        public void TheLevelPropsFollowTheClockThroughDuskNightAndDay()
        {
            // 16 * 60 + 50 = 1010 minutes, ten game minutes before 17:00.
            BuildLevel(16 * 60 + 50);
            Assert.Equal("LampOff", LampState());
            Assert.False(_popUp.activeSelf);
            Assert.False(_popUpZone.activeSelf);
            Assert.Equal(0f, _plainMask.color.a);
            Assert.Equal(0f, _brokenLight.intensity, 3);
            Assert.Equal(1f, ForestEffect(), 3);
            Assert.True(_teleporter.Activable);

            // Dusk: the teleporter closes, the lamp post switches on and the shade starts to lift.
            Engine.RunUntil(() => Hour() >= 17.5f);
            // The shade moves from 1 to 0.12 over 17:00 to 19:00; at 17.5 that is 1 - 0.88 * 0.25
            // = 0.78.
            Assert.Equal(Mathf.Lerp(1f, 0.12f, (Hour() - 17f) / 2f), ForestEffect(), 3);
            Assert.False(_teleporter.Activable);
            Assert.Equal("LampOn", LampState());
            Assert.True(_dayStall.activeSelf);

            // 18:15, half way through the glow fade-in: plain and broken masks (alpha scaled once) and the broken light at half.
            Engine.RunUntil(() => Hour() >= 18.25f);
            var fade = (Hour() - 18f) / 0.5f;
            // Frames advance the clock in two-minute steps, so the first frame at or past 18.25
            // can overshoot; two minutes of the 30-minute fade is about 0.067, which is why this
            // range and the light's 0.07 margin are used.
            Assert.InRange(fade, 0.45f, 0.6f);
            Assert.Equal(fade, _plainMask.color.a, 2);
            Assert.Equal(fade, _brokenMask.color.a, 2);
            // The broken light takes a new multiplier on its next tick, one frame (two game minutes) behind.
            Assert.InRange(_brokenLight.intensity, fade - 0.07f, fade);

            // Night: the stall's zone opens and its day stand goes; full glow and night shade.
            Engine.RunSeconds(1f);
            // One more second takes the clock to about 19:15, past the end of the glow fade and of
            // the shade change.
            Assert.True(_popUpZone.activeSelf);
            Assert.False(_dayStall.activeSelf);
            Assert.False(_teleporter.Activable);
            Assert.Equal(1f, _plainMask.color.a, 3);
            Assert.Equal(1f, _brokenMask.color.a, 3);
            Assert.Equal(new Color(1f, 0.8f, 0.4f, 1f), _plainMask.color);
            // The shade stays at its 0.12 floor once 19:00 has passed.
            Assert.Equal(0.12f, ForestEffect(), 3);

            // Day again (06:00): everything back.
            Engine.RunSeconds(11f);
            // Eleven seconds move the clock eleven game hours, from about 19:15 to about 06:15 the
            // next day.
            Assert.True(_teleporter.Activable);
            Assert.False(_popUpZone.activeSelf);
            Assert.False(_popUp.activeSelf);
            Assert.True(_dayStall.activeSelf);
            Assert.Equal("LampOff", LampState());
            Assert.Equal(0f, _plainMask.color.a, 3);
            Assert.Equal(0f, _brokenMask.color.a, 3);
            Assert.Equal(0f, _brokenLight.intensity, 3);
            Assert.Equal(1f, ForestEffect(), 3);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
