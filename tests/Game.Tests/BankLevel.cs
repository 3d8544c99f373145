/*
 * Builds the bank scene from plain GameObjects and assets made in code, and wires private fields
 * of the game components by name through Engine.SetField. Build makes the assets first, then the
 * managers, the player and coin inventory, and the wallet. Next come the bank UI with its entry
 * template, and last the investment components, which share one settings asset. The returned
 * BankLevel keeps the handles that tests read or click. Child and Button parent a new object under
 * another, and Button also gives it an action asset.
 */
using System.Collections.Generic;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// The bank scene that the bank tests share: a player, the coin wallet, the backend client on Local, the bank store
    /// (investment list, entry template with Select and Mortgage buttons, frame, HUD, optionally a close button) and
    /// the investments with one bakery (Baker) worth 500 with a mortgage value of 300. Call Build inside Engine.Build.
    /// </summary>
    internal sealed class BankLevel
    {
        public MoneyHandler Wallet;
        public MoneyInvestmentManager Investments;
        public NPCInvestSO Baker;
        public GameObject List;
        public GameObject Hud;
        /// <summary>
        /// The CanvasGroup added to the BankUI root and handed to the store as its frame.
        /// </summary>
        public CanvasGroup Frame;
        /// <summary>
        /// Stays null when Build is called without a close button.
        /// </summary>
        public BaseElementInteractable Close;

        public static BankLevel Build(bool withCloseButton)
        {
            var level = new BankLevel();
            // TargetInventoryName matches the name of the Inventory object created below, so coins
            // go to that inventory.
            var coin = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Coin"; i.TargetInventoryName = "CoinInventory"; i.MaximumStack = 100000; });
            var baker = level.Baker = Engine.CreateAsset<NPCInvestSO>(n => n.npcName = "Baker");
            var bakery = Engine.CreateAsset<InvestmentItem>(i =>
            {
                i.ItemName = "Panadería";
                // Invest value 500 and mortgage value 300: BankTests expects the listed value
                // "300" and a wallet of 100 + 300 = 400 after mortgaging.
                i.investData = new InvestData { npc = baker, investMoney = 500, mortgageExpense = 300, dailyEarned = 40 };
            });
            // The same settings asset, listing only the bakery, goes to both InvestmentsStorage
            // and InvestController below.
            var settings = Engine.CreateAsset<InvestSettingsSO>(s => { s.investData = new List<InvestmentItem> { bakery }; s.loanInstallments = 5; s.maxLoanRate = 10; });

            new GameObject("LevelManager").AddComponent<LevelManager>();
            var api = new GameObject("ApiManager").AddComponent<ApiManager>();
            api.enviroment = Engine.CreateAsset<EnviromentSO>(e => { e.CurrentEnviroment = EnvironmentType.Local; e.SetUrls(); });
            var player = new GameObject("Player").AddComponent<Character>();
            player.CharacterType = Character.CharacterTypes.Player;
            player.PlayerID = "Player1";
            var coins = new GameObject("CoinInventory").AddComponent<Inventory>();
            coins.Persistent = false;
            // The coin inventory has a single slot.
            coins.Content = new InventoryItem[1];
            level.Wallet = new GameObject("MoneyHandler").AddComponent<MoneyHandler>();
            Engine.SetField(level.Wallet, "coinReference", coin);

            var ui = new GameObject("BankUI");
            level.Hud = new GameObject("HUD");
            level.List = Child<RectTransform>(ui, "List").gameObject;
            var template = Child<InvestmentDisplayTemplate>(ui, "Entry");
            Engine.SetField(template, "investmentImage", Child<Image>(template.gameObject, "Image"));
            // Each text field of the template gets its own TextMeshProUGUI child, named after the
            // field.
            foreach (var field in new[] { "investmentNameText", "shortDescriptionText", "longDescriptionText", "investmentValueText", "performanceText", "grossPercentageText", "investmentMorgagedText" })
            {
                Engine.SetField(template, field, Child<TextMeshProUGUI>(template.gameObject, field));
            }
            // The buttons are children named "Select" and "Mortgage"; BankTests finds them with
            // transform.Find by these names.
            Engine.SetField(template, "selectButton", Button(template.gameObject, "Select", UIEventTypes.Select));
            Engine.SetField(template, "mortgageButton", Button(template.gameObject, "Mortgage", UIEventTypes.Mortgage));
            var store = ui.AddComponent<BankStoreUIController>();
            if (withCloseButton)
            {
                level.Close = Button(ui, "CloseButton", UIEventTypes.CloseBank);
            }
            Engine.SetField(store, "investmentParent", level.List.transform);
            Engine.SetField(store, "bankStoreFrame", level.Frame = ui.AddComponent<CanvasGroup>());
            // With a close button the array holds Close and a null entry; without one it is empty.
            Engine.SetField(store, "storeButtons", withCloseButton ? new[] { level.Close, null } : new BaseElementInteractable[0]);
            Engine.SetField(store, "hud", level.Hud);
            Engine.SetField(store, "investmentDisplayTemplate", template);
            var bank = new GameObject("Bank").AddComponent<BankManager>();
            Engine.SetField(bank, "bankStoreUIController", store);

            var invest = new GameObject("Investments");
            // InvestmentsStorage, MoneyInvestmentManager and InvestController sit on one object,
            // and two of them receive the shared settings.
            Engine.SetField(invest.AddComponent<InvestmentsStorage>(), "settings", settings);
            level.Investments = invest.AddComponent<MoneyInvestmentManager>();
            Engine.SetField(invest.AddComponent<InvestController>(), "settings", settings);
            return level;
        }

        /// <summary>
        /// Makes a new GameObject with the given name, parents it under parent, and returns the
        /// component T added to it.
        /// </summary>
        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Each button gets its own new action asset carrying the given UIEventTypes value.
        /// </summary>
        public static BaseElementInteractable Button(GameObject parent, string name, UIEventTypes action)
        {
            var button = Child<BaseElementInteractable>(parent, name);
            button.SetButtonAction(Engine.CreateAsset<ButtonInteractableActionSO>(a => a.buttonAction = action));
            return button;
        }
    }
}
