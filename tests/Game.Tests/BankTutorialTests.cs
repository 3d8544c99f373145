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
    /// <summary>The level 2 bank tutorial (BankSteps) over the bank store, and the store's closing and reopening.</summary>
    public class BankTutorialTests : GameTest
    {
        private static readonly int[] Ids = { 0, 2, 3, 4 };
        private GameObject _list, _hud, _bg;
        private CanvasGroup _frame;
        private BaseElementInteractable _close;
        private GameObject[] _indications;
        private OnBoardingLevel2Controller _tutorial;

        public BankTutorialTests()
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

        /// <summary>The bank scene of BankTests (one bought bakery), with a close button and the level 2 onboarding.</summary>
        private void BuildLevel()
        {
            var coin = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Coin"; i.TargetInventoryName = "CoinInventory"; i.MaximumStack = 100000; });
            var baker = Engine.CreateAsset<NPCInvestSO>(n => n.npcName = "Baker");
            var bakery = Engine.CreateAsset<InvestmentItem>(i =>
            {
                i.ItemName = "Panadería";
                i.investData = new InvestData { npc = baker, investMoney = 500, mortgageExpense = 300, dailyEarned = 40 };
            });
            var settings = Engine.CreateAsset<InvestSettingsSO>(s => { s.investData = new List<InvestmentItem> { bakery }; s.loanInstallments = 5; s.maxLoanRate = 10; });
            MoneyInvestmentManager investments = null;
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
                var wallet = new GameObject("MoneyHandler").AddComponent<MoneyHandler>();
                Engine.SetField(wallet, "coinReference", coin);

                var ui = new GameObject("BankUI");
                _hud = new GameObject("HUD");
                _list = Child<RectTransform>(ui, "List").gameObject;
                var template = Child<InvestmentDisplayTemplate>(ui, "Entry");
                Engine.SetField(template, "investmentImage", Child<Image>(template.gameObject, "Image"));
                foreach (var field in new[] { "investmentNameText", "shortDescriptionText", "longDescriptionText", "investmentValueText", "performanceText", "grossPercentageText", "investmentMorgagedText" })
                {
                    Engine.SetField(template, field, Child<TextMeshProUGUI>(template.gameObject, field));
                }
                Engine.SetField(template, "selectButton", Button(template.gameObject, "Select", UIEventTypes.Select));
                Engine.SetField(template, "mortgageButton", Button(template.gameObject, "Mortgage", UIEventTypes.Mortgage));
                var store = ui.AddComponent<BankStoreUIController>();
                _close = Button(ui, "CloseButton", UIEventTypes.CloseBank);
                Engine.SetField(store, "investmentParent", _list.transform);
                Engine.SetField(store, "bankStoreFrame", _frame = ui.AddComponent<CanvasGroup>());
                Engine.SetField(store, "storeButtons", new[] { _close, null });
                Engine.SetField(store, "hud", _hud);
                Engine.SetField(store, "investmentDisplayTemplate", template);
                var bank = new GameObject("Bank").AddComponent<BankManager>();
                Engine.SetField(bank, "bankStoreUIController", store);

                var invest = new GameObject("Investments");
                Engine.SetField(invest.AddComponent<InvestmentsStorage>(), "settings", settings);
                investments = invest.AddComponent<MoneyInvestmentManager>();
                Engine.SetField(invest.AddComponent<InvestController>(), "settings", settings);

                var onboarding = new GameObject("Onboarding");
                _bg = Child<RectTransform>(onboarding, "IndicationBg").gameObject;
                _indications = Ids.Select(id => Child<OnBoardingIndication>(_bg, "Indication" + id).gameObject).ToArray();
                for (int i = 0; i < Ids.Length; i++)
                {
                    Engine.SetField(_indications[i].GetComponent<OnBoardingIndication>(), "indicationID", Ids[i]);
                }
                var view = onboarding.AddComponent<OnBoardingView>();
                Engine.SetField(view, "indicationTime", 0.2f);
                Engine.SetField(view, "displayDuration", 30f);
                Engine.SetField(view, "indicationBg", _bg.GetComponent<RectTransform>());
                Engine.SetField(view, "canvasGroup", onboarding.AddComponent<CanvasGroup>());
                Engine.SetField(view, "indicationItems", _indications.Select(i => i.GetComponent<OnBoardingIndication>()).ToArray());
                _tutorial = onboarding.AddComponent<OnBoardingLevel2Controller>();
            });
            Engine.RunFrames(2);
            investments.SetInvestmentState(baker, InvestStates.Bought);
        }

        private int[] Shown() => _bg.activeSelf
            ? Ids.Where((id, i) => _indications[i].activeSelf).ToArray()
            : new int[0];

        [Fact]
        public void TutorialFollowsTheDialogueTheSelectionAndTheMortgageThenEnds()
        {
            BuildLevel();
            _tutorial.ActivateStep(0);
            Engine.RunSeconds(0.5f);
            Assert.Equal(new[] { 0 }, Shown());

            // The dialogue sets Bank: the hint hides, then the next one comes a second later.
            Lua.Run("Variable['Bank'] = true");
            Engine.RunSeconds(0.5f);
            Assert.Empty(Shown());
            Engine.RunSeconds(1f);
            Assert.Equal(new[] { 2 }, Shown());

            Lua.Run("BankLoan(0, 0)");
            var entry = _list.GetComponentsInChildren<InvestmentDisplayTemplate>().Single();
            Engine.Click(entry.transform.Find("Select").gameObject);
            Engine.RunSeconds(0.3f);
            Assert.Equal(new[] { 3 }, Shown());
            Engine.Click(entry.transform.Find("Mortgage").gameObject);
            Engine.RunSeconds(1f);
            Assert.Equal(new[] { 4 }, Shown());
            Engine.RunSeconds(6f);
            Assert.Empty(Shown());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ClosingTheStoreGivesTheHudBackAndReopeningListsEachInvestmentOnce()
        {
            BuildLevel();
            Assert.Equal(0f, _frame.alpha);
            Assert.True(_hud.activeSelf);

            Lua.Run("BankLoan(0, 0)");
            Assert.Equal(1f, _frame.alpha);
            Assert.True(_frame.blocksRaycasts);
            Assert.False(_hud.activeSelf);
            Assert.True(Engine.Click(_close.gameObject));
            Assert.Equal(0f, _frame.alpha);
            Assert.False(_frame.blocksRaycasts);
            Assert.True(_hud.activeSelf);
            Assert.False(_close.IsActive);

            Lua.Run("BankLoan(0, 0)");
            Lua.Run("BankLoan(0, 0)");
            Engine.Step();
            var entry = _list.GetComponentsInChildren<InvestmentDisplayTemplate>(true).Single();
            Assert.True(entry.gameObject.activeSelf);
            Assert.Equal("Panadería", Engine.GetField<TextMeshProUGUI>(entry, "investmentNameText").text);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
