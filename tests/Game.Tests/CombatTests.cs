/*
 * Drives a full melee fight in one scene: a player with a sword hitbox, a pickup sensor and main
 * and equipment inventories faces a goblin placed just to its right, whose AI is wired by
 * reflection to its health, movement, claws and a coin drop. BuildArena must run first, since it
 * fills the _input, _player, _main and _interactSensor fields that the test and Swing read. The
 * test equips a sword and armour, lets the goblin strike once, and swings until the goblin dies.
 * It then waits for the corpse to go and the coin to unlock, and picks the coin with the attack
 * button.
 */
using GallaTix.FuryCash.Gameplay;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CombatTests : GameTest
    {
        /// <summary>
        /// Set by BuildArena; Swing presses its shoot button to attack.
        /// </summary>
        private InputManager _input;
        private Character _player;
        /// <summary>
        /// The main inventory, kept so the test can add, equip, use and count items in it.
        /// </summary>
        private Inventory _main;
        /// <summary>
        /// The player's pickup trigger; the test sends it a trigger message by hand to stand the
        /// player on the coin.
        /// </summary>
        private PhysicsEventSensor2D _interactSensor;

        /// <summary>
        /// Builds a trigger box under parent at a world position; the Rigidbody2D is there because
        /// 2D trigger messages need a rigidbody on at least one side of the contact.
        /// </summary>
        private static PhysicsEventSensor2D Sensor(string name, Transform parent, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            go.transform.position = position;
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            go.AddComponent<Rigidbody2D>();
            return go.AddComponent<PhysicsEventSensor2D>();
        }

        private static Inventory NewInventory(string name, Inventory.InventoryTypes type)
        {
            var inventory = new GameObject(name).AddComponent<Inventory>();
            // Four empty slots hold the sword, the vest and the coin this test adds.
            inventory.Content = new InventoryItem[4];
            inventory.InventoryType = type;
            return inventory;
        }

        /// <summary>The player (sword hitbox, pickup sensor, inventories) and a melee enemy next to it that drops a coin.</summary>
        private Health BuildArena(GameObject coinPrefab)
        {
            Health enemyHealth = null;
            Engine.Build(() =>
            {
                _input = new GameObject("InputManager").AddComponent<InputManager>();
                _main = NewInventory("MainInventory", Inventory.InventoryTypes.Main);
                // Not kept in a field: the character inventory and the sword asset both refer to
                // it by this name.
                NewInventory("KoalaWeaponInventory", Inventory.InventoryTypes.Equipment);

                var player = new GameObject("Player") { tag = "Player" };
                player.AddComponent<BoxCollider2D>();
                _player = player.AddComponent<Character>();
                _player.CharacterType = Character.CharacterTypes.Player;
                _player.PlayerID = "Player1";
                var health = player.AddComponent<CharacterHealth>();
                // The chained assignment starts the player at full health, 100, so the first hit's
                // result can be checked exactly.
                health.InitialHealth = health.MaximumHealth = 100f;
                var inventory = player.AddComponent<CharacterInventory>();
                inventory.WeaponInventoryName = "KoalaWeaponInventory";
                var battle = player.AddComponent<CharacterBattle>();
                // The sword hitbox is offset 1.2 units to the player's right, the side the goblin
                // stands on; SetField fills private serialized fields that a scene would otherwise
                // set.
                Engine.SetField(battle, "damageCollider", Sensor("SwordHitbox", player.transform, new Vector3(1.2f, 0f, 0f)));
                Engine.SetField(battle, "objectInteractableCollider", _interactSensor = Sensor("PickupSensor", player.transform, Vector3.zero));

                var enemy = new GameObject("Goblin") { tag = "Enemy" };
                enemy.transform.position = new Vector3(0.3f, 0f, 0f);
                enemy.AddComponent<BoxCollider2D>();
                var character = enemy.AddComponent<Character>();
                enemyHealth = enemy.AddComponent<Health>();
                enemyHealth.InitialHealth = enemyHealth.MaximumHealth = 30f;
                // Kept after death so the test can still read its health and collider states; the
                // corpse is still expected to disappear after a delay.
                enemyHealth.DestroyOnDeath = false;
                var movement = enemy.AddComponent<CharacterMovement>();
                var claws = new GameObject("Claws");
                claws.transform.SetParent(enemy.transform);
                // The claws on a child object carry the goblin's contact damage, with the goblin
                // set as their owner.
                var touch = claws.AddComponent<DamageOnTouch>();
                touch.Owner = enemy;
                var ai = enemy.AddComponent<IA_BasicEnemy>();
                Engine.SetField(ai, "_health", enemyHealth);
                Engine.SetField(ai, "_character", character);
                Engine.SetField(ai, "_characterMovement", movement);
                Engine.SetField(ai, "_damageOnTouch", touch);
                // The drop is given as the prefab's PickableItem; the test expects exactly one
                // copy of it after the goblin dies.
                Engine.SetField(ai, "itemToPick", coinPrefab.GetComponent<PickableItem>());
            });
            // One step after building lets the components initialise before the test reads them.
            Engine.Step();
            return enemyHealth;
        }

        /// <summary>
        /// One attack: press for a single step, release, then wait 0.6 seconds so the swing ends;
        /// three calls in a row must land three separate hits.
        /// </summary>
        private void Swing()
        {
            _input.ShootButton.TriggerButtonDown();
            Engine.Step();
            _input.ShootButton.TriggerButtonUp();
            Engine.RunSeconds(0.6f);
        }

        [Fact]
        public void SwordKillsTheEnemyWhichDropsItsCoinAndArmorSoftensTheEnemyHit()
        {
            var coinItem = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Coin"; i.MaximumStack = 99; });
            var coin = Engine.CreatePrefab("CoinPickup");
            coin.AddComponent<BoxCollider2D>().isTrigger = true;
            coin.AddComponent<PickableItem>();
            // The prefab's picker carries the Coin item, so picking the drop adds one Coin to the
            // main inventory.
            coin.AddComponent<ItemPicker>().Item = coinItem;
            var enemyHealth = BuildArena(coin);

            // Strength 12 against the goblin's 30 health: one swing leaves 30 - 12 = 18, and the
            // third takes it past zero, where the test expects health to stop at 0.
            var sword = Engine.CreateAsset<WeaponInventory>(w => { w.ItemID = "Sword"; w.strength = 12f; w.TargetEquipmentInventoryName = "KoalaWeaponInventory"; });
            // Usable and not consumable, so using the vest applies its 3 armour and keeps the
            // item.
            var armor = Engine.CreateAsset<ArmorInventory>(a => { a.ItemID = "Vest"; a.armorValue = 3f; a.Usable = true; a.Consumable = false; });
            _main.AddItem(sword, 1);
            _main.AddItem(armor, 1);
            // The sword was the first item added, so it sits in slot 0; equipping sends it to the
            // inventory named by the asset.
            Assert.True(_main.EquipItem(sword, 0));
            Assert.True(_main.UseItem("Vest"));

            // The goblin closes in and claws the player: 10 damage less 3 armour.
            var playerHealth = _player.GetComponent<CharacterHealth>();
            // Waits for the first hit under a limit of 60 rather than after a fixed delay, so the
            // goblin's approach time need not be known.
            Assert.True(Engine.RunUntil(() => playerHealth.CurrentHealth < 100f, 60));
            Assert.Equal(93f, playerHealth.CurrentHealth);

            Swing();
            Assert.Equal(18f, enemyHealth.CurrentHealth);
            Swing();
            Swing();
            Assert.Equal(0f, enemyHealth.CurrentHealth);
            Assert.Equal(CharacterStates.CharacterConditions.Dead, enemyHealth.GetComponent<Character>().ConditionState.CurrentState);
            // Death must also disable every collider on the goblin and its claws, so the corpse
            // can neither be hit nor hurt.
            Assert.All(enemyHealth.GetComponentsInChildren<Collider2D>(), c => Assert.False(c.enabled));

            // Two seconds must cover both the corpse's removal delay and the time the coin needs
            // before pickup unlocks.
            Engine.RunSeconds(2f);
            // Unity's overloaded == reports a destroyed object as null, which is how the removal
            // is detected.
            Assert.True(enemyHealth == null, "the corpse is removed after its delay");
            var drop = Assert.Single(Object.FindObjectsOfType<PickableItem>());
            Assert.True(drop.GetComponent<LootDropBounce>().IsPickupUnlocked);

            // Standing on the coin and pressing attack picks it instead of swinging.
            Engine.Send(_interactSensor.gameObject, "OnTriggerEnter2D", drop.GetComponent<Collider2D>());
            // With the coin inside the sensor, the press picks it up: one Coin in the inventory
            // and the pickup object deactivated.
            Swing();
            Assert.Equal(1, _main.GetQuantity("Coin"));
            Assert.False(drop.gameObject.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
