using System.Collections.Generic;
using System.Linq;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class BankTests : GameTest
    {
        public BankTests()
        {
            EarningCurrencyState.DeactivateLevelContext();
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        private static BaseElementInteractable Button(GameObject parent, string name, UIEventTypes action)
        {
            var button = Child<BaseElementInteractable>(parent, name);
            button.SetButtonAction(Engine.CreateAsset<ButtonInteractableActionSO>(a => a.buttonAction = action));
            return button;
        }

        [Fact]
        public void MortgagingABoughtInvestmentFromTheBankMarksItMortgagedAndPaysTheExpense()
        {
            var coin = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Coin"; i.TargetInventoryName = "CoinInventory"; i.MaximumStack = 100000; });
            var baker = Engine.CreateAsset<NPCInvestSO>(n => n.npcName = "Baker");
            var bakery = Engine.CreateAsset<InvestmentItem>(i =>
            {
                i.ItemName = "Panadería";
                i.investData = new InvestData { npc = baker, investMoney = 500, mortgageExpense = 300, dailyEarned = 40 };
            });
            var settings = Engine.CreateAsset<InvestSettingsSO>(s => { s.investData = new List<InvestmentItem> { bakery }; s.loanInstallments = 5; s.maxLoanRate = 10; });

            MoneyHandler wallet = null;
            MoneyInvestmentManager investments = null;
            GameObject list = null;
            GameObject hud = null;
            Engine.Build(() =>
            {
                new GameObject("LevelManager").AddComponent<LevelManager>();
                var api = new GameObject("ApiManager").AddComponent<ApiManager>();
                api.enviroment = Engine.CreateAsset<EnviromentSO>(e => { e.CurrentEnviroment = EnvironmentType.Local; e.SetUrls(); });
                var player = new GameObject("Player").AddComponent<Character>();
                player.CharacterType = Character.CharacterTypes.Player;
                player.PlayerID = "Player1";
                var coins = new GameObject("CoinInventory").AddComponent<Inventory>();
                coins.Persistent = false;
                coins.Content = new InventoryItem[1];
                wallet = new GameObject("MoneyHandler").AddComponent<MoneyHandler>();
                Engine.SetField(wallet, "coinReference", coin);

                var ui = new GameObject("BankUI");
                hud = new GameObject("HUD");
                list = Child<RectTransform>(ui, "List").gameObject;
                var template = Child<InvestmentDisplayTemplate>(ui, "Entry");
                Engine.SetField(template, "investmentImage", Child<Image>(template.gameObject, "Image"));
                foreach (var field in new[] { "investmentNameText", "shortDescriptionText", "longDescriptionText", "investmentValueText", "performanceText", "grossPercentageText", "investmentMorgagedText" })
                {
                    Engine.SetField(template, field, Child<TextMeshProUGUI>(template.gameObject, field));
                }
                Engine.SetField(template, "selectButton", Button(template.gameObject, "Select", UIEventTypes.Select));
                Engine.SetField(template, "mortgageButton", Button(template.gameObject, "Mortgage", UIEventTypes.Mortgage));
                var store = ui.AddComponent<BankStoreUIController>();
                Engine.SetField(store, "investmentParent", list.transform);
                Engine.SetField(store, "bankStoreFrame", ui.AddComponent<CanvasGroup>());
                Engine.SetField(store, "storeButtons", new BaseElementInteractable[0]);
                Engine.SetField(store, "hud", hud);
                Engine.SetField(store, "investmentDisplayTemplate", template);
                var bank = new GameObject("Bank").AddComponent<BankManager>();
                Engine.SetField(bank, "bankStoreUIController", store);

                var invest = new GameObject("Investments");
                Engine.SetField(invest.AddComponent<InvestmentsStorage>(), "settings", settings);
                investments = invest.AddComponent<MoneyInvestmentManager>();
                Engine.SetField(invest.AddComponent<InvestController>(), "settings", settings);
            });
            Engine.RunFrames(2);
            wallet.AddMoney(100);
            investments.SetInvestmentState(baker, InvestStates.Bought);

            // The dialogue opens the bank; the bought bakery is listed with its mortgage value.
            Lua.Run("BankLoan(0, 0)");
            Assert.False(hud.activeSelf);
            var entry = list.GetComponentsInChildren<InvestmentDisplayTemplate>().Single();
            Assert.Equal("300", Engine.GetField<TextMeshProUGUI>(entry, "investmentValueText").text);

            Engine.Click(entry.transform.Find("Select").gameObject);
            var mortgage = entry.transform.Find("Mortgage").gameObject;
            Assert.True(mortgage.activeSelf);
            Engine.Click(mortgage);

            var bakeryData = investments.DisplayCurrentInvestments().Single();
            Assert.Equal(InvestStates.Mortgaged, bakeryData.InvestState);
            Assert.Equal(400, wallet.CoinsQuantity);
            // A mortgaged investment can no longer be mortgaged: the rebuilt list offers no mortgage button.
            Engine.Step();
            var again = list.GetComponentsInChildren<InvestmentDisplayTemplate>().Single();
            Assert.False(again.transform.Find("Mortgage").gameObject.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
