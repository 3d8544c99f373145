/*
 * Covers the forge: BuildForge creates a player, named inventories, a recipe of 3 ore, 1 wood and
 * 50 coins that makes one equippable item, the settings that name each inventory, and a store
 * screen whose entries are built from a template. ChooseTheRecipe opens the forge and clicks the
 * first listed entry, and a click on the forge button then crafts. The tests check when the recipe
 * is listed or forgeable, what gets taken from the main and coin inventories, which equipment
 * inventory gets the item, the player's health, and the state text. One test adds the screen's
 * controller only after the build.
 */
using System.Collections.Generic;
using System.Linq;
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class BlacksmithTests : GameTest
    {
        private Character _player;
        private Inventory _main;
        private Inventory _coins;
        private Inventory _weapons;
        private Inventory _armors;
        private InventoryItem _coin;
        private InventoryItem _ore;
        private InventoryItem _wood;
        private InventoryItem _forged;
        private BaseElementInteractable _openForge;
        private BaseElementInteractable _forgeButton;
        private GameObject _entries;
        private TextMeshProUGUI _stateText;

        /// <summary>
        /// The UIEventTypes value goes into the asset's buttonAction; each clickable in the scene
        /// gets one, so a click on it carries that event type.
        /// </summary>
        private static ButtonInteractableActionSO Action(UIEventTypes type)
        {
            return Engine.CreateAsset<ButtonInteractableActionSO>(a => a.buttonAction = type);
        }

        /// <summary>
        /// Creates a named object under parent and returns the component added to it, so Entry and
        /// BuildForge can build nested UI in one call.
        /// </summary>
        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// The length of Content is the slot count: 6 for a Main inventory and 1 otherwise.
        /// CoinInventory is Main and so gets 6 here, which BuildForge then replaces with 1.
        /// </summary>
        private Inventory NewInventory(string name, Inventory.InventoryTypes type)
        {
            var inventory = new GameObject(name).AddComponent<Inventory>();
            inventory.InventoryType = type;
            inventory.Content = new InventoryItem[type == Inventory.InventoryTypes.Main ? 6 : 1];
            return inventory;
        }

        /// <summary>
        /// Used both for the template that listed entries copy and for the Chosen entry; each gets
        /// an Image and a Name child wired into its own private fields.
        /// </summary>
        private static BlacksmithItemToForgeInteractable Entry(GameObject parent, string name)
        {
            var entry = Child<BlacksmithItemToForgeInteractable>(parent, name);
            Engine.SetField(entry, "itemImage", Child<Image>(entry.gameObject, "Image"));
            Engine.SetField(entry, "itemNametext", Child<TextMeshProUGUI>(entry.gameObject, "Name"));
            return entry;
        }

        /// <summary>A level whose player has no key inventory, a blacksmith recipe (3 ore + 1 wood + 50 coins) for the given class, and the forge screen.</summary>
        private void BuildForge(ItemClasses forgedClass, bool uiControllerLater = false)
        {
            // With a maximum stack of 10000, the 80 coins fit the coin inventory's single slot.
            _coin = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Coin"; i.TargetInventoryName = "CoinInventory"; i.MaximumStack = 10000; });
            _ore = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Ore"; i.ItemName = "Mineral"; i.MaximumStack = 10; });
            _wood = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Wood"; i.ItemName = "Madera"; i.MaximumStack = 10; });
            _forged = Engine.CreateAsset<InventoryItem>(i =>
            {
                i.ItemID = "Forged"; i.ItemName = "Acero"; i.ItemClass = forgedClass; i.Equippable = true;
                // The item's class picks its equipment inventory: Weapon goes to WeaponInventory,
                // Armor to ArmorInventory; the armour test checks that the other one stays empty.
                i.TargetEquipmentInventoryName = forgedClass == ItemClasses.Weapon ? "WeaponInventory" : "ArmorInventory";
            });
            // With 80 coins, forging leaves 80 - 50 = 30, and it uses up all 3 ore and the 1 wood.
            var recipe = Engine.CreateAsset<BlacksmithReceipts>(r =>
            {
                r.coinsNeeded = 50;
                r.itemCrafted = new ReceiptItem { inventoryItem = _forged, itemQuantity = 1, weaponLevel = 1 };
                r.receiptItems = new List<ReceiptItem> { new ReceiptItem { inventoryItem = _ore, itemQuantity = 3 }, new ReceiptItem { inventoryItem = _wood, itemQuantity = 1 } };
            });
            var settings = Engine.CreateAsset<BlacksmithSettingsSO>(s =>
            {
                s.mainInventoryName = "MainInventory"; s.coinsInventoryName = "CoinInventory";
                // A key inventory is named here, but none is ever created, so the forge has to
                // work without one.
                s.weaponsInventoryName = "WeaponInventory"; s.armorsInventoryName = "ArmorInventory"; s.keyInventoryName = "KeyInventory";
                s.receipts = new List<BlacksmithReceipts> { recipe };
                // Links this recipe to a health level of 150, which the weapon test expects as
                // both maximum and current health after forging.
                s.receiptHealthData = new List<HealthForgedData> { new HealthForgedData { itemForged = recipe, healthLevel = 150 } };
                s.coins = _coin;
            });
            // The forged message is followed by a space and the item name, so the test reads
            // "Forjado: Acero".
            var texts = Engine.CreateAsset<BlacksmithStoreSettingsSO>(s => { s.initialMessage = "Elige"; s.forgedItemMessage = "Forjado:"; s.notEnoughMoneyMessage = "Sin dinero"; });

            Engine.Build(() =>
            {
                new GameObject("LevelManager").AddComponent<LevelManager>();
                _player = new GameObject("Player").AddComponent<Character>();
                // A Player-type character with an ID and a Health component, so the forge has a
                // player whose health it can raise.
                _player.CharacterType = Character.CharacterTypes.Player;
                _player.PlayerID = "Player1";
                _player.gameObject.AddComponent<Health>();
                _main = NewInventory("MainInventory", Inventory.InventoryTypes.Main);
                _coins = NewInventory("CoinInventory", Inventory.InventoryTypes.Main);
                // Cuts the coin inventory to one slot, since NewInventory gave it six.
                _coins.Content = new InventoryItem[1];
                _weapons = NewInventory("WeaponInventory", Inventory.InventoryTypes.Equipment);
                _armors = NewInventory("ArmorInventory", Inventory.InventoryTypes.Equipment);

                _openForge = new GameObject("ForgeButton").AddComponent<BaseElementInteractable>();
                _openForge.SetButtonAction(Action(UIEventTypes.OpenForge));
                _openForge.SetActive(true);

                var ui = new GameObject("BlacksmithUI");
                var view = ui.AddComponent<BlacksmithStoreUIView>();
                // With uiControllerLater, the screen has no controller while the inventories load;
                // a test adds it after Build returns.
                if (!uiControllerLater)
                {
                    ui.AddComponent<BlacksmithStoreUIController>();
                }
                var canvas = new GameObject("Canvas");
                canvas.transform.SetParent(ui.transform);
                _entries = new GameObject("Entries");
                _entries.transform.SetParent(canvas.transform);
                var template = Entry(canvas, "Template");
                template.SetButtonAction(Action(UIEventTypes.Select));
                _forgeButton = Child<BaseElementInteractable>(canvas, "Forge");
                _forgeButton.SetButtonAction(Action(UIEventTypes.Improve));
                _stateText = Child<TextMeshProUGUI>(canvas, "State");
                Engine.SetField(view, "storeCanvas", canvas.transform);
                // The listed entries become children of Entries, which is where the tests look for
                // BlacksmithItemToForgeInteractable objects.
                Engine.SetField(view, "itemsContainer", _entries.AddComponent<RectTransform>());
                Engine.SetField(view, "itemTemplate", template);
                Engine.SetField(view, "itemToForge", Entry(canvas, "Chosen"));
                Engine.SetField(view, "forgeButton", _forgeButton);
                Engine.SetField(view, "forgedStateText", _stateText);
                Engine.SetField(view, "uiSettings", texts);

                var smith = new GameObject("Blacksmith").AddComponent<BlacksmithStoreManager>();
                Engine.SetField(smith, "settings", settings);
                Engine.SetField(smith, "blackSmithLevel", 1);
            });
            // After the first frames the main inventory holds exactly the 3 ore the recipe asks
            // for, but no wood; each test adds wood and coins itself.
            Engine.RunFrames(2);
            _main.AddItem(_ore, 3);
        }

        private void ChooseTheRecipe()
        {
            Engine.Click(_openForge.gameObject);
            // The first listed entry must show "Mineral", the ore's name, before it is clicked.
            var entry = _entries.GetComponentsInChildren<BlacksmithItemToForgeInteractable>().First();
            Assert.Equal("Mineral", Engine.GetField<TextMeshProUGUI>(entry, "itemNametext").text);
            Engine.Click(entry.gameObject);
        }

        [Fact]
        public void ForgingTakesIngredientsAndCoinsThenEquipsTheWeaponAndRaisesHealth()
        {
            BuildForge(ItemClasses.Weapon);
            _coins.AddItem(_coin, 80);

            // Without the wood the recipe is not offered.
            Engine.Click(_openForge.gameObject);
            // With ore but no wood, the forge opens with an empty list.
            Assert.Empty(_entries.GetComponentsInChildren<BlacksmithItemToForgeInteractable>());

            // Wood lost after choosing: nothing is forged.
            _main.AddItem(_wood, 1);
            ChooseTheRecipe();
            // The wood is removed after choosing but before forging, so the click must leave 3
            // ore, 80 coins and no forged item.
            _main.RemoveItemByID("Wood", 1);
            Engine.Click(_forgeButton.gameObject);
            Assert.Equal((3, 80, 0), (_main.GetQuantity("Ore"), _coins.GetQuantity("Coin"), _weapons.GetQuantity("Forged")));

            _main.AddItem(_wood, 1);
            ChooseTheRecipe();
            Assert.True(_forgeButton.gameObject.activeSelf);
            Engine.Click(_forgeButton.gameObject);

            Assert.Equal(0, _main.GetQuantity("Ore"));
            Assert.Equal(0, _main.GetQuantity("Wood"));
            Assert.Equal(30, _coins.GetQuantity("Coin"));
            Assert.Equal(1, _weapons.GetQuantity("Forged"));
            Assert.Equal(0, _armors.GetQuantity("Forged"));
            Assert.Equal(150f, _player.CharacterHealth.MaximumHealth);
            Assert.Equal(150f, _player.CharacterHealth.CurrentHealth);
            Assert.Equal("Forjado: Acero", _stateText.text);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheForgeOpensWhenItsScreenWasMissingAsTheInventoriesLoaded()
        {
            BuildForge(ItemClasses.Weapon, uiControllerLater: true);
            GameObject.Find("BlacksmithUI").AddComponent<BlacksmithStoreUIController>();
            _main.AddItem(_wood, 1);
            // Exactly the 50 coins needed, so forging uses up every coin.
            _coins.AddItem(_coin, 50);
            ChooseTheRecipe();
            Engine.Click(_forgeButton.gameObject);
            Assert.Equal(1, _weapons.GetQuantity("Forged"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ArmourIsForgedIntoTheArmourSlotOnlyWhenTheCoinsSuffice()
        {
            BuildForge(ItemClasses.Armor);
            _main.AddItem(_wood, 1);
            // 40 coins is short of 50, so choosing the recipe shows the not-enough-money text and
            // hides the forge button.
            _coins.AddItem(_coin, 40);

            ChooseTheRecipe();
            Assert.Equal("Sin dinero", _stateText.text);
            Assert.False(_forgeButton.gameObject.activeSelf);

            Engine.Click(_openForge.gameObject);
            // Reopening and adding 10 coins brings the total to 50, so choosing again shows the
            // forge button and forging leaves 0 coins.
            _coins.AddItem(_coin, 10);
            ChooseTheRecipe();
            Assert.True(_forgeButton.gameObject.activeSelf);
            Engine.Click(_forgeButton.gameObject);
            Assert.Equal(1, _armors.GetQuantity("Forged"));
            Assert.Equal(0, _weapons.GetQuantity("Forged"));
            Assert.Equal(0, _coins.GetQuantity("Coin"));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
