/*
 * Gives the player starter items when inventories load, and lets a checker equip the starter blade
 * on the next inventory change after it is asked to check. The scene has a four-slot main bag, a
 * one-slot equipment inventory, and a player with inventory, health and battle components. The
 * battle component's damage level follows the equipped weapon. Pick events stand in for the player
 * gathering items: each one adds to the bag and also wakes the checker.
 */
using GallaTix.FuryCash.Gameplay;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The starter items given on inventory load and the checker that equips the starter blade.</summary>
    public class StarterItemsTests : GameTest
    {
        [Fact]
        public void StarterItemsComeWithEachInventoryLoadAndTheCheckerEquipsOneBladeOnce()
        {
            PlayerPrefs.SetString("UserEmail", "ana@example.com");
            // The blade's strength of 4 is what the battle component's damage level should read
            // once it is equipped.
            var blade = Engine.CreateAsset<WeaponInventory>(i =>
            {
                i.ItemID = "Cash_PeinillaCortaRemade";
                i.TargetInventoryName = "KoalaMainInventory";
                i.TargetEquipmentInventoryName = "KoalaWeaponInventory";
                i.strength = 4f;
            });
            // Oil stacks up to 10, so all its copies fit in one slot of the four-slot bag.
            var oil = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Oil"; i.TargetInventoryName = "KoalaMainInventory"; i.MaximumStack = 10; });
            Inventory main = null, weapons = null;
            Character player = null;
            InventoryChecker checker = null;
            EquipablesHandler starter = null;
            Engine.Build(() =>
            {
                new GameObject("LevelManager").AddComponent<LevelManager>();
                main = new GameObject("KoalaMainInventory").AddComponent<Inventory>();
                main.Content = new InventoryItem[4];
                weapons = new GameObject("KoalaWeaponInventory").AddComponent<Inventory>();
                // A single equipment slot, so once the blade is equipped the slot is full.
                weapons.Content = new InventoryItem[1];
                weapons.InventoryType = Inventory.InventoryTypes.Equipment;
                var go = new GameObject("Player");
                player = go.AddComponent<Character>();
                player.CharacterType = Character.CharacterTypes.Player;
                player.PlayerID = "Player1";
                var inventories = go.AddComponent<CharacterInventory>();
                inventories.MainInventoryName = "KoalaMainInventory";
                inventories.WeaponInventoryName = "KoalaWeaponInventory";
                go.AddComponent<CharacterHealth>();
                var battle = go.AddComponent<CharacterBattle>();
                Engine.SetField(battle, "damageCollider", new GameObject("Hit").AddComponent<PhysicsEventSensor2D>());
                Engine.SetField(battle, "objectInteractableCollider", new GameObject("Reach").AddComponent<PhysicsEventSensor2D>());
                starter = new GameObject("Equipables").AddComponent<EquipablesHandler>();
                // The default items are the blade first, then oil.
                Engine.SetField(starter, "defaultItems", new InventoryItem[] { blade, oil });
                checker = new GameObject("InventoryChecker").AddComponent<InventoryChecker>();
            });
            // Two frames let both inventories load and report it.
            Engine.RunFrames(2);

            // Both persistent inventories report a load, so the starter items come twice (kept as the game has it).
            Assert.Equal(2, main.GetQuantity("Cash_PeinillaCortaRemade"));
            Assert.Equal(2, main.GetQuantity("Oil"));
            Assert.True(starter.HasDefaultItem("Oil", out var found) && found == oil);
            // An unknown item returns false and sets found to null.
            Assert.False(starter.HasDefaultItem("Sword", out found) || found != null);

            // Once asked to check (a scene event does), the next change of the bag equips the first blade, and only that one.
            checker.CheckForItems();
            // Asking to check moves nothing by itself; the equip waits for the next inventory
            // event.
            Assert.Equal(0, weapons.GetQuantity("Cash_PeinillaCortaRemade"));
            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, "KoalaMainInventory", oil, 1, 0, "Player1");
            // One of the two blades moves to the weapon slot, leaving one in the bag.
            Assert.Equal(1, weapons.GetQuantity("Cash_PeinillaCortaRemade"));
            Assert.Equal(1, main.GetQuantity("Cash_PeinillaCortaRemade"));
            Assert.Equal(4f, player.GetComponent<CharacterBattle>().DamageLevel);
            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, "KoalaMainInventory", oil, 1, 0, "Player1");
            Assert.Equal(1, main.GetQuantity("Cash_PeinillaCortaRemade"));
            // Oil: 2 starter copies plus one from each of the two picks gives 4.
            Assert.Equal(4, main.GetQuantity("Oil"));

            // Asked again with the weapon slot taken, the checker keeps the blade in the bag.
            checker.CheckForItems();
            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, "KoalaMainInventory", oil, 1, 0, "Player1");
            // With the one weapon slot full, a second check leaves one blade in each inventory.
            Assert.Equal((1, 1), (main.GetQuantity("Cash_PeinillaCortaRemade"), weapons.GetQuantity("Cash_PeinillaCortaRemade")));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
