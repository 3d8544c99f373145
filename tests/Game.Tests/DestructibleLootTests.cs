/*
 * Checks that a crate hit by the player's sword breaks, throws its loot away from the player and
 * stays broken after a save and restart. BuildLevel makes the player with a sword hitbox that it
 * owns, the level and persistence managers, and a crate at x = 2. The crate has a fixed id and a
 * loot table whose only entry is the given prefab at weight 1, so that prefab is the only possible
 * drop. The rebuilt level reuses the same id, which lets the loaded state reach the new crate.
 */
using GallaTix.FuryCash.Gameplay;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DestructibleLootTests : GameTest
    {
        /// <summary>
        /// The sword hitbox collider, sent to the crate as the trigger that hits it.
        /// </summary>
        private Collider2D _attack;

        /// <summary>The level as the scene holds it: the player with its sword hitbox, the level and persistence managers, and a crate.</summary>
        private DestructibleObject BuildLevel(GameObject lootPrefab)
        {
            DestructibleObject crate = null;
            var login = Engine.CreateAsset<LoginDataSO>(so => so.userEmail = "ana@mail.com");
            var table = Engine.CreateAsset<LootTableSO>(so => so.entries = new[] { new LootEntry { itemPrefab = lootPrefab, weight = 1 } });
            Engine.Build(() =>
            {
                var player = new GameObject("Player");
                player.AddComponent<Character>().CharacterType = Character.CharacterTypes.Player;
                var sword = new GameObject("SwordHitbox");
                sword.transform.SetParent(player.transform);
                _attack = sword.AddComponent<BoxCollider2D>();
                sword.AddComponent<DamageOnTouch>().Owner = player;
                new GameObject("LevelManager").AddComponent<LevelManager>();
                new GameObject("Persistence").AddComponent<MMPersistanceManagerExtended>().loginDataSO = login;

                var go = new GameObject("Crate");
                go.transform.position = new Vector3(2f, 0f, 0f);
                var sprite = go.AddComponent<SpriteRenderer>();
                go.AddComponent<BoxCollider2D>();
                crate = go.AddComponent<DestructibleObject>();
                // A fixed id ties the crate to its saved state, and the rebuilt crate gets the
                // same one.
                Engine.SetField(crate, "_guid", "crate-1");
                Engine.SetField(crate, "lootTable", table);
                Engine.SetField(crate, "spriteRenderer", sprite);
            });
            Engine.Step();
            return crate;
        }

        [Fact]
        public void PlayerHitBreaksTheCrateDropsLootAndTheCrateStaysBrokenAfterARestart()
        {
            var coin = Engine.CreatePrefab("Coin");
            var crate = BuildLevel(coin);

            // The hit is sent twice, yet only one drop must result.
            Engine.Send(crate.gameObject, "OnTriggerEnter2D", _attack);
            Engine.Send(crate.gameObject, "OnTriggerEnter2D", _attack);
            // Two seconds lets the drop finish moving and unlock pickup.
            Engine.RunSeconds(2f);

            Assert.True(Engine.GetField<bool>(crate, "isDestroyed"));
            Assert.False(crate.GetComponent<SpriteRenderer>().enabled);
            Assert.False(crate.GetComponent<BoxCollider2D>().enabled);
            var drops = Object.FindObjectsOfType<LootDropBounce>();
            var drop = Assert.Single(drops);
            Assert.True(drop.IsPickupUnlocked);
            // The crate is at x = 2 and the player at the origin, so loot thrown away from the
            // player ends to the right of 2.
            Assert.True(drop.transform.position.x > 2f, "loot is thrown away from the player");

            Restart();
            MMSaveLoadManagerMethodJson.InvalidateCache();
            var again = BuildLevel(Engine.CreatePrefab("Coin"));
            // After Load the rebuilt crate must be broken without any hit, and no loot must
            // appear.
            MMGameEvent.Trigger("Load");

            Assert.True(Engine.GetField<bool>(again, "isDestroyed"));
            Assert.False(again.GetComponent<SpriteRenderer>().enabled);
            Assert.False(again.GetComponent<BoxCollider2D>().enabled);
            Assert.Empty(Object.FindObjectsOfType<LootDropBounce>());
            Assert.Empty(Engine.Exceptions);
        }
    }
}
