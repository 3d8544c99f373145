/*
 * Runs an outfit shop. The panel opens when the player enters the trigger zone or when dialogue
 * Lua calls ShowOutfitStore; it lists the outfit items from the assigned storage settings and lets
 * the player buy locked ones. A purchase checks and deducts money in the store's currency, hands
 * the item to the inventory through the item picker, unlocks the outfit in the shared outfit
 * state, and rebuilds the list so the item shows as owned. Prices are recomputed on each use from
 * the item's base price and the current day, which only advances on Night time-of-day events.
 * Input detection is off while the panel is open.
 */
using GallaTix.FuryCash.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;

namespace GallaTix.FuryCash.Handlers
{
    public class OutfitStoreManager : MonoBehaviour, MMEventListener<TimeOfDayEvent>
    {
        [Header("Trigger Zone")]
        [SerializeField] private bool useOnTriggerEnter = true;
        [SerializeField] private string playerTag = "Player";

        [Header("Items")]
        [SerializeField] private StorageSettingsSO storageSettings;
        /// <summary>
        /// Currency, inflation profile and multipliers are read from this reference, which
        /// SetStorageData sets.
        /// </summary>
        private StorageSettingsSO _currentStorageData;

        [Header("UI")]
        [SerializeField] private RectTransform itemsContainer;

        [SerializeField] private GameObject storeGameObject;
        [SerializeField] private GameObject itemsPanel;
        [SerializeField] private Button exitButton;
        [SerializeField] private Text titleStore;

        [Header("Handlers")]
        [SerializeField] private StoreItemTemplate itemPrototype;
        [SerializeField] private MoneyHandler moneyHandler;
        [SerializeField] private InputManager inputManager;
        [SerializeField] private ItemPicker itemPicker;
        [SerializeField] private UI_Quests questAlert;
        [SerializeField] private Inventory playerInventory;
        [SerializeField] private CharacterOutfitStateSO outfitState;

        /// <summary>
        /// Holds only the outfit entries of the storage settings. SetStorageData fills it, and
        /// every list rebuild reads it.
        /// </summary>
        private StoreItemData[] _storeItems;
        private MoneyType _storeCurrency;
        private int _currentDay;

        [Header("Purchase Feedback")]
        [SerializeField] private AudioSource purchaseAudioSource;
        [SerializeField] private AudioClip purchaseSfx;
        [SerializeField] private MMFeedbacks purchaseFeedback;

        private void Awake()
        {
            storeGameObject.SetActive(false);
            // Day stays 0 until the first Night event (a new day) arrives, so prices before that use day
            // 0.
            _currentDay = 0;
        }

        private void OnEnable()
        {
            this.MMEventStartListening();
            // Lets dialogue scripts open the store by name. The registration is removed in
            // OnDisable, so a disabled store cannot be opened from Lua.
            Lua.RegisterFunction("ShowOutfitStore", this, SymbolExtensions.GetMethodInfo(() => ShowStore()));
        }

        private void OnDisable()
        {
            this.MMEventStopListening();
            Lua.UnregisterFunction("ShowOutfitStore");
        }

        private void Start()
        {
            exitButton.onClick.AddListener(Hide);
            // Must run before the first Show, since PopulateItemsList iterates over the array this
            // call fills.
            SetStorageData(storageSettings);
        }

        public void ShowStore()
        {
            Show();
        }

        public void Show()
        {
            inputManager.InputDetectionActive = false;
            storeGameObject.SetActive(true);
            itemsPanel.SetActive(true);
            titleStore.text = "TIENDA DE ATUENDOS";
            PopulateItemsList();

            MinigameTutorialEvent.Trigger(MinigameTutorialType.ShowInstructions);
            // The two game events let other listeners react to the store opening and closing.
            MMGameEvent.Trigger("StoreOpens");
        }

