/*
 * Runs an in-game store that can be opened from a button, from a Lua call or with a given storage
 * asset, and in which the player buys listed items or sells inventory items for one currency. Show
 * opens a selection panel, and SetStoreMode then fills the item list: buy mode builds entries from
 * the storage asset's items, and sell mode builds them from the player's inventory. Clicking an
 * entry sends money through the money handler, adds or removes the item, and rebuilds the list.
 * Every price is worked out when needed from the base price, the store currency, the storage asset
 * and the current day, which the store tracks from Night events. UI references that are left
 * unassigned are looked up by name under the StoreCanvas object in loaded scenes.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using MoreMountains.Feedbacks;
using GallaTix.FuryCash.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using PixelCrushers.DialogueSystem;
using GallaTix.FuryCash.Gameplay;

namespace GallaTix.FuryCash.Handlers
{
    /// <summary>
    /// Listens for time-of-day events so that prices follow the current day.
    /// </summary>
    public class StoreManager : MonoBehaviour, MMEventListener<TimeOfDayEvent>
    {
        [Header("Items")]
        [SerializeField] private StorageSettingsSO storageSettings;

        [Header("UI Provisional")]
        [SerializeField] private RectTransform itemsContainer;
        [SerializeField] private GameObject storeGameObject;
        [SerializeField] private GameObject selectionPanel;
        [SerializeField] private GameObject buyItemsPanel;
        [SerializeField] private Button openStore;
        [SerializeField] private Button sellButton;
        [SerializeField] private Button buyButton;
        [SerializeField] private Button exitButton;
        [SerializeField] private Button exitButton2;
        [SerializeField] private Button buyButton2;
        [SerializeField] private Button sellButton2;
        [SerializeField] private BaseElementInteractable forgeButton;

        [Header("Store Identity")]
        [SerializeField] private string luaFunctionName = "ShowStore";
        [SerializeField] private string buyActionText = "Comprar";
        [SerializeField] private string sellActionText = "Vender";
        [SerializeField] private string buyTitleText = "SELECCIONA EL ITEM QUE DESEES COMPRAR";
        [SerializeField] private string sellTitleText = "SELECCIONA EL ITEM QUE DESEES VENDER";
        [SerializeField] private string purchaseMessagePrefix = "Item Comprado";
        [SerializeField] private string saleMessagePrefix = "Item vendido";

        [Header("Handlers")]
        [SerializeField] private StoreItemTemplate itemPrototype;
        [SerializeField] private MoneyHandler moneyHandler;
        [SerializeField] private MoreMountains.TopDownEngine.InputManager inputManager;
        [SerializeField] private ItemPicker itemPicker;
        [SerializeField] private UI_Quests questAlert;
        [SerializeField] private Inventory playerInventory;
        [SerializeField] private List<string> restrictedInventoryItems;
        [SerializeField] private Text titleStore;
        [SerializeField] private Text functionText;
        [SerializeField] private bool hideForgeButton;
        [SerializeField] private CharacterOutfitStateSO outfitState;

        [Header("Slogans")]
        [SerializeField] private TMP_Text sloganText;
        [SerializeField] private StoreSlogansSO sloganData;

        [Header("Purchase Feedback")]
        [SerializeField] private AudioSource purchaseAudioSource;
        [SerializeField] private AudioClip purchaseSfx;
        [SerializeField] private MMFeedbacks purchaseFeedback;

        /// <summary>
        /// Holds the storage asset in use. It can differ from storageSettings after
        /// ShowWithStorageData is called, and it stays null until SetStorageData is given a
        /// non-null asset.
        /// </summary>
        private StorageSettingsSO _currentStorageData;
        /// <summary>
        /// Starts at -1 so that the first random slogan is never rejected as a repeat.
        /// </summary>
        private int _lastSloganIndex = -1;
        /// <summary>
        /// Holds a copy of the storage asset's item list, taken when the asset is set. Later
        /// changes to that list are not seen until SetStorageData runs again.
        /// </summary>
        private StoreItemData[] _storeItems;
        private MoneyType _storeCurrency;

        /// <summary>
        /// Holds the mode picked by the last buy or sell button. PopupateItemsList uses it to
        /// decide which entries to build.
        /// </summary>
        private StoreType storeType;
        private int _currentDay;

        /// <summary>
        /// Fills any missing UI references and starts with both store panels hidden, so nothing
        /// shows until Show is called.
        /// </summary>
        private void Awake()
        {
            ResolveMissingReferences();
            SetActive(selectionPanel, false);
            SetActive(buyItemsPanel, false);
            // Day zero is used for pricing until the first Night event (a new day) arrives.
            _currentDay = 0;
        }
        

        /// <summary>
        /// Event listening and the Lua function are paired with OnDisable, so they are added and
        /// removed together each time the component is enabled or disabled.
        /// </summary>
        private void OnEnable()
        {
            EventRegister.MMEventStartListening(this);
            RegisterLuaFunction();
        }

        private void Start()
        {
            // Runs again here because scene objects that were not found during Awake may exist by
            // now. Only references that are still null get filled.
            ResolveMissingReferences();

            //funciones para poder abrir y cerrar la tienda
            if (openStore != null)
            {
                openStore.onClick.AddListener(Show);
            }

            if (exitButton != null)
            {
                exitButton.onClick.AddListener(Hide);
            }

            if (exitButton2 != null)
            {
                exitButton2.onClick.AddListener(Hide);
            }

            //BUYN SELL Buttons on both options users choose
            if (buyButton != null)
            {
                // Each panel has its own buy and sell buttons, and both lead to the same mode
                // switch, so the player can change modes from the list itself.
                buyButton.onClick.AddListener(() => SetStoreMode(StoreType.Buy));
            }

            if (sellButton != null)
            {
                sellButton.onClick.AddListener(() => SetStoreMode(StoreType.Sell));
            }

            if (buyButton2 != null)
            {
                buyButton2.onClick.AddListener(() => SetStoreMode(StoreType.Buy));
            }

            if (sellButton2 != null)
            {
                sellButton2.onClick.AddListener(() => SetStoreMode(StoreType.Sell));
            }

            if (forgeButton != null)
            {
                forgeButton.SetActive(true);
            }

            // Sets the default storage asset. A later ShowWithStorageData call replaces it.
            SetStorageData(storageSettings);
        }

        /// <summary>
        /// Switches from the selection panel to the item list and rebuilds the list for the chosen
        /// mode. The labels are set afterwards, so the entries are shown with the action text field
        /// values and not with the label text.
        /// </summary>
        private void SetStoreMode(StoreType type)
        {
            storeType = type;
            SetActive(selectionPanel, false);
            SetActive(buyItemsPanel, true);
            PopupateItemsList();

            if(type == StoreType.Buy)
            {
                SetText(functionText, buyActionText);
                SetText(titleStore, buyTitleText);
            }
            else if(type == StoreType.Sell)
            {
                SetText(functionText, sellActionText);
                SetText(titleStore, sellTitleText);
            }
        }

        /// <summary>
        /// Rebuilds the visible entries from scratch. It does nothing until storage data, the items
        /// array, the container and the prototype all exist.
        /// </summary>
        private void PopupateItemsList()
        {
            if (_currentStorageData == null || _storeItems == null || itemsContainer == null || itemPrototype == null)
            {
                return;
            }

            //destroy all items instantiated; a prototype found inside the container stays
            foreach(Transform item in itemsContainer.transform)
            {
                // The prototype is normally a child of the container, since FindItemsContainer
                // returns its parent, so it must survive the clear. Unity's Destroy takes effect
                // at the end of the frame, so removing children here does not disturb the loop.
                if (item != itemPrototype.transform)
                {
                    Destroy(item.gameObject);
                }
            }

            //If we want to show all the items on the store
            if(storeType == StoreType.Buy)
            {
                foreach (var item in _storeItems)
                {
                    // Only the irrigation item can be hidden here, and it is hidden once it has
                    // been bought or is already owned.
                    if (!ShouldHideStoreItem(item))
                    {
                        StoreItemTemplate itemTemplate = Instantiate(itemPrototype, itemsContainer);
                        int originalPrice = item.item.PrizeInStore;
                        // The day price is written into the shared item only while Show runs, and
                        // the base price is restored right after. If the price were left in place,
                        // later GetStorePrice calls would apply inflation on top of an already
                        // inflated value.
                        item.item.PrizeInStore = GetStorePrice(item);
                        itemTemplate.Show(item, buyActionText);
                        item.item.PrizeInStore = originalPrice;
                        itemTemplate.OnItemClicked += BuyItemClicked;
                    }
                }
            }
            else if(storeType == StoreType.Sell)
            {
                if (playerInventory == null)
                {
                    return;
                }

                // Each inventory slot becomes its own entry, so an item held in two slots is
                // listed twice.
                foreach(var item in playerInventory.Content)
                {
                    // Empty slots, unnamed items, restricted IDs and outfits are never offered for
                    // sale.
                    if(item != null && !string.IsNullOrEmpty(item.ItemName) && !restrictedInventoryItems.Contains(item.ItemID) && !(item is OutfitInventoryItem))
                    {
                        StoreItemData itemData = new StoreItemData();
                        itemData.item = item;
                        int originalPrice = itemData.item.PrizeInStore;
                        itemData.item.PrizeInStore = GetStorePrice(itemData);
                        StoreItemTemplate itemTemplate = Instantiate(itemPrototype, itemsContainer);
                        itemTemplate.Show(itemData, sellActionText);
                        itemData.item.PrizeInStore = originalPrice;
                        itemTemplate.OnItemClicked += SellItemClicked;
                    }
                }
            }
        }
        /// <summary>
        /// Pays the player, then removes one unit of the item through an inventory event, and then
        /// rebuilds the list so the entry reflects the new inventory.
        /// </summary>
        private void SellItemClicked(StoreItemData itemData, StoreItemTemplate template)
        {
            // The sale pays the listed (day) price in the store's currency.
            AddMoneyToWallet(itemData);

            // Add event to remove Item from the inventory
            string playerID = LevelManager.Instance.Players[0].PlayerID;
            // The inventory applies the Pick with -1 and removes one unit.
            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, playerInventory.name, itemData.item,
            -1, 0, playerID);

            ShowQuestMessage(saleMessagePrefix + ": " + itemData.item.ItemName, 2f);
            PopupateItemsList();
        }

        /// <summary>
        /// Pays the item's current store price in the store's currency. Any currency other than
        /// Common or Orc adds nothing.
        /// </summary>
        private void AddMoneyToWallet(StoreItemData itemData)
        {
            switch (_storeCurrency)
            {
                case MoneyType.Common:
                    moneyHandler.AddMoney(GetStorePrice(itemData), ItemSourceType.Store);
                    break;
                case MoneyType.Orc:
                    moneyHandler.AddOrcMoney(GetStorePrice(itemData), ItemSourceType.Store);
                    break;
            }
        }

        /// <summary>
        /// A purchase runs in this order: a funds check, payment, granting the item, feedback,
        /// hiding the item if it is one-time, unlocking an outfit, a message, and finally a list
        /// rebuild. The rebuild comes last so that a one-time item is already in the hidden set
        /// when the list is built again.
        /// </summary>
        private void BuyItemClicked(StoreItemData itemData, StoreItemTemplate template)
        {
            //Check the item data and how much money will be taken
            if (!SelectingStoreMoney(itemData))
            {
                StartCoroutine(ShowNotEnoughMoneyPanel(itemData, template));
                return;
            }

            TakeMoneyFromWallet(itemData);

            //logic if have enough money
            itemPicker.Item = itemData.item;
            PickStoreItem(itemData);
            PlayPurchaseFeedback();
            HidePurchasedStoreItem(itemData);
            if (itemData.item is OutfitInventoryItem outfitItem
                && outfitState != null
                && !string.IsNullOrEmpty(outfitItem.OutfitId))
            {
                // The outfit saver is initialized for the logged-in user's email before the outfit
                // ID is unlocked.
                outfitState.InitializeSaver(ManagerLogin.UserEmail);
                outfitState.Unlock(outfitItem.OutfitId);
            }
            ShowQuestMessage(purchaseMessagePrefix + ": " + itemData.item.ItemName, 2f);
            PopupateItemsList();
        }

        /// <summary>
        /// Shows the entry's shortfall panel for five seconds and then hides it again. For example,
        /// with a price of 120 and 80 common coins, the panel shows "+40". With a currency other
        /// than Common or Orc, nothing is shown, and the panel parts are still cleared after the
        /// wait.
        /// </summary>
        private System.Collections.IEnumerator ShowNotEnoughMoneyPanel(StoreItemData itemData, StoreItemTemplate template)
        {
            int itemPrize = GetStorePrice(itemData);

            //Display message to let player know they don't have enough money
            switch(_storeCurrency)
            {
                case MoneyType.Common:
                    template.notEnoughMoneyPanel.SetActive(true);
                    template.notEnoughTypeMoneyCommon.SetActive(true);
                    template.notEnoughTypeMoneyORC.SetActive(false);
                    template.leftMoneyText.text = "+" + (itemPrize - moneyHandler.CoinsQuantity).ToString();
                    break;
                case MoneyType.Orc:
                    template.notEnoughMoneyPanel.SetActive(true);
                    template.notEnoughTypeMoneyCommon.SetActive(false);
                    template.notEnoughTypeMoneyORC.SetActive(true);
                    template.leftMoneyText.text = "+" + (itemPrize - moneyHandler.OrcCoinsQuantity).ToString();
                    break;
            }

            yield return new WaitForSeconds(5);

            //Hide panel for having enough money
            template.notEnoughMoneyPanel.SetActive(false);
            template.notEnoughTypeMoneyCommon.SetActive(false);
            template.notEnoughTypeMoneyORC.SetActive(false);
        }

        /// <summary>
        /// Compares the day price with the balance of the store's currency. A currency other than
        /// Common or Orc always returns false, which blocks the purchase.
        /// </summary>
        private bool SelectingStoreMoney(StoreItemData itemData)
        {
            //Check if the player has enough money to take the nem in the market
            bool result = false;
            int itemPrize = GetStorePrice(itemData);
            switch(_storeCurrency)
            {
                case MoneyType.Common:
                    result = HasEnoughMoney(itemPrize, moneyHandler.CoinsQuantity);
                    break;
                case MoneyType.Orc:
                    result = HasEnoughMoney(itemPrize, moneyHandler.OrcCoinsQuantity);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Each feedback part plays only if it is assigned, so the sound and the feedback player
        /// can each be left out.
        /// </summary>
        private void PlayPurchaseFeedback()
        {
            if (purchaseAudioSource != null && purchaseSfx != null)
            {
                purchaseAudioSource.PlayOneShot(purchaseSfx);
            }

            if (purchaseFeedback != null)
            {
                purchaseFeedback.PlayFeedbacks();
            }
        }

        /// <summary>
        /// The picker is shared by all purchases, so its Quantity and RemainingQuantity are
        /// restored in the finally block, even if Pick throws. This keeps the picker's own settings
        /// intact for its other uses.
        /// </summary>
        private void PickStoreItem(StoreItemData itemData)
        {
            int originalQuantity = itemPicker.Quantity;
            int originalRemainingQuantity = itemPicker.RemainingQuantity;

            try
            {
                itemPicker.Quantity = GetPurchaseQuantity(itemData);
                itemPicker.Initialization();
                itemPicker.Pick();
            }
            finally
            {
                itemPicker.Quantity = originalQuantity;
                itemPicker.RemainingQuantity = originalRemainingQuantity;
            }
        }

        /// <summary>
        /// Returns 2 for the irrigation system item and 1 for every other item.
        /// </summary>
        private int GetPurchaseQuantity(StoreItemData itemData)
        {
            if (!IsIrrigationSystemItem(itemData))
            {
                return 1;
            }

            return IrrigationSystemPurchaseQuantity;
        }

        /// <summary>
        /// Remembers the irrigation item as bought for as long as this component exists. The set
        /// ignores duplicates, and nothing shown here removes entries from it.
        /// </summary>
        private void HidePurchasedStoreItem(StoreItemData itemData)
        {
            if (!IsIrrigationSystemItem(itemData))
            {
                return;
            }

            _hiddenPurchasedStoreItems.Add(itemData.item.ItemID);
        }

        /// <summary>
        /// Hides the irrigation item once it has been bought in this store or while the inventory
        /// holds at least one unit of it. Every other item is always listed.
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
        /// A missing inventory counts as owning nothing.
        /// </summary>
        private bool PlayerOwnsItem(string itemId)
        {
            return playerInventory != null
                && playerInventory.GetQuantity(itemId) > 0;
        }

        private bool IsIrrigationSystemItem(StoreItemData itemData)
        {
            return itemData?.item != null
                && itemData.item.ItemID == IrrigationSystemItemId;
        }

        /// <summary>
        /// Returns 0 for missing data. Otherwise it first asks the inflation controller for a
        /// price, using the storage asset's inflation profile (null if there is no asset) and the
        /// current day. Only when the controller returns false does it fall back to the legacy
        /// calculation.
        /// </summary>
        private int GetStorePrice(StoreItemData itemData)
        {
            if (itemData?.item == null)
            {
                return 0;
            }

            if (Level3InflationController.TryGetPrice(
                itemData.item.PrizeInStore,
                _storeCurrency,
                applyInflation: true,
                _currentStorageData != null ? _currentStorageData.inflationProfile : null,
                _currentDay,
                out int inflatedPrice))
            {
                return inflatedPrice;
            }

            return GetLegacyStorePrice(itemData.item.PrizeInStore);
        }

        /// <summary>
        /// An exact balance is enough: a price of 50 with 50 coins passes.
        /// </summary>
        private bool HasEnoughMoney(int itemPrize, int inventoryMoney)
        {
            return itemPrize <= inventoryMoney;
        }

        /// <summary>
        /// Charges the same day price that was checked. Any currency other than Common or Orc
        /// charges nothing.
        /// </summary>
        private void TakeMoneyFromWallet(StoreItemData itemData)
        {
            int itemPrize = GetStorePrice(itemData);
            switch(_storeCurrency)
            {
                case MoneyType.Common:
                    moneyHandler.LessMoney(itemPrize, ItemSourceType.Store);
                    break;
                case MoneyType.Orc:
                    moneyHandler.LessOrcMoney(itemPrize, ItemSourceType.Store);
                    break;
            }
        }

        /// <summary>
        /// Always calculates the base result as a Common price, using the asset's money multiplier,
        /// or 0 when there is no asset. Orc stores then convert it. For example, a result of 100
        /// with an Orc multiplier of 4 and a scaling multiplier of 2 gives (100 / 4) * 2 = 50.
        /// </summary>
        private int GetLegacyStorePrice(int basePrice)
        {
            int originalPrice = Level3InflationPriceCalculator.GetLegacyPrice(
                basePrice,
                _currentDay,
                MoneyType.Common,
                applyInflation: true,
                _currentStorageData != null ? _currentStorageData.moneyScalizerMultiplier : 0f,
                orcItemPrizeMultiplier: 1,
                itemScalizationMultiplier: 1,
                InflationRoundingMode.Floor,
                InflationRoundingMode.Ceil);

            // The zero check prevents dividing by a zero Orc multiplier. In that case, and for
            // non-Orc stores, the Common price is returned unchanged.
            if (_storeCurrency != MoneyType.Orc || _currentStorageData == null || _currentStorageData.orcItemPrizeMultiplier == 0)
            {
                return originalPrice;
            }

            return (originalPrice / _currentStorageData.orcItemPrizeMultiplier) * _currentStorageData.itemScalizationMultiplier;
        }

        #region UI SECTIONS ===================================================
        /// <summary>
        /// References and storage data are resolved first, because Show can be called from Lua or
        /// from a button before Start has run. Gameplay input is paused while the store is open,
        /// and Hide resumes it. The store always reopens on the selection panel.
        /// </summary>
        public void Show()
        {
            ResolveMissingReferences();
            EnsureStorageDataInitialized();
            RotateSlogan();

            if (storeGameObject == null || selectionPanel == null || buyItemsPanel == null)
            {
                Debug.LogWarning($"StoreManager on {name} cannot open because StoreCanvas UI references are missing.", this);
                return;
            }

            if (inputManager != null)
            {
                inputManager.InputDetectionActive = false;
            }

            SetActive(storeGameObject, true);
            SetActive(selectionPanel, true);
            SetActive(buyItemsPanel, false);

            if (forgeButton != null)
            {
                forgeButton.SetActive(!hideForgeButton);
                // Sets both the interactable's state and the GameObject, so that hideForgeButton
                // hides the button completely.
                forgeButton.gameObject.SetActive(!hideForgeButton);
            }

            MinigameTutorialEvent.Trigger(MinigameTutorialType.ShowInstructions);
            MMGameEvent.Trigger("StoreOpens");
        }

        /// <summary>
        /// Picks a random slogan that differs from the last one shown. For example, with three
        /// slogans and a last index of 1, it keeps drawing until it gets 0 or 2.
        /// </summary>
        private void RotateSlogan()
        {
            if (sloganText == null || sloganData == null || sloganData.slogans == null || sloganData.slogans.Count == 0)
            {
                return;
            }

            int sloganCount = sloganData.slogans.Count;
            int nextIndex;

            // A single slogan needs its own case, because the repeat check would otherwise loop
            // forever when the only index equals the last index.
            if (sloganCount == 1)
            {
                nextIndex = 0;
            }
            else
            {
                do
                {
                    // Unity's integer Random.Range excludes the maximum, so the result is always a
                    // valid index.
                    nextIndex = Random.Range(0, sloganCount);
                }
                while (nextIndex == _lastSloganIndex);
            }

            sloganText.text = sloganData.slogans[nextIndex];
            _lastSloganIndex = nextIndex;
        }

        /// <summary>
        /// A parameterless wrapper around Show, which is the form the Lua registration uses.
        /// </summary>
        public void ShowStore()
        {
            Show();
        }

        public void ShowWithStorageData(StorageSettingsSO storageData)
        {
            SetStorageData(storageData);
            Show();
        }

        /// <summary>
        /// A null asset is logged and ignored, so the previous data and currency stay in effect. A
        /// null item list produces an empty store rather than an error.
        /// </summary>
        public void SetStorageData(StorageSettingsSO storageData)
        {
            if (storageData == null)
            {
                Debug.LogWarning("[StoreManager] Storage data is not assigned.", this);
                return;
            }

            _currentStorageData = storageData;
            _storeCurrency = _currentStorageData.storeMoney;

            if (_currentStorageData.items == null)
            {
                _storeItems = new StoreItemData[0];
                return;
            }

            _storeItems = new StoreItemData[_currentStorageData.items.Count];
            for (int i = 0; i < _currentStorageData.items.Count; i++)
            {
                _storeItems[i] = _currentStorageData.items[i];
            }
        }

        /// <summary>
        /// Loads the serialized default only when no asset has been set yet, so data passed through
        /// ShowWithStorageData is never overwritten.
        /// </summary>
        private void EnsureStorageDataInitialized()
        {
            if (_currentStorageData != null)
            {
                return;
            }

            SetStorageData(storageSettings);
        }

        /// <summary>
        /// Fills only fields that are still null, so references assigned in the Inspector always
        /// win. Lookups go by object name under StoreCanvas, including inactive objects.
        /// </summary>
        private void ResolveMissingReferences()
        {
            Transform storeRoot = null;
            if (storeGameObject != null)
            {
                storeRoot = storeGameObject.transform;
            }
            else
            {
                storeRoot = FindLoadedTransform("StoreCanvas");
                if (storeRoot != null)
                {
                    storeGameObject = storeRoot.gameObject;
                }
            }

            if (storeRoot == null)
            {
                return;
            }

            selectionPanel = selectionPanel != null ? selectionPanel : FindChild(storeRoot, "Store Choose Panel")?.gameObject;
            buyItemsPanel = buyItemsPanel != null ? buyItemsPanel : FindChild(storeRoot, "Store Panel")?.gameObject;

            // When a panel cannot be found, its buttons are searched for under the whole canvas.
            // In that case both panels' same-named buttons can resolve to the same object.
            Transform selectionRoot = selectionPanel != null ? selectionPanel.transform : storeRoot;
            Transform buyRoot = buyItemsPanel != null ? buyItemsPanel.transform : storeRoot;

            openStore = openStore != null ? openStore : FindButton(storeRoot, "ButtonStore");
            sellButton = sellButton != null ? sellButton : FindButton(selectionRoot, "Sell Button");
            buyButton = buyButton != null ? buyButton : FindButton(selectionRoot, "Buy Button");
            exitButton = exitButton != null ? exitButton : FindButton(selectionRoot, "Exit Button");
            exitButton2 = exitButton2 != null ? exitButton2 : FindButton(buyRoot, "Exit Button");
            buyButton2 = buyButton2 != null ? buyButton2 : FindButton(buyRoot, "Buy Button");
            sellButton2 = sellButton2 != null ? sellButton2 : FindButton(buyRoot, "Sell Button");
            forgeButton = forgeButton != null ? forgeButton : FindComponent<BaseElementInteractable>(storeRoot, "ForgeButton");
            itemPrototype = itemPrototype != null ? itemPrototype : FindComponent<StoreItemTemplate>(buyRoot, "Store Item Template");
            inputManager = inputManager != null ? inputManager : FindLoadedComponent<MoreMountains.TopDownEngine.InputManager>();
            questAlert = questAlert != null ? questAlert : FindLoadedComponent<UI_Quests>();
            itemsContainer = itemsContainer != null ? itemsContainer : FindItemsContainer(buyRoot);
            // Finds the labels by their current text, so these lookups work only while the labels
            // still show the buy texts.
            titleStore = titleStore != null ? titleStore : FindStoreText(buyRoot, buyTitleText);
            functionText = functionText != null ? functionText : FindStoreText(buyRoot, buyActionText);
            sloganText = sloganText != null ? sloganText : FindComponent<TMP_Text>(storeRoot, "sloganText");
        }

        /// <summary>
        /// The container is taken to be the parent of the template object, which is why the clear
        /// loop leaves the prototype in place.
        /// </summary>
        private static RectTransform FindItemsContainer(Transform root)
        {
            StoreItemTemplate template = FindComponent<StoreItemTemplate>(root, "Store Item Template");
            return template != null ? template.transform.parent as RectTransform : null;
        }

        private static Text FindStoreText(Transform root, string currentValue)
        {
            return root.GetComponentsInChildren<Text>(true)
                .FirstOrDefault(text => text != null && text.text == currentValue);
        }

        private static Button FindButton(Transform root, string childName)
        {
            return FindComponent<Button>(root, childName);
        }

        private static T FindComponent<T>(Transform root, string childName) where T : Component
        {
            Transform child = FindChild(root, childName);
            return child != null ? child.GetComponent<T>() : null;
        }

        /// <summary>
        /// Searches the root and all its descendants, active or not, and returns the first name
        /// match in hierarchy order.
        /// </summary>
        private static Transform FindChild(Transform root, string childName)
        {
            if (root == null)
            {
                return null;
            }

            return root.GetComponentsInChildren<Transform>(true)
                .FirstOrDefault(child => child.name == childName);
        }

        private static Transform FindLoadedTransform(string objectName)
        {
            // FindObjectsOfTypeAll also returns prefab and asset objects, so the loaded-scene
            // checks keep only scene objects, including inactive ones.
            return Resources.FindObjectsOfTypeAll<Transform>()
                .FirstOrDefault(transform => transform != null
                    && transform.name == objectName
                    && transform.gameObject.scene.IsValid()
                    && transform.gameObject.scene.isLoaded);
        }

        private static T FindLoadedComponent<T>() where T : Component
        {
            return Resources.FindObjectsOfTypeAll<T>()
                .FirstOrDefault(component => component != null
                    && component.gameObject.scene.IsValid()
                    && component.gameObject.scene.isLoaded);
        }

        /// <summary>
        /// Resumes gameplay input and hides the whole canvas. The panel states are left as they
        /// are, since Show resets them.
        /// </summary>
        private void Hide()
        {
            if (inputManager != null)
            {
                inputManager.InputDetectionActive = true;
            }

            SetActive(storeGameObject, false);
            MinigameTutorialEvent.Trigger(MinigameTutorialType.HideInstructions);
            MMGameEvent.Trigger("StoreCloses");
        }
        #endregion

        #region Day Management
        /// <summary>
        /// Only Night, which starts a new day, updates the day. Other time-of-day events are ignored.
        /// </summary>
        public void OnMMEvent(TimeOfDayEvent eventType)
        {
            if (eventType.EventType == TimeOfDay.Night)
            {
                _currentDay = eventType.CurrentDay;
            }
        }

        #endregion

        private void OnDisable()
        {
            EventRegister.MMEventStopListening(this);
            UnregisterLuaFunction();
        }

        /// <summary>
        /// This item ID gets special handling: it is bought two at a time and is listed only until
        /// it is bought or owned.
        /// </summary>
        private const string IrrigationSystemItemId = "Cash_IrrigationSystem";
        private const int IrrigationSystemPurchaseQuantity = 2;
        private readonly HashSet<string> _hiddenPurchasedStoreItems = new HashSet<string>();

        /// <summary>
        /// Registers ShowStore with the Dialogue System's Lua under the configured name. A blank
        /// name skips both registration and unregistration.
        /// </summary>
        private void RegisterLuaFunction()
        {
            if (string.IsNullOrWhiteSpace(luaFunctionName))
            {
                return;
            }

            Lua.RegisterFunction(luaFunctionName, this, SymbolExtensions.GetMethodInfo(() => ShowStore()));
        }

        private void UnregisterLuaFunction()
        {
            if (string.IsNullOrWhiteSpace(luaFunctionName))
            {
                return;
            }

            Lua.UnregisterFunction(luaFunctionName);
        }

        /// <summary>
        /// Null-tolerant helper, because any UI reference may still be missing after the name
        /// lookup.
        /// </summary>
        private static void SetActive(GameObject target, bool active)
        {
            if (target != null)
            {
                target.SetActive(active);
            }
        }

        private static void SetText(Text text, string value)
        {
            if (text != null)
            {
                text.text = value;
            }
        }

        /// <summary>
        /// The quest alert is optional, so messages are dropped when it cannot be found.
        /// </summary>
        private void ShowQuestMessage(string message, float duration)
        {
            if (questAlert != null)
            {
                questAlert.ShowQuestMessage(message, duration);
            }
        }
    }
}
