/*
 * Keeps the player's two currencies, common coins and orc coins, as item quantities in TopDown
 * Engine inventories, and shows them on HUD labels. Every change is sent as an MMInventoryEvent
 * Pick with a signed quantity, addressed to the first player's inventory. Balances are read back
 * from that inventory each time rather than from a stored number. The component also listens for
 * inventory events, and when one touches a coin inventory it refreshes the matching labels and HUD
 * feedback. Inventories, labels and the HUD controller are looked up lazily and cached, so most
 * calls made before a player exists log a warning and do nothing.
 */
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using MoreMountains.Tools;
using UnityEngine.UI;

namespace GallaTix.FuryCash.Handlers
{
    public class MoneyHandler : MonoBehaviour, MMEventListener<MMInventoryEvent>
    {
        /// <summary>
        /// Set by the first instance to wake; later instances leave it unchanged and still run as
        /// ordinary components. The static wrappers below go through this field.
        /// </summary>
        public static MoneyHandler instance;
        [SerializeField] private HUDController hudController;
        /// <summary>
        /// Serialized labels are kept while any entry is non-null; otherwise
        /// ResolveCoinCounterLabels replaces the array with scene Text objects found by name.
        /// </summary>
        [SerializeField] private Text[] coinsCounterLabel;
        [SerializeField] private Text[] orcCoinsCounterLabel;
        [SerializeField] private InventoryItem coinReference;
        [SerializeField] private InventoryItem orcCoinReference;

        private Inventory _coinInventory;
        private Inventory _orcCoinInventory;

        private int _coinsQuantity;
        private int _orcCoinsQuantity;
        /// <summary>
        /// "N0" with the invariant culture gives group separators and no decimals, so 1234567 shows
        /// as "1,234,567" whatever the device locale.
        /// </summary>
        private const string CounterNumberFormat = "N0";

        /// <summary>
        /// Reads the live inventory quantity on every access, and returns 0 while the player or the
        /// coin inventory is unavailable.
        /// </summary>
        public int CoinsQuantity
        {
            get { return GetMoney(); }
        }

        public int OrcCoinsQuantity
        {
            get { return GetOrcMoney(); }
        }

        public InventoryItem OrcCoinReference
        {
            get { return orcCoinReference; }
        }

        private void Awake()
        {
            // Labels and the HUD are resolved here so that the first inventory event already finds
            // them.
            if (instance == null) instance = this;
            ResolveHUDController();
            ResolveCoinCounterLabels();
            ResolveOrcCounterLabels();
        }

        private void OnEnable()
        {
            // Paired with OnDisable, so inventory events are handled only while the component is
            // enabled.
            this.MMEventStartListening();
        }

        public static void AddMoneyToPlayer(int amount, ItemSourceType source = ItemSourceType.Currency)
        {
            // Unity's bool operator also treats a destroyed instance as missing, so the call is
            // dropped instead of throwing.
            if (!instance) return;

            instance.AddMoney(amount, source);
        }

        public static void LessMoneyToPlayer(int amount, ItemSourceType source = ItemSourceType.Currency)
        {
            if (!instance) return;

            instance.LessMoney(amount, source);
        }

        public void SetMoney(int money, ItemSourceType source = ItemSourceType.Currency)
        {
            _coinsQuantity = money;
            GetMoneyInventory();
            // The delta moves the inventory to the requested total. With money 500 and 320 already
            // held, a Pick of +180 is sent; a lower target sends a negative Pick, and an equal one
            // sends nothing.
            int delta = money - CoinsQuantity;
            if (delta != 0 && _coinInventory != null && TryGetPlayerID(out var playerID))
            {
                MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, _coinInventory.name, coinReference,
                    delta, 0, playerID, source);
            }
        }

        public void SetOrcMoney(int orcMoney, ItemSourceType source = ItemSourceType.Currency)
        {
            _orcCoinsQuantity = orcMoney;
            GetOrcMoneyInventory();
            AddOrcMoney(orcMoney, source);
        }

