/*
 * Turns inventory events into backend telemetry. Non-currency items are posted to or deleted from
 * "articles", while coin movements are batched and posted to "transactions" with a running wallet
 * balance. Currency events are queued, and a coroutine flushes them one frame later, once
 * inventory quantities have settled. The frame's summed deltas are subtracted from the settled
 * balance, then re-added event by event, so each movement carries its own after-balance. The last
 * reported balance per currency is cached in a static dictionary and in PlayerPrefs, keyed by user
 * and save, and a movement whose balance equals it is dropped as a duplicate.
 */
using GallaTix.Common;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class InventoryEventListener : MonoBehaviour, MMEventListener<MMInventoryEvent>
{
    private const string CoinItemId = "Coin";
    private const string CoinPlayerItemId = "CoinPlayer";
    private const string OrcCoinItemId = "Orc_Coin";
    private const string ArticlesEndpoint = "articles";
    private const string TransactionsEndpoint = "transactions";
    private const string LastWalletBalancePrefsPrefix = "TelemetryWalletLastBalance";

    /// <summary>
    /// True while a flush coroutine is pending; it stops a second coroutine from starting for the
    /// same batch.
    /// </summary>
    private bool _currencyFlushScheduled;
    private readonly List<MMInventoryEvent> _pendingCurrencyTransactions = new List<MMInventoryEvent>();

    /// <summary>
    /// Static, so all listener instances share it for the life of the process; PlayerPrefs holds
    /// the same values across sessions.
    /// </summary>
    private static readonly Dictionary<string, int> LastReportedBalanceByCurrency = new Dictionary<string, int>();

    void OnEnable()
    {
        this.MMEventStartListening<MMInventoryEvent>();
        // Events queued before a disable but never flushed get a flush scheduled again on
        // re-enable.
        if (_pendingCurrencyTransactions.Count > 0 && !_currencyFlushScheduled)
        {
            _currencyFlushScheduled = true;
            StartCoroutine(FlushCurrencyTransactionsAfterInventoryUpdate());
        }
    }

    void OnDisable()
    {
        this.MMEventStopListening<MMInventoryEvent>();
        // Only the flag is reset; the pending list is kept for the next enable.
        _currencyFlushScheduled = false;
    }

    /// <summary>
    /// Clears the cache and the saved prefs for Common and Orc under the current user and save key,
    /// so the next movement is reported even if its balance matches an earlier report.
    /// </summary>
    public static void ClearReportedWalletBalanceCacheForQA()
    {
        LastReportedBalanceByCurrency.Clear();
        DeleteLastBalancePrefsKey(MoneyType.Common.ToString());
        DeleteLastBalancePrefsKey(MoneyType.Orc.ToString());
        PlayerPrefs.Save();
    }

    public void OnMMEvent(MMInventoryEvent inventoryEvent)
    {
        // FuryCash EarnCoins(ItemQuantity<=0) uses this path; Quantity 0 is skipped here.
        if (inventoryEvent.InventoryEventType == MMInventoryEventType.ItemQuantityChanged && inventoryEvent.Quantity == 0)
            return;

        // Only picked, removed, used, consumed and quantity-changed events with an item and a
        // non-zero quantity go on to reporting.
        if (inventoryEvent.EventItem == null
            || inventoryEvent.Quantity == 0
            || (inventoryEvent.InventoryEventType != MMInventoryEventType.ItemPicked
                && inventoryEvent.InventoryEventType != MMInventoryEventType.ItemRemovedFromInventory
                && inventoryEvent.InventoryEventType != MMInventoryEventType.ItemUsed
                && inventoryEvent.InventoryEventType != MMInventoryEventType.ItemConsumed
                && inventoryEvent.InventoryEventType != MMInventoryEventType.ItemQuantityChanged))
            return;

        if (IsCurrency(inventoryEvent.EventItem))
            EnqueueCurrencyTransaction(inventoryEvent);
        else
            ReportItem(inventoryEvent);
    }

    private bool IsCurrency(InventoryItem item)
    {
        // Substring match, so any ItemID containing "Coin" counts as currency, including
        // "CoinPlayer" and "Orc_Coin"; GetCurrencyType instead needs an exact "Orc_Coin" to choose
        // Orc.
        return item.ItemID.Contains(OrcCoinItemId) || item.ItemID.Contains(CoinItemId);
    }

    private void EnqueueCurrencyTransaction(MMInventoryEvent item)
    {
        ApiManager.TraceWalletTelemetry(
            $"InventoryEventListener currency event listener={name} instance={GetInstanceID()} " +
            $"type={item.InventoryEventType} source={item.Source} item={(item.EventItem != null ? item.EventItem.ItemID : "null")} qty={item.Quantity} target={item.TargetInventoryName} player={item.PlayerID}");

        // Items restored from a save are traced but never queued, so loading reports no
        // transactions.
        if (item.Source == ItemSourceType.LoadFromSave)
            return;

        _pendingCurrencyTransactions.Add(item);

        // Later events in the same frame just join the list that the pending coroutine will read.
        if (_currencyFlushScheduled)
            return;

        _currencyFlushScheduled = true;
        StartCoroutine(FlushCurrencyTransactionsAfterInventoryUpdate());
    }

    private IEnumerator FlushCurrencyTransactionsAfterInventoryUpdate()
    {
        // Inventory quantities can be updated one item at a time during the same frame,
        // which caused stale Common/Orc balances. Read inventory after all pending
        // equip/unequip events have been applied before reporting API values.
        yield return null;

        // Balance must move in the same direction as value: a negative signedDelta
        // is only valid with a negative balance (see wallet-telemetry-changes.md).
        int commonSignedDeltaThisFrame = 0;
        int orcSignedDeltaThisFrame = 0;
        // The first pass sums signed deltas per currency; for example, Common +5 then -2 gives +3.
        for (int i = 0; i < _pendingCurrencyTransactions.Count; i++)
        {
            MMInventoryEvent pending = _pendingCurrencyTransactions[i];
            int signedDelta = GetSignedDelta(pending);
            if (GetCurrencyType(pending.EventItem) == MoneyType.Orc.ToString())
                orcSignedDeltaThisFrame += signedDelta;
            else
                commonSignedDeltaThisFrame += signedDelta;
        }

        // Example: the inventory now holds 10 Common and the frame delta is +3, so the running
        // balance starts at 7, and replaying +5 then -2 reports balances 12 and 10.
        int commonRunningBalance = GetBalanceForCurrency(MoneyType.Common.ToString(), _pendingCurrencyTransactions) - commonSignedDeltaThisFrame;
        int orcRunningBalance = GetBalanceForCurrency(MoneyType.Orc.ToString(), _pendingCurrencyTransactions) - orcSignedDeltaThisFrame;

        for (int i = 0; i < _pendingCurrencyTransactions.Count; i++)
        {
            MMInventoryEvent pending = _pendingCurrencyTransactions[i];
            string currencyType = GetCurrencyType(pending.EventItem);
            int signedDelta = GetSignedDelta(pending);

            int balanceAfterThisMovement;
            if (currencyType == MoneyType.Orc.ToString())
            {
                orcRunningBalance += signedDelta;
                balanceAfterThisMovement = orcRunningBalance;
            }
            else
            {
                commonRunningBalance += signedDelta;
                balanceAfterThisMovement = commonRunningBalance;
            }

            // Each movement is checked against the last reported balance before it is posted.
            if (!ShouldReportBalanceMovement(currencyType, signedDelta, balanceAfterThisMovement))
                continue;

            ReportTransaction(pending, balanceAfterThisMovement);
        }

        // Emptying the list and releasing the flag lets the next currency event schedule a new
        // coroutine.
        _pendingCurrencyTransactions.Clear();
        _currencyFlushScheduled = false;
    }

    private void ReportTransaction(MMInventoryEvent item, int balance)
    {
        ActionType action = GetActionType(item);
        // The value is sent as a magnitude; direction is carried by the action and the balance.
        int value = item.Quantity < 0 ? -item.Quantity : item.Quantity;
        string currencyType = GetCurrencyType(item.EventItem);
        // These defaults, Other and Consumables, apply to any source with no branch below.
        string entityType = TransactionEntity.Other.ToString();
        string subType = TransactionTypes.Consumables.ToString();
       
        if (item.Source == ItemSourceType.Dialog)
        {
            entityType = TransactionEntity.NPC.ToString();
            subType = TransactionTypes.Quest.ToString();
        }
        else if (item.Source == ItemSourceType.Chest)
        {
            entityType = TransactionEntity.Chest.ToString();
            subType = TransactionTypes.Pickup.ToString();
        }
        else if (item.Source == ItemSourceType.Trader)
        {
            entityType = TransactionEntity.Trader.ToString();
            subType = TransactionTypes.Merchants.ToString();
        }
        else if (item.Source == ItemSourceType.Orc)
        {
            entityType = TransactionEntity.Orc.ToString();
            subType = TransactionTypes.Merchants.ToString();
        }
        else if (item.Source == ItemSourceType.Enemy)
        {
            entityType = TransactionEntity.Enemy.ToString();
            subType = TransactionTypes.Pickup.ToString();
        }
        else if (item.Source == ItemSourceType.Puzzle)
        {
            entityType = TransactionEntity.Puzzle.ToString();
            subType = TransactionTypes.Pickup.ToString();
        }
        else if (item.Source == ItemSourceType.Pickable)
        {
            entityType = TransactionEntity.Other.ToString();
            subType = TransactionTypes.Pickup.ToString();
        }

        TransactionData jsonData = new TransactionData
        {
            type = subType,
            entity = entityType,
            action = action.ToString(),
            value = value,
            currency_type = currencyType,
            scene = SceneManager.GetActiveScene().name,
            save_id = GameDataSaveLoaderController.SaveId,
            sourceId = Application.version,
            balance = balance
        };

        string data = JsonUtility.ToJson(jsonData);

        ApiManager.TraceWalletTelemetry(
            $"InventoryEventListener POST wallet listener={name} instance={GetInstanceID()} " +
            $"type={jsonData.type} entity={jsonData.entity} action={jsonData.action} value={jsonData.value} currency={jsonData.currency_type} balance={jsonData.balance} save={jsonData.save_id} source={item.Source}");

        ApiManager.Instance.PostRequest(TransactionsEndpoint, data);
    }

    private bool ShouldReportBalanceMovement(string currencyType, int signedDelta, int balance)
    {
        // Zero deltas are never reported.
        if (signedDelta == 0)
            return false;

        // A balance equal to the last reported one is treated as a duplicate; otherwise the new
        // balance is stored before the POST is sent.
        if (TryGetLastReportedBalance(currencyType, out int lastReportedBalance) && lastReportedBalance == balance)
        {
            Debug.LogWarning($"Skipped duplicate wallet telemetry for {currencyType}: delta {signedDelta}, unchanged balance {balance}.");
            return false;
        }

        SetLastReportedBalance(currencyType, balance);
        return true;
    }

    private bool TryGetLastReportedBalance(string currencyType, out int balance)
    {
        // Memory is checked first, then PlayerPrefs; a prefs hit is copied into the dictionary for
        // later calls.
        if (LastReportedBalanceByCurrency.TryGetValue(currencyType, out balance))
            return true;

        string prefsKey = GetLastBalancePrefsKey(currencyType);
        if (!PlayerPrefs.HasKey(prefsKey))
            return false;

        balance = PlayerPrefs.GetInt(prefsKey);
        LastReportedBalanceByCurrency[currencyType] = balance;
        return true;
    }

    private void SetLastReportedBalance(string currencyType, int balance)
    {
        LastReportedBalanceByCurrency[currencyType] = balance;
        PlayerPrefs.SetInt(GetLastBalancePrefsKey(currencyType), balance);
        // Writes prefs to disk for every reported movement.
        PlayerPrefs.Save();
    }

    private static string GetLastBalancePrefsKey(string currencyType)
    {
        // The user falls back to the stored "UserEmail" pref, then to "unknown", and the save id
        // falls back to "unknown". For example, with neither set, the Orc key is
        // TelemetryWalletLastBalance_unknown_unknown_Orc.
        string user = !string.IsNullOrEmpty(ApiManager.UserId) ? ApiManager.UserId : PlayerPrefs.GetString("UserEmail", "unknown");
        string save = string.IsNullOrEmpty(GameDataSaveLoaderController.SaveId) ? "unknown" : GameDataSaveLoaderController.SaveId;
        return $"{LastWalletBalancePrefsPrefix}_{NormalizePrefsKey(user)}_{NormalizePrefsKey(save)}_{currencyType}";
    }

    private static void DeleteLastBalancePrefsKey(string currencyType)
    {
        string key = GetLastBalancePrefsKey(currencyType);
        if (PlayerPrefs.HasKey(key))
            PlayerPrefs.DeleteKey(key);
    }

    private static string NormalizePrefsKey(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "unknown";

        // Example: " My Save.1" becomes "my_save_dot_1".
        return value.Trim().ToLowerInvariant().Replace("@", "_at_").Replace(".", "_dot_").Replace(" ", "_");
    }

    private static ActionType GetActionType(MMInventoryEvent item)
    {
        // Used, consumed and quantity-changed events are CashOut whatever their sign; other types
        // are CashIn when the quantity is zero or more and CashOut when it is negative.
        if (item.InventoryEventType == MMInventoryEventType.ItemUsed || item.InventoryEventType == MMInventoryEventType.ItemQuantityChanged
            || item.InventoryEventType == MMInventoryEventType.ItemConsumed)
            return ActionType.CashOut;

        // Custom sources (Chest, Dialog, Trader) mean gains use ItemPicked with a positive quantity.
        if (item.Quantity >= 0)
            return ActionType.CashIn;

        return ActionType.CashOut;
    }

    private static int GetSignedDelta(MMInventoryEvent item)
    {
        int quantityAbs = Mathf.Abs(item.Quantity);
        // For example, ItemPicked with -4 gives CashOut and -4, and ItemUsed with +4 also gives
        // -4.
        return GetActionType(item) == ActionType.CashOut ? -quantityAbs : quantityAbs;
    }

    private static string GetCurrencyType(InventoryItem item)
    {
        // A null item or any ID other than exactly "Orc_Coin" counts as Common, so "Coin" and
        // "CoinPlayer" share one balance.
        if (item == null || item.ItemID != OrcCoinItemId)
            return MoneyType.Common.ToString();

        return MoneyType.Orc.ToString();
    }

    private int GetBalanceForCurrency(string currencyType, List<MMInventoryEvent> pendingTransactions)
    {
        // A live inventory read is preferred; otherwise the MoneyHandler counters are used, and 0
        // is returned when there is no handler.
        if (TryGetBalanceFromEventInventory(currencyType, pendingTransactions, out int inventoryBalance))
            return inventoryBalance;

        if (MoneyHandler.instance == null)
            return 0;

        return currencyType == MoneyType.Orc.ToString()
            ? MoneyHandler.instance.OrcCoinsQuantity
            : MoneyHandler.instance.CoinsQuantity;
    }

    private bool TryGetBalanceFromEventInventory(string currencyType, List<MMInventoryEvent> pendingTransactions, out int balance)
    {
        balance = 0;
        // Walks from newest to oldest and uses the first event of this currency whose target
        // inventory can be found; the Common balance sums the Coin and CoinPlayer quantities.
        for (int i = pendingTransactions.Count - 1; i >= 0; i--)
        {
            MMInventoryEvent pending = pendingTransactions[i];
            if (GetCurrencyType(pending.EventItem) != currencyType)
                continue;

            Inventory inventory = Inventory.FindInventory(pending.TargetInventoryName, pending.PlayerID);
            if (inventory == null)
                continue;

            balance = currencyType == MoneyType.Orc.ToString()
                ? inventory.GetQuantity(OrcCoinItemId)
                : inventory.GetQuantity(CoinItemId) + inventory.GetQuantity(CoinPlayerItemId);
            return true;
        }

        return false;
    }

    private void ReportItem(MMInventoryEvent item)
    {
        // Used, consumed, removed and quantity-changed items, and any negative quantity, remove
        // articles through DELETE; everything else is added with POST.
        if (item.InventoryEventType == MMInventoryEventType.ItemUsed || item.InventoryEventType == MMInventoryEventType.ItemQuantityChanged
            || item.InventoryEventType == MMInventoryEventType.ItemConsumed
            || item.InventoryEventType == MMInventoryEventType.ItemRemovedFromInventory
            || item.Quantity < 0)
        {
            // The quantity is sent as a positive count, as the DELETE contract below requires.
            int deleteQuantity = item.Quantity < 0 ? -item.Quantity : item.Quantity;
            ApiManager.Instance.DeleteRequest(BuildArticleDeleteEndpoint(item.EventItem.ItemID, GameDataSaveLoaderController.SaveId, deleteQuantity));
        }
        else
        {
            // In this branch the quantity is not negative, so the value equals Quantity.
            int value = item.Quantity < 0 ? -item.Quantity : item.Quantity;
            ArticleData jsonData = new ArticleData
            {
                value = value,
                name = item.EventItem.ItemName,
                id_game = item.EventItem.ItemID,
                save_id = GameDataSaveLoaderController.SaveId,
                sourceId = Application.version
            };
            string data = JsonUtility.ToJson(jsonData);
            ApiManager.Instance.PostRequest(ArticlesEndpoint, data);
        }
    }

    // DELETE contract: id_game, save_id, quantity (positive int; backend adds quantity to InventoryChanges.value)
    private static string BuildArticleDeleteEndpoint(string itemId, string saveId, int quantity)
    {
        return $"{ArticlesEndpoint}?id_game={EscapeQueryValue(itemId)}&save_id={EscapeQueryValue(saveId)}&quantity={quantity}";
    }

    private static string EscapeQueryValue(string value)
    {
        // A null input becomes an empty query value; other values are URL-escaped.
        return UnityWebRequest.EscapeURL(value ?? string.Empty);
    }
}
