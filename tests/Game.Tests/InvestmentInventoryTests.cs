/*
 * Drives the inventory's investment screens through a built scene and checks what a player sees
 * and pays. BuildLevel creates one investor per name, each with a single 500-cost item and a flat
 * market, wires the storage, manager and controller, and then runs the UI builder passed to it
 * inside the same scene build. Each test buys through the Lua function UserInvestMoneyCharacter
 * and opens the screens with ShowInvestmentOnInventory. It then acts on the screens by clicking,
 * typing or hovering. It checks the wallet, the held investment and the visible texts and labels.
 */
using System.Collections.Generic;
using System.Linq;
using GallaTix.FuryCash.Handlers;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The inventory's investment screens: the list with its contribute frame, and the card grid.</summary>
    public class InvestmentInventoryTests : GameTest
    {
        /// <summary>
        /// Filled by BuildLevel once the scene is built; the tests read the wallet and held
        /// investments through them and open the screens through the controller.
        /// </summary>
        private MoneyHandler _money;
        private MoneyInvestmentManager _manager;
        private InvestController _invest;

        /// <summary>
        /// Creates a GameObject with the given name under parent and adds T to it; the names matter
        /// because the tests look objects up again by name, as Find("MoneyInput") and
        /// transform.Find("Message") do.
        /// </summary>
        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// The click of the returned child is tied to the given UIEventTypes through a new
        /// ButtonInteractableActionSO asset, and it is named so that EntryButton and Find can reach
        /// it.
        /// </summary>
        private static BaseElementInteractable Button(GameObject parent, string name, UIEventTypes action)
        {
            var button = Child<BaseElementInteractable>(parent, name);
            button.SetButtonAction(Engine.CreateAsset<ButtonInteractableActionSO>(a => a.buttonAction = action));
            return button;
        }

        /// <summary>The wallet level, investor NPCs (one investment each) and the investment controller; then the UI.</summary>
        private void BuildLevel(string[] npcs, System.Action buildUi)
        {
            // Each name yields one NPCInvestSO and one InvestmentItem, so "Ana" gives ItemID
            // "AnaShop" and display name "Tienda de Ana". Multipliers and variance all at 100 keep
            // the market flat, and the 500 cost with a daily cap of 250 gives the numbers the
            // tests check.
            var items = npcs.Select(name =>
            {
                var npc = Engine.CreateAsset<NPCInvestSO>(n => n.npcName = name);
                return Engine.CreateAsset<InvestmentItem>(i =>
                {
                    i.ItemID = name + "Shop";
                    i.ItemName = "Tienda de " + name;
                    i.investData = new InvestData
                    {
                        npc = npc, investMoney = 500, dailyEarned = 40, moneyInventory = MoneyType.Common,
                        bearMultiplierPercent = 100, bullMultiplierPercent = 100, varianceMinPercent = 100,
                        varianceMaxPercent = 100, sellValue = 500, maxDailyContribute = 250,
                    };
                });
            }).ToList();
            // One settings asset lists every item and is handed both to the storage and to the
            // controller below.
            var settings = Engine.CreateAsset<InvestSettingsSO>(s =>
            {
                s.loanInstallments = 10;
                s.maxLoanRate = 10;
                s.investmentInventoryName = "InvestmentInventory";
                s.investData = items;
            });
            Engine.Build(() =>
            {
                _money = WalletLevel.Build().Money;
                // One scene object per name, whose DialogueActor carries the same name that the
                // tests pass to UserInvestMoneyCharacter.
                foreach (var name in npcs)
                {
                    var go = new GameObject(name);
                    go.AddComponent<DialogueActor>().actor = name;
                    go.AddComponent<InvestmentCharacter>();
                }
                // Storage, manager and controller share one GameObject; their private settings and
                // moneyHandler fields are set through Engine.SetField, so the controller works on
                // the WalletLevel wallet that the tests assert on.
                var investments = new GameObject("Investments");
                Engine.SetField(investments.AddComponent<InvestmentsStorage>(), "settings", settings);
                _manager = investments.AddComponent<MoneyInvestmentManager>();
                _invest = investments.AddComponent<InvestController>();
                Engine.SetField(_invest, "settings", settings);
                Engine.SetField(_invest, "moneyHandler", _money);
                // The UI is built inside the same Engine.Build call, so it exists alongside the
                // controller before the two frames run.
                buildUi();
            });
            Engine.RunFrames(2);
        }

        /// <summary>
        /// _list receives the spawned entries, _frame is the contribute frame and _message the
        /// confirmation shown after contributing; BuildInventoryList sets all three.
        /// </summary>
        private GameObject _list, _frame, _message;
        private InvestmentUIView _view;

        /// <summary>The investment list of the inventory: entries with select, sell and contribute, and the contribute frame.</summary>
        private void BuildInventoryList()
        {
            var ui = new GameObject("InventoryInvestments");
            _list = Child<RectTransform>(ui, "List").gameObject;
            // One template entry whose private fields are filled by name; the view gets it as
            // investmentDisplayTemplate, and the spawned copies under _list are what EntryButton
            // reads.
            var template = Child<InvestmentInventoryDisplayTemplate>(ui, "Entry");
            Engine.SetField(template, "investmentImage", Child<Image>(template.gameObject, "Image"));
            // Each of the eight text fields gets its own TextMeshProUGUI child named after the
            // field.
            foreach (var field in new[] { "investmentNameText", "shortDescriptionText", "longDescriptionText", "investmentValueText", "performanceText", "grossPercentageText", "investmentMorgagedText", "progressInvestmentText" })
            {
                Engine.SetField(template, field, Child<TextMeshProUGUI>(template.gameObject, field));
            }
            Engine.SetField(template, "progressBar", Child<Image>(template.gameObject, "ProgressBar"));
            Engine.SetField(template, "selectButton", Button(template.gameObject, "Select", UIEventTypes.Select));
            // The mortgageButton field holds the SellInvestment button, named "Sell" so that
            // EntryButton("Sell") finds it.
            Engine.SetField(template, "mortgageButton", Button(template.gameObject, "Sell", UIEventTypes.SellInvestment));
            Engine.SetField(template, "contributeButton", Button(template.gameObject, "Contribute", UIEventTypes.Contribute));

            _view = ui.AddComponent<InvestmentUIView>();
            Engine.SetField(_view, "investmentParent", _list.transform);
            Engine.SetField(_view, "bankStoreFrame", ui.AddComponent<CanvasGroup>());
            Engine.SetField(_view, "storeButtons", new BaseElementInteractable[0]);
            Engine.SetField(_view, "hud", new GameObject("HUD"));
            Engine.SetField(_view, "investmentDisplayTemplate", template);
            // The contribute frame holds the amount input, with a placeholder child, and a Confirm
            // button that carries the Buy action.
            var frame = _frame = Child<RectTransform>(ui, "ContributeFrame").gameObject;
            Engine.SetField(_view, "contributeFrame", frame.transform);
            var input = Child<TMP_InputField>(frame, "MoneyInput");
            input.placeholder = Child<TextMeshProUGUI>(input.gameObject, "Placeholder");
            Engine.SetField(_view, "moneyContributeInputField", input);
            Button(frame, "Confirm", UIEventTypes.Buy).SetActive(true);
            // The message frame shows the "Message" and "Progress" texts, a progress bar and the
            // Close button.
            var message = _message = Child<RectTransform>(ui, "MessageFrame").gameObject;
            Engine.SetField(_view, "messageContributeFrame", message.transform);
            Engine.SetField(_view, "titleText", Child<TextMeshProUGUI>(frame, "Title"));
            Engine.SetField(_view, "investmentContributeText", Child<TextMeshProUGUI>(message, "Message"));
            Engine.SetField(_view, "progressContributeText", Child<TextMeshProUGUI>(message, "Progress"));
            Engine.SetField(_view, "investmentProgressBar", Child<Image>(message, "ProgressBar"));
            Engine.SetField(_view, "closeContributeMessageButton", Button(message, "Close", UIEventTypes.CloseInvestment));
            // Prefix of the confirmation text; after 250 goes into Ana's shop the message reads
            // "Aportaste 250 \n Tienda de Ana".
            Engine.SetField(_view, "investmentContributeMessage", "Aportaste");
            Engine.SetField(ui.AddComponent<InventoryInvestmentUIController>(), "bankStoreUIController", _view);
        }

        /// <summary>
        /// GameObject.Find matches only active objects, so Find("MoneyInput") works only while the
        /// contribute frame is shown.
        /// </summary>
        private GameObject Find(string path) => GameObject.Find(path);

        /// <summary>
        /// Single throws unless exactly one entry is listed, so each use also checks the list holds
        /// one investment; the named button is then looked up among the entry's direct children.
        /// </summary>
        private GameObject EntryButton(string name) => _list.GetComponentsInChildren<InvestmentInventoryDisplayTemplate>().Single().transform.Find(name).gameObject;

        [Fact]
        public void ContributionFromTheListIsCappedAtTheDailyRoomAndTheSaleRestartsTheInvestment()
        {
            BuildLevel(new[] { "Ana" }, BuildInventoryList);
            // The purchase below takes 500 of these 800, leaving 300.
            _money.AddMoney(800);
            Lua.Run("UserInvestMoneyCharacter(\"Ana\")");
            _invest.ShowInvestmentOnInventory(true);
            // The contribute frame stays hidden until an entry's Contribute button is clicked.
            Engine.Step();
            var frame = _frame;
            Assert.False(frame.activeSelf);

            Engine.Click(EntryButton("Contribute"));
            Assert.True(frame.activeSelf);
            Assert.False(_message.activeSelf);
            // The typed 1000 is cut down to 300, the whole wallet, before the daily room applies.
            Engine.TypeText(Find("MoneyInput").GetComponent<TMP_InputField>(), "1000");
            Assert.Equal(300, _view.MoneyContributed);   // the wallet
            Engine.Click(Find("Confirm"));

            // 250 is the day's room: that much is charged and shown.
            var held = Assert.Single(_manager.DisplayCurrentInvestments());
            Assert.Equal(250, held.DailyContribute);
            // 300 − 250 = 50 stays in the wallet, and the progress text shows 250 contributed out
            // of the 250 cap.
            Assert.Equal(50, _money.CoinsQuantity);
            Assert.True(_message.activeSelf);
            Assert.Equal("Aportaste 250 \n Tienda de Ana", _message.transform.Find("Message").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("250/250", _message.transform.Find("Progress").GetComponent<TextMeshProUGUI>().text);
            // Closing the message hides both frames.
            Engine.Click(_message.transform.Find("Close").gameObject);
            Assert.False(frame.activeSelf);
            Assert.False(_message.activeSelf);

            // The day is full: a selected entry offers no contribution, only the sale.
            Engine.Step();
            Engine.Click(EntryButton("Select"));
            Assert.False(EntryButton("Contribute").activeSelf);
            // Read before the sale; afterwards the wallet must hold 50 plus this value and the
            // daily contribution must be back at 0.
            int sellValue = held.GetSellValue();
            Engine.Click(EntryButton("Sell"));
            Assert.Equal(50 + sellValue, _money.CoinsQuantity);
            Assert.Equal(InvestStates.Sold, held.InvestState);
            Assert.Equal(0, held.DailyContribute);
            // After one more step the sold investment has no entry left in the list.
            Engine.Step();
            Assert.Empty(_list.GetComponentsInChildren<InvestmentInventoryDisplayTemplate>());
            // Any exception that Engine recorded during the run fails the test.
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void CardGridSelectsTheClickedInvestmentAndShowsANameOnlyWhenSelectedOrHovered()
        {
            InvestmentUIController panel = null;
            // Two investors at 500 each, so the 1000 added below covers both purchases.
            BuildLevel(new[] { "Ana", "Luis" }, () =>
            {
                var go = new GameObject("InvestmentSection");
                // The section starts at zero alpha; its children carry the names the panel is
                // found by: a card template with name label and icon inside the grid, and a name
                // text in the info section.
                go.AddComponent<CanvasGroup>().alpha = 0f;
                var grid = Child<RectTransform>(go, "InvestmentGrid").gameObject;
                var card = Child<Button>(grid, "InvestmentCardTemplate").gameObject;
                var label = Child<RectTransform>(card, "InvestmentNameContainer").gameObject;
                Child<TextMeshProUGUI>(label, "InvestmentNameText");
                Child<Image>(card, "InvestmentIcon");
                var info = Child<RectTransform>(go, "Investment_InfoSection").gameObject;
                Child<TextMeshProUGUI>(info, "InvestmentNameText");
                panel = go.AddComponent<InvestmentUIController>();
            });
            _money.AddMoney(1000);
            Lua.Run("UserInvestMoneyCharacter(\"Ana\")");
            Lua.Run("UserInvestMoneyCharacter(\"Luis\")");
            _invest.ShowInvestmentOnInventory(true);
            Engine.RunFrames(2);

            // Only active card views count, so inactive ones in the hierarchy are left out.
            var cards = panel.GetComponentsInChildren<InvestmentCardView>().Where(c => c.gameObject.activeSelf).ToArray();
            string Label(InvestmentCardView c) => c.transform.Find("InvestmentNameContainer/InvestmentNameText").GetComponent<TextMeshProUGUI>().text;
            bool LabelShown(InvestmentCardView c) => c.transform.Find("InvestmentNameContainer").gameObject.activeSelf;
            var statsName = Find("Investment_InfoSection").transform.Find("InvestmentNameText").GetComponent<TextMeshProUGUI>();
            // Cards follow the purchase order, Ana's shop then Luis's.
            Assert.Equal(new[] { "Tienda de Ana", "Tienda de Luis" }, cards.Select(Label));
            // The items set no icon sprite, and the second card's icon Image is disabled.
            Assert.False(cards[1].transform.Find("InvestmentIcon").GetComponent<Image>().enabled);   // no sprite
            // On opening the first card is selected: only its label shows and the info section
            // names its shop.
            Assert.Equal(new[] { true, false }, cards.Select(LabelShown));   // the first is selected
            Assert.Equal("Tienda de Ana", statsName.text);

            // Clicking the second card moves the selection, and with it the shown label and the
            // info text.
            Engine.Click(cards[1].gameObject);
            Assert.Equal("Tienda de Luis", statsName.text);
            Assert.Equal(new[] { false, true }, cards.Select(LabelShown));
            // Hovering shows the first card's label next to the selected one's, and leaving hides
            // it again.
            Engine.PointerEnter(cards[0].gameObject);
            Assert.Equal(new[] { true, true }, cards.Select(LabelShown));
            Engine.PointerExit(cards[0].gameObject);
            Assert.Equal(new[] { false, true }, cards.Select(LabelShown));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
