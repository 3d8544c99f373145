using System.Collections.Generic;
using GallaTix.FuryCash.Handlers;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class DayNightTests : GameTest
    {
        private sealed class PhaseRecorder : MMEventListener<TimeOfDayEvent>
        {
            public readonly List<(TimeOfDay phase, int day)> Events = new List<(TimeOfDay, int)>();

            public void OnMMEvent(TimeOfDayEvent e) => Events.Add((e.EventType, e.CurrentDay));
        }

        private Light2D _ambient;
        private Light2D _streetLamp;
        private Text _clock;

        /// <summary>A level with the clock (one game hour per real second), its HUD label and a street lamp driven by the time.</summary>
        private void BuildLevel(int startMinutes)
        {
            Engine.Build(() =>
            {
                _ambient = new GameObject("GlobalLight").AddComponent<Light2D>();
                _clock = new GameObject("TimeLabel").AddComponent<Text>();
                var clock = new GameObject("TimeOfDayHandler").AddComponent<TimeOfDayHandler>();
                Engine.SetField(clock, "ambientLight", _ambient);
                Engine.SetField(clock, "initialTime", startMinutes);
                Engine.SetField(clock, "timeCountingMultiplier", 60);
                Engine.SetField(clock, "persistent", true);
                Engine.SetField(clock, "_NightColour", new Color(0.1f, 0.1f, 0.3f));

                _streetLamp = new GameObject("StreetLamp").AddComponent<Light2D>();
                _streetLamp.intensity = 2f;
                var element = new GameObject("StreetLampTime").AddComponent<LightTimeElement>();
                Engine.SetField(element, "lights", new[] { _streetLamp });
            });
            Engine.Step();
        }

        [Fact]
        public void TimeRunsThroughNightAndDawnRaisingPhaseEventsAndSwitchingLights()
        {
            var recorder = new PhaseRecorder();
            recorder.MMEventStartListening<TimeOfDayEvent>();
            try
            {
                BuildLevel(17 * 60 + 30);
                Assert.Equal(0f, _streetLamp.intensity);

                Engine.RunSeconds(1.6f);
                Assert.StartsWith("19:", _clock.text);
                Assert.Equal((TimeOfDay.Night, 1), Assert.Single(recorder.Events));
                Assert.Equal(2f, _streetLamp.intensity, 3);
                Assert.Equal(new Color(0.1f, 0.1f, 0.3f), _ambient.color);

                Engine.RunSeconds(10f);
                Assert.StartsWith("05:", _clock.text);
                Assert.Equal((TimeOfDay.Dawn, 1), recorder.Events[1]);
                Assert.InRange(_streetLamp.intensity, 0.01f, 1.99f);

                Engine.RunSeconds(1f);
                Assert.Equal((TimeOfDay.Day, 1), recorder.Events[2]);
                Assert.Equal(0f, _streetLamp.intensity);
                Assert.Equal(Color.white, _ambient.color);
                MMGameEvent.Trigger("Save");

                Restart();
                MMSaveLoadManagerMethodJson.InvalidateCache();
                BuildLevel(0);
                MMGameEvent.Trigger("Load");
                Engine.Step();
                Assert.StartsWith("06:", _clock.text);
                Assert.Equal(0f, _streetLamp.intensity);
                Assert.Equal(3, recorder.Events.Count);
                Assert.Empty(Engine.Exceptions);
            }
            finally
            {
                recorder.MMEventStopListening<TimeOfDayEvent>();
            }
        }
    }
}
