/*
 * Assembles, in one static call, the scene objects the money tests need and returns the wallet,
 * player and coin items so tests can reach them afterwards. A second static method builds the NPC
 * decision panel, wiring its buttons into the panel's private fields by name through
 * Engine.SetField.
 */
using GallaTix.FuryCash.Gameplay;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// The part of a level that the money tests (investments, farms, offers, loan shark, currencies) share: a player,
    /// the level manager, the common and Orc coin inventories, the wallet, the backend client (pointed at a closed
    /// port) and the per-user saver. Call Build inside Engine.Build.
    /// </summary>
    internal sealed class WalletLevel
    {
        /// <summary>
        /// Set by Build; Money is the MoneyHandler whose private coin references point at Coin and
        /// OrcCoin.
        /// </summary>
        public MoneyHandler Money;
        public Character Player;
        public InventoryItem Coin;
        public InventoryItem OrcCoin;

        public static WalletLevel Build()
        {
            var level = new WalletLevel();
            // Each coin's TargetInventoryName equals the name of one inventory object created
            // below, which is how the item finds its inventory; MaximumStack 100000 keeps large
            // test amounts in one stack.
            level.Coin = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Coin"; i.TargetInventoryName = "CoinInventory"; i.MaximumStack = 100000; });
            level.OrcCoin = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "OrcCoin"; i.TargetInventoryName = "OrcCoinInventory"; i.MaximumStack = 100000; });
            var login = Engine.CreateAsset<LoginDataSO>(l => l.userEmail = "ana@example.com");
            var env = Engine.CreateAsset<EnviromentSO>(e => e.CurrentServerUrl = "http://127.0.0.1:9");

            // The player gets the Player tag and a BoxCollider2D, so components that check the tag
            // or receive its collider treat it as the player.
            var player = new GameObject("Player");
            player.tag = "Player";
            player.AddComponent<BoxCollider2D>();
            level.Player = player.AddComponent<Character>();
            level.Player.CharacterType = Character.CharacterTypes.Player;
            // Player1 must match the PlayerID given to both inventories below.
            level.Player.PlayerID = "Player1";
            new GameObject("LevelManager").AddComponent<LevelManager>();
            // One non-persistent inventory of four empty slots for each coin item, named to match
            // the items' TargetInventoryName.
            foreach (var name in new[] { "CoinInventory", "OrcCoinInventory" })
            {
                var wallet = new GameObject(name).AddComponent<Inventory>();
                wallet.PlayerID = "Player1";
                wallet.Content = new InventoryItem[4];
                wallet.Persistent = false;
            }
            level.Money = new GameObject("Money").AddComponent<MoneyHandler>();
            // The wallet's private coin references are filled by field name, tying it to the same
            // two item assets the inventories receive.
            Engine.SetField(level.Money, "coinReference", level.Coin);
            Engine.SetField(level.Money, "orcCoinReference", level.OrcCoin);
            var api = new GameObject("Api").AddComponent<ApiManager>();
            api.isTesting = true;
            // The backend client takes the environment asset built above as its server setting,
            // with isTesting switched on.
            api.enviroment = env;
            // The per-user saver receives the login asset created above.
            new GameObject("Persistence").AddComponent<MMPersistanceManagerExtended>().loginDataSO = login;
            return level;
        }

        /// <summary>The shared NPC decision panel ("DecisionPanel-NPC") with YES and NO buttons and a "PlusButton".</summary>
        public static NPCOfferDecisionPanel BuildDecisionPanel()
        {
            var panelGo = new GameObject("DecisionPanel-NPC");
            var panel = panelGo.AddComponent<NPCOfferDecisionPanel>();
            // The panel's visible part is a child referenced as panelRoot, so the buttons are
            // parented under it rather than under the panel object itself.
            var root = new GameObject("DecisionPanel");
            root.transform.SetParent(panelGo.transform);
            Engine.SetField(panel, "panelRoot", root);
            // Each tuple pairs a private field of the panel with the object name given to its
            // button; both of these buttons are BaseElementInteractable components.
            foreach (var (field, name) in new[] { ("confirmButton", "YESButton"), ("cancelButton", "NOButton") })
            {
                var button = new GameObject(name).AddComponent<BaseElementInteractable>();
                button.transform.SetParent(root.transform);
                Engine.SetField(panel, field, button);
            }
            // The quantity plus button, unlike the other two, is a standard UI Button.
            var plus = new GameObject("PlusButton").AddComponent<Button>();
            plus.transform.SetParent(root.transform);
            Engine.SetField(panel, "quantityPlusButton", plus);
            return panel;
        }
    }
}
