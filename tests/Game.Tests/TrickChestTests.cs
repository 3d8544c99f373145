/*
 * Drives three TrickChest instances through opening by attack, their coin, item and enemy
 * outcomes, the chest HUD counter and alert, and the reload of their opened state after Restart.
 * BuildLevel creates the wallet level, input, a one-slot main inventory that is already full, a
 * CharacterBattle with two sensor colliders on the player, and the chests under one parent. A
 * ChestsManager reads that parent and drives the HUD. Each chest has a single non-zero weight and
 * the coin range is 15 to 15, so every outcome is fixed.
 */
using System.Linq;
using GallaTix.FuryCash.Gameplay;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TrickChestTests : GameTest
    {
        private WalletLevel _level;
        private InputManager _input;
        private Inventory _koala;
        private TextMeshProUGUI _counter;
        private Animator _popUp;
        /// <summary>
        /// One sprite is shared by all chests; Assert.Same checks a chest shows this exact object
        /// once opened.
        /// </summary>
        private readonly Sprite _opened = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);

        private static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            return go;
        }

        /// <summary>
        /// The guid names the chest object and is its _guid, which the saved state is matched on; x
        /// places the chest on one line with the others.
        /// </summary>
        private TrickChest NewTrickChest(Transform parent, string guid, float x, int coins, int items, int enemies)
        {
            var go = Child(guid, parent);
            go.transform.position = new Vector3(x, 0f, 0f);
            go.AddComponent<BoxCollider2D>();
            var chest = go.AddComponent<TrickChest>();
            Engine.SetField(chest, "_guid", guid);
            Engine.SetField(chest, "m_SpriteRenderer", go.AddComponent<SpriteRenderer>());
            Engine.SetField(chest, "openedSprite", _opened);
            Engine.SetField(chest, "chestLight", Child("Light", go.transform).transform);
            Engine.SetField(chest, "coinReference", _level.Coin);
            // Only one of the three weights is non-zero per chest, so the outcome is fixed; with
            // 1, 0, 0 the chest always pays coins.
            Engine.SetField(chest, "coinsWeight", coins);
            Engine.SetField(chest, "itemWeight", items);
            Engine.SetField(chest, "enemyWeight", enemies);
            // Min and max are equal, so a coin chest always pays exactly 15.
            Engine.SetField(chest, "trickMinCoins", 15);
            Engine.SetField(chest, "trickMaxCoins", 15);
            // The quantity text and the canvas are later found by the paths "Obtained/Quantity"
            // and "Obtained".
            var canvas = Child("Obtained", go.transform);
            Engine.SetField(chest, "trickObtainedCanvas", canvas);
            Engine.SetField(chest, "trickObtainedItem", Child("Icon", canvas.transform).AddComponent<Image>());
            Engine.SetField(chest, "trickQuantityText", Child("Quantity", canvas.transform).AddComponent<Text>());
            return chest;
        }

        /// <summary>A level with the player (attack button interacts), the wallet, a full main inventory, the chest HUD with its
        /// "inventory full" alert, and three trick chests: one pays coins, one gives a gem, one hides a goblin.</summary>
        private TrickChest[] BuildLevel(GameObject goblin)
        {
            // The gem goes to the main inventory, whose only slot is filled with the rock below,
            // so it cannot fit.
            var gem = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Gem"; i.TargetInventoryName = "KoalaMainInventory"; i.MaximumStack = 1; });
            // Two seconds of pop-up time is why the alert is checked for "Hide" after 2.1 seconds.
            var settings = Engine.CreateAsset<ChestManagerSettingsSO>(s => s.timeShowingPopUp = 2f);
            var chests = new TrickChest[3];
            Engine.Build(() =>
            {
                _level = WalletLevel.Build();
                _input = new GameObject("InputManager").AddComponent<InputManager>();
                _koala = new GameObject("KoalaMainInventory").AddComponent<Inventory>();
                _koala.Content = new InventoryItem[1];
                _koala.Persistent = false;
                var rock = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Rock"; i.TargetInventoryName = "KoalaMainInventory"; i.MaximumStack = 1; });
                _koala.AddItem(rock, 1);

                var battle = _level.Player.gameObject.AddComponent<CharacterBattle>();
                // The chests are 20 units apart, so with a radius of 1 an attack at one chest's x
                // is far from the others.
                Engine.SetField(battle, "_radiusDetection", 1f);
                // Each string is both the child object's name and the private field the sensor is
                // written into.
                foreach (var sensor in new[] { "damageCollider", "objectInteractableCollider" })
                {
                    var go = Child(sensor, _level.Player.transform);
                    go.AddComponent<BoxCollider2D>();
                    Engine.SetField(battle, sensor, go.AddComponent<PhysicsEventSensor2D>());
                }

                var parent = new GameObject("Chests").transform;
                chests[0] = NewTrickChest(parent, "trick-coins", 0f, 1, 0, 0);
                chests[1] = NewTrickChest(parent, "trick-gem", 20f, 0, 1, 0);
                Engine.SetField(chests[1], "itemRewards", new[] { new TrickChestItemReward { item = gem, quantity = 1, weight = 1 } });
                chests[2] = NewTrickChest(parent, "trick-goblin", 40f, 0, 0, 1);
                Engine.SetField(chests[2], "enemyRewards", new[] { new TrickChestEnemyReward { enemyPrefab = goblin, weight = 1 } });
                Engine.SetField(chests[2], "enemySpawnPoints", new[] { Child("Spawn", chests[2].transform).transform });
                // The spawn point (42, 3) differs from the chest's (40, 0), so the test can tell
                // where the goblin appeared.
                chests[2].transform.Find("Spawn").position = new Vector3(42f, 3f, 0f);

                var hud = new GameObject("ChestsHUD").AddComponent<ChestsHUDView>();
                Engine.SetField(hud, "chestsCounterText", _counter = Child("ChestCounterText", hud.transform).AddComponent<TextMeshProUGUI>());
                var alert = Child("Alert", hud.transform).AddComponent<AlertUI>();
                Engine.SetField(alert, "alertIcon", Child("AlertIcon", alert.transform).AddComponent<Image>());
                Engine.SetField(alert, "animator", _popUp = alert.gameObject.AddComponent<Animator>());
                var manager = new GameObject("ChestsManager").AddComponent<ChestsManager>();
                Engine.SetField(manager, "hudView", hud);
                // The manager counts the chests under this parent, which gives the total of 3 in
                // "0/3".
                Engine.SetField(manager, "chestParent", parent);
                Engine.SetField(manager, "settings", settings);
            });
            Engine.Step();
            return chests;
        }

        private void AttackAt(float x)
        {
            // Moves the player to the chest's x, then presses and releases the shoot button with a
            // frame after each, since attack also interacts.
            _level.Player.transform.position = new Vector3(x, 0f, 0f);
            _input.ShootButton.TriggerButtonDown();
            Engine.Step();
            _input.ShootButton.TriggerButtonUp();
            Engine.Step();
        }

        [Fact]
        public void TrickChestsPayCoinsRefuseAFullInventoryAndReleaseTheirEnemyAfterTheShakeThenStayOpened()
        {
            var goblin = Engine.CreatePrefab("Goblin");
            var chests = BuildLevel(goblin);
            Assert.Equal("0/3", _counter.text);

            AttackAt(0f);
            Assert.True(((IInteractor)chests[0]).IsUsed);
            Assert.Equal(15, _level.Money.CoinsQuantity);
            Assert.Equal("15", chests[0].transform.Find("Obtained/Quantity").GetComponent<Text>().text);
            Assert.Same(_opened, chests[0].GetComponent<SpriteRenderer>().sprite);
            Assert.Equal("1/3", _counter.text);
            // After 4.2 seconds the obtained canvas is expected hidden again.
            Engine.RunSeconds(4.2f);
            Assert.False(chests[0].transform.Find("Obtained").gameObject.activeSelf);

            // The gem does not fit: the chest stays closed and the HUD shows its alert for two seconds.
            AttackAt(20f);
            Assert.False(((IInteractor)chests[1]).IsUsed);
            // The alert animator is expected to get "Show" set at once and "Hide" only after the
            // pop-up time.
            Assert.True(_popUp.GetBool("Show"));
            Assert.False(_popUp.GetBool("Hide"));
            Engine.RunSeconds(2.1f);
            Assert.True(_popUp.GetBool("Hide"));

            AttackAt(40f);
            Assert.True(((IInteractor)chests[2]).IsUsed);
            // The goblin chest counts as used at once, but no goblin exists yet and the counter
            // stays at 1/3 until the enemy is released.
            Assert.DoesNotContain(Object.FindObjectsOfType<GameObject>(), g => g.name.StartsWith("Goblin"));
            Assert.Equal("1/3", _counter.text);
            Engine.RunSeconds(0.5f);
            // Exactly one spawned goblin must exist, not counting the prefab itself.
            var spawned = Assert.Single(Object.FindObjectsOfType<GameObject>(), g => g.name.StartsWith("Goblin") && g != goblin);
            Assert.Equal(new Vector3(42f, 3f, 0f), spawned.transform.position);
            Assert.Equal(new Vector3(40f, 0f, 0f), chests[2].transform.position);
            Assert.Equal("2/3", _counter.text);

            Restart();
            // The save method's cache is cleared so the second session does not reuse the first
            // session's data.
            MMSaveLoadManagerMethodJson.InvalidateCache();
            chests = BuildLevel(Engine.CreatePrefab("Goblin"));
            MMGameEvent.Trigger("Load");
            // The guids repeat, so the saved state maps back: the coin and goblin chests reopen as
            // used and the gem chest stays closed.
            Assert.Equal(new[] { true, false, true }, chests.Select(c => ((IInteractor)c).IsUsed).ToArray());
            Assert.Same(_opened, chests[2].GetComponent<SpriteRenderer>().sprite);
            Assert.Equal("2/3", _counter.text);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
