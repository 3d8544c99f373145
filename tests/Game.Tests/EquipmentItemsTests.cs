/*
 * Tests items whose equip or use acts on the player: a mount that sets walking speed and blocks
 * abilities, and an oil lamp that burns fuel refilled by oil. Equip, unequip and use are driven by
 * inventory events for player "Player1". Those events name inventories by the names of their
 * GameObjects: MainInventory, MountInventory and LightInventory. Each test builds the player
 * through BuildPlayer and then adds items to the main inventory before sending requests.
 */
using System.Collections.Generic;
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Game.Tests
{
    /// <summary>Items whose equip/use acts on the player: the mount, the oil lamp and its oil.</summary>
    public class EquipmentItemsTests : GameTest
    {
        private Inventory _main;
        private Character _player;

        private static void Request(MMInventoryEventType type, string inventory, InventoryItem item, int index)
        {
            // Each request moves a quantity of 1 from the given slot index, on behalf of
            // "Player1".
            MMInventoryEvent.Trigger(type, null, inventory, item, 1, index, "Player1");
        }

        /// <summary>
        /// SlotOf takes the first slot that holds the item id and fails if there is none. Slots
        /// shift as items move, so the tests look them up just before each request.
        /// </summary>
        private int SlotOf(Inventory inventory, string id) => inventory.InventoryContains(id)[0];

        /// <summary>
        /// The main inventory has four slots. Each equipment inventory has a single slot, so one
        /// mount and one lamp can be worn. The abilities callback adds components inside Build, so
        /// their startup runs in the same step.
        /// </summary>
        private void BuildPlayer(System.Action<GameObject> abilities)
        {
            Engine.Build(() =>
            {
                new GameObject("LevelManager").AddComponent<LevelManager>();
                _main = new GameObject("MainInventory").AddComponent<Inventory>();
                _main.Content = new InventoryItem[4];
                _main.Persistent = false;
                foreach (var name in new[] { "MountInventory", "LightInventory" })
                {
                    var equipment = new GameObject(name).AddComponent<Inventory>();
                    equipment.Content = new InventoryItem[1];
                    equipment.InventoryType = Inventory.InventoryTypes.Equipment;
                    equipment.Persistent = false;
                }
                var go = new GameObject("Player");
                _player = go.AddComponent<Character>();
                _player.CharacterType = Character.CharacterTypes.Player;
                _player.PlayerID = "Player1";
                go.AddComponent<CharacterInventory>();
                abilities(go);
            });
            Engine.Step();
        }

        [Fact]
        public void AMountSetsTheWalkSpeedAndBlocksItsAbilitiesUntilItIsTakenOff()
        {
            var blocked = Engine.CreateAsset<MountsAbilitiesDataSO>(so =>
                so.abilitiesData = new List<MountsAbilitiesData> { new MountsAbilitiesData { ability = "CharacterRun" } });
            var horse = Engine.CreateAsset<MountsInventory>(i =>
            {
                i.ItemID = "Horse";
                i.TargetEquipmentInventoryName = "MountInventory";
                i.Equippable = true;
                Engine.SetField(i, "movingSpeed", 12f);
                Engine.SetField(i, "characterAbilities", blocked);
                Engine.SetField(i, "desactivateAbilities", true);
            });
            CharacterMovement movement = null;
            CharacterRun run = null;
            BuildPlayer(go =>
            {
                movement = go.AddComponent<CharacterMovement>();
                run = go.AddComponent<CharacterRun>();
            });
            _main.AddItem(horse, 1);

            Request(MMInventoryEventType.EquipRequest, "MainInventory", _main.Content[0], 0);
            // With the horse worn, both walk and movement speed are 12, and running is not
            // permitted.
            Assert.Equal((12f, 12f), (movement.WalkSpeed, movement.MovementSpeed));
            Assert.False(run.AbilityPermitted);
            var mounts = Inventory.FindInventory("MountInventory", "Player1");
            Assert.Equal(1, mounts.GetQuantity("Horse"));

            Request(MMInventoryEventType.UnEquipRequest, "MountInventory", mounts.Content[0], 0);
            // Taking the horse off restores the speeds to 6 and permits running again. The horse
            // returns to the main bag.
            Assert.Equal((6f, 6f), (movement.WalkSpeed, movement.MovementSpeed));
            Assert.True(run.AbilityPermitted);
            Assert.Equal(1, _main.GetQuantity("Horse"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void OilRefillsALowLampIsGivenBackToAFullOneAndTakingTheLampOffPutsItOut()
        {
            var oil = Engine.CreateAsset<OilLightingItem>(i => { i.ItemID = "Oil"; i.MaximumStack = 10; i.Usable = true; });
            var lampItem = Engine.CreateAsset<LightingItem>(i => { i.ItemID = "Lamp"; i.TargetEquipmentInventoryName = "LightInventory"; i.Equippable = true; });
            var settings = Engine.CreateAsset<CharacterLightSettingsSO>(s =>
            {
                // The lamp holds up to 6 fuel. Oil is accepted only at or below 1 fuel. Equipping
                // takes 0.5 s.
                s.maxLightValue = 6f; s.maxInnerRadius = 2f; s.limitToRechargeFuel = 1f;
                s.timeEquipingLight = 0.5f; s.dropValueMultiplier = 3f; s.addValueMultiplier = 12f;
                s.oilFuelItem = oil; s.lightItem = lampItem;
            });
            CharacterLighting lighting = null;
            BuildPlayer(go =>
            {
                var lamp = new GameObject("Lamp").AddComponent<Light2D>();
                lamp.transform.SetParent(go.transform);
                lighting = go.AddComponent<CharacterLighting>();
                Engine.SetField(lighting, "lampLight", lamp);
                Engine.SetField(lighting, "settings", settings);
            });
            _main.AddItem(lampItem, 1);
            _main.AddItem(oil, 3);

            Request(MMInventoryEventType.EquipRequest, "MainInventory", _main.Content[0], 0);
            Engine.RunSeconds(0.7f);
            // 0.7 s is past the 0.5 s equip time, so the lamp is burning. One oil of the three was
            // spent on equipping.
            Assert.Equal(OilLightStates.Using, lighting.LightState);
            Assert.Equal(2, _main.GetQuantity("Oil"));

            // Above the refill limit the oil is not spent: it comes back to the bag.
            Request(MMInventoryEventType.UseRequest, "MainInventory", _main.Content[SlotOf(_main, "Oil")], SlotOf(_main, "Oil"));
            // Fuel is above the refill limit of 1, so the oil comes back to the bag and the count
            // stays at 2.
            Assert.Equal(2, _main.GetQuantity("Oil"));
            Assert.Equal(OilLightStates.Using, lighting.LightState);

            // At or below the limit it is spent and the lamp refills.
            Assert.True(Engine.RunUntil(() => lighting.CurrentFuel <= 1f, 200));
            Request(MMInventoryEventType.UseRequest, "MainInventory", _main.Content[SlotOf(_main, "Oil")], SlotOf(_main, "Oil"));
            Assert.Equal(1, _main.GetQuantity("Oil"));
            Assert.Equal(OilLightStates.Recharging, lighting.LightState);
            Engine.RunSeconds(0.6f);
            Assert.Equal(OilLightStates.Using, lighting.LightState);
            // After 0.6 s of recharging the lamp is burning again, with more than 4 fuel.
            Assert.True(lighting.CurrentFuel > 4f);

            var lights = Inventory.FindInventory("LightInventory", "Player1");
            Request(MMInventoryEventType.UnEquipRequest, "LightInventory", lights.Content[0], 0);
            // Unequipping returns the lamp to the bag. After a second, no light is equipped and
            // the lamp no longer glows.
            Assert.Equal(OilLightStates.Unequipped, lighting.LightState);
            Assert.Equal(1, _main.GetQuantity("Lamp"));
            Engine.RunSeconds(1f);
            Assert.False(lighting.HasLightEquipped);
            Assert.False(lighting.IsLampGlowing);

            // Put back on with oil in the bag, it lights again.
            Request(MMInventoryEventType.EquipRequest, "MainInventory", _main.Content[SlotOf(_main, "Lamp")], SlotOf(_main, "Lamp"));
            Engine.RunSeconds(0.7f);
            Assert.Equal(OilLightStates.Using, lighting.LightState);
            Assert.True(lighting.IsLampGlowing);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
