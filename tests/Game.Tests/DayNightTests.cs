/*
 * Tests a time-of-day clock and the lights it drives, and the player's oil lamp. The first test
 * builds a level clock at a chosen start minute and records every time-of-day event it raises. It
 * runs through dusk, night, dawn and day while checking the HUD label, the ambient colour and a
 * street lamp. It then saves, rebuilds the level at minute 0 and loads to show that the time comes
 * back. The second test equips an oil lamp that burns fuel, takes oil from the main inventory to
 * refill, and goes dark once the oil is gone.
 */
using System.Collections.Generic;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class DayNightTests : GameTest
    {
        /// <summary>
        /// Records each time-of-day event's phase and day in arrival order; it is registered before
        /// the level is built so it catches the first event, and it is removed afterwards.
        /// </summary>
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
                // A multiplier of 60 makes one real second pass one game hour: 17:30 plus 1.6
                // seconds gives 17:30 + 96 minutes = 19:06.
                Engine.SetField(clock, "timeCountingMultiplier", 60);
                // Persistent, so the test expects the clock's time to be stored on Save and
                // restored on Load.
                Engine.SetField(clock, "persistent", true);
                Engine.SetField(clock, "_NightColour", new Color(0.1f, 0.1f, 0.3f));

                _streetLamp = new GameObject("StreetLamp").AddComponent<Light2D>();
                // Intensity 2 is the lamp's full value; the test expects 0 by day, 2 at night and
                // a value in between at dawn.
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
                // 17:30 written in minutes since midnight: 17 × 60 + 30 = 1050.
                BuildLevel(17 * 60 + 30);
                Assert.Equal(0f, _streetLamp.intensity);

                Engine.RunSeconds(1.6f);
                Assert.StartsWith("19:", _clock.text);
                // The first frame announces the phase the clock starts in, then night starts day 1.
                Assert.Equal(new[] { (TimeOfDay.Dusk, 0), (TimeOfDay.Night, 1) }, recorder.Events);
                // Night lights the lamp fully, compared to three decimal places.
                Assert.Equal(2f, _streetLamp.intensity, 3);
                Assert.Equal(new Color(0.1f, 0.1f, 0.3f), _ambient.color);

                // Ten more game hours from about 19:06 reach about 05:06, the dawn phase, where
                // the lamp is only partly lit.
                Engine.RunSeconds(10f);
                Assert.StartsWith("05:", _clock.text);
                Assert.Equal((TimeOfDay.Dawn, 1), recorder.Events[2]);
                Assert.InRange(_streetLamp.intensity, 0.01f, 1.99f);

                // One more hour reaches about 06:06: the day phase, with the lamp off and the
                // ambient colour back to white.
                Engine.RunSeconds(1f);
                Assert.Equal((TimeOfDay.Day, 1), recorder.Events[3]);
                Assert.Equal(0f, _streetLamp.intensity);
                Assert.Equal(Color.white, _ambient.color);
                // Save is raised during the 06 hour, which is the hour the reloaded clock must
                // show.
                MMGameEvent.Trigger("Save");

                Restart();
                MMSaveLoadManagerMethodJson.InvalidateCache();
                // A start time of 0 shows that the 06 label after loading comes from the save, not
                // from the initial time.
                BuildLevel(0);
                MMGameEvent.Trigger("Load");
                Engine.Step();
                Assert.StartsWith("06:", _clock.text);
                Assert.Equal(0f, _streetLamp.intensity);
                // The reloaded clock must raise no further phase event, so the count stays at
                // four.
                Assert.Equal(4, recorder.Events.Count);
                Assert.Empty(Engine.Exceptions);
            }
            finally
            {
                // Unregisters even when an assertion fails, so later tests do not feed this
                // recorder.
                recorder.MMEventStopListening<TimeOfDayEvent>();
            }
        }

        [Fact]
        public void EquippedOilLampBurnsItsFuelRefillsFromOilAndGoesDarkWithoutIt()
        {
            var oil = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Oil"; i.TargetInventoryName = "MainInventory"; i.MaximumStack = 10; });
            var lampItem = Engine.CreateAsset<LightingItem>(i => { i.ItemID = "Lamp"; i.TargetInventoryName = "MainInventory"; i.TargetEquipmentInventoryName = "LightInventory"; });
            // Full fuel is 6 and the full inner radius is 2; the checks below expect intensity to
            // equal the fuel and the inner radius to be fuel / 3, which maps 6 fuel to radius 2.
            var settings = Engine.CreateAsset<CharacterLightSettingsSO>(s =>
            {
                s.maxLightValue = 6f; s.maxInnerRadius = 2f; s.limitToRechargeFuel = 1f;
                s.timeEquipingLight = 0.5f; s.dropValueMultiplier = 3f; s.addValueMultiplier = 12f;
                s.oilFuelItem = oil; s.lightItem = lampItem;
            });
            Inventory main = null;
            Light2D lamp = null;
            CharacterLighting lighting = null;
            Engine.Build(() =>
            {
                new GameObject("LevelManager").AddComponent<LevelManager>();
                main = new GameObject("MainInventory").AddComponent<Inventory>();
                main.Content = new InventoryItem[4];
                var equipment = new GameObject("LightInventory").AddComponent<Inventory>();
                // A single equipment slot, under the name the lamp item gives as its target
                // equipment inventory.
                equipment.Content = new InventoryItem[1];
                equipment.InventoryType = Inventory.InventoryTypes.Equipment;
                var player = new GameObject("Player");
                var character = player.AddComponent<Character>();
                character.CharacterType = Character.CharacterTypes.Player;
                character.PlayerID = "Player1";
                player.AddComponent<CharacterInventory>();
                lamp = new GameObject("Lamp").AddComponent<Light2D>();
                lamp.transform.SetParent(player.transform);
                lighting = player.AddComponent<CharacterLighting>();
                Engine.SetField(lighting, "lampLight", lamp);
                Engine.SetField(lighting, "settings", settings);
            });
            Engine.Step();
            main.AddItem(lampItem, 1);
            main.AddItem(oil, 2);

            // Equipping takes one oil at once: after 0.7 seconds one of the two remains, and the
            // fuel lies between 4.5 and 5.9 of the full 6.
            Assert.True(main.EquipItem(lampItem, 0));
            Engine.RunSeconds(0.7f);
            Assert.Equal(1, main.GetQuantity("Oil"));
            Assert.Equal(OilLightStates.Using, lighting.LightState);
            Assert.InRange(lighting.CurrentFuel, 4.5f, 5.9f);
            Assert.Equal(lighting.CurrentFuel, lamp.intensity, 3);
            Assert.Equal(lighting.CurrentFuel / 3f, lamp.pointLightInnerRadius, 3);

            // Empty: the second oil refills the lamp, which then burns down again and goes dark.
            Engine.RunSeconds(2.5f);
            Assert.Equal(0, main.GetQuantity("Oil"));
            Assert.True(lighting.IsLampGlowing);
            // Three seconds later, with no oil left, the state becomes NoOil and the lamp stops
            // glowing.
            Engine.RunSeconds(3f);
            Assert.Equal(OilLightStates.NoOil, lighting.LightState);
            Assert.False(lighting.IsLampGlowing);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
