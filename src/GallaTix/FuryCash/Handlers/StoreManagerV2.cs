/*
 * Runs a shop panel with buy and sell modes. It opens through ShowStore, ShowWithStorageData or a
 * Lua function of the same name, shows a decision frame, and on a mode choice builds item cards
 * from the storage asset (buy) or from the player inventory (sell). Clicking a card stores its
 * unit price and quantity bounds, and confirming moves money through MoneyHandler and items
 * through ItemPicker or an inventory event. The store currency and the current day are shared by
 * pricing, wallet reads and the common or orc presentation, and the day changes only on Night
 * events. Inspector references that are missing are looked up by child name before listeners are
 * wired, and again every time the store opens.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GallaTix.FuryCash.UI;
using MoreMountains.InventoryEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;
using MoreMountains.TopDownEngine;
using GallaTix.FuryCash.Gameplay;


namespace GallaTix.FuryCash.Handlers
{
    /// <summary>
    /// Store manager for Store Panel_V2.
    /// The inspector references mapped from the prefab are:
    /// - Store Panel_V2 -> storeGameObject
    /// - StoreDecisionFrame -> decisionFrame
    /// - Buy/Sell_ItemsPanel -> itemsPanel
    /// - StoreAlertPanel -> alertPanel
    /// - DiomerLogo -> commonSloganText
    /// - StoreItemInventory_Grid -> itemsContainer
    /// - ItemInfoPanel, StorePromptContainer, ConfirmationButtons -> selected item, prompt and decision controls
    /// - CommonMoneyCounter, OrcMoneyCounter -> TMP_Text money counters
    /// </summary>
    public class StoreManagerV2 : MonoBehaviour, MMEventListener<TimeOfDayEvent>
    {
        /// <summary>
        /// ItemID of the only catalogue entry that gets special handling: it is hidden once bought
        /// or owned, and each selected unit delivers IrrigationSystemPurchaseQuantity items.
        /// </summary>
        private const string IrrigationSystemItemId = "Cash_IrrigationSystem";
        /// <summary>
        /// Units given per selected unit of the irrigation item, so a selected quantity of 3 adds 6
        /// to the inventory while the price is still charged for 3.
        /// </summary>
        private const int IrrigationSystemPurchaseQuantity = 2;
        /// <summary>
        /// Upper bound for a buy quantity. It is also the AvailableQuantity given to every buy
        /// card.
        /// </summary>
        private const int DefaultBuyMaxQuantity = 99;

        [Header("Items")]
        [SerializeField] private StorageSettingsSO storageSettings;

        [Header("Store Identity")]
        [SerializeField] private string luaFunctionName = "ShowStore";
        [SerializeField] private string decisionPromptText = "¿Qué quieres hacer?";
        [SerializeField] private string buyPromptText = "¿Qué quieres comprar?";
        [SerializeField] private string sellPromptText = "¿Qué quieres vender?";
        [SerializeField] private string buyActionText = "Comprar";
        [SerializeField] private string sellActionText = "Vender";
        [SerializeField] private string notEnoughMoneyText = "No tienes suficiente dinero";
        [SerializeField] private string purchaseMessagePrefix = "Compraste";
        [SerializeField] private string saleMessagePrefix = "Vendiste";
        /// <summary>
        /// ItemIDs that CanSellItem refuses, so these items never show up in sell mode.
        /// </summary>
        [SerializeField] private List<string> restrictedInventoryItems = new List<string>();

        [Header("UI")]
        [SerializeField] private GameObject storeGameObject;
        [SerializeField] private GameObject decisionFrame;
        [SerializeField] private GameObject itemsPanel;
        [SerializeField] private GameObject alertPanel;
        [SerializeField] private GameObject commonMoneyCounterRoot;
        [SerializeField] private GameObject orcMoneyCounterRoot;
        [SerializeField] private GameObject commonStoreLogoRoot;
        [SerializeField] private GameObject orcStoreLogoRoot;
        [SerializeField] private Transform itemsContainer;
        [SerializeField] private StoreItemCardV2 itemCardTemplate;

        [SerializeField] private Button buyModeButton;
        [SerializeField] private Button sellModeButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button closeItemsButton;
        [SerializeField] private Button closeAlertButton;
        [SerializeField] private Button confirmButton;
        [SerializeField] private Button plusButton;
        [SerializeField] private Button minusButton;
        /// <summary>
        /// Shown or hidden on each Show according to hideForgeButton. No click handler is attached
        /// to it here.
        /// </summary>
        [SerializeField] private BaseElementInteractable forgeButton;
        [SerializeField] private BaseElementInteractable buyModeInteractable;
        [SerializeField] private BaseElementInteractable sellModeInteractable;
        [SerializeField] private BaseElementInteractable closeInteractable;
        [SerializeField] private BaseElementInteractable closeItemsInteractable;
        [SerializeField] private BaseElementInteractable closeAlertInteractable;
        [SerializeField] private BaseElementInteractable confirmInteractable;
        [SerializeField] private BaseElementInteractable plusInteractable;
        [SerializeField] private BaseElementInteractable minusInteractable;

        [Header("Text")]
        [SerializeField] private TMP_Text decisionQuestionText;
        [SerializeField] private TMP_Text storePromptText;
        [SerializeField] private TMP_Text sloganText;
        [SerializeField] private TMP_Text commonSloganText;
        [SerializeField] private TMP_Text orcSloganText;
        [SerializeField] private TMP_Text selectedItemNameText;
        [SerializeField] private TMP_Text selectedItemDescriptionText;
        [SerializeField] private TMP_Text selectedItemPriceText;
        [SerializeField] private TMP_Text selectedItemQuantityText;
        [SerializeField] private TMP_Text commonMoneyText;
        [SerializeField] private TMP_Text orcMoneyText;
        [SerializeField] private TMP_Text confirmButtonText;
        [SerializeField] private TMP_Text alertMessageText;
        [SerializeField] private TMP_Text alertItemNameText;
        [SerializeField] private TMP_Text alertItemQuantityText;
        [SerializeField] private GameObject alertItemQuantityBackground;
        [SerializeField] private Image selectedItemIcon;
        [SerializeField] private Image alertItemIcon;

        [Header("Handlers")]
        [SerializeField] private MoneyHandler moneyHandler;
        [SerializeField] private InputManager inputManager;
        [SerializeField] private ItemPicker itemPicker;
        [SerializeField] private UI_Quests questAlert;
        [SerializeField] private Inventory playerInventory;
        /// <summary>
        /// When true, Show hides the forge interactable and its GameObject.
        /// </summary>
        [SerializeField] private bool hideForgeButton;
        [SerializeField] private CharacterOutfitStateSO outfitState;

        [Header("Slogans")]
        [SerializeField] private StoreSlogansSO sloganData;
        [SerializeField] private OrcStoreSlogansSO orcSloganData;

        [Header("Sound Effects")]
        [SerializeField] private AudioSource soundEffectsAudioSource;
        [SerializeField] private AudioClip storeOpenSfx;
        [SerializeField] private AudioClip buttonClickSfx;
        [SerializeField] private AudioClip storeCloseSfx;
        [SerializeField] private AudioClip purchaseSuccessSfx;
        [SerializeField] private AudioClip notEnoughMoneySfx;

        [Header("Purchase Feedback")]
        [SerializeField] private AudioSource purchaseAudioSource;
        [SerializeField] private AudioClip purchaseSfx;
        [SerializeField] private MMFeedbacks purchaseFeedback;

        [Header("Currency Counter Visibility")]
        [SerializeField] private bool restrictOrcCounterToLevel3Scene = true;
        [SerializeField] private string level3SceneNameToken = "Level3";

        /// <summary>
        /// Cards cloned from itemCardTemplate for the current mode. Each one has HandleCardClicked
        /// attached until ClearCards detaches it and destroys the card.
        /// </summary>
        private readonly List<StoreItemCardV2> _spawnedCards = new List<StoreItemCardV2>();
        /// <summary>
        /// ItemIDs of irrigation purchases made while this component exists. It is never cleared,
        /// so a bought irrigation item stays off the buy list for the rest of the component's life
        /// even if the player no longer owns one.
        /// </summary>
        private readonly HashSet<string> _hiddenPurchasedStoreItems = new HashSet<string>();
        /// <summary>
        /// Storage asset the catalogue and pricing currently read from. It is null until
        /// SetStorageData gets a non-null asset, and EnsureStorageDataInitialized treats null as a
        /// request to fall back to storageSettings.
        /// </summary>
        private StorageSettingsSO _currentStorageData;
        /// <summary>
        /// Catalogue with null entries and entries without an item already removed, so buy code can
        /// dereference item without checks.
        /// </summary>
        private StoreItemData[] _storeItems = new StoreItemData[0];
        private MoneyType _storeCurrency;
        private StoreType _storeType;
        private StoreItemData _selectedItemData;
        private int _selectedQuantity = 1;
        private int _selectedUnitPrice;
        private int _selectedMaxQuantity = 1;
        /// <summary>
        /// Index of the slogan shown last, -1 before the first rotation. The common and orc lists
        /// share this value.
        /// </summary>
        private int _lastSloganIndex = -1;
        /// <summary>
        /// Day passed to the pricing calculators. It stays 0 until the first Night event arrives.
        /// </summary>
        private int _currentDay;
        /// <summary>
        /// Guards against attaching the same handlers twice, and lets UnregisterListeners skip work
        /// when nothing was attached.
        /// </summary>
        private bool _listenersRegistered;

        /// <summary>
        /// Resolves references and hides every panel before any OnEnable wiring, so the store
        /// starts closed. It then loads the inspector storage asset, which sets the currency that
        /// RefreshCurrencyPresentation reads.
        /// </summary>
        private void Awake()
        {
            ResolveMissingReferences();
            SetActive(storeGameObject, false);
            SetActive(decisionFrame, false);
            SetActive(itemsPanel, false);
            SetActive(alertPanel, false);
            SetStorageData(storageSettings);
            RefreshCurrencyPresentation();
        }

        /// <summary>
        /// OnEnable runs after Awake on the same object, so RegisterListeners sees the references
        /// that ResolveMissingReferences found.
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening<TimeOfDayEvent>();
            RegisterLuaFunction();
            RegisterListeners();
        }

        /// <summary>
        /// Mirrors OnEnable, so a disabled store stops receiving day changes, its Lua entry point
        /// and button clicks.
        /// </summary>
        private void OnDisable()
        {
            this.MMEventStopListening<TimeOfDayEvent>();
            UnregisterLuaFunction();
            UnregisterListeners();
        }

        /// <summary>
        /// Parameterless entry point, and the method that RegisterLuaFunction exposes to dialogue
        /// Lua.
        /// </summary>
        public void ShowStore()
        {
            Show();
        }

        /// <summary>
        /// Replaces the active catalogue and currency before opening. Because _currentStorageData
        /// is then set, Show's EnsureStorageDataInitialized keeps it. A null argument leaves it
        /// null, so Show falls back to storageSettings.
        /// </summary>
        public void ShowWithStorageData(StorageSettingsSO storageData)
        {
            SetStorageData(storageData);
            Show();
        }

        /// <summary>
        /// Opens the store on the decision frame. Every open resolves references again and rewires
        /// listeners, because controls found late would otherwise stay unwired behind the
        /// _listenersRegistered guard.
        /// </summary>
        public void Show()
        {
            ResolveMissingReferences();
            RefreshListeners();
            // Must come before RotateSlogan, because the choice between orc and common slogans
            // depends on _storeCurrency, which is set here.
            EnsureStorageDataInitialized();
            RefreshCurrencyPresentation();
            // The store panel check comes after this, so the slogan and wallet texts are updated
            // even when the panel is missing.
            RotateSlogan();
            RefreshWalletText();

            if (storeGameObject == null)
            {
                Debug.LogWarning($"{nameof(StoreManagerV2)} on {name} cannot open because Store Panel_V2 is missing.", this);
                return;
            }

            // Disables gameplay input detection while the store is open. Hide turns it back on.
            if (inputManager != null)
            {
                inputManager.InputDetectionActive = false;
            }

            // Leaves no mode chosen, so confirm does nothing until a mode button is pressed.
            // ClearSelection also disables confirm, plus and minus.
            _storeType = StoreType.None;
            ClearSelection();

            SetActive(storeGameObject, true);
            SetActive(decisionFrame, true);
            SetActive(itemsPanel, false);
            SetActive(alertPanel, false);
            RefreshCurrencyPresentation();

            if (decisionQuestionText != null)
            {
                decisionQuestionText.text = decisionPromptText;
            }

            // Sets the interactable's own state and the GameObject's active flag together, so the
            // forge control is both hidden and not clickable.
            if (forgeButton != null)
            {
                forgeButton.SetActive(!hideForgeButton);
                forgeButton.gameObject.SetActive(!hideForgeButton);
            }

            // The open sound plays last, after the tutorial event and the StoreOpens game event
            // have been triggered. Hide raises the matching pair.
            MinigameTutorialEvent.Trigger(MinigameTutorialType.ShowInstructions);

            MMGameEvent.Trigger("StoreOpens");
            PlaySound(storeOpenSfx);
        }

        /// <summary>
        /// A null asset resets to the common currency with an empty catalogue rather than keeping
        /// the previous items. RefreshCurrencyPresentation runs on both paths, because the currency
        /// may have changed.
        /// </summary>
        public void SetStorageData(StorageSettingsSO storageData)
        {
            if (storageData == null)
            {
                _currentStorageData = null;
                _storeCurrency = MoneyType.Common;
                _storeItems = new StoreItemData[0];
                RefreshCurrencyPresentation();
                return;
            }

            _currentStorageData = storageData;
            _storeCurrency = storageData.storeMoney;
            // Drops null entries and entries without an InventoryItem. A catalogue of [A, null,
            // {item = null}] becomes [A].
            _storeItems = storageData.items != null
                ? storageData.items
                    .Where(item => item != null && item.item != null)
                    .ToArray()
                : new StoreItemData[0];
            RefreshCurrencyPresentation();
        }

        /// <summary>
        /// Switches to the items panel and rebuilds cards for the chosen mode. The selection is
        /// cleared first, so a price or quantity from the other mode never carries over.
        /// </summary>
        private void SetMode(StoreType storeType)
        {
            _storeType = storeType;
            ClearSelection();

            SetActive(decisionFrame, false);
            SetActive(itemsPanel, true);
            SetActive(alertPanel, false);

            if (storePromptText != null)
            {
                storePromptText.text = storeType == StoreType.Buy ? buyPromptText : sellPromptText;
            }

            if (confirmButtonText != null)
            {
                confirmButtonText.text = storeType == StoreType.Buy ? buyActionText : sellActionText;
            }

            PopulateItems();
            RefreshWalletText();
        }

        /// <summary>
        /// Destroys the previous cards, then clones one card per line from the buy or sell
        /// enumerator. The lines are produced lazily, so sell lines read the inventory at the
        /// moment of the rebuild.
        /// </summary>
        private void PopulateItems()
        {
            ClearCards();

            // With no container or template, this returns after the cards are cleared, leaving an
            // empty grid.
            if (itemsContainer == null || itemCardTemplate == null)
            {
                return;
            }

            foreach (StoreLine line in _storeType == StoreType.Buy ? GetBuyLines() : GetSellLines())
            {
                // Instantiate copies the template's active state. The template is deactivated
                // below after the first build, so later clones start inactive.
                StoreItemCardV2 card = Instantiate(itemCardTemplate, itemsContainer);
                card.Bind(line.ItemData, line.UnitPrice, line.AvailableQuantity);
                // Detached again in ClearCards before the card is destroyed.
                card.Clicked += HandleCardClicked;
                // Activates the clone explicitly, because the template it was copied from may be
                // inactive.
                card.gameObject.SetActive(true);
                _spawnedCards.Add(card);
            }

            // Keeps the template itself out of the grid, so only the bound clones are visible and
            // clickable.
            itemCardTemplate.gameObject.SetActive(false);
        }

        /// <summary>
        /// Yields one line per catalogue entry except an irrigation item that is hidden. Each line
        /// is priced for the current currency and day and offers up to DefaultBuyMaxQuantity.
        /// </summary>
        private IEnumerable<StoreLine> GetBuyLines()
        {
            for (int i = 0; i < _storeItems.Length; i++)
            {
                StoreItemData itemData = _storeItems[i];
                if (ShouldHideStoreItem(itemData))
                {
                    continue;
                }

                // Prices are fixed at this point. Cards keep this price until the next rebuild,
                // even if the day changes while they are shown.
                yield return new StoreLine(
                    itemData,
                    GetStorePrice(itemData),
                    DefaultBuyMaxQuantity);
            }
        }

        /// <summary>
        /// Yields one line per distinct sellable ItemID in the player inventory. It yields nothing
        /// when there is no inventory or no content array.
        /// </summary>
        private IEnumerable<StoreLine> GetSellLines()
        {
            if (playerInventory == null)
            {
                yield break;
            }

            InventoryItem[] inventoryContent = playerInventory.Content;
            if (inventoryContent == null)
            {
                yield break;
            }

            // The inventory may hold the same ItemID in several slots. Only the first slot
            // produces a line, and its quantity comes from GetQuantity for the whole ID.
            HashSet<string> emittedItemIds = new HashSet<string>();
            for (int i = 0; i < inventoryContent.Length; i++)
            {
                InventoryItem item = inventoryContent[i];
                if (!CanSellItem(item) || emittedItemIds.Contains(item.ItemID))
                {
                    continue;
                }

                emittedItemIds.Add(item.ItemID);
                // A temporary wrapper with only item set, so selling goes through the same
                // GetStorePrice path as buying.
                StoreItemData itemData = new StoreItemData
                {
                    item = item
                };

                // Max guards against a negative reported quantity. A zero here still gives a card
                // with a max quantity of 1 (see CalculateMaxQuantity).
                int availableQuantity = Mathf.Max(0, playerInventory.GetQuantity(item.ItemID));
                yield return new StoreLine(
                    itemData,
                    GetStorePrice(itemData),
                    availableQuantity);
            }
        }

        /// <summary>
        /// Highlights the clicked card and clears every other highlight, then copies the card's
        /// price and bounds into the selection state the confirm path reads.
        /// </summary>
        private void HandleCardClicked(StoreItemCardV2 card)
        {
            if (card == null || card.ItemData == null || card.ItemData.item == null)
            {
                return;
            }

            PlayButtonClickSound();

            // Compares by reference, so exactly the clicked card ends up selected.
            for (int i = 0; i < _spawnedCards.Count; i++)
            {
                if (_spawnedCards[i] != null)
                {
                    _spawnedCards[i].SetSelected(_spawnedCards[i] == card);
                }
            }

            _selectedItemData = card.ItemData;
            _selectedUnitPrice = card.UnitPrice;
            // Must follow the price assignment, because CalculateMaxQuantity divides the wallet by
            // _selectedUnitPrice.
            _selectedMaxQuantity = CalculateMaxQuantity(card);
            // Always yields 1, since _selectedMaxQuantity is at least 1.
            _selectedQuantity = Mathf.Clamp(1, 1, _selectedMaxQuantity);
            UpdateSelectionView();
        }

        /// <summary>
        /// Sell mode allows up to the card's stock. Buy mode allows as many units as the wallet
        /// covers, within 1 and DefaultBuyMaxQuantity. For example, a wallet of 250 at a price of
        /// 30 gives 250/30 = 8.
        /// </summary>
        private int CalculateMaxQuantity(StoreItemCardV2 card)
        {
            if (_storeType == StoreType.Sell)
            {
                // At least 1, even for a card with no stock. SellSelectedItem then clamps to what
                // the inventory really holds.
                return Mathf.Max(1, card.AvailableQuantity);
            }

            if (_selectedUnitPrice <= 0)
            {
                return 1;
            }

            // A wallet below one unit price gives 0 here, which the clamp raises to 1. An
            // unaffordable item can still be selected, and BuySelectedItem then answers with the
            // not-enough-money alert.
            int walletBalance = GetCurrentWalletBalance();
            return Mathf.Clamp(walletBalance / _selectedUnitPrice, 1, DefaultBuyMaxQuantity);
        }

        /// <summary>
        /// Moves the selected quantity by delta within 1 and _selectedMaxQuantity, so repeated
        /// clicks at either end change nothing. It does nothing when nothing is selected.
        /// </summary>
        private void AdjustQuantity(int delta)
        {
            if (_selectedItemData == null)
            {
                return;
            }

            _selectedQuantity = Mathf.Clamp(_selectedQuantity + delta, 1, _selectedMaxQuantity);
            UpdateSelectionView();
        }

        /// <summary>
        /// Dispatches to buy or sell by the current mode. In StoreType.None only the click sound
        /// plays.
        /// </summary>
        private void ConfirmSelectedItem()
        {
            if (_selectedItemData == null || _selectedItemData.item == null)
            {
                return;
            }

            PlayButtonClickSound();

            if (_storeType == StoreType.Buy)
            {
                BuySelectedItem();
                return;
            }

            if (_storeType == StoreType.Sell)
            {
                SellSelectedItem();
            }
        }

        /// <summary>
        /// Buys the selection at unit price times selected quantity. Money is deducted before the
        /// items are delivered. After a purchase the grid is rebuilt, so a bought irrigation item
        /// disappears from the list.
        /// </summary>
        private void BuySelectedItem()
        {
            int totalPrice = GetTotalSelectedPrice();
            // The balance is read again at confirm time, because the wallet may have changed since
            // the max quantity was computed.
            if (totalPrice > GetCurrentWalletBalance())
            {
                PlaySound(notEnoughMoneySfx);
                ShowAlert(notEnoughMoneyText, _selectedItemData, _selectedQuantity);
                return;
            }

            // Zero-priced selections deduct nothing, because TakeMoney ignores non-positive
            // amounts.
            TakeMoney(totalPrice);
            // The irrigation item delivers twice the selected quantity. Every other item delivers
            // the selected quantity.
            PickStoreItem(_selectedItemData, GetActualPurchaseQuantity(_selectedItemData, _selectedQuantity));
            PlayPurchaseFeedback();
            // Must run before PopulateItems below, so the rebuilt buy list already excludes the
            // item.
            HidePurchasedStoreItem(_selectedItemData);

            UnlockOutfitIfNeeded(_selectedItemData.item);
            ShowQuestMessage($"{purchaseMessagePrefix}: {_selectedItemData.item.ItemName}", 2f);

            // The badge shows the selected quantity, which for the irrigation item is half of what
            // was delivered.
            ShowAlert(purchaseMessagePrefix, _selectedItemData, _selectedQuantity);
            PopulateItems();
            RefreshWalletText();
        }

        /// <summary>
        /// Sells up to the selected quantity, limited by the stock held at confirm time. For
        /// example, with 5 selected but only 3 left, the payout is 3 times the unit price and 3
        /// items are removed.
        /// </summary>
        private void SellSelectedItem()
        {
            InventoryItem item = _selectedItemData.item;
            // Uses the live inventory count rather than the card's stock, because the inventory
            // may have changed since the cards were built.
            int availableQuantity = playerInventory != null ? playerInventory.GetQuantity(item.ItemID) : 0;
            int quantityToRemove = Mathf.Min(_selectedQuantity, availableQuantity);

            // With nothing left to sell, the list is rebuilt and the selection dropped, and no
            // money or items move.
            if (quantityToRemove <= 0)
            {
                PopulateItems();
                ClearSelection();
                return;
            }

            // The payout is the unit price times the quantityToRemove items that leave the inventory.
            AddMoney(Mathf.Max(0, _selectedUnitPrice) * quantityToRemove);
            // The inventory applies this Pick with a negative quantity and removes the items, with
            // the store as the source.
            TriggerInventoryDelta(item, -quantityToRemove);

            ShowQuestMessage($"{saleMessagePrefix}: {item.ItemName}", 2f);
            ShowAlert(saleMessagePrefix, _selectedItemData, quantityToRemove);
            PopulateItems();
            RefreshWalletText();
        }

        /// <summary>
        /// Writes the selection into the info panel and sets confirm, plus and minus. With no
        /// selection every text is emptied and all three are disabled.
        /// </summary>
        private void UpdateSelectionView()
        {
            InventoryItem item = _selectedItemData != null ? _selectedItemData.item : null;
            bool hasSelection = item != null;

            SetText(selectedItemNameText, hasSelection ? item.ItemName : string.Empty);
            SetText(selectedItemDescriptionText, hasSelection ? GetItemDescription(item) : string.Empty);
            // Shows the total for the chosen quantity, not the unit price. For example, 3 units at
            // 40 show as $120.
            SetText(selectedItemPriceText, hasSelection ? FormatPrice(GetTotalSelectedPrice()) : string.Empty);
            SetText(selectedItemQuantityText, hasSelection ? FormatNumber(_selectedQuantity) : string.Empty);

            if (selectedItemIcon != null)
            {
                selectedItemIcon.sprite = hasSelection ? item.Icon : null;
                selectedItemIcon.enabled = selectedItemIcon.sprite != null;
            }

            SetButtonInteractable(confirmButton, confirmInteractable, hasSelection);
            // Plus is enabled only below the max and minus only above 1, matching the clamp in
            // AdjustQuantity.
            SetButtonInteractable(plusButton, plusInteractable, hasSelection && _selectedQuantity < _selectedMaxQuantity);
            SetButtonInteractable(minusButton, minusInteractable, hasSelection && _selectedQuantity > 1);
        }

        /// <summary>
        /// Drops the highlight on every card and resets the selection to its empty defaults, then
        /// refreshes the info panel.
        /// </summary>
        private void ClearSelection()
        {
            for (int i = 0; i < _spawnedCards.Count; i++)
            {
                if (_spawnedCards[i] != null)
                {
                    _spawnedCards[i].SetSelected(false);
                }
            }

            _selectedItemData = null;
            _selectedUnitPrice = 0;
            _selectedQuantity = 1;
            _selectedMaxQuantity = 1;
            UpdateSelectionView();
        }

        /// <summary>
        /// Shows the alert panel over the items panel. The message, item name and icon come from
        /// the arguments, and the quantity badge appears only for more than one item.
        /// </summary>
        private void ShowAlert(string message, StoreItemData itemData, int quantity)
        {
            SetActive(alertPanel, true);
            SetText(alertMessageText, message);

            InventoryItem item = itemData != null ? itemData.item : null;
            SetText(alertItemNameText, item != null ? item.ItemName : string.Empty);
            // For a quantity of 1 the badge text is emptied and its background hidden.
            bool showQuantityBadge = quantity > 1;
            SetText(alertItemQuantityText, showQuantityBadge ? FormatNumber(quantity) : string.Empty);
            SetActive(alertItemQuantityBackground, showQuantityBadge);

            if (alertItemIcon != null)
            {
                alertItemIcon.sprite = item != null ? item.Icon : null;
                alertItemIcon.enabled = alertItemIcon.sprite != null;
            }
        }

        private void CloseAlert()
        {
            PlayButtonClickSound();
            SetActive(alertPanel, false);
        }

        /// <summary>
        /// Goes back from the items panel to the decision frame. Cards are destroyed and the mode
        /// is reset, so a later mode choice rebuilds everything.
        /// </summary>
        private void ReturnToDecisionFrame()
        {
            PlayButtonClickSound();
            ClearCards();
            ClearSelection();
            _storeType = StoreType.None;

            SetActive(alertPanel, false);
            SetActive(itemsPanel, false);
            SetActive(decisionFrame, true);

            if (decisionQuestionText != null)
            {
                decisionQuestionText.text = decisionPromptText;
            }
        }

        /// <summary>
        /// Closes the whole store panel. The inner panels are left as they are, because Show sets
        /// each of them again on the next open.
        /// </summary>
        private void Hide()
        {
            PlaySound(storeCloseSfx);

            // Undoes the input suspension made in Show.
            if (inputManager != null)
            {
                inputManager.InputDetectionActive = true;
            }

            ClearCards();
            ClearSelection();
            SetActive(storeGameObject, false);
            MinigameTutorialEvent.Trigger(MinigameTutorialType.HideInstructions);

            MMGameEvent.Trigger("StoreCloses");
        }

        /// <summary>
        /// An inventory item is sellable when it has an ID and a name, is not listed in
        /// restrictedInventoryItems, is not an outfit, and has a positive store price.
        /// </summary>
        private bool CanSellItem(InventoryItem item)
        {
            if (item == null || string.IsNullOrEmpty(item.ItemID) || string.IsNullOrEmpty(item.ItemName))
            {
                return false;
            }

            if (restrictedInventoryItems != null && restrictedInventoryItems.Contains(item.ItemID))
            {
                return false;
            }

            // Outfits are never offered for sale.
            if (item is OutfitInventoryItem)
            {
                return false;
            }

            // Items priced at 0 or below are excluded, so no sell card ever pays nothing per unit.
            return item.PrizeInStore > 0;
        }

        /// <summary>
        /// Only the irrigation item can be hidden. It is hidden after being bought here or while
        /// the player holds at least one.
        /// </summary>
        private bool ShouldHideStoreItem(StoreItemData itemData)
        {
            if (!IsIrrigationSystemItem(itemData))
            {
                return false;
            }

            return _hiddenPurchasedStoreItems.Contains(itemData.item.ItemID)
                || PlayerOwnsItem(itemData.item.ItemID);
        }

        /// <summary>
        /// Records only irrigation purchases. Other items stay in the catalogue after being bought.
        /// </summary>
        private void HidePurchasedStoreItem(StoreItemData itemData)
        {
            if (IsIrrigationSystemItem(itemData))
            {
                _hiddenPurchasedStoreItems.Add(itemData.item.ItemID);
            }
        }

        /// <summary>
        /// False without an inventory reference, so ownership then never hides the item.
        /// </summary>
        private bool PlayerOwnsItem(string itemId)
        {
            return playerInventory != null && playerInventory.GetQuantity(itemId) > 0;
        }

        /// <summary>
        /// Matches by exact ItemID against IrrigationSystemItemId and is null-safe for both the
        /// entry and its item.
        /// </summary>
        private bool IsIrrigationSystemItem(StoreItemData itemData)
        {
            return itemData != null
                && itemData.item != null
                && itemData.item.ItemID == IrrigationSystemItemId;
        }

        /// <summary>
        /// Multiplies the selection by the units per purchase: 2 for the irrigation item, 1 for
        /// anything else. The result is never below 1.
        /// </summary>
        private int GetActualPurchaseQuantity(StoreItemData itemData, int selectedQuantity)
        {
            int unitsPerPurchase = IsIrrigationSystemItem(itemData)
                ? IrrigationSystemPurchaseQuantity
                : 1;

            return Mathf.Max(1, selectedQuantity * unitsPerPurchase);
        }

        /// <summary>
        /// Returns 0 for an empty entry. Otherwise the inflation controller's price is used when it
        /// reports one, and the legacy calculation when it does not.
        /// </summary>
        private int GetStorePrice(StoreItemData itemData)
        {
            if (itemData == null || itemData.item == null)
            {
                return 0;
            }

            // Passes the item's base store price, the store currency, the storage asset's
            // inflation profile (null when no asset is set) and the current day.
            if (Level3InflationController.TryGetPrice(
                itemData.item.PrizeInStore,
                _storeCurrency,
                true,
                _currentStorageData != null ? _currentStorageData.inflationProfile : null,
                _currentDay,
                out int resolvedPrice))
            {
                return resolvedPrice;
            }

            return GetLegacyStorePrice(itemData.item.PrizeInStore);
        }

        /// <summary>
        /// Computes a price in common currency first. For an orc store with a non-zero orc
        /// multiplier, that price is then converted.
        /// </summary>
        private int GetLegacyStorePrice(int basePrice)
        {
            // The store's money multiplier is 0 when no storage asset is set.
            int legacyPrice = Level3InflationPriceCalculator.GetLegacyPrice(
                basePrice,
                _currentDay,
                MoneyType.Common,
                true,
                _currentStorageData != null ? _currentStorageData.moneyScalizerMultiplier : 0f);

            // A common store, a missing asset or an orc multiplier of 0 returns the legacy price
            // unchanged. The zero check also keeps the division below from failing.
            if (_storeCurrency != MoneyType.Orc || _currentStorageData == null || _currentStorageData.orcItemPrizeMultiplier == 0)
            {
                return legacyPrice;
            }

            // Integer division truncates before the scaling. For example, a legacy price of 250
            // with orc multiplier 100 and scaling 3 gives 250/100 = 2, then 2 × 3 = 6.
            return (legacyPrice / _currentStorageData.orcItemPrizeMultiplier) * _currentStorageData.itemScalizationMultiplier;
        }

        /// <summary>
        /// A negative unit price counts as 0 and a quantity below 1 counts as 1, so the total is
        /// never negative.
        /// </summary>
        private int GetTotalSelectedPrice()
        {
            return Mathf.Max(0, _selectedUnitPrice) * Mathf.Max(1, _selectedQuantity);
        }

        /// <summary>
        /// Reads the balance of the store's currency. Without a MoneyHandler it is 0, so any item
        /// with a positive price fails the buy check.
        /// </summary>
        private int GetCurrentWalletBalance()
        {
            if (moneyHandler == null)
            {
                return 0;
            }

            return _storeCurrency == MoneyType.Orc
                ? moneyHandler.OrcCoinsQuantity
                : moneyHandler.CoinsQuantity;
        }

        /// <summary>
        /// Deducts from the wallet that matches the store currency and tags the change with the
        /// store as its source. A missing handler or an amount of 0 or less changes nothing.
        /// </summary>
        private void TakeMoney(int amount)
        {
            if (moneyHandler == null || amount <= 0)
            {
                return;
            }

            if (_storeCurrency == MoneyType.Orc)
            {
                moneyHandler.LessOrcMoney(amount, ItemSourceType.Store);
            }
            else
            {
                moneyHandler.LessMoney(amount, ItemSourceType.Store);
            }
        }

        /// <summary>
        /// Credits the wallet that matches the store currency, with the store as the source. A
        /// missing handler or an amount of 0 or less is ignored.
        /// </summary>
        private void AddMoney(int amount)
        {
            if (moneyHandler == null || amount <= 0)
            {
                return;
            }

            if (_storeCurrency == MoneyType.Orc)
            {
                moneyHandler.AddOrcMoney(amount, ItemSourceType.Store);
            }
            else
            {
                moneyHandler.AddMoney(amount, ItemSourceType.Store);
            }
        }

        /// <summary>
        /// Delivers items through the shared ItemPicker by setting its item and quantity and
        /// picking. Without a picker or an item, nothing is delivered, while the money taken before
        /// this call stays taken.
        /// </summary>
        private void PickStoreItem(StoreItemData itemData, int quantity)
        {
            if (itemPicker == null || itemData == null || itemData.item == null)
            {
                return;
            }

            // The picker's own Quantity and RemainingQuantity are saved so they can be restored
            // afterwards.
            int previousQuantity = itemPicker.Quantity;
            int previousRemainingQuantity = itemPicker.RemainingQuantity;

            try
            {
                itemPicker.Item = itemData.item;
                itemPicker.Quantity = quantity;
                itemPicker.Initialization();
                itemPicker.Pick();
            }
            finally
            {
                // Restored in finally, so the picker's settings come back even if Initialization
                // or Pick throws.
                itemPicker.Quantity = previousQuantity;
                itemPicker.RemainingQuantity = previousRemainingQuantity;
            }
        }

        /// <summary>
        /// Sends a Pick event addressed to the player inventory by its name, with the store as the
        /// source. Nothing is sent without an item or an inventory.
        /// </summary>
        private void TriggerInventoryDelta(InventoryItem item, int quantity)
        {
            if (item == null || playerInventory == null)
            {
                return;
            }

            MMInventoryEvent.Trigger(
                MMInventoryEventType.Pick,
                null,
                playerInventory.name,
                item,
                quantity,
                0,
                GetPlayerID(),
                ItemSourceType.Store);
        }

        /// <summary>
        /// Uses the first player registered with LevelManager, and falls back to the literal ID
        /// below when there is no manager or no player.
        /// </summary>
        private string GetPlayerID()
        {
            if (MMSingleton<LevelManager>.Instance != null &&
                MMSingleton<LevelManager>.Instance.Players != null &&
                MMSingleton<LevelManager>.Instance.Players.Count > 0 &&
                MMSingleton<LevelManager>.Instance.Players[0] != null)
            {
                return MMSingleton<LevelManager>.Instance.Players[0].PlayerID;
            }

            // Default used when no player is registered.
            return "Player1";
        }

        /// <summary>
        /// Unlocks the outfit tied to a purchased outfit item. Other item types, a missing outfit
        /// state or an empty outfit ID do nothing.
        /// </summary>
        private void UnlockOutfitIfNeeded(InventoryItem item)
        {
            if (!(item is OutfitInventoryItem outfitItem) || outfitState == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(outfitItem.OutfitId))
            {
                return;
            }

            // The saver is initialized for the logged-in user on every unlock, before the ID is
            // stored.
            outfitState.InitializeSaver(ManagerLogin.UserEmail);
            outfitState.Unlock(outfitItem.OutfitId);
        }

        /// <summary>
        /// Plays purchaseSuccessSfx when set and purchaseSfx otherwise, then the feedback sequence
        /// when one is assigned.
        /// </summary>
        private void PlayPurchaseFeedback()
        {
            PlaySound(purchaseSuccessSfx != null ? purchaseSuccessSfx : purchaseSfx);

            if (purchaseFeedback != null)
            {
                purchaseFeedback.PlayFeedbacks();
            }
        }

        /// <summary>
        /// Updates both counters whichever one is visible, showing 0 when there is no MoneyHandler,
        /// then re-applies which counter and logo are shown.
        /// </summary>
        private void RefreshWalletText()
        {
            if (moneyHandler == null)
            {
                SetText(commonMoneyText, FormatNumber(0));
                SetText(orcMoneyText, FormatNumber(0));
                RefreshCurrencyPresentation();
                return;
            }

            SetText(commonMoneyText, FormatNumber(moneyHandler.CoinsQuantity));
            SetText(orcMoneyText, FormatNumber(moneyHandler.OrcCoinsQuantity));
            RefreshCurrencyPresentation();
        }

        /// <summary>
        /// The orc counter, logo and slogan are shown exactly when the common ones are hidden, as
        /// decided by ShouldUseOrcStorePresentation.
        /// </summary>
        private void RefreshCurrencyPresentation()
        {
            bool useOrcPresentation = ShouldUseOrcStorePresentation();

            SetActive(commonMoneyCounterRoot, !useOrcPresentation);
            SetActive(orcMoneyCounterRoot, useOrcPresentation);
            SetActive(commonStoreLogoRoot, !useOrcPresentation);
            SetActive(orcStoreLogoRoot, useOrcPresentation);
            SetActive(commonSloganText != null ? commonSloganText.gameObject : null, !useOrcPresentation);
            SetActive(orcSloganText != null ? orcSloganText.gameObject : null, useOrcPresentation);

            // Defensive pass for Prefab Variants whose serialized references do not match every visual child.
            SetNamedChildrenActive(storeGameObject != null ? storeGameObject.transform : null, !useOrcPresentation,
                "DiomerStoreLogo", "DiomerLogo");
            SetNamedChildrenActive(storeGameObject != null ? storeGameObject.transform : null, useOrcPresentation,
                "OrcStoreLogo", "OrcLogo");
        }

        /// <summary>
        /// The orc look needs an orc-currency store and, unless restricted otherwise, a level 3
        /// scene. An orc store elsewhere uses the common look.
        /// </summary>
        private bool ShouldUseOrcStorePresentation()
        {
            return _storeCurrency == MoneyType.Orc && IsLevel3Scene();
        }

        /// <summary>
        /// Returns true when the restriction is off or the token is empty. Otherwise it checks
        /// whether the scene name contains the token, so with the default token a scene named
        /// Level3Market matches.
        /// </summary>
        private bool IsLevel3Scene()
        {
            if (!restrictOrcCounterToLevel3Scene)
            {
                return true;
            }

            // Uses the scene this object belongs to, and the active scene only when that scene is
            // invalid.
            string sceneName = gameObject.scene.IsValid() ? gameObject.scene.name : SceneManager.GetActiveScene().name;
            return string.IsNullOrEmpty(level3SceneNameToken) || sceneName.Contains(level3SceneNameToken);
        }

        /// <summary>
        /// Picks a random slogan for the active text from the active list, avoiding the one shown
        /// last. It does nothing when either is missing or the list is empty.
        /// </summary>
        private void RotateSlogan()
        {
            TMP_Text activeSloganText = GetActiveSloganText();
            List<string> activeSlogans = GetActiveSlogans();
            if (activeSloganText == null || activeSlogans == null || activeSlogans.Count == 0)
            {
                return;
            }

            int sloganCount = activeSlogans.Count;
            int newIndex = 0;

            // The loop runs only for two or more slogans, so it always finds a different index. A
            // single slogan is always index 0.
            if (sloganCount > 1)
            {
                do
                {
                    newIndex = Random.Range(0, sloganCount);
                } while (newIndex == _lastSloganIndex);
            }

            activeSloganText.text = activeSlogans[newIndex];
            // Shared between the orc and common lists, so a switch between them may skip one index
            // on the first draw.
            _lastSloganIndex = newIndex;
        }

        /// <summary>
        /// Orc slogan text in the orc presentation when it exists. Otherwise the common slogan
        /// text, and sloganText only when that is missing too.
        /// </summary>
        private TMP_Text GetActiveSloganText()
        {
            if (ShouldUseOrcStorePresentation() && orcSloganText != null)
            {
                return orcSloganText;
            }

            return commonSloganText != null ? commonSloganText : sloganText;
        }

        /// <summary>
        /// The orc list is used only in the orc presentation and only when it is non-empty.
        /// Otherwise the common list is used, which may be null.
        /// </summary>
        private List<string> GetActiveSlogans()
        {
            if (ShouldUseOrcStorePresentation() && orcSloganData != null && orcSloganData.slogans != null && orcSloganData.slogans.Count > 0)
            {
                return orcSloganData.slogans;
            }

            return sloganData != null ? sloganData.slogans : null;
        }

        /// <summary>
        /// Falls back from Description to ShortDescription to ItemName, skipping whitespace-only
        /// text.
        /// </summary>
        private string GetItemDescription(InventoryItem item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            if (!string.IsNullOrWhiteSpace(item.Description))
            {
                return item.Description;
            }

            if (!string.IsNullOrWhiteSpace(item.ShortDescription))
            {
                return item.ShortDescription;
            }

            return item.ItemName;
        }

        /// <summary>
        /// Detaches each card's click handler before destroying it, so a card that is still alive
        /// until the deferred destroy cannot reach HandleCardClicked.
        /// </summary>
        private void ClearCards()
        {
            for (int i = 0; i < _spawnedCards.Count; i++)
            {
                StoreItemCardV2 card = _spawnedCards[i];
                if (card == null)
                {
                    continue;
                }

                // Must match the += in PopulateItems.
                card.Clicked -= HandleCardClicked;
                Destroy(card.gameObject);
            }

            // The list is cleared at once, even though Destroy takes effect later in the frame.
            _spawnedCards.Clear();
        }

        private void PlayButtonClickSound()
        {
            PlaySound(buttonClickSfx);
        }

        /// <summary>
        /// A null clip is ignored. The sound effects source is used first and the purchase source
        /// when it is missing.
        /// </summary>
        private void PlaySound(AudioClip clip)
        {
            if (clip == null)
            {
                return;
            }

            // Without either source the sound is skipped.
            AudioSource source = soundEffectsAudioSource != null ? soundEffectsAudioSource : purchaseAudioSource;
            if (source != null)
            {
                source.PlayOneShot(clip);
            }
        }

        /// <summary>
        /// Loads the inspector storage only when none is active, so data passed to
        /// ShowWithStorageData is not overwritten.
        /// </summary>
        private void EnsureStorageDataInitialized()
        {
            if (_currentStorageData == null)
            {
                SetStorageData(storageSettings);
            }
        }

        /// <summary>
        /// Wires each control once. Buttons go to onClick, and each interactable is subscribed only
        /// for slots where no Button was resolved, so every action has a single input path.
        /// </summary>
        private void RegisterListeners()
        {
            if (_listenersRegistered)
            {
                return;
            }

            AddButtonListener(buyModeButton, HandleBuyModeClicked);
            AddButtonListener(sellModeButton, HandleSellModeClicked);
            AddButtonListener(closeButton, HandleCloseButtonClicked);
            AddButtonListener(closeItemsButton, HandleCloseItemsButtonClicked);
            AddButtonListener(closeAlertButton, CloseAlert);
            AddButtonListener(confirmButton, ConfirmSelectedItem);
            AddButtonListener(plusButton, HandlePlusClicked);
            AddButtonListener(minusButton, HandleMinusClicked);

            // Interactables take sender-typed overloads, which forward to the parameterless
            // handlers.
            AddInteractableListener(buyModeInteractable, buyModeButton, HandleBuyModeClicked);
            AddInteractableListener(sellModeInteractable, sellModeButton, HandleSellModeClicked);
            AddInteractableListener(closeInteractable, closeButton, HandleCloseClicked);
            AddInteractableListener(closeItemsInteractable, closeItemsButton, HandleCloseItemsClicked);
            AddInteractableListener(closeAlertInteractable, closeAlertButton, HandleCloseAlertClicked);
            AddInteractableListener(confirmInteractable, confirmButton, HandleConfirmClicked);
            AddInteractableListener(plusInteractable, plusButton, HandlePlusClicked);
            AddInteractableListener(minusInteractable, minusButton, HandleMinusClicked);

            // Set even when some controls were null, so controls resolved later are wired only
            // through RefreshListeners.
            _listenersRegistered = true;
        }

        /// <summary>
        /// Removes every subscription made by RegisterListeners. Removing an interactable handler
        /// that was never added has no effect.
        /// </summary>
        private void UnregisterListeners()
        {
            if (!_listenersRegistered)
            {
                return;
            }

            RemoveButtonListener(buyModeButton, HandleBuyModeClicked);
            RemoveButtonListener(sellModeButton, HandleSellModeClicked);
            RemoveButtonListener(closeButton, HandleCloseButtonClicked);
            RemoveButtonListener(closeItemsButton, HandleCloseItemsButtonClicked);
            RemoveButtonListener(closeAlertButton, CloseAlert);
            RemoveButtonListener(confirmButton, ConfirmSelectedItem);
            RemoveButtonListener(plusButton, HandlePlusClicked);
            RemoveButtonListener(minusButton, HandleMinusClicked);

            // Interactables are unsubscribed whether or not a Button took their slot, which needs
            // no extra bookkeeping.
            RemoveInteractableListener(buyModeInteractable, HandleBuyModeClicked);
            RemoveInteractableListener(sellModeInteractable, HandleSellModeClicked);
            RemoveInteractableListener(closeInteractable, HandleCloseClicked);
            RemoveInteractableListener(closeItemsInteractable, HandleCloseItemsClicked);
            RemoveInteractableListener(closeAlertInteractable, HandleCloseAlertClicked);
            RemoveInteractableListener(confirmInteractable, HandleConfirmClicked);
            RemoveInteractableListener(plusInteractable, HandlePlusClicked);
            RemoveInteractableListener(minusInteractable, HandleMinusClicked);

            _listenersRegistered = false;
        }

        /// <summary>
        /// Forces a fresh wiring past the _listenersRegistered guard, so controls resolved since
        /// the last registration receive handlers.
        /// </summary>
        private void RefreshListeners()
        {
            UnregisterListeners();
            RegisterListeners();
        }

        /// <summary>
        /// Each parameterless handler has a sender-taking overload below for
        /// BaseElementInteractable events.
        /// </summary>
        private void HandleBuyModeClicked()
        {
            PlayButtonClickSound();
            SetMode(StoreType.Buy);
        }

        /// <summary>
        /// Sender is ignored. This overload only adapts the interactable's event signature.
        /// </summary>
        private void HandleBuyModeClicked(BaseElementInteractable sender)
        {
            HandleBuyModeClicked();
        }

        private void HandleSellModeClicked()
        {
            PlayButtonClickSound();
            SetMode(StoreType.Sell);
        }

        private void HandleSellModeClicked(BaseElementInteractable sender)
        {
            HandleSellModeClicked();
        }

        private void HandleCloseButtonClicked()
        {
            Hide();
        }

        private void HandleCloseItemsButtonClicked()
        {
            ReturnToDecisionFrame();
        }

        private void HandleCloseClicked(BaseElementInteractable sender)
        {
            Hide();
        }

        private void HandleCloseItemsClicked(BaseElementInteractable sender)
        {
            ReturnToDecisionFrame();
        }

        private void HandleCloseAlertClicked(BaseElementInteractable sender)
        {
            CloseAlert();
        }

        private void HandleConfirmClicked(BaseElementInteractable sender)
        {
            ConfirmSelectedItem();
        }

        private void HandlePlusClicked()
        {
            PlayButtonClickSound();
            AdjustQuantity(1);
        }

        private void HandlePlusClicked(BaseElementInteractable sender)
        {
            HandlePlusClicked();
        }

        private void HandleMinusClicked()
        {
            PlayButtonClickSound();
            AdjustQuantity(-1);
        }

        private void HandleMinusClicked(BaseElementInteractable sender)
        {
            HandleMinusClicked();
        }

        /// <summary>
        /// Fills every null reference by looking up children of the store root by name, so values
        /// set in the inspector always win. It returns without changes when no root can be found,
        /// and the next Show tries again.
        /// </summary>
        private void ResolveMissingReferences()
        {
            // Searches all loaded scenes, first for Store Panel_V2 and then for StoreCanvas.
            Transform root = storeGameObject != null ? storeGameObject.transform : FindLoadedTransform("Store Panel_V2");
            if (root == null)
            {
                root = FindLoadedTransform("StoreCanvas");
            }

            // Without a root no child can be searched, so everything that is missing stays null.
            if (root == null)
            {
                return;
            }

            // Each panel is searched inside the root, including inactive children, so hidden
            // panels are found too.
            storeGameObject = storeGameObject != null ? storeGameObject : root.gameObject;
            decisionFrame = decisionFrame != null ? decisionFrame : FindChild(root, "StoreDecisionFrame")?.gameObject;
            itemsPanel = itemsPanel != null ? itemsPanel : FindChild(root, "Buy/Sell_ItemsPanel")?.gameObject;
            alertPanel = alertPanel != null ? alertPanel : FindChild(root, "StoreAlertPanel")?.gameObject;
            commonMoneyCounterRoot = commonMoneyCounterRoot != null ? commonMoneyCounterRoot : FindChild(root, "CommonMoneyCounter")?.gameObject;
            orcMoneyCounterRoot = orcMoneyCounterRoot != null ? orcMoneyCounterRoot : FindChild(root, "OrcMoneyCounter")?.gameObject;
            commonStoreLogoRoot = commonStoreLogoRoot != null ? commonStoreLogoRoot : FindChild(root, "DiomerStoreLogo")?.gameObject;
            orcStoreLogoRoot = orcStoreLogoRoot != null ? orcStoreLogoRoot : FindChild(root, "OrcStoreLogo")?.gameObject;
            // Second name tried when OrcStoreLogo does not exist.
            orcStoreLogoRoot = orcStoreLogoRoot != null ? orcStoreLogoRoot : FindChild(root, "OrcLogo")?.gameObject;
            itemsContainer = itemsContainer != null ? itemsContainer : FindChild(root, "StoreItemInventory_Grid");
            itemCardTemplate = itemCardTemplate != null ? itemCardTemplate : ResolveItemCardTemplate(root);

            // When none of the names exist, FindComponent returns the first Button under the
            // decision frame, so a renamed child can bind a different control.
            buyModeButton = buyModeButton != null ? buyModeButton : FindButton(decisionFrame, "Open\"Buy\"Store_Button", "OpenBuyStore_Button", "Buy Button");
            sellModeButton = sellModeButton != null ? sellModeButton : FindButton(decisionFrame, "Open\"Sell\"Store_Button", "OpenSellStore_Button", "Sell Button");
            closeButton = closeButton != null ? closeButton : FindButton(decisionFrame, "CloseButton", "Exit Button");
            // If no close control exists in the decision frame, the whole store root is searched.
            closeButton = closeButton != null ? closeButton : FindButton(root.gameObject, "CloseButton", "Exit Button");
            closeItemsButton = closeItemsButton != null ? closeItemsButton : FindButton(itemsPanel, "CloseButton", "Exit Button");
            closeAlertButton = closeAlertButton != null ? closeAlertButton : FindButton(alertPanel, "CloseButton", "Exit Button");
            confirmButton = confirmButton != null ? confirmButton : FindButton(itemsPanel, "Buy/Sell_Button");
            plusButton = plusButton != null ? plusButton : FindButton(itemsPanel, "PlusButton");
            minusButton = minusButton != null ? minusButton : FindButton(itemsPanel, "MinusButton");

            // Same name lists as the Buttons, so a child carrying both components fills both
            // slots. RegisterListeners then keeps only the Button.
            buyModeInteractable = buyModeInteractable != null ? buyModeInteractable : FindInteractable(decisionFrame, "Open\"Buy\"Store_Button", "OpenBuyStore_Button", "Buy Button");
            sellModeInteractable = sellModeInteractable != null ? sellModeInteractable : FindInteractable(decisionFrame, "Open\"Sell\"Store_Button", "OpenSellStore_Button", "Sell Button");
            closeInteractable = closeInteractable != null ? closeInteractable : FindInteractable(decisionFrame, "CloseButton", "Exit Button");
            closeInteractable = closeInteractable != null ? closeInteractable : FindInteractable(root.gameObject, "CloseButton", "Exit Button");
            closeItemsInteractable = closeItemsInteractable != null ? closeItemsInteractable : FindInteractable(itemsPanel, "CloseButton", "Exit Button");
            closeAlertInteractable = closeAlertInteractable != null ? closeAlertInteractable : FindInteractable(alertPanel, "CloseButton", "Exit Button");
            confirmInteractable = confirmInteractable != null ? confirmInteractable : FindInteractable(itemsPanel, "Buy/Sell_Button");
            plusInteractable = plusInteractable != null ? plusInteractable : FindInteractable(itemsPanel, "PlusButton");
            minusInteractable = minusInteractable != null ? minusInteractable : FindInteractable(itemsPanel, "MinusButton");
            // No handler is attached to the forge control here. Show only sets its visibility.
            forgeButton = forgeButton != null ? forgeButton : FindInteractable(root.gameObject, "ForgeButton");

            GameObject itemInfoPanel = FindChild(itemsPanel != null ? itemsPanel.transform : null, "ItemInfoPanel")?.gameObject;
            GameObject storePromptContainer = FindChild(itemsPanel != null ? itemsPanel.transform : null, "StorePromptContainer")?.gameObject;

            decisionQuestionText = decisionQuestionText != null ? decisionQuestionText : FindTMPText(decisionFrame, "TMP_Question", "TMP_StorePrompt");
            storePromptText = storePromptText != null ? storePromptText : FindTMPText(storePromptContainer, "TMP_StorePrompt");
            commonSloganText = commonSloganText != null ? commonSloganText : FindTMPText(FindChild(root, "DiomerLogo")?.gameObject, "sloganText");
            // FindChildWithDescendant picks an OrcStoreLogo that actually contains sloganText,
            // because an object with that name may exist without it.
            orcSloganText = orcSloganText != null ? orcSloganText : FindTMPText(FindChildWithDescendant(root, "OrcStoreLogo", "sloganText")?.gameObject, "sloganText");
            orcSloganText = orcSloganText != null ? orcSloganText : FindTMPText(FindChildWithDescendant(root, "OrcLogo", "sloganText")?.gameObject, "sloganText");
            // The legacy slogan text falls back to the common one, which GetActiveSloganText also
            // uses.
            sloganText = sloganText != null ? sloganText : commonSloganText;
            selectedItemNameText = selectedItemNameText != null ? selectedItemNameText : FindTMPText(itemInfoPanel, "ItemName_Text (TMP)");
            selectedItemDescriptionText = selectedItemDescriptionText != null ? selectedItemDescriptionText : FindTMPText(itemInfoPanel, "ItemDescription_Text");
            selectedItemPriceText = selectedItemPriceText != null ? selectedItemPriceText : FindTMPText(itemInfoPanel, "ItemPrice_Value");
            selectedItemQuantityText = selectedItemQuantityText != null ? selectedItemQuantityText : FindTMPText(itemInfoPanel, "ItemQuantity_Value");
            commonMoneyText = commonMoneyText != null ? commonMoneyText : FindTMPText(commonMoneyCounterRoot, "CommonMoneyCounter");
            orcMoneyText = orcMoneyText != null ? orcMoneyText : FindTMPText(orcMoneyCounterRoot, "OrcMoneyCounter");
            confirmButtonText = confirmButtonText != null ? confirmButtonText : FindTMPText(confirmButton != null ? confirmButton.gameObject : null, "Text (TMP)");
            alertMessageText = alertMessageText != null ? alertMessageText : FindTMPText(alertPanel, "AlertMessage", "StoreAlertInfo");
            alertItemNameText = alertItemNameText != null ? alertItemNameText : FindTMPText(alertPanel, "ItemName", "Text (TMP)");
            alertItemQuantityText = alertItemQuantityText != null ? alertItemQuantityText : FindTMPText(alertPanel, "ItemQuantity_Value");
            alertItemQuantityBackground = alertItemQuantityBackground != null ? alertItemQuantityBackground : FindChild(alertPanel != null ? alertPanel.transform : null, "ItemQuantity_BG")?.gameObject;

            selectedItemIcon = selectedItemIcon != null ? selectedItemIcon : FindImage(itemInfoPanel, "ItemIcon");
            alertItemIcon = alertItemIcon != null ? alertItemIcon : FindImage(alertPanel, "ItemIcon");

            // These three are searched across every loaded scene, including inactive objects, and
            // the first match wins.
            moneyHandler = moneyHandler != null ? moneyHandler : FindLoadedComponent<MoneyHandler>();
            inputManager = inputManager != null ? inputManager : FindLoadedComponent<InputManager>();
            questAlert = questAlert != null ? questAlert : FindLoadedComponent<UI_Quests>();
            // The AudioSource on this object is preferred, then purchaseAudioSource.
            soundEffectsAudioSource = soundEffectsAudioSource != null ? soundEffectsAudioSource : GetComponent<AudioSource>();
            soundEffectsAudioSource = soundEffectsAudioSource != null ? soundEffectsAudioSource : purchaseAudioSource;
        }

        /// <summary>
        /// Finds the ItemCardTemplate child and adds a StoreItemCardV2 when it has none. Returns
        /// null when the child does not exist.
        /// </summary>
        private StoreItemCardV2 ResolveItemCardTemplate(Transform root)
        {
            Transform templateTransform = FindChild(root, "ItemCardTemplate");
            if (templateTransform == null)
            {
                return null;
            }

            StoreItemCardV2 card = templateTransform.GetComponent<StoreItemCardV2>();
            if (card == null)
            {
                // Added at runtime when the template object has no card component, and then
                // initialized like an existing one.
                card = templateTransform.gameObject.AddComponent<StoreItemCardV2>();
            }

            card.Initialize();
            return card;
        }

        /// <summary>
        /// Exposes ShowStore to Lua under luaFunctionName. A blank name skips registration.
        /// </summary>
        private void RegisterLuaFunction()
        {
            if (string.IsNullOrWhiteSpace(luaFunctionName))
            {
                return;
            }

            // The lambda only identifies the method for reflection and is never run here.
            Lua.RegisterFunction(luaFunctionName, this, SymbolExtensions.GetMethodInfo(() => ShowStore()));
        }

        /// <summary>
        /// Removes the Lua name registered in OnEnable. A blank name is skipped, matching
        /// RegisterLuaFunction.
        /// </summary>
        private void UnregisterLuaFunction()
        {
            if (string.IsNullOrWhiteSpace(luaFunctionName))
            {
                return;
            }

            Lua.UnregisterFunction(luaFunctionName);
        }

        /// <summary>
        /// Only Night events update _currentDay, and other times of day are ignored.
        /// </summary>
        public void OnMMEvent(TimeOfDayEvent eventType)
        {
            if (eventType.EventType == TimeOfDay.Night)
            {
                // The day changes only on Night events. Prices shown afterwards use the new day,
                // while cards already built keep their old price until they are rebuilt.
                _currentDay = eventType.CurrentDay;
            }
        }

        private void ShowQuestMessage(string message, float duration)
        {
            if (questAlert != null)
            {
                questAlert.ShowQuestMessage(message, duration);
            }
        }

        /// <summary>
        /// Removing first keeps a repeated registration from adding a second call of the same
        /// handler to the button.
        /// </summary>
        private static void AddButtonListener(Button button, UnityEngine.Events.UnityAction action)
        {
            if (button != null)
            {
                // Removal matches delegates by target and method, so it finds a handler added
                // earlier from the same method group.
                button.onClick.RemoveListener(action);
                button.onClick.AddListener(action);
            }
        }

        private static void RemoveButtonListener(Button button, UnityEngine.Events.UnityAction action)
        {
            if (button != null)
            {
                button.onClick.RemoveListener(action);
            }
        }

        /// <summary>
        /// Skips the interactable when a Button for the same action exists. Otherwise it activates
        /// the interactable and subscribes the handler.
        /// </summary>
        private static void AddInteractableListener(BaseElementInteractable interactable, Button preferredButton, BaseElementInteractable.ButtonClickedHandler action)
        {
            // Prevents a control carrying both a Button and an interactable from firing the action
            // twice.
            if (interactable == null || preferredButton != null)
            {
                return;
            }

            interactable.SetActive(true);
            interactable.OnButtonClicked += action;
        }

        /// <summary>
        /// Unsubscribes without checking whether the handler was added, which is a no-op for a
        /// delegate that is not in the list.
        /// </summary>
        private static void RemoveInteractableListener(BaseElementInteractable interactable, BaseElementInteractable.ButtonClickedHandler action)
        {
            if (interactable != null)
            {
                interactable.OnButtonClicked -= action;
            }
        }

        /// <summary>
        /// Keeps a Button and its interactable in the same enabled state, since either one may be
        /// the input path.
        /// </summary>
        private static void SetButtonInteractable(Button button, BaseElementInteractable interactable, bool active)
        {
            if (button != null)
            {
                button.interactable = active;
            }

            if (interactable != null)
            {
                interactable.SetActive(active);
            }
        }

        /// <summary>
        /// Null-tolerant, so unresolved optional objects are skipped.
        /// </summary>
        private static void SetActive(GameObject target, bool active)
        {
            if (target != null)
            {
                target.SetActive(active);
            }
        }

        /// <summary>
        /// Sets the active state of every node under root, including root itself and inactive
        /// children, whose name is in names. It affects all matches, not just the first.
        /// </summary>
        private static void SetNamedChildrenActive(Transform root, bool active, params string[] names)
        {
            if (root == null || names == null || names.Length == 0)
            {
                return;
            }

            // Includes inactive children, so hidden logos can be shown again.
            Transform[] children = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < children.Length; i++)
            {
                for (int nameIndex = 0; nameIndex < names.Length; nameIndex++)
                {
                    if (children[i].name == names[nameIndex])
                    {
                        SetActive(children[i].gameObject, active);
                        break;
                    }
                }
            }
        }

        private static void SetText(TMP_Text text, string value)
        {
            if (text != null)
            {
                text.text = value;
            }
        }

        /// <summary>
        /// Prefixes the invariant-formatted number with a dollar sign. For example, 1500 becomes
        /// $1,500.
        /// </summary>
        private static string FormatPrice(int amount)
        {
            return $"${FormatNumber(amount)}";
        }

        /// <summary>
        /// Invariant group separators with no decimals, so 1234567 becomes 1,234,567 whatever the
        /// device culture.
        /// </summary>
        private static string FormatNumber(int amount)
        {
            return amount.ToString("#,0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Name order sets priority, and any Button under root is the last fallback.
        /// </summary>
        private static Button FindButton(GameObject root, params string[] names)
        {
            return FindComponent<Button>(root, names);
        }

        private static BaseElementInteractable FindInteractable(GameObject root, params string[] names)
        {
            return FindComponent<BaseElementInteractable>(root, names);
        }

        private static Image FindImage(GameObject root, params string[] names)
        {
            return FindComponent<Image>(root, names);
        }

        private static TMP_Text FindTMPText(GameObject root, params string[] names)
        {
            return FindComponent<TMP_Text>(root, names);
        }

        /// <summary>
        /// Tries each name in order and returns the component on the named node or its first
        /// descendant of that type. When no name matches, it returns the first component of the
        /// type anywhere under root. A null root gives null.
        /// </summary>
        private static T FindComponent<T>(GameObject root, params string[] names) where T : Component
        {
            if (root == null)
            {
                return null;
            }

            Transform rootTransform = root.transform;
            for (int i = 0; i < names.Length; i++)
            {
                Transform child = FindChild(rootTransform, names[i]);
                if (child == null)
                {
                    continue;
                }

                if (child.TryGetComponent<T>(out T ownComponent))
                {
                    return ownComponent;
                }

                // Searches inactive descendants too, for controls inside hidden panels.
                T childComponent = child.GetComponentInChildren<T>(true);
                if (childComponent != null)
                {
                    return childComponent;
                }
            }

            // Fallback used when none of the names exist. It can return an unrelated component of
            // the type.
            return root.GetComponentInChildren<T>(true);
        }

        /// <summary>
        /// Returns the first node in hierarchy order, root included, whose name matches exactly.
        /// Inactive nodes count, and null means no match or no root.
        /// </summary>
        private static Transform FindChild(Transform root, string childName)
        {
            if (root == null)
            {
                return null;
            }

            // The whole subtree is collected on every call, so each lookup walks the entire
            // hierarchy.
            Transform[] children = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i].name == childName)
                {
                    return children[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Like FindChild, but skips nodes with the right name that lack a descendant named
        /// descendantName.
        /// </summary>
        private static Transform FindChildWithDescendant(Transform root, string childName, string descendantName)
        {
            if (root == null)
            {
                return null;
            }

            Transform[] children = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i].name == childName && FindChild(children[i], descendantName) != null)
                {
                    return children[i];
                }
            }

            return null;
        }

        /// <summary>
        /// FindObjectsOfTypeAll also returns assets and inactive objects, so the scene checks keep
        /// only objects in loaded scenes.
        /// </summary>
        private static Transform FindLoadedTransform(string objectName)
        {
            return Resources.FindObjectsOfTypeAll<Transform>()
                .FirstOrDefault(transform =>
                    transform != null &&
                    transform.name == objectName &&
                    transform.gameObject.scene.IsValid() &&
                    transform.gameObject.scene.isLoaded);
        }

        /// <summary>
        /// Same filtering as FindLoadedTransform, applied to components of type T. The first loaded
        /// one wins.
        /// </summary>
        private static T FindLoadedComponent<T>() where T : Component
        {
            return Resources.FindObjectsOfTypeAll<T>()
                .FirstOrDefault(component =>
                    component != null &&
                    component.gameObject.scene.IsValid() &&
                    component.gameObject.scene.isLoaded);
        }

        /// <summary>
        /// One card's data as produced by GetBuyLines or GetSellLines: the entry, its resolved unit
        /// price and the most units that can be chosen.
        /// </summary>
        private readonly struct StoreLine
        {
            public StoreLine(StoreItemData itemData, int unitPrice, int availableQuantity)
            {
                ItemData = itemData;
                UnitPrice = unitPrice;
                AvailableQuantity = availableQuantity;
            }

            public StoreItemData ItemData { get; }

            public int UnitPrice { get; }

            public int AvailableQuantity { get; }
        }
    }
}
