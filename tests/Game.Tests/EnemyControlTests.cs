/*
 * Tests what pauses enemies and what contact with foes costs the player. The enemies manager hides
 * living enemies under its parent during a dialogue or the minimap and shows them again
 * afterwards. A per-enemy invulnerability switch is toggled on and off. Contact damage and contact
 * coin theft are each applied once per cooldown. A consumable potion heals and raises the sword's
 * damage range for a timed period.
 */
using GallaTix.FuryCash.Gameplay;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>What pauses enemies, what touching a foe costs, and the timed attack boost of a potion.</summary>
    public class EnemyControlTests : GameTest
    {
        /// <summary>
        /// Each enemy gets a collider, a Character, 10 health kept on death and an AIBrain. It is
        /// parented under the transform the enemies manager is pointed at.
        /// </summary>
        private static GameObject Enemy(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<Character>();
            var health = go.AddComponent<Health>();
            health.InitialHealth = health.MaximumHealth = 10f;
            health.DestroyOnDeath = false;
            go.AddComponent<AIBrain>();
            return go;
        }

        [Fact]
        public void LivingEnemiesHideDuringConversationsAndTheMapAndComeBackWithAFreshBrain()
        {
            GameObject goblin = null, corpse = null;
            Engine.Build(() =>
            {
                // A minimal dialogue setup: one conversation titled "Hello" with a single entry,
                // so StartConversation has something to run, and a dialogue UI child.
                var dialogue = new GameObject("DialogueManager").AddComponent<DialogueSystemController>();
                var database = Engine.CreateAsset<DialogueDatabase>();
                var talk = new Conversation { Title = "Hello" };
                talk.dialogueEntries.Add(new PixelCrushers.DialogueSystem.DialogueEntry { id = 0, DialogueText = "Hola" });
                database.conversations.Add(talk);
                dialogue.initialDatabase = database;
                new GameObject("DialogueUI").AddComponent<StandardDialogueUI>().transform.SetParent(dialogue.transform);

                var parent = new GameObject("Enemies").transform;
                goblin = Enemy("Goblin", parent);
                goblin.AddComponent<EnemiesHealthInvulnerable>();
                corpse = Enemy("Corpse", parent);
                Engine.SetField(new GameObject("EnemiesManager").AddComponent<EnemiesManager>(), "enemiesParent", parent);
            });
            Engine.Step();
            // The corpse is killed before the conversation begins. It stays active, showing that
            // dead enemies are not hidden.
            corpse.GetComponent<Health>().Kill();
            var brain = goblin.GetComponent<AIBrain>();
            // The goblin is given a target so the test can check that its brain comes back reset,
            // with Target null.
            brain.Target = corpse.transform;

            DialogueManager.StartConversation("Hello");
            Assert.False(goblin.activeSelf);
            Assert.True(corpse.activeSelf, "a corpse is left as it is");
            DialogueManager.StopConversation();
            Assert.True(goblin.activeSelf);
            Assert.Null(brain.Target);

            MMGameEvent.Trigger("MinimapOpened");
            Assert.False(goblin.activeSelf);
            // A different event, "PuzzleEnded", brings the enemies back after the minimap hid
            // them.
            MMGameEvent.Trigger("PuzzleEnded");
            Assert.True(goblin.activeSelf);

            // A scripted moment can make the enemy untouchable and then hittable again.
            var guard = goblin.GetComponent<EnemiesHealthInvulnerable>();
            var health = goblin.GetComponent<Health>();
            guard.SetEnemyDamageDisable();
            // While damage is disabled, a 4-point hit leaves health at 10. Once re-enabled, the
            // same hit takes it to 6.
            health.Damage(4f, corpse, 0f, 0f, Vector3.up);
            Assert.Equal(10f, health.CurrentHealth);
            guard.SetEnemyDamageEnable();
            health.Damage(4f, corpse, 0f, 0f, Vector3.up);
            Assert.Equal(6f, health.CurrentHealth);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TouchingFoesHurtsAndKnocksBackOrStealsCoinsOncePerCooldown()
        {
            WalletLevel level = null;
            GameObject slime = null, thief = null, crate = null;
            Engine.Build(() =>
            {
                level = WalletLevel.Build();
                // The level supplies the player and the coin counter. The player gets 20 health
                // and a controller so the knockback can move it.
                var health = level.Player.gameObject.AddComponent<Health>();
                health.InitialHealth = health.MaximumHealth = 20f;
                level.Player.gameObject.AddComponent<TopDownController>();
                slime = new GameObject("Slime");
                slime.transform.position = new Vector3(-1f, 0f, 0f);
                slime.AddComponent<Health>().DestroyOnDeath = false;
                slime.AddComponent<ContactDamage>();
                thief = new GameObject("Thief");
                thief.AddComponent<ContactMoneyLoss>();
                Engine.SetField(thief.GetComponent<ContactMoneyLoss>(), "coinsLostOnContact", 3);
                crate = new GameObject("Crate");
            });
            Engine.Step();
            var player = level.Player.gameObject;
            var playerCollider = player.GetComponent<Collider2D>();
            var playerHealth = player.GetComponent<Health>();

            Engine.Send(slime, "OnTriggerStay2D", playerCollider);
            Engine.Send(slime, "OnTriggerStay2D", playerCollider);
            // Two stays in a row cost a single hit: 20 becomes 18, so one contact deals 2.
            Assert.Equal(18f, playerHealth.CurrentHealth);
            Engine.Step();
            // The slime is at x = -1 and the player at the origin, so the push goes to positive x.
            // It also lifts y above 0.
            Assert.True(player.transform.position.x > 0f && player.transform.position.y > 0f, "knocked back");
            // Touching a crate is sent to check that contact with a non-player object does nothing
            // and raises no exception.
            Engine.Send(slime, "OnTriggerStay2D", crate.AddComponent<BoxCollider2D>());
            // 1.1 s is past the cooldown, so the next touch costs another 2 (18 becomes 16).
            Engine.RunSeconds(1.1f);
            Engine.Send(slime, "OnTriggerStay2D", playerCollider);
            Assert.Equal(16f, playerHealth.CurrentHealth);
            slime.GetComponent<Health>().Kill();
            Engine.RunSeconds(1.1f);
            Engine.Send(slime, "OnTriggerStay2D", playerCollider);
            // A dead slime no longer deals damage.
            Assert.Equal(16f, playerHealth.CurrentHealth);

            // The thief takes 3 coins a touch, but never more than the player holds.
            MoneyHandler.AddMoneyToPlayer(5);
            Engine.Send(thief, "OnTriggerStay2D", playerCollider);
            Engine.Send(thief, "OnTriggerStay2D", playerCollider);
            // With 5 coins, the first touch takes 3, leaving 2. The second touch falls inside the
            // cooldown and takes nothing.
            Assert.Equal(2, level.Money.CoinsQuantity);
            Engine.RunSeconds(1.1f);
            Engine.Send(thief, "OnTriggerStay2D", playerCollider);
            // After the cooldown the thief takes only the 2 coins left, not 3, so the count stops
            // at 0.
            Assert.Equal(0, level.Money.CoinsQuantity);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void APotionHealsAndRaisesTheSwordDamageUntilItsTimerEnds()
        {
            GameObject player = null;
            MeleeWeapon sword = null;
            Inventory main = null;
            Engine.Build(() =>
            {
                player = new GameObject("Player") { tag = "Player" };
                var character = player.AddComponent<Character>();
                character.CharacterType = Character.CharacterTypes.Player;
                // The PlayerID "Player1" matches the main inventory, so the potion's effects reach
                // this player.
                character.PlayerID = "Player1";
                var health = player.AddComponent<Health>();
                health.MaximumHealth = 100f;
                health.InitialHealth = 50f;
                // The boost component is what the potion's attack bonus and timer act on. The
                // sword child starts at 10 to 15 damage.
                player.AddComponent<CharacterWeaponAttackBoost>();
                var swordGo = new GameObject("Sword");
                swordGo.transform.SetParent(player.transform);
                sword = swordGo.AddComponent<MeleeWeapon>();
                sword.MinDamageCaused = 10f;
                sword.MaxDamageCaused = 15f;
                main = new GameObject("MainInventory").AddComponent<Inventory>();
                main.PlayerID = "Player1";
                main.Content = new InventoryItem[4];
                main.Persistent = false;
            });
            Engine.Step();
            // The owner is set after the first step so that using an item acts on the player.
            main.SetOwner(player);
            var potion = Engine.CreateAsset<InventoryEngineHealthExtended>(p =>
            {
                p.ItemID = "Potion"; p.MaximumStack = 5; p.Usable = true; p.Consumable = true;
                // The potion heals 10, adds 5 to both sword damage bounds, and lasts 2 s.
                p.HealthBonus = 10f; p.attackBonus = 5f; p.timeBoosting = 2f;
            });
            main.AddItem(potion, 2);

            Assert.True(main.UseItem("Potion"));
            // 50 plus 10 is 60, and 10 to 15 becomes 15 to 20.
            Assert.Equal(60f, player.GetComponent<Health>().CurrentHealth);
            Assert.Equal((15f, 20f), (sword.MinDamageCaused, sword.MaxDamageCaused));
            Engine.RunSeconds(1f);
            // A second potion while boosted restarts the boost instead of stacking it.
            Assert.True(main.UseItem("Potion"));
            // 1 s into the first boost, a second potion leaves the range at 15 to 20 rather than
            // 20 to 25.
            Assert.Equal((15f, 20f), (sword.MinDamageCaused, sword.MaxDamageCaused));
            Engine.RunSeconds(1.5f);
            // At 2.5 s after the first potion but only 1.5 s after the second, the boost still
            // holds, so the timer was restarted.
            Assert.Equal((15f, 20f), (sword.MinDamageCaused, sword.MaxDamageCaused));
            Engine.RunSeconds(1f);
            // 2.5 s after the second potion, past its 2 s timer, the range is back to 10 to 15.
            Assert.Equal((10f, 15f), (sword.MinDamageCaused, sword.MaxDamageCaused));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
