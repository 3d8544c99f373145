/*
 * Tests opening chests with the attack input. BuildLevel creates the backend client on Local in
 * testing mode, a player with CharacterBattle sensors, and a four-slot main inventory. It also
 * adds two chests, one 0.8 and one 20 units from the player, plus the HUD counter and the chests
 * manager, then steps once. The test opens the near chest and checks its items, counter, sprite
 * and popup timing. It then restarts, rebuilds and raises a Load event to check that the opened
 * state comes back.
 */
using GallaTix.FuryCash.Gameplay;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ChestTests : GameTest
    {
        /// <summary>
        /// These three are replaced on each BuildLevel call, so after a restart they refer to the
        /// rebuilt level's objects.
        /// </summary>
        private InputManager _input;
        private Inventory _main;
        private TextMeshProUGUI _counter;
        /// <summary>
        /// Built once per test instance and passed to both builds, so Assert.Same can compare the
        /// chest's sprite even after the restart.
        /// </summary>
        private readonly Sprite _opened = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);

        private static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            return go;
        }

        /// <summary>
        /// The guid is both the object's name and the chest's _guid field. Rebuilding with the same
        /// guids is what lets the Load event match the saved chests.
        /// </summary>
        private static Chest NewChest(Transform parent, string guid, Vector3 position, InventoryItem gem, Sprite opened)
        {
            var go = Child(guid, parent);
            go.transform.position = position;
            go.AddComponent<BoxCollider2D>();
            var chest = go.AddComponent<Chest>();
            Engine.SetField(chest, "_guid", guid);
            Engine.SetField(chest, "itemToGive", gem);
            // Each chest gives 2 of the item, which is the Gem count the test expects after one
            // opening.
            Engine.SetField(chest, "itemQuantity", 2);
            Engine.SetField(chest, "m_SpriteRenderer", go.AddComponent<SpriteRenderer>());
            Engine.SetField(chest, "openedSprite", opened);
            Engine.SetField(chest, "audioSource", go.AddComponent<AudioSource>());
            var canvas = Child("Obtained", go.transform);
            Engine.SetField(chest, "obtainedCanvas", canvas);
            Engine.SetField(chest, "obtainedItem", Child("Icon", canvas.transform).AddComponent<UnityEngine.UI.Image>());
            Engine.SetField(chest, "minimapIcon", Child("MinimapIcon", go.transform).AddComponent<SpriteRenderer>());
            Engine.SetField(chest, "chestLight", Child("Light", go.transform).transform);
            return chest;
        }

        /// <summary>A level with the player, its inventory, the backend client, the chest HUD and two chests.</summary>
        private Chest[] BuildLevel()
        {
            // TargetInventoryName matches the "KoalaMainInventory" object created in the build, so
            // gems land in _main.
            var gem = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Gem"; i.TargetInventoryName = "KoalaMainInventory"; i.MaximumStack = 10; });
            var login = Engine.CreateAsset<LoginDataSO>(so => so.userEmail = "ana@mail.com");
            var env = Engine.CreateAsset<EnviromentSO>(so => { so.CurrentEnviroment = EnvironmentType.Local; so.SetUrls(); });
            var chests = new Chest[2];
            Engine.Build(() =>
            {
                var api = new GameObject("ApiManager").AddComponent<ApiManager>();
                api.enviroment = env;
                api.isTesting = true;
                new GameObject("Persistence").AddComponent<MMPersistanceManagerExtended>().loginDataSO = login;
                new GameObject("LevelManager").AddComponent<LevelManager>();
                _input = new GameObject("InputManager").AddComponent<InputManager>();
                _main = new GameObject("KoalaMainInventory").AddComponent<Inventory>();
                _main.Content = new InventoryItem[4];

                var player = new GameObject("Player") { tag = "Player" };
                player.AddComponent<BoxCollider2D>();
                var character = player.AddComponent<Character>();
                character.CharacterType = Character.CharacterTypes.Player;
                character.PlayerID = "Player1";
                var battle = player.AddComponent<CharacterBattle>();
                // Detection radius 1 around the player at the origin: the near chest at x = 0.8 is
                // inside it and the far one at x = 20 is not.
                Engine.SetField(battle, "_radiusDetection", 1f);
                // Each sensor is a child with its own BoxCollider2D, assigned to the
                // CharacterBattle field of the same name.
                foreach (var sensor in new[] { "damageCollider", "objectInteractableCollider" })
                {
                    var go = Child(sensor, player.transform);
                    go.AddComponent<BoxCollider2D>();
                    Engine.SetField(battle, sensor, go.AddComponent<PhysicsEventSensor2D>());
                }

                var parent = new GameObject("Chests").transform;
                chests[0] = NewChest(parent, "chest-near", new Vector3(0.8f, 0f, 0f), gem, _opened);
                chests[1] = NewChest(parent, "chest-far", new Vector3(20f, 0f, 0f), gem, _opened);
                var hud = new GameObject("ChestsHUD").AddComponent<ChestsHUDView>();
                Engine.SetField(hud, "chestsCounterText", _counter = Child("ChestCounterText", hud.transform).AddComponent<TextMeshProUGUI>());
                var manager = new GameObject("ChestsManager").AddComponent<ChestsManager>();
                Engine.SetField(manager, "hudView", hud);
                Engine.SetField(manager, "chestParent", parent);
            });
            Engine.Step();
            return chests;
        }

        private void PressAttack()
        {
            // The press and the release are each followed by a Step, so they fall in separate
            // frames.
            _input.ShootButton.TriggerButtonDown();
            Engine.Step();
            _input.ShootButton.TriggerButtonUp();
            Engine.Step();
        }

        [Fact]
        public void OpeningTheNearChestGivesItsItemsCountsItAndStaysOpenAfterARestart()
        {
            var chests = BuildLevel();
            // The counter shows opened chests over the two chests under the parent.
            Assert.Equal("0/2", _counter.text);

            PressAttack();
            Assert.True(chests[0].IsUsed);
            Assert.False(chests[1].IsUsed);
            Assert.Equal(2, _main.GetQuantity("Gem"));
            Assert.Equal("1/2", _counter.text);
            Assert.Same(_opened, chests[0].GetComponent<SpriteRenderer>().sprite);
            var popup = Engine.GetField<GameObject>(chests[0], "obtainedCanvas");
            Assert.True(popup.activeSelf);
            // The popup is still shown right after opening and is expected to be hidden after 4.5
            // seconds.
            Engine.RunSeconds(4.5f);
            Assert.False(popup.activeSelf);

            // A second attack at the used chest leaves the Gem count at 2.
            PressAttack();
            Assert.Equal(2, _main.GetQuantity("Gem"));

            Restart();
            MMSaveLoadManagerMethodJson.InvalidateCache();
            chests = BuildLevel();
            // The opened state is asserted only after this event, since the rebuilt chests start
            // out from a fresh scene.
            MMGameEvent.Trigger("Load");
            Assert.True(chests[0].IsUsed);
            Assert.False(chests[1].IsUsed);
            Assert.Same(_opened, chests[0].GetComponent<SpriteRenderer>().sprite);
            Assert.Equal("1/2", _counter.text);
            PressAttack();
            // The rebuilt inventory starts empty, and the near chest stays used after loading, so
            // attacking it adds no gems.
            Assert.Equal(0, _main.GetQuantity("Gem"));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