        /// <summary>
        /// Public so that different storage settings can be swapped in. Only entries whose item is
        /// an OutfitInventoryItem are kept, and the store currency comes from the same settings.
        /// </summary>
        public void SetStorageData(StorageSettingsSO storageData)
        {
            _currentStorageData = storageData;
            _storeCurrency = _currentStorageData.storeMoney;
            
            List<StoreItemData> outfitItems = new List<StoreItemData>();
            for (int i = 0; i < _currentStorageData.items.Count; i++)
            {
                StoreItemData itemData = _currentStorageData.items[i];
                if (itemData.item is OutfitInventoryItem)
                {
                    outfitItems.Add(itemData);
                }
            }

            _storeItems = outfitItems.ToArray();
        }

        private void PopulateItemsList()
        {
            // Destroy is deferred to the end of the frame, so the old rows are still children
            // while the new ones are instantiated.
            foreach (Transform child in itemsContainer)
            {
                Destroy(child.gameObject);
            }

            EnsureOutfitStateInitialized();

            foreach (StoreItemData itemData in _storeItems)
            {
                OutfitInventoryItem outfitItem = itemData.item as OutfitInventoryItem;
                // An item counts as owned only when it is an outfit with a non-empty id and the
                // outfit state reports it unlocked. Any other item is offered for sale.
                bool isUnlocked = outfitItem != null
                    && !string.IsNullOrEmpty(outfitItem.OutfitId)
                    && outfitState != null
                    && outfitState.IsUnlocked(outfitItem.OutfitId);

                var newItem = Instantiate(itemPrototype, itemsContainer);
                // The computed price is written into PrizeInStore only while the row is filled,
                // then restored, because GetStorePrice reads PrizeInStore as its base. Leaving it
                // in place would compound on every rebuild: a base of 100 shown as 120 would be
                // priced from 120 the next time.
                int storedPrice = itemData.item.PrizeInStore;
                itemData.item.PrizeInStore = GetStorePrice(itemData);

                // Owned rows get no click handler, so they cannot be bought again.
                if (isUnlocked)
                {
                    newItem.ShowAsOwned(itemData);
                }
                else
                {
                    newItem.Show(itemData, "Comprar");
                    newItem.OnItemClicked += BuyItemClicked;
                }

                itemData.item.PrizeInStore = storedPrice;
            }
        }

        private void BuyItemClicked(StoreItemData itemData, StoreItemTemplate template)
        {
            // The shortfall panel runs as a coroutine so its 5-second wait does not block the
            // click.
            if (!HasEnoughMoney(itemData))
            {
                StartCoroutine(ShowNotEnoughMoneyPanel(itemData, template));
                return;
            }

            // Money is deducted before the picker adds the item. The picker is reused by assigning
            // the item and calling Initialization before each Pick.
            TakeMoneyFromWallet(itemData);
            itemPicker.Item = itemData.item;
            itemPicker.Initialization();
            itemPicker.Pick();
            PlayPurchaseFeedback();

            OutfitInventoryItem outfitItem = itemData.item as OutfitInventoryItem;
            if (outfitItem != null && outfitState != null && !string.IsNullOrEmpty(outfitItem.OutfitId))
            {
                // The state is reloaded before unlocking, so the unlock applies to the logged-in
                // user's loaded data.
                EnsureOutfitStateInitialized();
                outfitState.Unlock(outfitItem.OutfitId);
            }

            questAlert.ShowQuestMessage("Item Comprado: " + itemData.item.ItemName, 2); 
            PopulateItemsList();
        }

        private IEnumerator ShowNotEnoughMoneyPanel(StoreItemData itemData, StoreItemTemplate template)
        {
            int storePrice = GetStorePrice(itemData);

            switch (_storeCurrency)
            {
                case MoneyType.Common:
                    template.notEnoughMoneyPanel.SetActive(true);
                    template.notEnoughTypeMoneyCommon.SetActive(true);
                    template.notEnoughTypeMoneyORC.SetActive(false);
                    // The shortfall is price minus balance; for example, a price of 150 with 120
                    // coins shows "+30".
                    template.leftMoneyText.text = "+" + (storePrice - moneyHandler.CoinsQuantity).ToString();
                    break;
                case MoneyType.Orc:
                    template.notEnoughMoneyPanel.SetActive(true);
                    template.notEnoughTypeMoneyCommon.SetActive(false);
                    template.notEnoughTypeMoneyORC.SetActive(true);
                    template.leftMoneyText.text = "+" + (storePrice - moneyHandler.OrcCoinsQuantity).ToString();
                    break;
                default:
                    break;
            }

            // Any other currency shows nothing but still waits, then hides all three panels.
            yield return new WaitForSeconds(5);
            template.notEnoughMoneyPanel.SetActive(false);
            template.notEnoughTypeMoneyCommon.SetActive(false);
            template.notEnoughTypeMoneyORC.SetActive(false);
        }

