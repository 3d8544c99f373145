/*
 * Drives the wallet through a built level and checks that earning, spending and conversion move
 * the common and Orc coin inventories and the HUD counter texts. BuildLevel creates the two coin
 * items, their inventories, a HUD with both counters and the visibility controller, and the
 * MoneyHandler, then runs two frames before any test touches money. The constructor clears the
 * earning-currency level context first, and each test then sets that context itself where it needs
 * the Orc redirect. Both tests end by requiring that no exception was logged.
 */
using System.Linq;
using GallaTix.FuryCash.Handlers;
using GallaTix.FuryCash.UI.Views;
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WalletHudTests : GameTest
    {
        /// <summary>
        /// These fields are filled by BuildLevel, so each test must call it before reading them.
        /// </summary>
        private InventoryItem _coin;
        private InventoryItem _orcCoin;
        private MoneyHandler _wallet;
        private TMP_Text _coinText;
        private TMP_Text _orcText;
        /// <summary>
        /// The visibility controller toggles these two roots; the tests read their activeSelf to
        /// see which counter is on screen.
        /// </summary>
        private GameObject _commonRoot;
        private GameObject _orcRoot;

        public WalletHudTests()
        {
            // The call is static, so whatever earning context an earlier test left active is
            // cleared here, before BuildLevel runs and before any earnings are redirected.
            EarningCurrencyState.DeactivateLevelContext();
        }

        /// <summary>
        /// TargetInventoryName must match the object name of one of the inventories made by
        /// NewInventory, which is how the inventory engine routes the item; a MaximumStack of
        /// 100000 lets amounts such as 1500 sit in one stack.
        /// </summary>
        private static InventoryItem Coin(string id, string inventory)
        {
            return Engine.CreateAsset<InventoryItem>(i =>
            {
                i.ItemID = id;
                i.TargetInventoryName = inventory;
                i.MaximumStack = 100000;
            });
        }

        /// <summary>
        /// PlayerID Player1 matches the player Character, Persistent false keeps saving and loading
        /// out of the test, and the inventory starts with four empty slots.
        /// </summary>
        private static Inventory NewInventory(string name)
        {
            var inventory = new GameObject(name).AddComponent<Inventory>();
            inventory.PlayerID = "Player1";
            inventory.Persistent = false;
            inventory.Content = new InventoryItem[4];
            return inventory;
        }

        /// <summary>A level with the player, its two coin inventories, the HUD (counter texts under it) and the wallet.</summary>
        private void BuildLevel()
        {
            _coin = Coin("Coin", "CoinInventory");
            _orcCoin = Coin("OrcCoin", "OrcCoinInventory");
            Engine.Build(() =>
            {
                new GameObject("LevelManager").AddComponent<LevelManager>();
                var player = new GameObject("Player").AddComponent<Character>();
                player.CharacterType = Character.CharacterTypes.Player;
                player.PlayerID = "Player1";
                NewInventory("CoinInventory");
                NewInventory("OrcCoinInventory");

                var hud = new GameObject("HUD");
                hud.AddComponent<Canvas>();
                _commonRoot = new GameObject("MoneyCounter");
                _commonRoot.transform.SetParent(hud.transform);
                _coinText = _commonRoot.AddComponent<TextMeshProUGUI>();
                _orcRoot = new GameObject("OrcMoneyCounter");
                _orcRoot.transform.SetParent(hud.transform);
                _orcText = _orcRoot.AddComponent<TextMeshProUGUI>();
                hud.AddComponent<HUDView>();
                hud.AddComponent<HUDController>();
                var visibility = hud.AddComponent<CurrencyCounterVisibilityController>();
                Engine.SetField(visibility, "commonCounterRoot", _commonRoot);
                Engine.SetField(visibility, "orcCounterRoot", _orcRoot);
                // With this set to false the controller's switching is not held back by the scene
                // restriction, so it acts in this test scene.
                Engine.SetField(visibility, "restrictToLevel3Scene", false);

                _wallet = new GameObject("MoneyHandler").AddComponent<MoneyHandler>();
                Engine.SetField(_wallet, "coinReference", _coin);
                Engine.SetField(_wallet, "orcCoinReference", _orcCoin);
            });
            // Two frames let the level's components run their start-up before the tests change any
            // balance.
            Engine.RunFrames(2);
        }

        [Fact]
        public void EarningAndSpendingMoveTheCoinInventoriesAndTheHudCounters()
        {
            BuildLevel();

            // These static calls reach the wallet built above; the counter shows the amount with a
            // thousands separator, so 1500 becomes "1,500".
            MoneyHandler.AddMoneyToPlayer(1500);
            Assert.Equal(1500, _wallet.CoinsQuantity);
            Assert.Equal("1,500", _coinText.text);

            MoneyHandler.LessMoneyToPlayer(300);
            Assert.Equal(1200, _wallet.CoinsQuantity);
            Assert.Equal("1,200", _coinText.text);

            // Orc coins go to the second inventory and its own counter; 7 needs no separator.
            _wallet.AddOrcMoney(7);
            Assert.Equal(7, _wallet.OrcCoinsQuantity);
            Assert.Equal("7", _orcText.text);

            // The last change (-300) flies to the counter as its own flyout once the batch window closes.
            Engine.RunFrames(6);
            // Passing true includes inactive objects, so a flyout is found whether or not it is
            // still showing; each text carries its sign, + for earnings and - for spending.
            var flyouts = Object.FindObjectsOfType<MoneyDeltaFlyout>(true).Select(f => f.GetComponent<TMP_Text>().text).ToList();
            Assert.Contains("+1,500", flyouts);
            Assert.Contains("-300", flyouts);
            Assert.Contains("+7", flyouts);

            // In a level whose earnings are in Orc, ordinary earnings go to the Orc coins and the Orc counter shows.
            EarningCurrencyState.ActivateLevelContext();
            EarningCurrencyState.Set(MoneyType.Orc);
            // With the Orc context active an earning tagged Currency is redirected: the 3 join the
            // earlier 7 Orc coins for 10, while the common balance stays at 1200.
            MoneyHandler.AddMoneyToPlayer(3, ItemSourceType.Currency);
            Assert.Equal(10, _wallet.OrcCoinsQuantity);
            Assert.Equal(1200, _wallet.CoinsQuantity);
            Assert.Equal("10", _orcText.text);
            // The visibility controller shows the Orc counter root and hides the common one once
            // the Orc context is set.
            Assert.True(_orcRoot.activeSelf);
            Assert.False(_commonRoot.activeSelf);

            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void OrcRedirectSparesStoreAndRewardAndConversionKeepsTheRemainder()
        {
            BuildLevel();
            EarningCurrencyState.ActivateLevelContext();
            EarningCurrencyState.Set(MoneyType.Orc);
            // Store and Reward sources are not redirected, so 250 + 50 = 300 land in common coins
            // even with Orc set.
            _wallet.AddMoney(250, ItemSourceType.Store);
            _wallet.AddMoney(50, ItemSourceType.Reward);
            Assert.Equal(300, _wallet.CoinsQuantity);
            Assert.Equal(0, _wallet.OrcCoinsQuantity);

            // Whole rate: 300 at 120 per Orc coin gives 2, keeps 60.
            _wallet.ConvertWalletCommonToOrc(120);
            // 300 / 120 gives 2 whole Orc coins costing 240, leaving 300 - 240 = 60 common coins.
            Assert.Equal(60, _wallet.CoinsQuantity);
            Assert.Equal(2, _wallet.OrcCoinsQuantity);

            // Fractional rate: all 60 go, 60 * 0.05 = 3 Orc coins; a balance too small leaves it untouched.
            Assert.Equal(3, _wallet.ConvertWalletCommonToOrc(0.05f));
            Assert.Equal(0, _wallet.CoinsQuantity);
            Assert.Equal(5, _wallet.OrcCoinsQuantity);
            _wallet.AddMoney(10, ItemSourceType.Store);
            // 10 * 0.05 = 0.5 yields no whole Orc coin, so the method returns 0 and the 10 common
            // coins stay.
            Assert.Equal(0, _wallet.ConvertWalletCommonToOrc(0.05f));
            Assert.Equal(10, _wallet.CoinsQuantity);

            // Leaving the level sends earnings back to the common coins and the common counter.
            EarningCurrencyState.DeactivateLevelContext();
            // AddMoney with no source argument lands in common coins once the context is off: 10 +
            // 5 = 15.
            _wallet.AddMoney(5);
            Assert.Equal(15, _wallet.CoinsQuantity);
            Assert.True(_commonRoot.activeSelf);
            Assert.False(_orcRoot.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
