/*
 * Covers outfits end to end: buying one in the outfit store, keeping ownership per user across
 * sessions, and wearing it through the inventory so that the player's sprites are swapped. Outfit
 * builds an item whose definition maps the base sprite of each of three animation groups to a
 * replacement, and registers it as a resource under its id. The store test builds a wallet level,
 * a store canvas with a hidden row prototype and an OutfitStoreManager wired by field name. The
 * wear test builds a player with main and equipment bags and a PlayerOutfitController reading a
 * catalog of one outfit.
 */
using System.Collections.Generic;
using System.Linq;
using GallaTix.FuryCash.Handlers;
using GallaTix.FuryCash.UI;
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Outfits: bought in the outfit store, kept per user, worn through the inventory as sprite swaps.</summary>
    public class OutfitTests : GameTest
    {
        /// <summary>
        /// The three animation groups used by every sprite set and outfit definition in these
        /// tests.
        /// </summary>
        private static readonly OutfitSpriteGroupId[] Groups = { OutfitSpriteGroupId.Idle, OutfitSpriteGroupId.Run, OutfitSpriteGroupId.DamageDead };
        /// <summary>
        /// The field initialisers give each test instance its own sprite sets; BuildPlayer replaces
        /// both, so asserts after a restart compare against the sets made by the latest build.
        /// </summary>
        private Dictionary<OutfitSpriteGroupId, Sprite> _base = Sprites();
        private Dictionary<OutfitSpriteGroupId, Sprite> _red = Sprites();

        public OutfitTests()
        {
            // Sets the UserEmail preference before each test, so per-user outfit state has a user
            // to be stored under.
            PlayerPrefs.SetString("UserEmail", "ana@example.com");
        }

        /// <summary>
        /// One new 4x4 sprite per group, so sprites from different sets are distinct objects and
        /// Assert.Same can tell them apart.
        /// </summary>
        private static Dictionary<OutfitSpriteGroupId, Sprite> Sprites() =>
            Groups.ToDictionary(g => g, g => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero));

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        /// <summary>An outfit item (in Resources/Items) whose definition swaps each base sprite for one of the given set.</summary>
        private OutfitInventoryItem Outfit(string id, int price, Dictionary<OutfitSpriteGroupId, Sprite> sprites)
        {
            // The canonical set lists the male base sprite of each group, and the definition
            // replaces it group by group with the sprite from the given set.
            var canonical = Engine.CreateAsset<CharacterCanonicalAppearanceSO>(c => c.male = new CanonicalGenderVisualSet
            {
                groups = Groups.Select(g => new CanonicalSpriteGroup { groupId = g, baseSprites = new[] { _base[g] } }).ToArray()
            });
            var definition = Engine.CreateAsset<OutfitDefinitionSO>(d =>
            {
                d.outfitId = id;
                d.canonicalAppearance = canonical;
                d.male = new OutfitReplacementVisualSet { groups = Groups.Select(g => new OutfitReplacementGroup { groupId = g, sprites = new[] { sprites[g] } }).ToArray() };
            });
            var item = Engine.CreateAsset<OutfitInventoryItem>(i =>
            {
                // The item id is the outfit id plus Suit, so red gives redSuit, the id the
                // inventory counts are read with.
                i.ItemID = id + "Suit";
                i.ItemName = "Traje " + id;
                i.TargetInventoryName = "KoalaMainInventory";
                // The item sits in the main bag until it is equipped, then in the outfit equipment
                // bag.
                i.TargetEquipmentInventoryName = "KoalaOutfitInventory";
                i.Equippable = true;
                i.PrizeInStore = price;
                Engine.SetField(i, "outfitDefinition", definition);
            });
            // Registered under Items/ plus the item id, for example Items/redSuit, so a lookup by
            // that resource path finds it.
            Engine.RegisterResource("Items/" + item.ItemID, item);
            return item;
        }

        /// <summary>
        /// An empty, non-persistent bag of three slots; its name is how inventory events and
        /// FindInventory reach it.
        /// </summary>
        private static Inventory Bag(string name, Inventory.InventoryTypes type)
        {
            var bag = new GameObject(name).AddComponent<Inventory>();
            bag.Content = new InventoryItem[3];
            bag.InventoryType = type;
            bag.Persistent = false;
            return bag;
        }

        [Fact]
        public void TheOutfitStoreOpensOnTheZoneSellsEachOutfitOnceAndRemembersItForTheUser()
        {
            WalletLevel level = null;
            GameObject rows = null, store = null;
            InputManager input = null;
            Text quest = null;
            void BuildStore()
            {
                var sword = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Sword"; i.ItemName = "Espada"; i.PrizeInStore = 10; });
                // The sword is a plain item placed between the two outfits; the test expects only
                // two active rows, so it is not listed.
                var stock = Engine.CreateAsset<StorageSettingsSO>(s => s.items = new List<StoreItemData>
                {
                    new StoreItemData { item = Outfit("red", 100, _red) }, new StoreItemData { item = sword },
                    new StoreItemData { item = Outfit("blue", 500, _red) }
                });
                // A fresh state asset on every build, so ownership after the restart has to come
                // from what was saved for the user rather than from this asset.
                var state = Engine.CreateAsset<CharacterOutfitStateSO>(_ => { });
                Engine.Build(() =>
                {
                    level = WalletLevel.Build();
                    var main = Bag("KoalaMainInventory", Inventory.InventoryTypes.Main);
                    input = new GameObject("Input").AddComponent<InputManager>();
                    var alert = new GameObject("QuestAlert").AddComponent<UI_Quests>();
                    Engine.SetField(alert, "questText", quest = Child<Text>(alert.gameObject, "QuestText"));
                    Engine.SetField(alert, "questsPanel", Child<RectTransform>(alert.gameObject, "Panel"));
                    store = new GameObject("OutfitStoreCanvas");
                    rows = Child<RectTransform>(store, "Items").gameObject;
                    var prototype = Child<StoreItemTemplate>(store, "Row");
                    Engine.SetField(prototype, "itemButton", prototype.gameObject.AddComponent<Button>());
                    foreach (var field in new[] { "itemName", "itemPrice", "actionBtn" })
                    {
                        Engine.SetField(prototype, field, Child<Text>(prototype.gameObject, field));
                    }
                    Engine.SetField(prototype, "itemImage", Child<Image>(prototype.gameObject, "Icon"));
                    prototype.notEnoughMoneyPanel = Child<RectTransform>(prototype.gameObject, "NotEnough").gameObject;
                    prototype.notEnoughTypeMoneyCommon = Child<RectTransform>(prototype.gameObject, "Common").gameObject;
                    prototype.notEnoughTypeMoneyORC = Child<RectTransform>(prototype.gameObject, "Orc").gameObject;
                    prototype.leftMoneyText = Child<Text>(prototype.gameObject, "Left");
                    // The prototype is a child of the canvas, not of Items, and is inactive, so it
                    // is never counted among the rows.
                    prototype.gameObject.SetActive(false);

                    // The manager sits on an object with a BoxCollider2D so that trigger messages
                    // can be sent to it; its private fields are then set one by one from the
                    // dictionary.
                    var manager = new GameObject("OutfitStore").AddComponent<BoxCollider2D>().gameObject.AddComponent<OutfitStoreManager>();
                    var fields = new Dictionary<string, object>
                    {
                        ["storageSettings"] = stock, ["itemsContainer"] = rows.GetComponent<RectTransform>(), ["storeGameObject"] = store,
                        ["itemsPanel"] = rows, ["exitButton"] = Child<Button>(store, "Exit"), ["titleStore"] = Child<Text>(store, "Title"),
                        ["itemPrototype"] = prototype, ["moneyHandler"] = level.Money, ["inputManager"] = input,
                        ["itemPicker"] = new GameObject("Picker").AddComponent<ItemPicker>(), ["questAlert"] = alert,
                        ["playerInventory"] = main, ["outfitState"] = state,
                    };
                    foreach (var pair in fields)
                    {
                        Engine.SetField(manager, pair.Key, pair.Value);
                    }
                });
                Engine.RunFrames(2);
            }
            // Finds the single active row whose name text matches; Single throws if there is none
            // or more than one.
            StoreItemTemplate Row(string name) => Enumerable.Range(0, rows.transform.childCount).Select(i => rows.transform.GetChild(i))
                .Where(r => r.gameObject.activeSelf).Select(r => r.GetComponent<StoreItemTemplate>())
                .Single(r => Engine.GetField<Text>(r, "itemName").text == name);
            string Action(string name) => Engine.GetField<Text>(Row(name), "actionBtn").text;

            BuildStore();
            // 250 coins: enough for red at 100, not for blue at 500.
            level.Money.AddMoney(250);
            Assert.False(store.activeSelf);
            // A collider that is not the player's leaves the store closed; the player's collider
            // opens it and turns input detection off.
            Engine.Send(GameObject.Find("OutfitStore"), "OnTriggerEnter2D", new GameObject("Dog").AddComponent<BoxCollider2D>());
            Assert.False(store.activeSelf);
            Engine.Send(GameObject.Find("OutfitStore"), "OnTriggerEnter2D", level.Player.GetComponent<BoxCollider2D>());
            Engine.Step();
            Assert.True(store.activeSelf);
            Assert.False(input.InputDetectionActive);
            Assert.Equal(2, Enumerable.Range(0, rows.transform.childCount).Count(i => rows.transform.GetChild(i).gameObject.activeSelf));
            Assert.Equal("Comprar", Action("Traje red"));

            // Clicking the row buys: 250 - 100 = 150 coins, one redSuit in the main bag, a quest
            // message, and the Adquirido label with the button disabled.
            Engine.Click(Row("Traje red").gameObject);
            Engine.Step();
            Assert.Equal(150, level.Money.CoinsQuantity);
            Assert.Equal(1, Inventory.FindInventory("KoalaMainInventory", "Player1").GetQuantity("redSuit"));
            Assert.Equal("Item Comprado: Traje red", quest.text);
            Assert.Equal("Adquirido", Action("Traje red"));
            Assert.False(Row("Traje red").GetComponent<Button>().interactable);
            // A second click on the owned row charges nothing.
            Engine.Click(Row("Traje red").gameObject);
            Assert.Equal(150, level.Money.CoinsQuantity);

            var dear = Row("Traje blue");
            // Blue costs 500 with 150 left, so the not-enough panel shows the shortfall 500 - 150
            // = 350 as +350, and no blueSuit is added.
            Engine.Click(dear.gameObject);
            Assert.True(dear.notEnoughMoneyPanel.activeSelf);
            Assert.Equal("+350", dear.leftMoneyText.text);
            Assert.Equal(0, Inventory.FindInventory("KoalaMainInventory", "Player1").GetQuantity("blueSuit"));

            // Exit closes the canvas and gives input back.
            Engine.Click(GameObject.Find("Exit"));
            Assert.False(store.activeSelf);
            Assert.True(input.InputDetectionActive);

            // The next session of the same user, opened from a dialogue: the outfit is still owned.
            Restart();
            BuildStore();
            // In the next session the store is opened from a Lua call instead of the trigger; red
            // is still owned and blue is still for sale.
            Lua.Run("ShowOutfitStore()");
            Engine.Step();
            Assert.Equal(("Adquirido", "Comprar"), (Action("Traje red"), Action("Traje blue")));
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>The player (model with a SpriteRenderer showing the base idle sprite), its outfit controller and bags.</summary>
        private (PlayerOutfitController, SpriteRenderer, Inventory, Inventory) BuildPlayer()
        {
            // Fresh sprite sets on each build, so _base and _red always match the outfit created
            // just below.
            _base = Sprites();
            _red = Sprites();
            var red = Outfit("red", 100, _red);
            // The catalog holds only the red definition.
            var catalog = Engine.CreateAsset<OutfitCatalogSO>(c => c.outfits.Add(red.OutfitDefinition));
            var state = Engine.CreateAsset<CharacterOutfitStateSO>(_ => { });
            PlayerOutfitController outfits = null;
            SpriteRenderer body = null;
            Inventory main = null, worn = null;
            Engine.Build(() =>
            {
                new GameObject("LevelManager").AddComponent<LevelManager>();
                main = Bag("KoalaMainInventory", Inventory.InventoryTypes.Main);
                worn = Bag("KoalaOutfitInventory", Inventory.InventoryTypes.Equipment);
                var go = new GameObject("Player");
                var character = go.AddComponent<Character>();
                character.CharacterType = Character.CharacterTypes.Player;
                character.PlayerID = "Player1";
                body = Child<SpriteRenderer>(go, "Model");
                body.sprite = _base[OutfitSpriteGroupId.Idle];
                // The Model child is the character model, and its SpriteRenderer is the one the
                // tests expect to be swapped.
                character.CharacterModel = body.gameObject;
                go.AddComponent<CharacterInventory>().MainInventoryName = "KoalaMainInventory";
                outfits = go.AddComponent<PlayerOutfitController>();
                Engine.SetField(outfits, "outfitSettings", state);
                Engine.SetField(outfits, "outfitCatalog", catalog);
            });
            Engine.RunFrames(2);
            return (outfits, body, main, worn);
        }

        [Fact]
        public void AnOwnedOutfitComesToTheBagAndWearingItSwapsTheAnimatedSpritesUntilTakenOff()
        {
            // Ownership is set up before the player exists: a separate state asset unlocks red for
            // the same user, and the built player then finds one redSuit in the main bag while
            // still showing the base idle sprite.
            var earlier = Engine.CreateAsset<CharacterOutfitStateSO>(_ => { });
            earlier.InitializeSaver("ana@example.com");
            earlier.Unlock("red");
            var (_, body, main, worn) = BuildPlayer();
            Assert.Equal(1, main.GetQuantity("redSuit"));
            Assert.Same(_base[OutfitSpriteGroupId.Idle], body.sprite);

            // An equip request from the main bag moves the suit into the outfit bag and swaps the
            // base idle sprite for the red one.
            MMInventoryEvent.Trigger(MMInventoryEventType.EquipRequest, null, "KoalaMainInventory", main.Content[0], 1, 0, "Player1");
            Engine.Step();
            Assert.Equal((0, 1), (main.GetQuantity("redSuit"), worn.GetQuantity("redSuit")));
            Assert.Same(_red[OutfitSpriteGroupId.Idle], body.sprite);
            // Setting the base run sprite, as an animation frame would, must be replaced with the
            // red run sprite after one step.
            body.sprite = _base[OutfitSpriteGroupId.Run];
            Engine.Step();
            Assert.Same(_red[OutfitSpriteGroupId.Run], body.sprite);

            // Worn in the next session of the same user: back in the outfit bag and on the body.
            Restart();
            (_, body, main, worn) = BuildPlayer();
            // After the restart the rebuilt player has the suit back in the outfit bag and is
            // still wearing it.
            Assert.Equal((0, 1), (main.GetQuantity("redSuit"), worn.GetQuantity("redSuit")));
            Assert.Same(_red[OutfitSpriteGroupId.Idle], body.sprite);

            // Unequipping moves the suit back to the main bag and restores the base idle sprite.
            MMInventoryEvent.Trigger(MMInventoryEventType.UnEquipRequest, null, "KoalaOutfitInventory", worn.Content[0], 1, 0, "Player1");
            Engine.Step();
            Assert.Equal((1, 0), (main.GetQuantity("redSuit"), worn.GetQuantity("redSuit")));
            Assert.Same(_base[OutfitSpriteGroupId.Idle], body.sprite);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