        public void AddMoney(int amount, ItemSourceType source = ItemSourceType.Currency)
        {
            // When EarningCurrencyState.ShouldRedirectEarningsToOrc returns true for this source,
            // the same amount is credited as orc coins and the common wallet is left alone.
            if (EarningCurrencyState.ShouldRedirectEarningsToOrc(source))
            {
                AddOrcMoney(amount, source);
                return;
            }
            int newQuantity = amount;
            _coinsQuantity = newQuantity;

            GetMoneyInventory();

            // Both a cached inventory and a player ID are needed, because the event addresses the
            // inventory by its name and by player.
            if (_coinInventory == null || !TryGetPlayerID(out var playerID))
            {
                Debug.LogWarning("[MoneyHandler] AddMoney skipped because the player or coin inventory is not ready.", this);
                return;
            }

            // balanceBefore here and balanceAfter below both come from CoinsQuantity, which reads
            // the inventory, so the two trace lines bracket the Pick.
            ApiManager.TraceWalletTelemetry(string.Format(
                "MoneyHandler.AddMoney amount={0} source={1} handler={2} instance={3} inventory={4} player={5} balanceBefore={6}",
                amount,
                source,
                name,
                GetInstanceID(),
                _coinInventory != null ? _coinInventory.name : "null",
                playerID,
                CoinsQuantity));

            // The signed quantity is the amount to apply: positive here, negative in LessMoney.
            // While this component is enabled, the same event also reaches OnMMEvent, which
            // refreshes the labels.
            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, _coinInventory.name, coinReference,
                newQuantity, 0, playerID, source);

