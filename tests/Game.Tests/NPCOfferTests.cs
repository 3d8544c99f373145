/*
 * Tests the NPC offer flow: a repair offer that spends money and switches a dock from broken to
 * fixed, and item offers that buy or sell through the player's coin inventory. BuildLevel builds
 * the wallet level, the decision panel and one trader per configuration callback. AcceptOffer
 * plays the player's side by entering the trader's trigger, pressing X to open the panel and
 * pressing X again to accept. Money and item counts are checked after each exchange, and the
 * repair test restarts and reloads to check that the repair was kept.
 */
using GallaTix.FuryCash.Gameplay;
using GallaTix.FuryCash.Gameplay.InventoryInteractions;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class NPCOfferTests : GameTest
    {
        /// <summary>
        /// Replaced by every BuildLevel call, so after a restart they refer to the rebuilt level.
        /// </summary>
        private WalletLevel _level;
        private NPCOfferDecisionPanel _panel;

        /// <summary>The wallet, the decision panel and one offering NPC per configuration given.</summary>
        private GameObject[] BuildLevel(params System.Action<NPCOfferInteractable>[] configure)
        {
            // One slot per callback; a call with no callbacks builds only the level and panel.
            var npcs = new GameObject[configure.Length];
            Engine.Build(() =>
            {
                _level = WalletLevel.Build();
                _panel = WalletLevel.BuildDecisionPanel();
                for (int i = 0; i < configure.Length; i++)
                {
                    npcs[i] = new GameObject("Trader" + i);
                    npcs[i].AddComponent<BoxCollider2D>();
                    // Each callback receives its own NPCOfferInteractable and sets its private
                    // fields by name inside the build.
                    configure[i](npcs[i].AddComponent<NPCOfferInteractable>());
                }
            });
            Engine.RunFrames(2);
            return npcs;
        }

        /// <summary>Walks up to the NPC, opens the offer with X and accepts it with X.</summary>
        private void AcceptOffer(GameObject npc)
        {
            Engine.Send(npc, "OnTriggerEnter2D", _level.Player.GetComponent<BoxCollider2D>());
            Engine.TapKey(KeyCode.X);
            // The panel must be open after the first X; two frames pass before the second X
            // accepts.
            Assert.True(_panel.IsOpen);
            Engine.RunFrames(2);
            Engine.TapKey(KeyCode.X);
        }

        private GameObject _brokenDock;
        private GameObject _fixedDock;
        private NPCRepairOfferTarget _dock;

        private GameObject BuildDockLevel()
        {
            // The callback also fills _brokenDock, _fixedDock and _dock, so a second call after a
            // restart points them at the new objects.
            return BuildLevel(offer =>
            {
                var broken = _brokenDock = new GameObject("BrokenDock");
                var fixedDock = _fixedDock = new GameObject("FixedDock");
                var dock = _dock = new GameObject("Dock").AddComponent<NPCRepairOfferTarget>();
                // Every build gives the dock the same guid; the reload check relies on this to
                // match the rebuilt dock to its earlier repair.
                dock.SetGuid("dock");
                Engine.SetField(dock, "objectsToDeactivateOnRepair", new[] { broken });
                Engine.SetField(dock, "objectsToActivateOnRepair", new[] { fixedDock });
                Engine.SetField(offer, "offerType", NPCOfferType.Repair);
                Engine.SetField(offer, "repairTarget", dock);
                // A price of 150 against 200 coins leaves 50 after the repair.
                Engine.SetField(offer, "repairPrice", 150);
            })[0];
        }

        [Fact]
        public void RepairOfferChargesRepairsTheDockAndTheRepairSurvivesARestart()
        {
            var npc = BuildDockLevel();
            _level.Money.AddMoney(200);
            AcceptOffer(npc);

            Assert.Equal(50, _level.Money.CoinsQuantity);
            Assert.False(_brokenDock.activeSelf);
            Assert.True(_fixedDock.activeSelf);

            Restart();
            BuildDockLevel();
            // Straight after the rebuild the dock is broken again; only the Load event brings the
            // repair back.
            Assert.True(_brokenDock.activeSelf);
            MMGameEvent.Trigger("Load");
            Assert.False(_brokenDock.activeSelf);
            Assert.True(_dock.IsRepaired);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ItemOffersNeedTheMoneyOrTheItemAndMoveBoth()
        {
            // The lamp targets CoinInventory, the same inventory the test reads lamp counts from.
            var lamp = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Lamp"; i.ItemName = "Lampara"; i.TargetInventoryName = "CoinInventory"; i.MaximumStack = 10; });
            var npcs = BuildLevel(offer =>
            {
                Engine.SetField(offer, "offerType", NPCOfferType.BuyItem);
                Engine.SetField(offer, "item", lamp);
                Engine.SetField(offer, "price", 80);
                // oneShot false lets the same shop be accepted again after the failed first
                // attempt.
                Engine.SetField(offer, "oneShot", false);
            }, offer =>
            {
                Engine.SetField(offer, "offerType", NPCOfferType.SellItem);
                Engine.SetField(offer, "item", lamp);
                Engine.SetField(offer, "price", 80);
            });
            var shop = npcs[0];
            var coins = Inventory.FindInventory("CoinInventory", "Player1");

            // Not enough money: nothing moves and the panel shows why.
            _level.Money.AddMoney(50);
            // 50 coins against a price of 80: the buy fails, and neither the money nor the lamp
            // count changes.
            AcceptOffer(shop);
            Assert.Equal(50, _level.Money.CoinsQuantity);
            Assert.Equal(0, coins.GetQuantity("Lamp"));

            // Escape closes the panel and leaving the trigger ends the approach, so the next
            // AcceptOffer starts from scratch; 50 more coins make 100.
            Engine.TapKey(KeyCode.Escape);
            Engine.Send(shop, "OnTriggerExit2D", _level.Player.GetComponent<BoxCollider2D>());
            _level.Money.AddMoney(50);
            Engine.RunFrames(2);
            AcceptOffer(shop);
            // 100 - 80 = 20 coins, and one lamp in the inventory.
            Assert.Equal(20, _level.Money.CoinsQuantity);
            Assert.Equal(1, coins.GetQuantity("Lamp"));

            // The other trader buys the lamp back for its price.
            Engine.RunSeconds(5);
            Engine.Send(shop, "OnTriggerExit2D", _level.Player.GetComponent<BoxCollider2D>());
            AcceptOffer(npcs[1]);
            // Selling adds the 80 back, 20 + 80 = 100, and the lamp leaves the inventory.
            Assert.Equal(100, _level.Money.CoinsQuantity);
            Assert.Equal(0, coins.GetQuantity("Lamp"));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
