/*
 * Tests the two store front-ends against a level built in code: a player with a coin inventory and
 * a main bag, a MoneyHandler wallet, an ItemPicker and a quest message box that shows buy and sell
 * notices. The row store (StoreManager) and the card store (StoreManagerV2) are opened through the
 * dialogue Lua call ShowStore() and then driven by clicking buttons that the stores look up by
 * name. That makes the GameObject names in the builders part of the contract. The checks follow
 * the coins, the bag quantities and the message texts through buying, refusing and selling,
 * including the price after one night of inflation.
 */
using System.Collections.Generic;
using System.Linq;
using GallaTix.FuryCash.Handlers;
using GallaTix.FuryCash.UI;
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class StoreTests : GameTest
    {
        /// <summary>
        /// Shared by the builders and the tests; each test rebuilds them inside Engine.Build.
        /// </summary>
        private MoneyHandler _wallet;
        private Inventory _bag;
        private InventoryItem _sword;
        private InventoryItem _potion;
        private StorageSettingsSO _stock;
        /// <summary>
        /// The quest box text, where the row store writes its bought and sold messages.
        /// </summary>
        private Text _questText;

        public StoreTests()
        {
            // GameTest's static reset does not cover this state, so every store test clears it
            // here before building.
            EarningCurrencyState.DeactivateLevelContext();
        }

        /// <summary>
        /// Every builder part is a named child, because the stores find their panels and buttons by
        /// these names.
        /// </summary>
        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        /// <summary>Player with a coin inventory and a main bag, the wallet, the shared picker and the quest message box.</summary>
        private void BuildLevel(float dailyInflation)
        {
            // Coins go to the inventory named CoinInventory, which is why BuildLevel creates an
            // inventory with that exact name.
            var coin = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Coin"; i.TargetInventoryName = "CoinInventory"; i.MaximumStack = 100000; });
            _sword = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Sword"; i.ItemName = "Espada"; i.PrizeInStore = 100; i.MaximumStack = 10; });
            _potion = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Potion"; i.ItemName = "Poción"; i.PrizeInStore = 500; });
            // The stock lists the sword first and the potion second; moneyScalizerMultiplier is
            // the daily rate behind the sell price, for example 0.3 makes 100 sell for 130 after
            // one night.
            _stock = Engine.CreateAsset<StorageSettingsSO>(s =>
            {
                s.items = new List<StoreItemData> { new StoreItemData { item = _sword }, new StoreItemData { item = _potion } };
                s.moneyScalizerMultiplier = dailyInflation;
            });
            new GameObject("LevelManager").AddComponent<LevelManager>();
            var player = new GameObject("Player").AddComponent<Character>();
            player.CharacterType = Character.CharacterTypes.Player;
            player.PlayerID = "Player1";
            // _bag ends up holding the last inventory, MainInventory, which is the one the stores
            // use as the player's bag.
            foreach (var name in new[] { "CoinInventory", "MainInventory" })
            {
                var inventory = new GameObject(name).AddComponent<Inventory>();
                inventory.Persistent = false;
                // Six empty slots per inventory, set in code in place of any saved content.
                inventory.Content = new InventoryItem[6];
                _bag = inventory;
            }
            // Must exist before Store() or StoreManagerV2 is wired, because both look it up with
            // FindObjectOfType.
            new GameObject("Picker").AddComponent<ItemPicker>();
            _wallet = new GameObject("MoneyHandler").AddComponent<MoneyHandler>();
            Engine.SetField(_wallet, "coinReference", coin);
            var quests = new GameObject("QuestAlert").AddComponent<UI_Quests>();
            _questText = Child<Text>(quests.gameObject, "QuestText");
            Engine.SetField(quests, "questText", _questText);
            Engine.SetField(quests, "questsPanel", Child(quests.gameObject, "Panel").AddComponent<RectTransform>());
        }

        /// <summary>
        /// Direct children in sibling order, inactive ones included, so callers filter on
        /// activeSelf or on a StoreItemTemplate component.
        /// </summary>
        private IEnumerable<GameObject> Rows(GameObject container)
        {
            return Enumerable.Range(0, container.transform.childCount).Select(i => container.transform.GetChild(i).gameObject);
        }

        /// <summary>The level and the store canvas the store finds by name: the choose panel's buy and sell buttons, and the store panel's items container, which is returned.</summary>
        private GameObject BuildStoreCanvas(float dailyInflation)
        {
            BuildLevel(dailyInflation);
            var canvas = new GameObject("StoreCanvas");
            var choose = Child(canvas, "Store Choose Panel");
            Child<Button>(choose, "Buy Button");
            Child<Button>(choose, "Sell Button");
            // The items container sits under "Store Panel"; in the second test the store finds
            // rows here without an itemsContainer field.
            var container = Child(Child(canvas, "Store Panel"), "Items");
            container.AddComponent<RectTransform>();
            return container;
        }

        /// <summary>An inactive store row with the parts StoreItemTemplate shows.</summary>
        private static StoreItemTemplate Prototype(GameObject parent, string name)
        {
            var prototype = Child<StoreItemTemplate>(parent, name);
            Engine.SetField(prototype, "itemButton", prototype.gameObject.AddComponent<Button>());
            foreach (var field in new[] { "itemName", "itemPrice", "actionBtn" })
            {
                Engine.SetField(prototype, field, Child<Text>(prototype.gameObject, field));
            }
            Engine.SetField(prototype, "itemImage", Child<Image>(prototype.gameObject, "Icon"));
            prototype.notEnoughMoneyPanel = Child(prototype.gameObject, "NotEnough");
            prototype.notEnoughTypeMoneyCommon = Child(prototype.gameObject, "Common");
            prototype.notEnoughTypeMoneyORC = Child(prototype.gameObject, "Orc");
            prototype.leftMoneyText = Child<Text>(prototype.gameObject, "Left");
            // Inactive, so the prototype is never counted as a shown row even when it lives inside
            // the container.
            prototype.gameObject.SetActive(false);
            return prototype;
        }

        private StoreManager Store()
        {
            var store = new GameObject("Store").AddComponent<StoreManager>();
            Engine.SetField(store, "storageSettings", _stock);
            Engine.SetField(store, "moneyHandler", _wallet);
            // Needs the ItemPicker from BuildLevel, so Store() must run after BuildLevel inside
            // the same build.
            Engine.SetField(store, "itemPicker", Object.FindObjectOfType<ItemPicker>());
            Engine.SetField(store, "playerInventory", _bag);
            Engine.SetField(store, "restrictedInventoryItems", new List<string>());
            return store;
        }

        [Fact]
        public void StoreOpenedFromDialogueBuysRefusesAndSellsAtTheListedPrice()
        {
            StoreItemTemplate prototype = null;
            GameObject container = null;
            Engine.Build(() =>
            {
                container = BuildStoreCanvas(0.3f);
                // The prototype sits under the canvas root, not the container, so every row in the
                // container is a generated row.
                prototype = Prototype(container.transform.root.gameObject, "Row");
                var store = Store();
                Engine.SetField(store, "itemsContainer", container.GetComponent<RectTransform>());
                Engine.SetField(store, "itemPrototype", prototype);
            });
            Engine.RunFrames(2);
            // With 250 coins, two swords at 100 leave 50, and a potion at 500 is then short by
            // 450.
            _wallet.AddMoney(250);

            GameObject RowOf(string itemName) => Rows(container).First(r =>
                r.GetComponent<StoreItemTemplate>() != null && Engine.GetField<Text>(r.GetComponent<StoreItemTemplate>(), "itemName").text == itemName);
            void OpenIn(string mode)
            {
                Lua.Run("ShowStore()");
                // GameObject.Find returns only active objects, so ShowStore() must have made the
                // choose panel's button active first.
                Engine.Click(GameObject.Find(mode));
                Engine.Step();
            }

            OpenIn("Buy Button");
            Engine.Click(RowOf("Espada"));
            Engine.Step();
            Engine.Click(RowOf("Espada"));
            Engine.Step();
            // 250 - 100 - 100 = 50, with two swords in the bag.
            Assert.Equal(50, _wallet.CoinsQuantity);
            Assert.Equal(2, _bag.GetQuantity("Sword"));
            Assert.Equal("Item Comprado: Espada", _questText.text);

            var potionRow = RowOf("Poción").GetComponent<StoreItemTemplate>();
            Engine.Click(potionRow.gameObject);
            Assert.True(potionRow.notEnoughMoneyPanel.activeSelf);
            // The shortfall is shown as "+" followed by price minus coins, 500 - 50 = 450, and
            // nothing is added to the bag.
            Assert.Equal("+450", potionRow.leftMoneyText.text);
            Assert.Equal(0, _bag.GetQuantity("Potion"));
            // The not-enough panel is shown for a limited time and is hidden again by 5.1 seconds.
            Engine.RunSeconds(5.1f);
            Assert.False(potionRow.notEnoughMoneyPanel.activeSelf);

            // A night passes: the sell rows show the day's price (100 * 1.3) and the sale pays it, taking one sword.
            TimeOfDayEvent.Trigger(TimeOfDay.Night, 1);
            OpenIn("Sell Button");
            var swordRow = RowOf("Espada");
            Assert.Equal("130", Engine.GetField<Text>(swordRow.GetComponent<StoreItemTemplate>(), "itemPrice").text);
            Engine.Click(swordRow);
            // 50 + 130 = 180; the sale takes one sword, so 2 becomes 1.
            Assert.Equal(180, _wallet.CoinsQuantity);
            Assert.Equal(1, _bag.GetQuantity("Sword"));
            Assert.Equal("Item vendido: Espada", _questText.text);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void RowsFoundByNameInTheContainerAreRebuiltForEachMode()
        {
            GameObject container = null;
            Engine.Build(() =>
            {
                container = BuildStoreCanvas(0f);
                // Named "Store Item Template" and left inside the container; no itemsContainer or
                // itemPrototype is set, so the store must find both by name.
                Prototype(container, "Store Item Template");
                Store();
            });
            Engine.RunFrames(2);
            _bag.AddItem(_sword, 1);

            // Buy lists both stock items; sell lists only what the bag holds, which here is the
            // single sword.
            foreach (var (mode, rows) in new[] { ("Buy Button", 2), ("Sell Button", 1) })
            {
                Lua.Run("ShowStore()");
                Engine.Click(GameObject.Find(mode));
                Engine.Step();
                Assert.Equal(rows, Rows(container).Count(r => r.activeSelf));
            }
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void CardStoreBuysAQuantityAndASaleNeverPaysForMoreThanLeavesTheBag()
        {
            StoreManagerV2 store = null;
            GameObject grid = null;
            TMP_Text alert = null;
            Button confirm = null;
            Engine.Build(() =>
            {
                BuildLevel(0f);
                // Raised after BuildLevel and above the 900 coins left later, so the last purchase
                // is refused.
                _potion.PrizeInStore = 5000;
                var root = new GameObject("Store Panel_V2");
                var decision = Child(root, "StoreDecisionFrame");
                Child<Button>(decision, "OpenBuyStore_Button");
                Child<Button>(decision, "OpenSellStore_Button");
                Child<Button>(decision, "CloseButton");
                var items = Child(root, "Buy/Sell_ItemsPanel");
                Child<Button>(items, "CloseButton");
                // The confirm button is kept as a reference because its name contains '/', which
                // GameObject.Find reads as a path separator.
                confirm = Child<Button>(items, "Buy/Sell_Button");
                Child<Button>(items, "PlusButton");
                Child<Button>(items, "MinusButton");
                grid = Child(items, "StoreItemInventory_Grid");
                Child<Button>(grid, "ItemCardTemplate").gameObject.AddComponent<StoreItemCardV2>();
                var alertPanel = Child(root, "StoreAlertPanel");
                alert = Child<TextMeshProUGUI>(alertPanel, "AlertMessage");
                Child<TextMeshProUGUI>(alertPanel, "ItemName");
                Child<TextMeshProUGUI>(alertPanel, "ItemQuantity_Value");
                store = new GameObject("StoreV2").AddComponent<StoreManagerV2>();
                Engine.SetField(store, "storageSettings", _stock);
                Engine.SetField(store, "itemPicker", Object.FindObjectOfType<ItemPicker>());
                Engine.SetField(store, "playerInventory", _bag);
            });
            Engine.RunFrames(2);
            _wallet.AddMoney(1000);

            void Click(string name)
            {
                Engine.Click(name == "Confirm" ? confirm.gameObject : GameObject.Find(name));
                Engine.Step();
            }
            // Takes the first active card holding the sword; cards are rebuilt per mode, so it is
            // looked up again before each click.
            GameObject Card() => Rows(grid).First(c => c.activeSelf && c.GetComponent<StoreItemCardV2>().ItemData.item.ItemID == "Sword");

            Lua.Run("ShowStore()");
            Click("OpenBuyStore_Button");
            Engine.Click(Card());
            Click("PlusButton");
            Click("PlusButton");
            // The quantity starts at 1 and two plus clicks make it 3: 3 × 100 = 300, so 1000
            // leaves 700 and the bag holds 3.
            Click("Confirm");
            Assert.Equal(700, _wallet.CoinsQuantity);
            Assert.Equal(3, _bag.GetQuantity("Sword"));
            Assert.Equal("Compraste", alert.text);

            // One sword sold: one leaves the bag.
            Click("CloseButton");
            Click("OpenSellStore_Button");
            Engine.Click(Card());
            Click("Confirm");
            // With inflation at 0 a sword sells for 100: 700 + 100 = 800, leaving 2 swords.
            Assert.Equal(800, _wallet.CoinsQuantity);
            Assert.Equal(2, _bag.GetQuantity("Sword"));

            // Two selected, but one is gone before the sale is confirmed: one leaves and one is paid.
            Engine.Click(Card());
            Click("PlusButton");
            // Removes one sword behind the store's back after 2 were selected, so only 1 can leave
            // the bag: 800 + 100 = 900 and the bag ends empty.
            _bag.RemoveItemByID("Sword", 1);
            Click("Confirm");
            Assert.Equal(900, _wallet.CoinsQuantity);
            Assert.Equal(0, _bag.GetQuantity("Sword"));
            Assert.Equal("Vendiste", alert.text);

            // Too dear: the alert says so and nothing changes.
            Click("CloseButton");
            Click("OpenBuyStore_Button");
            Engine.Click(Rows(grid).First(c => c.activeSelf && c.GetComponent<StoreItemCardV2>().ItemData.item.ItemID == "Potion"));
            Click("Confirm");
            // 5000 is above the 900 held, so the alert reports it while coins and bag stay
            // unchanged.
            Assert.Equal("No tienes suficiente dinero", alert.text);
            Assert.Equal(900, _wallet.CoinsQuantity);
            Assert.Equal(0, _bag.GetQuantity("Potion"));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