            ApiManager.TraceWalletTelemetry(string.Format(
                "MoneyHandler.AddMoneyAfterTrigger amount={0} source={1} handler={2} instance={3} inventory={4} player={5} balanceAfter={6}",
                amount,
                source,
                name,
                GetInstanceID(),
                _coinInventory != null ? _coinInventory.name : "null",
                playerID,
                CoinsQuantity));
        }

        /// <summary>
        /// Credits orc coins with no redirect check and no telemetry. Without the orc inventory and
        /// a player ID, it only logs a warning.
        /// </summary>
        public void AddOrcMoney(int amount, ItemSourceType source = ItemSourceType.Currency)
        {
            GetOrcMoneyInventory();

            if (_orcCoinInventory == null || !TryGetPlayerID(out var playerID))
            {
                Debug.LogWarning("[MoneyHandler] AddOrcMoney skipped because the player or orc coin inventory is not ready.", this);
                return;
            }

            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, _orcCoinInventory.name, orcCoinReference,
                amount, 0, playerID, source);
        }

        /// <summary>
        /// Debits by sending a Pick of -amount. This method makes no check of the amount against
        /// the current balance.
        /// </summary>
        public void LessMoney(int amount, ItemSourceType source = ItemSourceType.Currency)
        {
            _coinsQuantity -= amount;

            GetMoneyInventory();

            if (_coinInventory == null || !TryGetPlayerID(out var playerID))
            {
                Debug.LogWarning("[MoneyHandler] LessMoney skipped because the player or coin inventory is not ready.", this);
                return;
            }

            ApiManager.TraceWalletTelemetry(string.Format(
                "MoneyHandler.LessMoney amount={0} source={1} handler={2} instance={3} inventory={4} player={5} balanceBefore={6}",
                amount,
                source,
                name,
                GetInstanceID(),
                _coinInventory != null ? _coinInventory.name : "null",
                playerID,
                CoinsQuantity));

            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, _coinInventory.name, coinReference,
                -amount, 0, playerID, source);

            ApiManager.TraceWalletTelemetry(string.Format(
                "MoneyHandler.LessMoneyAfterTrigger amount={0} source={1} handler={2} instance={3} inventory={4} player={5} balanceAfter={6}",
                amount,
                source,
                name,
                GetInstanceID(),
                _coinInventory != null ? _coinInventory.name : "null",
                playerID,
                CoinsQuantity));
        }

        public void LessOrcMoney(int amount, ItemSourceType source = ItemSourceType.Currency)
        {
            _orcCoinsQuantity -= amount;

            GetOrcMoneyInventory();

            if (_orcCoinInventory == null || !TryGetPlayerID(out var playerID))
            {
                Debug.LogWarning("[MoneyHandler] LessOrcMoney skipped because the player or orc coin inventory is not ready.", this);
                return;
            }

            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, _orcCoinInventory.name, orcCoinReference,
                -amount, 0, playerID, source);
        }

        public void ConvertWalletCommonToOrc(int commonPerOrc)
        {
            // A rate below 1 is treated as 1, so every common coin converts to one orc coin.
            if (commonPerOrc < 1)
            {
                commonPerOrc = 1;
            }

            int commonBalance = CoinsQuantity;
            if (commonBalance <= 0)
            {
                return;
            }

            // Conversion runs in whole orc units and keeps the remainder. With 250 common at 100
            // per orc, 2 orc are credited, 200 common are removed and 50 stay.
            int earnedOrc = commonBalance / commonPerOrc;
            int consumedCommon = earnedOrc * commonPerOrc;
            if (consumedCommon <= 0)
            {
                return;
            }

            // The common debit is sent before the orc credit, and both carry the Conversion
            // source.
            LessMoney(consumedCommon, ItemSourceType.Conversion);
            AddOrcMoney(earnedOrc, ItemSourceType.Conversion);
        }

        /// <summary>
        /// Unlike the int overload, this one spends the entire common balance. Returns the orc
        /// coins credited, or 0 when nothing converts.
        /// </summary>
        public int ConvertWalletCommonToOrc(float orcPerCommon, ItemSourceType source = ItemSourceType.Conversion)
        {
            if (orcPerCommon <= 0f)
            {
                return 0;
            }

            int commonBalance = CoinsQuantity;
            if (commonBalance <= 0)
            {
                return 0;
            }

            // 250 common at 0.01 gives FloorToInt(2.5) = 2 orc, and all 250 are removed. A balance
            // of 50 at 0.01 gives 0, so the method returns 0 and the wallet is unchanged.
            int earnedOrc = Mathf.FloorToInt(commonBalance * orcPerCommon);
            if (earnedOrc <= 0)
            {
                return 0;
            }

            LessMoney(commonBalance, source);
            AddOrcMoney(earnedOrc, source);
            return earnedOrc;
        }

        /// <summary>
        /// Labels otherwise change only when an inventory event arrives, so this brings both
        /// counters in line with the current quantities.
        /// </summary>
        public void InitializeHUD()
        {
            ResolveHUDController();
            UpdateCoinLabel();
            UpdateOrcLabel();
        }

        private void UpdateCoinLabel()
        {
            GetMoneyInventory();

            if (_coinInventory == null || coinReference == null)
            {
                Debug.LogWarning("[MoneyHandler] Coin label update skipped because the coin inventory is not ready.", this);
                return;
            }

            // The label shows the inventory's total, not the quantity of the event that triggered
            // the update.
            string conversorCoinCount = FormatCounterValue(_coinInventory.GetQuantity(coinReference.ItemID));
            ResolveCoinCounterLabels();

            if (coinsCounterLabel != null)
            {
                foreach (var label in coinsCounterLabel)
                {
                    if (label != null)
                    {
                        label.text = conversorCoinCount;
                    }
                }
            }

            ResolveHUDController();
            if (hudController != null)
            {
                // The flag is false for common coins here and true in UpdateOrcLabel.
                hudController.UpdateCoin(conversorCoinCount, false);
            }
        }

        private void UpdateOrcLabel()
        {
            GetOrcMoneyInventory();

            if (_orcCoinInventory == null || orcCoinReference == null)
            {
                Debug.LogWarning("[MoneyHandler] Orc coin label update skipped because the orc coin inventory is not ready.", this);
                return;
            }

            string conversorCoinCount = FormatCounterValue(_orcCoinInventory.GetQuantity(orcCoinReference.ItemID));
            ResolveOrcCounterLabels();

            if (orcCoinsCounterLabel != null)
            {
                foreach (var label in orcCoinsCounterLabel)
                {
                    if (label != null)
                    {
                        label.text = conversorCoinCount;
                    }
                }
            }

            ResolveHUDController();
            if (hudController != null)
            {
                hudController.UpdateCoin(conversorCoinCount, true);
            }
        }

        private static string FormatCounterValue(int value)
        {
            return value.ToString(CounterNumberFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Caches the inventory named by the item's TargetInventoryName for the first player. While
        /// no player ID exists, or FindInventory yields nothing, the field stays null and the
        /// lookup is retried on the next call.
        /// </summary>
        private void GetMoneyInventory()
        {
            if (_coinInventory == null && coinReference != null)
            {
                if (!TryGetPlayerID(out var playerID))
                {
                    return;
                }

                var inventoryName = coinReference.TargetInventoryName;
                _coinInventory = Inventory.FindInventory(inventoryName, playerID);
            }
        }

        private void GetOrcMoneyInventory()
        {
            if (_orcCoinInventory == null && orcCoinReference != null)
            {
                if (!TryGetPlayerID(out var playerID))
                {
                    return;
                }

                var inventoryName = orcCoinReference.TargetInventoryName;
                _orcCoinInventory = Inventory.FindInventory(inventoryName, playerID);
            }
        }

        private int GetMoney()
        {
            GetMoneyInventory();
            if (_coinInventory == null || coinReference == null)
            {
                return 0;
            }

            return _coinInventory.GetQuantity(coinReference.ItemID);
        }

        private int GetOrcMoney()
        {
            GetOrcMoneyInventory();
            if (_orcCoinInventory == null || orcCoinReference == null)
            {
                return 0;
            }

            return _orcCoinInventory.GetQuantity(orcCoinReference.ItemID);
        }

        /// <summary>
        /// Uses only Players[0]. Fails when no LevelManager exists, the list is null or empty, the
        /// first entry is null, or its PlayerID is empty.
        /// </summary>
        private bool TryGetPlayerID(out string playerID)
        {
            playerID = null;

            if (!MMSingleton<LevelManager>.HasInstance || MMSingleton<LevelManager>.Instance.Players == null || MMSingleton<LevelManager>.Instance.Players.Count == 0 || MMSingleton<LevelManager>.Instance.Players[0] == null)
            {
                return false;
            }

            playerID = MMSingleton<LevelManager>.Instance.Players[0].PlayerID;
            return !string.IsNullOrEmpty(playerID);
        }

        /// <summary>
        /// A Pick updates a wallet only when both the inventory and the item match, and
        /// PlayMoneyFeedback receives the signed quantity, which is negative for debits.
        /// ContentChanged and InventoryLoaded compare the inventory name only, so any change in a
        /// coin inventory refreshes its label.
        /// </summary>
        public void OnMMEvent(MMInventoryEvent eventType)
        {
            ResolveHUDController();

            switch (eventType.InventoryEventType)
            {
                case MMInventoryEventType.Pick:
                    // The two checks are independent rather than else-if, so an event matching
                    // both references updates both counters.
                    if (IsCoinEvent(eventType, coinReference))
                    {
                        UpdateCoinLabel();
                        if (hudController != null)
                        {
                            hudController.PlayMoneyFeedback(eventType.Quantity, false);
                        }
                    }

                    if (IsCoinEvent(eventType, orcCoinReference))
                    {
                        UpdateOrcLabel();
                        if (hudController != null)
                        {
                            hudController.PlayMoneyFeedback(eventType.Quantity, true);
                        }
                    }

                    break;
                case MMInventoryEventType.ContentChanged:
                case MMInventoryEventType.InventoryLoaded:
                    if (coinReference != null && (eventType.TargetInventoryName == coinReference.TargetInventoryName))
                    {
                        UpdateCoinLabel();
                    }

                    if (orcCoinReference != null && (eventType.TargetInventoryName == orcCoinReference.TargetInventoryName))
                    {
                        UpdateOrcLabel();
                    }

                    break;
            }
        }

        /// <summary>
        /// If the search finds no match, the array is left empty and the scene search runs again on
        /// the next label update.
        /// </summary>
        private void ResolveCoinCounterLabels()
        {
            if (HasAnyValidText(coinsCounterLabel))
            {
                return;
            }

            coinsCounterLabel = FindLegacyTextLabels("CoinsCounterLabel");
        }

        private void ResolveOrcCounterLabels()
        {
            if (HasAnyValidText(orcCoinsCounterLabel))
            {
                return;
            }

            // Either name is accepted for orc labels.
            orcCoinsCounterLabel = FindLegacyTextLabels("MoneyOrcCounter", "OrcMoneyCounter");
        }

        private Text[] FindLegacyTextLabels(params string[] names)
        {
            // The true argument includes inactive objects, so labels on hidden panels are found
            // too.
            var texts = FindObjectsOfType<Text>(true);
            var matches = new List<Text>();

            foreach (var text in texts)
            {
                if (text == null)
                {
                    continue;
                }

                foreach (var name in names)
                {
                    if (text.name == name)
                    {
                        matches.Add(text);
                        // Stopping at the first matching name keeps a Text from being added twice
                        // when the names list repeats.
                        break;
                    }
                }
            }

            return matches.ToArray();
        }

        /// <summary>
        /// Unity's null check also counts destroyed Text objects as missing, so an array of
        /// destroyed labels leads to a new scene search.
        /// </summary>
        private bool HasAnyValidText(Text[] texts)
        {
            if (texts == null)
            {
                return false;
            }

            foreach (var text in texts)
            {
                if (text != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An event without an item counts as a coin event as long as it targets the reference's
        /// inventory. An event with an item must also match the ItemID.
        /// </summary>
        private bool IsCoinEvent(MMInventoryEvent eventType, InventoryItem reference)
        {
            if (reference == null || eventType.TargetInventoryName != reference.TargetInventoryName)
            {
                return false;
            }

            return eventType.EventItem == null || eventType.EventItem.ItemID == reference.ItemID;
        }

        /// <summary>
        /// The lookup includes inactive objects and is kept once found. It is repeated only while
        /// the field is null or destroyed.
        /// </summary>
        private void ResolveHUDController()
        {
            if (hudController == null)
            {
                hudController = FindObjectOfType<HUDController>(true);
            }
        }

        private void OnDisable()
        {
            this.MMEventStopListening();
        }
    }
}
