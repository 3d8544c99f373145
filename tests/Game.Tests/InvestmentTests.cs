/*
 * Checks buying, nightly pay, contributing, selling and saving of an investment through the game's
 * own events. BuildLevel makes one investor, Ana, with a single flat-market item whose cost, daily
 * pay and mortgage expense each test can set. It can also add the inventory's investment panel.
 * Purchases go through the Lua function UserInvestMoneyCharacter, and nights go through
 * TimeOfDayEvent. "Save" and "Load" MMGameEvents around Restart check what survives a new scene.
 */
using System.Collections.Generic;
using System.Linq;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class InvestmentTests : GameTest
    {
        private MoneyHandler _money;
        private InvestmentsStorage _storage;
        private MoneyInvestmentManager _manager;
        private InvestController _invest;

        /// <summary>A level with a player, a coin wallet, the saver, an investor NPC and the investment controller.</summary>
        private void BuildLevel(int investMoney = 500, int dailyEarned = 40, int mortgageExpense = 0, bool panel = false)
        {
            var npc = Engine.CreateAsset<NPCInvestSO>(n => n.npcName = "Ana");
            var item = Engine.CreateAsset<InvestmentItem>(i =>
            {
                i.ItemID = "AnaShop";
                i.ItemName = "Tienda de Ana";
                // Flat market (every state and variance 100 %), so a night pays exactly dailyEarned.
                i.investData = new InvestData
                {
                    npc = npc, investMoney = investMoney, dailyEarned = dailyEarned, mortgageExpense = mortgageExpense,
                    moneyInventory = MoneyType.Common, bearMultiplierPercent = 100, bullMultiplierPercent = 100,
                    varianceMinPercent = 100, varianceMaxPercent = 100, sellValue = investMoney, maxDailyContribute = 300,
                };
            });
            // sellValue follows investMoney and the daily room is 300; the settings allow loan
            // rates from 2 to 10.
            var settings = Engine.CreateAsset<InvestSettingsSO>(s =>
            {
                s.loanInstallments = 10;
                s.minLoanRate = 2;
                s.maxLoanRate = 10;
                s.investmentInventoryName = "InvestmentInventory";
                s.investData = new List<InvestmentItem> { item };
            });
            Engine.Build(() =>
            {
                _money = WalletLevel.Build().Money;

                var ana = new GameObject("Ana");
                ana.AddComponent<DialogueActor>().actor = "Ana";
                ana.AddComponent<InvestmentCharacter>();
                // Ana's minimap icon; the first test expects it active once her shop has been
                // bought.
                new GameObject("MinimapIcon").AddComponent<SpriteRenderer>().transform.SetParent(ana.transform);

                var go = new GameObject("Investments");
                // Storage persistence is turned on, and the controller gets the id "investments"
                // on each build, so the objects rebuilt after Restart carry the same id as the
                // ones that saved.
                _storage = go.AddComponent<InvestmentsStorage>();
                Engine.SetField(_storage, "settings", settings);
                Engine.SetField(_storage, "persistent", true);
                _manager = go.AddComponent<MoneyInvestmentManager>();
                _invest = go.AddComponent<InvestController>();
                Engine.SetField(_invest, "settings", settings);
                Engine.SetField(_invest, "moneyHandler", _money);
                _invest.SetGuid("investments");
                if (panel)
                {
                    BuildPanel();
                }
            });
            Engine.RunFrames(2);
        }

        private InvestmentUIController _panel;
        private GameObject _info;

        /// <summary>The inventory's investment section with its sell and contribute buttons and prompts.</summary>
        private void BuildPanel()
        {
            // Stand-alone object given as informationObjectToHide; the panel test expects it
            // hidden while the investments are shown and active again once they are hidden.
            _info = new GameObject("InformationSection");
            var go = new GameObject("InvestmentSection");
            go.AddComponent<CanvasGroup>().alpha = 0f;
            _panel = go.AddComponent<InvestmentUIController>();
            Engine.SetField(_panel, "informationObjectToHide", _info);
            // Each button's GameObject is named after the field it fills, which is how Click finds
            // it; the input is named contributeInput for the same reason.
            foreach (var name in new[] { "contributeButton", "sellButton", "confirmContributeButton", "confirmSellButton" })
            {
                var button = new GameObject(name).AddComponent<Button>();
                button.transform.SetParent(go.transform);
                Engine.SetField(_panel, name, button);
            }
            var input = new GameObject("contributeInput").AddComponent<TMP_InputField>();
            input.transform.SetParent(go.transform);
            Engine.SetField(_panel, "contributeInputField", input);
        }

        /// <summary>
        /// GameObject.Find matches by name and only among active objects, so a button must be shown
        /// when it is clicked.
        /// </summary>
        private void Click(string button) => Engine.Click(GameObject.Find(button));

        [Fact]
        public void InvestingChargesTheWalletNightPaysAndTheHoldingSurvivesARestart()
        {
            BuildLevel();
            _money.AddMoney(800);

            // 500 is charged: 800 − 500 = 300.
            Lua.Run("UserInvestMoneyCharacter(\"Ana\")");
            Engine.RunFrames(2);

            Assert.Equal(300, _money.CoinsQuantity);
            var held = Assert.Single(_manager.DisplayCurrentInvestments());
            Assert.Equal(InvestStates.Bought, held.InvestState);
            Assert.True(GameObject.Find("MinimapIcon").activeSelf);

            // A night on day 1 pays dailyEarned once on the flat market: 300 + 40 = 340.
            TimeOfDayEvent.Trigger(TimeOfDay.Night, 1);
            Engine.RunFrames(2);
            Assert.Equal(340, _money.CoinsQuantity);

            // Save, then a full Restart and a fresh build, then Load: the holding comes back as
            // bought and the recorded total stays at 500.
            MMGameEvent.Trigger("Save");
            Restart();
            BuildLevel();
            MMGameEvent.Trigger("Load");

            held = Assert.Single(_manager.DisplayCurrentInvestments());
            Assert.Equal(InvestStates.Bought, held.InvestState);
            Assert.Equal(500, _manager.DataStored.TotalInvestment);

            // A save with no new purchase keeps the total.
            MMGameEvent.Trigger("Save");
            Restart();
            BuildLevel();
            MMGameEvent.Trigger("Load");
            Assert.Equal(500, _manager.DataStored.TotalInvestment);

            // A purchase after the restart adds to the restored total.
            _money.AddMoney(500);
            Lua.Run("UserInvestMoneyCharacter(\"Ana\")");
            MMGameEvent.Trigger("Save");
            Assert.Equal(1000, _manager.DataStored.TotalInvestment);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void PanelContributesAndSellsAndHidesTheInformationWhileShown()
        {
            BuildLevel(panel: true);
            _money.AddMoney(800);
            Lua.Run("UserInvestMoneyCharacter(\"Ana\")");
            _invest.ShowInvestmentOnInventory(true);
            Engine.RunFrames(2);
            // Showing the investments in the inventory hides the information section.
            Assert.False(_info.activeSelf);

            Click("contributeButton");
            Engine.TypeText(GameObject.Find("contributeInput").GetComponent<TMP_InputField>(), "1000");
            Click("confirmContributeButton");
            Engine.RunFrames(2);
            var held = Assert.Single(_manager.DisplayCurrentInvestments());
            // Capped at the daily room (300) and the wallet (300).
            Assert.Equal(300, held.DailyContribute);
            // All 300 left after the purchase goes in, so the wallet drops to 0.
            Assert.Equal(0, _money.CoinsQuantity);

            // The contribution lifts the sale value above the 500 base, and the sale from an empty
            // wallet leaves exactly this value.
            int sellValue = held.GetSellValue();
            Assert.True(sellValue > 500);
            Click("sellButton");
            Click("confirmSellButton");
            Engine.RunFrames(2);
            Assert.Equal(sellValue, _money.CoinsQuantity);
            Assert.Equal(InvestStates.Sold, held.InvestState);
            Assert.Empty(_manager.DisplayCurrentInvestments());

            // Hiding the investments brings the information section back.
            _invest.ShowInvestmentOnInventory(false);
            Engine.RunFrames(2);
            Assert.True(_info.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void BlockedPurchaseChargesNothingAndAPurchaseIsSavedAtOnce()
        {
            BuildLevel();
            // 100 is below the 500 cost, so the purchase must be refused without charging.
            _money.AddMoney(100);
            string message = null;
            var listener = new MessageListener(m => message = m);
            Lua.Run("UserInvestMoneyCharacter(\"Ana\")");
            Assert.Equal(100, _money.CoinsQuantity);
            Assert.Empty(_manager.DisplayCurrentInvestments());
            Assert.Contains("Tienes $100 y necesitas $500", message);
            // Unregisters, so later messages no longer overwrite message.
            listener.Stop();

            // The loan rate comes from the drop value; a purchase saves the controller's state at once.
            DropValuEvent.Trigger(DropValueTypes.Percentage, 0.05f);
            _money.AddMoney(500);
            Lua.Run("UserInvestMoneyCharacter(\"Ana\")");
            // No "Save" event is sent before Restart, so the state that Load finds must have been
            // written by the purchase itself.
            Restart();
            BuildLevel();
            MMGameEvent.Trigger("Load");
            Lua.Run("GetCurrentProgress(0)");
            Assert.Equal(5, DialogueLua.GetVariable("CurrentWealth").AsInt);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>
        /// Registers for InvestmentMessageEvent when constructed and hands each message's text to
        /// the callback until Stop unregisters it.
        /// </summary>
        private sealed class MessageListener : MMEventListener<InvestmentMessageEvent>
        {
            private readonly System.Action<string> _onMessage;

            public MessageListener(System.Action<string> onMessage)
            {
                _onMessage = onMessage;
                this.MMEventStartListening<InvestmentMessageEvent>();
            }

            public void Stop() => this.MMEventStopListening<InvestmentMessageEvent>();

            public void OnMMEvent(InvestmentMessageEvent e) => _onMessage(e.Message);
        }
    }
}
