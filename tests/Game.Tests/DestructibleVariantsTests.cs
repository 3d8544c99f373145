/*
 * Tests three kinds of breakable or droppable gameplay: a barrel whose damage is saved, a barrier
 * that opens from one side only, and enemy loot plus a kickable ball. Every test builds its
 * objects inside Engine.Build, then calls Engine.Step once so the components finish their startup
 * before any trigger is sent. A test then drives play by sending trigger messages with the
 * player's sword collider and advancing game time. To check saved state, a test calls Restart,
 * then InvalidateCache, rebuilds the level with the same guid, and triggers the "Load" event.
 */
using System.Linq;
using GallaTix.FuryCash.Gameplay;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Objects with health, the one-way shortcut barrier, kickable objects and enemy loot.</summary>
    public class DestructibleVariantsTests : GameTest
    {
        /// <summary>
        /// BuildPlayer sets both fields, so it has to run before Hit or any test that sends
        /// _attack.
        /// </summary>
        private Character _player;
        private Collider2D _attack;

        /// <summary>The player with its sword hitbox, the level and persistence managers (as DestructibleLootTests builds them).</summary>
        private void BuildPlayer(Vector3 position)
        {
            var login = Engine.CreateAsset<LoginDataSO>(so => so.userEmail = "ana@mail.com");
            var player = new GameObject("Player") { tag = "Player" };
            player.transform.position = position;
            _player = player.AddComponent<Character>();
            _player.CharacterType = Character.CharacterTypes.Player;
            var health = player.AddComponent<Health>();
            health.InitialHealth = health.MaximumHealth = 100f;
            var sword = new GameObject("SwordHitbox");
            sword.transform.SetParent(player.transform);
            // _attack is the sword's collider. Its DamageOnTouch is owned by the player, and the
            // last test relies on that owner to tell the sword apart from an enemy's claws.
            _attack = sword.AddComponent<BoxCollider2D>();
            sword.AddComponent<DamageOnTouch>().Owner = player;
            new GameObject("LevelManager").AddComponent<LevelManager>();
            // The persistence manager is built with each player so the restart and "Load" steps in
            // the tests have one to go through.
            new GameObject("Persistence").AddComponent<MMPersistanceManagerExtended>().loginDataSO = login;
        }

        /// <summary>
        /// A one-entry table with weight 1 leaves a single possible drop, so each roll yields the
        /// named prefab.
        /// </summary>
        private static LootTableSO Table(string loot) =>
            Engine.CreateAsset<LootTableSO>(so => so.entries = new[] { new LootEntry { itemPrefab = Engine.CreatePrefab(loot), weight = 1 } });

        /// <summary>
        /// Sending both enter and exit makes each call a separate swing. The barrel test shows that
        /// a second enter without an exit is not counted. The 0.3 s of game time then separates one
        /// hit from the next.
        /// </summary>
        private void Hit(GameObject target)
        {
            Engine.Send(target, "OnTriggerEnter2D", _attack);
            Engine.Send(target, "OnTriggerExit2D", _attack);
            Engine.RunSeconds(0.3f);
        }

        /// <summary>
        /// The player stands at x = 1, to the right of the barrel at the origin, which is what the
        /// loot-direction assertion depends on.
        /// </summary>
        private HealthDestructibleObject BuildBarrelLevel()
        {
            HealthDestructibleObject barrel = null;
            var table = Table("Gem");
            Engine.Build(() =>
            {
                BuildPlayer(new Vector3(1f, 0f, 0f));
                var go = new GameObject("Barrel");
                go.AddComponent<SpriteRenderer>();
                go.AddComponent<BoxCollider2D>();
                barrel = go.AddComponent<HealthDestructibleObject>();
                // These are private fields, so they are set by reflection. The fixed guid
                // "barrel-1" lets a barrel rebuilt after a restart match its saved entry, and
                // explosionChance 1 makes the explosion certain.
                Engine.SetField(barrel, "_guid", "barrel-1");
                Engine.SetField(barrel, "lootTable", table);
                Engine.SetField(barrel, "canExplode", true);
                Engine.SetField(barrel, "explosionChance", 1f);
            });
            // One step runs the components' startup before the barrel is returned.
            Engine.Step();
            return barrel;
        }

        [Fact]
        public void BarrelKeepsItsDamageAcrossARestartThenExplodesOnThePlayerAndDropsLoot()
        {
            var barrel = BuildBarrelLevel();
            // One swing counts once while the hitbox stays inside.
            Engine.Send(barrel.gameObject, "OnTriggerEnter2D", _attack);
            Engine.RunSeconds(0.3f);
            Engine.Send(barrel.gameObject, "OnTriggerEnter2D", _attack);
            Engine.Send(barrel.gameObject, "OnTriggerExit2D", _attack);
            // After that one swing the barrel reads 2. The two Hit calls further down are enough
            // to destroy it.
            Assert.Equal(2f, Engine.GetField<float>(barrel, "currentHealth"));

            Restart();
            // The save manager's cache is cleared so the rebuilt barrel is restored through the
            // "Load" event, not from values held over from before the restart.
            MMSaveLoadManagerMethodJson.InvalidateCache();
            barrel = BuildBarrelLevel();
            MMGameEvent.Trigger("Load");
            // The saved damage outlives the restart.
            Assert.Equal(2f, Engine.GetField<float>(barrel, "currentHealth"));

            Hit(barrel.gameObject);
            Hit(barrel.gameObject);
            // The extra second lets the explosion and the loot drop play out.
            Engine.RunSeconds(1f);
            Assert.True(Engine.GetField<bool>(barrel, "isDestroyed"));
            Assert.False(barrel.GetComponent<SpriteRenderer>().enabled);
            Assert.False(barrel.GetComponent<BoxCollider2D>().enabled);
            // The player starts at 100 and ends at 90, so the explosion cost the player 10 from 1
            // unit away.
            Assert.Equal(90f, _player.GetComponent<Health>().CurrentHealth);
            var gem = Assert.Single(Object.FindObjectsOfType<LootDropBounce>());
            // The player is at x = +1, so loot landing at a negative x was thrown away from the
            // player.
            Assert.True(gem.transform.position.x < 0f, "loot is thrown away from the player");

            Restart();
            MMSaveLoadManagerMethodJson.InvalidateCache();
            barrel = BuildBarrelLevel();
            MMGameEvent.Trigger("Load");
            Assert.False(barrel.GetComponent<SpriteRenderer>().enabled);
            // The destroyed state is restored without dropping the loot a second time.
            Assert.Empty(Object.FindObjectsOfType<LootDropBounce>());
            // No exception was recorded by the engine during the whole run.
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>
        /// The rubble and teleporter are created inside the Build lambda, so they are captured in
        /// locals and copied to the out parameters after the first step.
        /// </summary>
        private OneWayShortcutDestructibleObject BuildShortcutLevel(out GameObject rubble, out GameObject teleporter)
        {
            OneWayShortcutDestructibleObject shortcut = null;
            GameObject r = null, t = null;
            var table = Table("Coin");
            Engine.Build(() =>
            {
                // The player at x = 2 is on the right, while the allowed opening side is Left.
                BuildPlayer(new Vector3(2f, 0f, 0f));
                var go = new GameObject("Shortcut");
                // The shortcut has its own trigger collider. The rubble child carries a solid
                // collider and a sprite that act as the barrier.
                go.AddComponent<BoxCollider2D>().isTrigger = true;
                r = new GameObject("Rubble");
                r.transform.SetParent(go.transform);
                r.AddComponent<BoxCollider2D>();
                r.AddComponent<SpriteRenderer>();
                // The teleporter is created active. The test's first assertion shows it is
                // switched off once the shortcut starts.
                t = new GameObject("ShortcutTeleporter");
                shortcut = go.AddComponent<OneWayShortcutDestructibleObject>();
                Engine.SetField(shortcut, "_guid", "shortcut-1");
                Engine.SetField(shortcut, "barrierObjects", new[] { r });
                Engine.SetField(shortcut, "teleportersToActivate", new[] { t });
                Engine.SetField(shortcut, "allowedOpeningSide", OneWayShortcutDestructibleObject.OpeningSide.Left);
                Engine.SetField(shortcut, "lootTable", table);
            });
            Engine.Step();
            rubble = r;
            teleporter = t;
            return shortcut;
        }

        [Fact]
        public void ShortcutOpensOnlyFromItsSideThenStaysOpenWithItsTeleporterAfterARestart()
        {
            var shortcut = BuildShortcutLevel(out var rubble, out var teleporter);
            Assert.False(teleporter.activeSelf);

            // From the right nothing happens.
            Hit(shortcut.gameObject);
            // A hit from the right leaves health at 3.
            Assert.Equal(3f, Engine.GetField<float>(shortcut, "currentHealth"));

            // Moving to x = -2 puts the player on the allowed side. From here three hits open the
            // barrier: the rubble is still there after two and gone after the third.
            _player.transform.position = new Vector3(-2f, 0f, 0f);
            Hit(shortcut.gameObject);
            Hit(shortcut.gameObject);
            Assert.True(rubble.activeSelf);
            Hit(shortcut.gameObject);
            Assert.False(rubble.activeSelf);
            Assert.True(teleporter.activeSelf);
            // Once open, the shortcut's own trigger collider is turned off.
            Assert.False(shortcut.GetComponent<BoxCollider2D>().enabled);
            Assert.Single(Object.FindObjectsOfType<LootDropBounce>());

            Restart();
            MMSaveLoadManagerMethodJson.InvalidateCache();
            shortcut = BuildShortcutLevel(out rubble, out teleporter);
            MMGameEvent.Trigger("Load");
            // After a restart the shortcut stays open with its teleporter on, and the loot is not
            // dropped again.
            Assert.False(rubble.activeSelf);
            Assert.True(teleporter.activeSelf);
            Assert.Empty(Object.FindObjectsOfType<LootDropBounce>());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void EnemiesGiveTheirLootOnceWhenKilledAndKickedObjectsFlyAwayFromThePlayer()
        {
            var coinItem = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Coin"; i.MaximumStack = 99; });
            var coinPrefab = Engine.CreatePrefab("CoinPickup");
            coinPrefab.AddComponent<ItemPicker>().Item = coinItem;
            coinPrefab.AddComponent<PickableItem>();
            // With every weighted outcome at 0 and the bundle minimum equal to the maximum, each
            // death yields exactly three coin pickups worth 2 each, as asserted below.
            var profile = Engine.CreateAsset<EnemyLootProfileSO>(so =>
            {
                foreach (var weight in new[] { "commonItemWeight", "rareItemWeight", "singleCoinWeight", "nothingWeight" })
                {
                    Engine.SetField(so, weight, 0);
                }
                Engine.SetField(so, "coinPickupPrefab", coinPrefab);
                Engine.SetField(so, "coinBundleMin", 3);
                Engine.SetField(so, "coinBundleMax", 3);
                Engine.SetField(so, "coinBundleCoinValue", 2);
            });
            Inventory main = null;
            GameObject bandit = null, bandit2 = null, thug = null, ball = null;
            Engine.Build(() =>
            {
                BuildPlayer(Vector3.zero);
                main = new GameObject("MainInventory").AddComponent<Inventory>();
                main.PlayerID = "Player1";
                // Four slots; the inventory is not persistent.
                main.Content = new InventoryItem[4];
                main.Persistent = false;
                bandit = new GameObject("Bandit");
                bandit.transform.position = new Vector3(4f, 0f, 0f);
                // DestroyOnDeath is false, so the bodies remain after Kill. This lets the bandit
                // be revived and lets coin distances be measured from it.
                bandit.AddComponent<Health>().DestroyOnDeath = false;
                Engine.SetField(bandit.AddComponent<EnemyDeathLoot>(), "lootProfile", profile);
                bandit2 = new GameObject("Bandit2");
                bandit2.AddComponent<Health>().DestroyOnDeath = false;
                Engine.SetField(bandit2.AddComponent<EnemyDeathLoot>(), "lootProfile", profile);
                thug = new GameObject("Thug");
                thug.AddComponent<Health>().DestroyOnDeath = false;
                // The thug carries five coins in its own ItemPicker. GetItemFromEnemy is expected
                // to hand them over on death.
                var wallet = thug.AddComponent<ItemPicker>();
                wallet.Item = coinItem;
                wallet.Quantity = 5;
                thug.AddComponent<GetItemFromEnemy>();
                ball = new GameObject("Ball");
                // The ball sits at (1, 1), diagonally up and right of the player at the origin,
                // which fixes the kick direction tested at the end.
                ball.transform.position = new Vector3(1f, 1f, 0f);
                ball.AddComponent<Rigidbody2D>();
                ball.AddComponent<KickableObject>();
            });
            Engine.Step();

            // Death loot: one bundle of three 2-coin pickups around the body, and none on a second death.
            var banditHealth = bandit.GetComponent<Health>();
            // Kill, revive and kill again check that a second death gives no further loot: only
            // three coins exist afterwards.
            banditHealth.Kill();
            banditHealth.Revive();
            banditHealth.Kill();
            Engine.RunSeconds(1f);
            var coins = Object.FindObjectsOfType<ItemPicker>().Where(p => p.name.StartsWith("CoinPickup")).ToArray();
            Assert.Equal(3, coins.Length);
            Assert.All(coins, c => Assert.Equal(2, c.Quantity));
            // Coins are scattered 0.3 to 1.2 units from the body.
            Assert.All(coins, c => Assert.InRange(Vector3.Distance(c.transform.position, bandit.transform.position), 0.3f, 1.2f));

            // Picked coins go back to the pool, and a second bandit's bundle reuses them, pickable again.
            Engine.RunSeconds(0.5f);
            foreach (var coin in coins)
            {
                // The sword collider is sent to each coin as the thing that picks it up.
                Engine.Send(coin.gameObject, "OnTriggerEnter2D", _attack);
            }
            bandit2.GetComponent<Health>().Kill();
            Engine.RunSeconds(1.5f);
            var reused = Object.FindObjectsOfType<PickableItem>().Where(p => p.name.StartsWith("CoinPickup")).ToArray();
            // Sorting both sides by instance id compares the two sets of GameObjects regardless of
            // order. The second bundle is made of the same objects as the first.
            Assert.Equal(coins.Select(c => c.gameObject).OrderBy(g => g.GetInstanceID()), reused.Select(p => p.gameObject).OrderBy(g => g.GetInstanceID()));
            Assert.All(reused, p => Assert.False(p.IsPicked));

            // A thug hands over what it carries once it is dead, and only once.
            Engine.RunSeconds(0.5f);
            // No coins are in the bag while the thug is alive.
            Assert.Equal(0, main.GetQuantity("Coin"));
            thug.GetComponent<Health>().Kill();
            Engine.RunSeconds(0.5f);
            Assert.Equal(5, main.GetQuantity("Coin"));

            // The sword kicks the ball away from the player; an enemy's claws do not.
            var claws = new GameObject("Claws");
            claws.AddComponent<BoxCollider2D>();
            claws.AddComponent<DamageOnTouch>().Owner = thug;
            // The claws' DamageOnTouch is owned by the thug, so the ball is not kicked and its
            // velocity stays zero.
            Engine.Send(ball, "OnTriggerEnter2D", claws.GetComponent<Collider2D>());
            Assert.Equal(Vector2.zero, ball.GetComponent<Rigidbody2D>().velocity);
            Engine.Send(ball, "OnTriggerEnter2D", _attack);
            Engine.RunSeconds(0.5f);
            // Starting from (1, 1), after 0.5 s the ball is past x = 2 and y = 2, so it moved
            // along the up-right line away from the player.
            Assert.True(ball.transform.position.x > 2f && ball.transform.position.y > 2f);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
