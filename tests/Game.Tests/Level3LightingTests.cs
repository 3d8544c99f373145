/*
 * Checks level 3 lighting in two scenes built in code. The first stacks a zone override and a room
 * override on the clock-driven night ambient light. It checks that the newest request wins, that a
 * second player collider keeps a zone active, and that leaving both restores the night colour and
 * intensity. The second fuels and equips a lamp and lets its oil run out. Along the way it checks
 * how the lamp threat controller changes detection radius, brains, bite and movement of a near and
 * a far ghoul.
 */
using GallaTix.FuryCash.Gameplay.Level3;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Game.Tests
{
    public class Level3LightingTests : GameTest
    {
        /// <summary>
        /// Three distinct colours, so each assertion shows which source set the light.
        /// </summary>
        private static readonly Color Night = new Color(0.1f, 0.1f, 0.3f);
        private static readonly Color Cellar = new Color(0.9f, 0.5f, 0.2f);
        private static readonly Color Hall = new Color(0.3f, 1f, 0.3f);

        [Fact]
        public void TheNewestOfTheZoneAndRoomOverridesTintsTheNightAndLeavingBothRestoresIt()
        {
            Light2D ambient = null, hallLamp = null;
            Character player = null;
            GameObject cellar = null;
            Room hall = null;
            Engine.Build(() =>
            {
                ambient = new GameObject("GlobalLight").AddComponent<Light2D>();
                // 0.6 is the intensity the clock's light must get back once every override is
                // gone.
                ambient.intensity = 0.6f;
                var clock = new GameObject("TimeOfDayHandler").AddComponent<TimeOfDayHandler>();
                Engine.SetField(clock, "ambientLight", ambient);
                // Start time 22 * 60 with the night colour, which leaves the ambient at Night
                // after the first frames.
                Engine.SetField(clock, "initialTime", 22 * 60);
                Engine.SetField(clock, "_NightColour", Night);

                // The player has two colliders, the body box and a circle on the Feet child, so
                // enter and exit can be checked per collider.
                player = new GameObject("Player").AddComponent<Character>();
                player.CharacterType = Character.CharacterTypes.Player;
                player.gameObject.AddComponent<BoxCollider2D>();
                new GameObject("Feet").transform.SetParent(player.transform);
                player.transform.Find("Feet").gameObject.AddComponent<CircleCollider2D>();

                cellar = new GameObject("CellarZone");
                cellar.AddComponent<BoxCollider2D>();
                // The cellar zone overrides the ambient light itself, with Cellar and intensity
                // 1.3.
                var zone = cellar.AddComponent<Level3GlobalLightOverrideTrigger>();
                Engine.SetField(zone, "globalLight", ambient);
                Engine.SetField(zone, "overrideColor", Cellar);
                Engine.SetField(zone, "intensity", 1.3f);

                hallLamp = new GameObject("HallLamp").AddComponent<Light2D>();
                hallLamp.intensity = 0.2f;
                // The hall's room override points at its own lamp, at 0.2, and leaves intensity
                // alone.
                var hallGo = new GameObject("Hall");
                hallGo.AddComponent<BoxCollider2D>();
                hall = hallGo.AddComponent<Room>();
                var roomLight = hallGo.AddComponent<Level3RoomLightOverride>();
                Engine.SetField(roomLight, "globalLight", hallLamp);
                Engine.SetField(roomLight, "overrideColor", Hall);
                Engine.SetField(roomLight, "overrideIntensity", false);
            });
            Engine.RunFrames(2);
            Assert.Equal(Night, ambient.color);
            var body = player.GetComponent<Collider2D>();
            var feet = player.transform.Find("Feet").GetComponent<Collider2D>();

            // Both player colliders enter the cellar zone; one leaving keeps the override.
            Engine.Send(cellar, "OnTriggerEnter2D", body);
            Engine.Send(cellar, "OnTriggerEnter2D", feet);
            Engine.Step();
            Assert.Equal(Cellar, ambient.color);
            Assert.Equal(1.3f, ambient.intensity);
            // The feet leave, but the body is still inside, so the cellar stays in force.
            Engine.Send(cellar, "OnTriggerExit2D", feet);
            Engine.Step();
            Assert.Equal(Cellar, ambient.color);

            // Entering the hall (newest request) tints the ambient with its colour, keeping the zone's intensity,
            // and the hall's own lamp, which the clock does not drive, directly.
            Engine.Send(hall.gameObject, "OnTriggerEnter2D", body);
            Engine.Step();
            Assert.Equal(Hall, ambient.color);
            Assert.Equal(1.3f, ambient.intensity);
            Assert.Equal(Hall, hallLamp.color);
            Assert.Equal(0.2f, hallLamp.intensity);

            // Leaving the hall hands the ambient back to the cellar request and returns the lamp
            // to white, the default Light2D colour.
            Engine.Send(hall.gameObject, "OnTriggerExit2D", body);
            Engine.Step();
            Assert.Equal(Cellar, ambient.color);
            Assert.Equal(Color.white, hallLamp.color);

            // With no request left the ambient returns to Night at 0.6.
            Engine.Send(cellar, "OnTriggerExit2D", body);
            Engine.Step();
            Assert.Equal(Night, ambient.color);
            Assert.Equal(0.6f, ambient.intensity);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void LampFuelSetsTheThreatTierRepellingNearEnemiesUntilTheOilRunsOutAndTheyFrenzy()
        {
            // Oil stacks up to 10 in MainInventory, and the lamp equips into LightInventory; the
            // settings reference both items.
            var oil = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Oil"; i.TargetInventoryName = "MainInventory"; i.MaximumStack = 10; });
            var lampItem = Engine.CreateAsset<LightingItem>(i => { i.ItemID = "Lamp"; i.TargetInventoryName = "MainInventory"; i.TargetEquipmentInventoryName = "LightInventory"; });
            var settings = Engine.CreateAsset<CharacterLightSettingsSO>(s =>
            {
                s.maxLightValue = 6f; s.maxInnerRadius = 2f; s.limitToRechargeFuel = 1f;
                s.timeEquipingLight = 0.5f; s.dropValueMultiplier = 3f; s.addValueMultiplier = 12f;
                s.oilFuelItem = oil; s.lightItem = lampItem;
            });
            Inventory main = null;
            CharacterLighting lighting = null;
            var brains = new AIBrain[2];
            var movements = new CharacterMovement[2];
            var radii = new AIDecisionDetectTargetRadius2D[2];
            DamageOnTouch bite = null;
            Engine.Build(() =>
            {
                new GameObject("LevelManager").AddComponent<LevelManager>();
                // The inventories are named to match the items' target names; the main one has 4
                // slots and the equipment one a single slot.
                main = new GameObject("MainInventory").AddComponent<Inventory>();
                main.Content = new InventoryItem[4];
                var equipment = new GameObject("LightInventory").AddComponent<Inventory>();
                equipment.Content = new InventoryItem[1];
                equipment.InventoryType = Inventory.InventoryTypes.Equipment;
                var player = new GameObject("Player");
                var character = player.AddComponent<Character>();
                character.CharacterType = Character.CharacterTypes.Player;
                character.PlayerID = "Player1";
                player.AddComponent<CharacterInventory>();
                var lamp = new GameObject("Lamp").AddComponent<Light2D>();
                lamp.transform.SetParent(player.transform);
                lighting = player.AddComponent<CharacterLighting>();
                Engine.SetField(lighting, "lampLight", lamp);
                Engine.SetField(lighting, "settings", settings);

                var enemies = new GameObject("Enemies").transform;
                // Ghouls stand at x = 2 and x = 10 while the player stays at the origin, so only
                // the first lies inside the detection radius of 6.
                for (var i = 0; i < 2; i++)
                {
                    var enemy = new GameObject("Ghoul" + i);
                    enemy.transform.SetParent(enemies);
                    enemy.transform.position = new Vector3(i == 0 ? 2f : 10f, 0f, 0f);
                    var enemyCharacter = enemy.AddComponent<Character>();
                    enemyCharacter.CharacterType = Character.CharacterTypes.AI;
                    movements[i] = enemy.AddComponent<CharacterMovement>();
                    movements[i].WalkSpeed = 4f;
                    brains[i] = enemy.AddComponent<AIBrain>();
                    radii[i] = enemy.AddComponent<AIDecisionDetectTargetRadius2D>();
                    radii[i].Radius = 6f;
                }
                // The bite sits under the near ghoul, so its enabled flag shows whether that ghoul
                // can hurt.
                bite = new GameObject("Bite").AddComponent<DamageOnTouch>();
                bite.transform.SetParent(brains[0].transform);
                // The threat controller is given the parent that holds both ghouls.
                var threat = new GameObject("LampThreat").AddComponent<Level3LampThreatController>();
                Engine.SetField(threat, "enemiesParent", enemies);
            });
            Engine.Step();
            // The items go in after one step, once the scene is running.
            main.AddItem(lampItem, 1);
            main.AddItem(oil, 1);

            // No lamp yet: normal stats.
            Engine.Step();
            Assert.Equal(6f, radii[0].Radius);
            Assert.True(brains[0].BrainActive);

            // A full, glowing lamp repels: detection shrinks, the near ghoul turns away with its bite off, the far one is left alone.
            Assert.True(main.EquipItem(lampItem, 0));
            Engine.RunSeconds(0.7f);
            Assert.Equal(OilLightStates.Using, lighting.LightState);
            // 6 × 0.35 = 2.1, compared to 3 decimal places.
            Assert.Equal(6f * 0.35f, radii[0].Radius, 3);
            Assert.False(brains[0].BrainActive);
            Assert.False(bite.enabled);
            // A horizontal input of 1 points along +x, away from the player at the origin.
            Assert.Equal(1f, Engine.GetField<float>(movements[0], "_horizontalMovement"));
            // 4 × 1.1 = 4.4.
            Assert.Equal(4f * 1.1f, movements[0].MovementSpeed, 3);
            // The ghoul at x = 10 is beyond 6 and keeps its brain.
            Assert.True(brains[1].BrainActive);

            // The oil burns out: the lamp goes dark and the ghouls frenzy with their brains and bite back.
            Assert.True(Engine.RunUntil(() => lighting.LightState == OilLightStates.NoOil || lighting.LightState == OilLightStates.Empty, 300));
            Engine.Step();
            // 6 × 1.7 = 10.2, and the far ghoul's walk speed becomes 4 × 1.45 = 5.8, so the frenzy
            // also reaches the one that was left alone.
            Assert.Equal(6f * 1.7f, radii[0].Radius, 3);
            Assert.Equal(4f * 1.45f, movements[1].WalkSpeed, 3);
            Assert.True(brains[0].BrainActive);
            Assert.True(bite.enabled);
            // The push away from the player stops.
            Assert.Equal(0f, Engine.GetField<float>(movements[0], "_horizontalMovement"));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