        private bool HasEnoughMoney(StoreItemData itemData)
        {
            int storePrice = GetStorePrice(itemData);

            switch (_storeCurrency)
            {
                case MoneyType.Common:
                    return storePrice <= moneyHandler.CoinsQuantity;
                case MoneyType.Orc:
                    return storePrice <= moneyHandler.OrcCoinsQuantity;
                default:
                    // An unknown currency never counts as affordable, so no purchase goes ahead.
                    return false;
            }
        }

        private void TakeMoneyFromWallet(StoreItemData itemData)
        {
            int storePrice = GetStorePrice(itemData);

            switch (_storeCurrency)
            {
                case MoneyType.Common:
                    moneyHandler.LessMoney(storePrice, ItemSourceType.StoreCommerce);
                    break;
                case MoneyType.Orc:
                    moneyHandler.LessOrcMoney(storePrice, ItemSourceType.StoreCommerce);
                    break;
                default:
                    break;
            }
        }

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

        private int GetStorePrice(StoreItemData itemData)
        {
            // A missing entry or item is priced at 0.
            if (itemData?.item == null)
            {
                return 0;
            }

            // The inflation controller is tried first with the storage's inflation profile, or
            // with null when no storage data is set. When it yields no price, the legacy
            // calculation is used.
            if (Gameplay.Level3InflationController.TryGetPrice(
                itemData.item.PrizeInStore,
                _storeCurrency,
                true,
                _currentStorageData != null ? _currentStorageData.inflationProfile : null,
                _currentDay,
                out int inflatedPrice))
            {
                return inflatedPrice;
            }

            return GetLegacyStorePrice(itemData.item.PrizeInStore);
        }

        private int GetLegacyStorePrice(int basePrice)
        {
            // The legacy price is always computed in Common money and converted afterwards for Orc
            // stores.
            int inflatedPrice = Gameplay.Level3InflationPriceCalculator.GetLegacyPrice(
                basePrice,
                _currentDay,
                MoneyType.Common,
                true,
                _currentStorageData != null ? _currentStorageData.moneyScalizerMultiplier : 0f);

            // Non-Orc stores, missing settings and a zero Orc multiplier return the Common price
            // unchanged, which also keeps the division below from dividing by zero.
            if (_storeCurrency != MoneyType.Orc || _currentStorageData == null || _currentStorageData.orcItemPrizeMultiplier == 0)
            {
                return inflatedPrice;
            }

            // Integer division truncates before scaling; for example, 250 / 100 * 2 gives 4, not
            // 5.
            return (inflatedPrice / _currentStorageData.orcItemPrizeMultiplier) * _currentStorageData.itemScalizationMultiplier;
        }

        private void Hide()
        {
            inputManager.InputDetectionActive = true;
            storeGameObject.SetActive(false);
            MinigameTutorialEvent.Trigger(MinigameTutorialType.HideInstructions);
            MMGameEvent.Trigger("StoreCloses");
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Each entry by an object with the matching tag reopens the store and rebuilds the
            // list.
            if (useOnTriggerEnter && other.CompareTag(playerTag))
            {
                Show();
            }
        }

        private void EnsureOutfitStateInitialized()
        {
            if (outfitState == null)
            {
                return;
            }

            // Runs before each list rebuild and each unlock. It rebinds the saver to the logged-in
            // user's email and reloads its data.
            outfitState.InitializeSaver(ManagerLogin.UserEmail);
            outfitState.LoadData();
        }

        public void OnMMEvent(TimeOfDayEvent eventType)
        {
            // Only Night events move the day forward. The day number comes from the event and
            // feeds both price paths.
            if (eventType.EventType == TimeOfDay.Night)
            {
                _currentDay = eventType.CurrentDay;
            }
        }
    }
}
