/*
 * Runs three pickup scenarios in the simulated engine: statues that show once collected and are
 * restored from the saved inventory, a seed coin that bobs, is pulled toward the player and pays
 * out in the active level currency, and a permanent health upgrade. Each test builds its scene
 * inside Engine.Build and steps the engine. It then uses Engine.Send to deliver OnTriggerEnter2D
 * with the player's collider, as if the player touched the object. The two save tests call Restart
 * and rebuild the same scene to check that progress persists. Every test ends by requiring that
 * the engine recorded no exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using GallaTix.FuryCash.Gameplay.Pickups;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PickupsTests : GameTest
    {
        /// <summary>
        /// Set by every build, and replaced by the rebuild after Restart. The tests take the
        /// player, the coin item and the money handler from it.
        /// </summary>
        private WalletLevel _level;

        /// <summary>
        /// Creates a pickup with a trigger box collider, so that a sent OnTriggerEnter2D reaches
        /// it. DisableObjectWhenDepleted is set, which is why the tests expect the pickup object to
        /// be inactive once it has been collected.
        /// </summary>
        private ItemPickerExtended NewPicker(string name, InventoryItem item, int quantity, ItemSourceType source, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            var picker = go.AddComponent<ItemPickerExtended>();
            picker.Item = item;
            picker.Quantity = quantity;
            picker.LootSource = source;
            picker.DisableObjectWhenDepleted = true;
            return picker;
        }

        [Fact]
        public void PickedStatuesAreShownAndTheCollectionIsRestoredFromTheSavedInventory()
        {
            // BuildLevel fills both arrays, and the test reads them after it returns. The second
            // call replaces them with the rebuilt objects.
            GameObject[] statues = null;
            ItemPickerExtended[] pickers = null;
            void BuildLevel()
            {
                var statueItems = new InventoryItem[2];
                for (var i = 0; i < 2; i++)
                {
                    var id = "Statue" + i;
                    // New item assets are created on every build, so after Restart the saved
                    // collection meets new objects with the same IDs, Statue0 and Statue1. Each
                    // one targets CollectablesInventory, which is both the second inventory's
                    // object name and the settings' collectableItemReference.
                    statueItems[i] = Engine.CreateAsset<InventoryItem>(it => { it.ItemID = id; it.TargetInventoryName = "CollectablesInventory"; it.MaximumStack = 1; });
                    // Each item is registered as a resource under Items/ plus its ID, for example
                    // Items/Statue0.
                    Engine.RegisterResource("Items/" + id, statueItems[i]);
                }
                var settings = Engine.CreateAsset<CollectableSettingsSO>(s => s.collectableItemReference = "CollectablesInventory");
                Engine.Build(() =>
                {
                    _level = WalletLevel.Build();
                    var main = new GameObject("MainInventory").AddComponent<Inventory>();
                    main.PlayerID = "Player1";
                    main.Content = new InventoryItem[4];
                    var collectables = new GameObject("CollectablesInventory").AddComponent<Inventory>();
                    collectables.PlayerID = "Player1";
                    collectables.Content = new InventoryItem[4];
                    statues = new[] { new GameObject("StatueA"), new GameObject("StatueB") };
                    var data = new List<CollectableItemData>();
                    for (var i = 0; i < 2; i++)
                    {
                        // Both statues start hidden, and the test expects the manager to show only
                        // the statues whose item has been collected.
                        statues[i].SetActive(false);
                        data.Add(new CollectableItemData { collectableItem = statueItems[i], collectableObject = statues[i].transform });
                    }
                    var manager = new GameObject("Collectables").AddComponent<CollectableItemsManager>();
                    // The manager's private view, settings and item-to-object list are injected by
                    // reflection before the first step.
                    Engine.SetField(manager, "itemsView", manager.gameObject.AddComponent<CollectableItemsView>());
                    Engine.SetField(manager, "settings", settings);
                    Engine.SetField(manager, "itemsData", data);
                    pickers = new[]
                    {
                        NewPicker("StatuePickupA", statueItems[0], 1, ItemSourceType.LevelLoot, new Vector3(5f, 0f, 0f)),
                        NewPicker("StatuePickupB", statueItems[1], 1, ItemSourceType.LevelLoot, new Vector3(9f, 0f, 0f)),
                    };
                });
                // The scene is stepped once, so its components start before the test touches
                // anything.
                Engine.Step();
            }

            BuildLevel();
            Assert.False(statues[0].activeSelf);
            // When the player enters pickup A, the test expects statue A to appear, statue B to
            // stay hidden and pickup A to be disabled.
            Engine.Send(pickers[0].gameObject, "OnTriggerEnter2D", _level.Player.GetComponent<Collider2D>());
            Assert.True(statues[0].activeSelf);
            Assert.False(statues[1].activeSelf);
            Assert.False(pickers[0].gameObject.activeSelf);
            // The Save game event writes the state that the rebuilt level must restore.
            MMGameEvent.Trigger("Save");

            Restart();
            MMSaveLoadManagerMethodJson.InvalidateCache();
            // After Restart, the save method's cache is invalidated and the level is rebuilt.
            // Statue A must then come back shown from the saved data alone, while statue B stays
            // hidden.
            BuildLevel();
            Assert.True(statues[0].activeSelf);
            Assert.False(statues[1].activeSelf);
            // In the restored level, picking B shows its statue as well, so the restored
            // collection and a new pickup work together.
            Engine.Send(pickers[1].gameObject, "OnTriggerEnter2D", _level.Player.GetComponent<Collider2D>());
            Assert.True(statues[1].activeSelf);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ASeedCoinBobsFloatsToThePlayerInRangeAndIsPaidInTheLevelCurrency()
        {
            // These handles are captured inside the build lambda and used after it.
            ItemPickerExtended seedCoin = null;
            ItemPickerExtended lootCoin = null;
            CollectableFloatAttract attract = null;
            Character npc = null;
            Engine.Build(() =>
            {
                _level = WalletLevel.Build();
                // The seed coin sits at x = 3 with 5 coins and carries the attract component. The
                // loot coin sits at x = -9 with 7 coins and has no attraction.
                seedCoin = NewPicker("SeedCoin", _level.Coin, 5, ItemSourceType.Seed, new Vector3(3f, 0f, 0f));
                attract = seedCoin.gameObject.AddComponent<CollectableFloatAttract>();
                lootCoin = NewPicker("LootCoin", _level.Coin, 7, ItemSourceType.LevelLoot, new Vector3(-9f, 0f, 0f));
                npc = new GameObject("Villager").AddComponent<Character>();
                npc.gameObject.AddComponent<BoxCollider2D>();
                // An AI character with a collider, used to show that a non-player entering the
                // radius does not start the pull.
                npc.CharacterType = Character.CharacterTypes.AI;
            });
            Engine.Step();
            // The level currency context is switched on and set to Orc. The seed coin's 5 coins
            // are therefore expected in OrcCoinsQuantity, while CoinsQuantity stays 0.
            EarningCurrencyState.ActivateLevelContext();
            EarningCurrencyState.Set(MoneyType.Orc);

            // Out of range it bobs around its place; a villager entering the radius is ignored.
            var radius = seedCoin.transform.Find("__CollectableAttractRadius").gameObject;
            // The attract component adds a child trigger, found here by name, with radius 1.5.
            Assert.Equal(1.5f, radius.GetComponent<CircleCollider2D>().radius);
            Engine.Send(radius, "OnTriggerEnter2D", npc.GetComponent<Collider2D>());
            var heights = new List<float>();
            // Sixty frames of bobbing: x must stay at 3 to four decimal places, and the gap
            // between highest and lowest y must be between 0.05 and 0.16.
            for (var i = 0; i < 60; i++)
            {
                Engine.Step();
                heights.Add(seedCoin.transform.position.y);
                Assert.Equal(3f, seedCoin.transform.position.x, 4);
            }
            Assert.InRange(heights.Max() - heights.Min(), 0.05f, 0.16f);

            // The player in range pulls it in, faster and faster: 3 + 8t units/s covers 2.5 units in half a second.
            Engine.Send(radius, "OnTriggerEnter2D", _level.Player.GetComponent<Collider2D>());
            // Worked example: at speed 3 + 8t, the distance covered in 0.5 s is 3·0.5 + 4·0.5² =
            // 1.5 + 1 = 2.5. That takes x from 3 to about 0.5, inside the asserted 0.3 to 0.75.
            Engine.RunSeconds(0.5f);
            Assert.InRange(seedCoin.transform.position.x, 0.3f, 0.75f);
            // LockAttraction(1f) stops the pull. Over the next 0.5 s, which is inside the 1 s
            // lock, x must not change.
            attract.LockAttraction(1f);
            var held = seedCoin.transform.position.x;
            Engine.RunSeconds(0.5f);
            Assert.Equal(held, seedCoin.transform.position.x, 4);

            // Touching the coin itself pays it out: the 5 coins go to the Orc total and the
            // depleted pickup is disabled.
            Engine.Send(seedCoin.gameObject, "OnTriggerEnter2D", _level.Player.GetComponent<Collider2D>());
            Assert.Equal(5, _level.Money.OrcCoinsQuantity);
            Assert.Equal(0, _level.Money.CoinsQuantity);
            Assert.False(seedCoin.gameObject.activeSelf);

            // Coins from other sources go straight into the common coin inventory.
            Engine.Send(lootCoin.gameObject, "OnTriggerEnter2D", _level.Player.GetComponent<Collider2D>());
            Assert.Equal(7, _level.Money.CoinsQuantity);
            // The loot coin leaves the Orc total unchanged at 5.
            Assert.Equal(5, _level.Money.OrcCoinsQuantity);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheHealthUpgradeRaisesTheMaximumAfterItsDelayHidesItselfAndStaysTakenAfterARestart()
        {
            // Both are rebuilt on every BuildLevel call, so assertions made after a rebuild refer
            // to the new objects.
            Health health = null;
            PermanentHealthUpgradePickup pickup = null;
            void BuildLevel()
            {
                Engine.Build(() =>
                {
                    _level = WalletLevel.Build();
                    health = _level.Player.gameObject.AddComponent<Health>();
                    health.MaximumHealth = 100f;
                    health.InitialHealth = 100f;
                    var go = new GameObject("HeartContainer");
                    go.transform.position = new Vector3(2f, 0f, 0f);
                    // The box collider is added without isTrigger, so the later assertion checks
                    // that the pickup made it a trigger itself.
                    go.AddComponent<BoxCollider2D>();
                    go.AddComponent<SpriteRenderer>();
                    pickup = go.AddComponent<PermanentHealthUpgradePickup>();
                    // A fixed _guid gives the rebuilt pickup the same identity as the first one,
                    // and the load after Restart depends on that to find it already taken.
                    Engine.SetField(pickup, "_guid", "heart-1");
                });
                Engine.Step();
            }

            BuildLevel();
            // Starting at 95 of 100 lets the later raise show up in current health: 95 + 10 = 105.
            health.SetHealth(95f);
            var collider = pickup.GetComponent<Collider2D>();
            Assert.True(collider.isTrigger);
            Engine.Send(pickup.gameObject, "OnTriggerEnter2D", _level.Player.GetComponent<Collider2D>());
            // A second trigger straight after the first must not count again: the maximum ends at
            // 110, not 120. The renderer and collider switch off immediately, while the maximum is
            // still 100.
            Engine.Send(pickup.gameObject, "OnTriggerEnter2D", _level.Player.GetComponent<Collider2D>());
            Assert.False(pickup.GetComponent<SpriteRenderer>().enabled);
            Assert.False(collider.enabled);
            Assert.Equal(100f, health.MaximumHealth);

            // After 0.6 s the delay has passed. Maximum and initial health move from 100 to 110
            // and current health from 95 to 105, while the object is still active.
            Engine.RunSeconds(0.6f);
            Assert.Equal(110f, health.MaximumHealth);
            Assert.Equal(110f, health.InitialHealth);
            Assert.Equal(105f, health.CurrentHealth);
            Assert.True(pickup.gameObject.activeSelf);
            // By 1.4 s in total, the pickup object has deactivated itself.
            Engine.RunSeconds(0.8f);
            Assert.False(pickup.gameObject.activeSelf);

            Restart();
            MMSaveLoadManagerMethodJson.InvalidateCache();
            BuildLevel();
            // Loading after the rebuild must deactivate the pickup with the same guid.
            MMGameEvent.Trigger("Load");
            Assert.False(pickup.gameObject.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
