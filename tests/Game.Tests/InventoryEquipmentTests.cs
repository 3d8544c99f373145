/*
 * Drives equipment items through inventory events and checks the player's stats and what is saved.
 * The first test equips a weapon and uses an armour item, checks damage, armour and the status
 * label, then saves and rebuilds twice: the contents come back for the same stored user email and
 * not for another one. The second test picks two pairs of shoes, expects the higher-level pair to
 * allow running at its speed, copies the best pair into a save object, and rebuilds from that save
 * to find the pair restored.
 */
using GallaTix.FuryCash.Gameplay;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class InventoryEquipmentTests : GameTest
    {
        private WeaponInventory _sword;
        private ArmorInventory _vest;
        private InventoryExtended _main;
        private InventoryExtended _weapons;
        private Character _player;
        private Text _armorText;

        private void BuildLevel(string user)
        {
            // The user email is stored before the build because the saved inventory is expected to
            // belong to that user.
            PlayerPrefs.SetString("UserEmail", user);
            PlayerPrefs.Save();
            _sword = Engine.CreateAsset<WeaponInventory>(so =>
            {
                so.ItemID = "Sword";
                so.ItemClass = ItemClasses.Weapon;
                so.Equippable = true;
                so.TargetEquipmentInventoryName = "WeaponInventory";
                so.strength = 7.5f;
            });
            _vest = Engine.CreateAsset<ArmorInventory>(so =>
            {
                so.ItemID = "Vest";
                so.ItemClass = ItemClasses.Armor;
                so.Usable = true;
                so.Consumable = false;
                so.armorValue = 3;
            });
            // The assets are made available by resource path before the build, so a rebuilt level
            // can restore saved items.
            Engine.RegisterResource("Items/Sword", _sword);
            Engine.RegisterResource("Items/Vest", _vest);
            Engine.Build(() =>
            {
                _main = new GameObject("MainInventory").AddComponent<InventoryExtended>();
                _main.Content = new InventoryItem[4];
                _weapons = new GameObject("WeaponInventory").AddComponent<InventoryExtended>();
                _weapons.InventoryType = Inventory.InventoryTypes.Equipment;
                // One slot is enough to hold the single equipped weapon.
                _weapons.Content = new InventoryItem[1];

                var go = new GameObject("Player");
                _player = go.AddComponent<Character>();
                _player.CharacterType = Character.CharacterTypes.Player;
                _player.PlayerID = "Player1";
                go.AddComponent<CharacterHealth>();
                go.AddComponent<CharacterInventory>();
                var battle = go.AddComponent<CharacterBattle>();
                // Both sensors are given to the battle component before it starts.
                Engine.SetField(battle, "damageCollider", new GameObject("Hit").AddComponent<PhysicsEventSensor2D>());
                Engine.SetField(battle, "objectInteractableCollider", new GameObject("Reach").AddComponent<PhysicsEventSensor2D>());
                new GameObject("LevelManager").AddComponent<LevelManager>();

                // The status display reads armour-class items from the main inventory and writes
                // the armour value into its text.
                var status = new GameObject("ArmorStatus").AddComponent<StatusDisplay>();
                status.itemClass = ItemClasses.Armor;
                status.TargetInventoryName = "MainInventory";
                status.Quantity = _armorText = new GameObject("ArmorValue").AddComponent<Text>();
            });
            Engine.RunFrames(2);
        }

        [Fact]
        public void EquippingAndUsingItemsChangesThePlayerStatsAndTheInventoryIsSavedPerUser()
        {
            BuildLevel("ana@example.com");
            _main.AddItem(_sword, 1);
            _main.AddItem(_vest, 1);

            // The arguments are: slot 0 (the sword), quantity 1, index 0, and a player ID that
            // matches the character's PlayerID, so the request reaches this player.
            MMInventoryEvent.Trigger(MMInventoryEventType.EquipRequest, null, "MainInventory", _main.Content[0], 1, 0, "Player1");
            // The vest is at index 1 and is not consumable, which is why it is still in the main
            // inventory after the reload.
            MMInventoryEvent.Trigger(MMInventoryEventType.UseRequest, null, "MainInventory", _main.Content[1], 1, 1, "Player1");
            Engine.RunFrames(2);

            // Worked values: the sword's strength of 7.5 becomes the damage level, and the vest's
            // armorValue of 3 becomes an armour of 3f and the label text "3".
            Assert.Equal(7.5f, _player.GetComponent<CharacterBattle>().DamageLevel);
            Assert.Equal(3f, _player.GetComponent<CharacterHealth>().Armor);
            Assert.Equal("3", _armorText.text);
            // Equipping moves the sword out of the main inventory into the weapon inventory.
            Assert.Equal(0, _main.GetQuantity("Sword"));
            Assert.Equal(1, _weapons.GetQuantity("Sword"));
            // The save is raised before Restart; otherwise the reload below would have nothing to
            // restore.
            MMGameEvent.Trigger("Save");

            Restart();
            BuildLevel("ana@example.com");
            Assert.Equal(1, _weapons.GetQuantity("Sword"));
            Assert.Equal(1, _main.GetQuantity("Vest"));
            Assert.Equal(0, _main.GetQuantity("Sword"));

            Restart();
            // A different stored email must get empty inventories, so saves are kept separately
            // for each user.
            BuildLevel("bob@example.com");
            Assert.Equal(0, _weapons.GetQuantity("Sword"));
            Assert.Equal(0, _main.GetQuantity("Vest"));
            Assert.Empty(Engine.Exceptions);
        }
    
        /// <summary>
        /// Creates a shoe asset that targets the key inventory and registers it by resource path
        /// under its ID.
        /// </summary>
        private static ShoeInventory Shoes(string id, int level, float speed)
        {
            var shoes = Engine.CreateAsset<ShoeInventory>(so =>
            {
                so.ItemID = id;
                so.TargetInventoryName = "KoalaKeyInventory";
                so.shoeLevel = level;
                so.runSpeed = speed;
            });
            Engine.RegisterResource("Items/Shoes/" + id, shoes);
            return shoes;
        }

        private CharacterRun BuildRunner()
        {
            CharacterRun run = null;
            Engine.Build(() =>
            {
                var keys = new GameObject("KoalaKeyInventory").AddComponent<InventoryExtended>();
                keys.Content = new InventoryItem[3];
                var go = new GameObject("Player");
                var character = go.AddComponent<Character>();
                character.CharacterType = Character.CharacterTypes.Player;
                character.PlayerID = "Player1";
                run = go.AddComponent<CharacterRun>();
                go.AddComponent<PlayerShoeProgressionApplier>();
            });
            Engine.RunFrames(2);
            return run;
        }

        [Fact]
        public void TheBestOwnedShoesSetTheRunAndTheCloudSaveBringsThemBack()
        {
            PlayerPrefs.SetString("UserEmail", "ana@example.com");
            // The shared loaded-save data is reset, so no save from another test affects this one.
            GameDataSaveLoaderController.currentLoadedData = new LoadGameData();
            var fast = Shoes("FastShoes", 2, 15f);
            var plain = Shoes("PlainShoes", 1, 12f);
            CharacterRun run = BuildRunner();
            // With no shoes owned, running is expected to be blocked.
            Assert.False(run.AbilityPermitted);

            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, "KoalaKeyInventory", fast, 1, 0, "Player1");
            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, "KoalaKeyInventory", plain, 1, 0, "Player1");
            Assert.True(run.AbilityPermitted);
            // The level 2 pair wins over the level 1 pair, so the run speed is 15, not 12.
            Assert.Equal(15f, run.RunSpeed);

            var save = new GameDataSaver();
            ShoeSaveSync.SyncBestShoesToGameSave(save);
            Assert.Equal(("FastShoes", 2), (save.bestShoeItemId, save.bestShoeLevel));

            Restart();
            // The rebuilt level gets the shoes only from the save object, and only the fast pair
            // is registered again.
            GameDataSaveLoaderController.currentLoadedData = new LoadGameData { game_save = save };
            Shoes("FastShoes", 2, 15f);
            run = BuildRunner();
            Assert.True(run.AbilityPermitted);
            Assert.Equal(15f, run.RunSpeed);
            Assert.Equal(1, Inventory.FindInventory("KoalaKeyInventory", "Player1").GetQuantity("FastShoes"));
            // The shared static is cleared again so later tests start without this save.
            GameDataSaveLoaderController.currentLoadedData = new LoadGameData();
            Assert.Empty(Engine.Exceptions);
        }
    }
}
