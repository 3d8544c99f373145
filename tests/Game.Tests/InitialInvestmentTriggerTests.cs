/*
 * Checks that an investment test trigger, entered by the player, leaves exactly one bought
 * investment while the coin balance stays at zero. The level holds a wallet, an investment NPC,
 * and storage, manager and controller components that share one settings asset. The test sends
 * trigger-enter messages by hand. A non-player collider changes nothing, the player's child
 * collider sets off the purchase, and a second entry or a direct call changes nothing more.
 */
using System.Collections.Generic;
using GallaTix.FuryCash.Handlers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class InitialInvestmentTriggerTests : GameTest
    {
        [Fact]
        public void PlayerWalkingInGetsTheGrantAndBuysBobbysShopOnce()
        {
            MoneyHandler money = null;
            MoneyInvestmentManager manager = null;
            GameObject trigger = null, player = null, crate = null;
            var bobby = Engine.CreateAsset<NPCInvestSO>(n => n.npcName = "Bobby");
            // The only investment in the settings list. It costs 40, and the balance is 0 both
            // before and after the purchase.
            var shop = Engine.CreateAsset<InvestmentItem>(i =>
            {
                i.ItemID = "BobbyShop";
                i.ItemName = "Tienda de Bobby";
                i.investData = new InvestData
                {
                    npc = bobby, investMoney = 40, dailyEarned = 5, moneyInventory = MoneyType.Common,
                    bearMultiplierPercent = 100, bullMultiplierPercent = 100, varianceMinPercent = 100,
                    varianceMaxPercent = 100, sellValue = 40, maxDailyContribute = 100,
                };
            });
            var settings = Engine.CreateAsset<InvestSettingsSO>(s =>
            {
                s.loanInstallments = 10;
                s.minLoanRate = 2;
                s.maxLoanRate = 10;
                s.investmentInventoryName = "InvestmentInventory";
                s.investData = new List<InvestmentItem> { shop };
            });
            Engine.Build(() =>
            {
                var level = WalletLevel.Build();
                money = level.Money;
                player = level.Player.gameObject;
                // A separate child collider on the player, so the trigger has to work out who
                // entered from a collider that is not on the player object itself.
                var feet = new GameObject("Feet");
                feet.transform.SetParent(player.transform);
                feet.AddComponent<CircleCollider2D>();
                crate = new GameObject("Crate");
                crate.AddComponent<BoxCollider2D>();
                var npc = new GameObject("Bobby");
                npc.AddComponent<DialogueActor>().actor = "Bobby";
                npc.AddComponent<InvestmentCharacter>();
                // The icon is a child of the NPC object, and the test expects it to be active once
                // the shop is bought.
                new GameObject("MinimapIcon").AddComponent<SpriteRenderer>().transform.SetParent(npc.transform);

                var go = new GameObject("Investments");
                // The settings field is set through the Engine helper rather than assigned
                // directly, and both the storage and the controller get the same asset.
                Engine.SetField(go.AddComponent<InvestmentsStorage>(), "settings", settings);
                manager = go.AddComponent<MoneyInvestmentManager>();
                var invest = go.AddComponent<InvestController>();
                Engine.SetField(invest, "settings", settings);
                Engine.SetField(invest, "moneyHandler", money);

                trigger = new GameObject("InvestmentTestTrigger");
                trigger.AddComponent<BoxCollider2D>();
                trigger.AddComponent<InitialInvestmentTestTrigger>();
            });
            // Two frames let the components start before the collider flag is read; the test
            // expects the trigger to turn its box collider into a trigger on its own.
            Engine.RunFrames(2);
            Assert.True(trigger.GetComponent<BoxCollider2D>().isTrigger);

            // A crate pushed in does nothing; the player's feet (a child collider of the tagged player) set it off.
            Engine.Send(trigger, "OnTriggerEnter2D", crate.GetComponent<BoxCollider2D>());
            Assert.Empty(manager.DisplayCurrentInvestments());
            Assert.Equal(0, money.CoinsQuantity);

            // Two frames follow the message, so the purchase is checked only after work that runs
            // on later frames.
            Engine.Send(trigger, "OnTriggerEnter2D", player.transform.Find("Feet").GetComponent<CircleCollider2D>());
            Engine.RunFrames(2);
            var held = Assert.Single(manager.DisplayCurrentInvestments());
            Assert.Equal(InvestStates.Bought, held.InvestState);
            Assert.Equal(0, money.CoinsQuantity);
            Assert.True(GameObject.Find("MinimapIcon").activeSelf);

            // Only once: walking in again grants nothing and buys nothing.
            Engine.Send(trigger, "OnTriggerEnter2D", player.GetComponent<BoxCollider2D>());
            // A direct call to the trigger method is also expected to do nothing after the first
            // run.
            trigger.GetComponent<InitialInvestmentTestTrigger>().TriggerInvestmentTest();
            Engine.RunFrames(2);
            Assert.Single(manager.DisplayCurrentInvestments());
            Assert.Equal(0, money.CoinsQuantity);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
