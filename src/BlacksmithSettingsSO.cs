/*
 * Holds blacksmith configuration: inventory names, the recipe list, per-recipe health data and the
 * coin item, and answers lookups against them. GetWeaponLevel, GetReceipt and GetHealthData each
 * build a dictionary from their list on the first call and reuse it afterwards, so list edits made
 * after that first lookup are not seen. A lookup that finds nothing gives 0 for the weapon level,
 * while GetReceipt and GetHealthData fall back to the first entry of their list.
 */
using System.Collections.Generic;
using MoreMountains.InventoryEngine;
using UnityEngine;

[CreateAssetMenu(fileName = "Blacksmith", menuName = "ScriptableObjects/Crafting/Blacksmith")]
public class BlacksmithSettingsSO : ScriptableObject
{
    public string coinsInventoryName;
    public string weaponsInventoryName;
    public string armorsInventoryName;
    public string mainInventoryName;
    public string keyInventoryName;
    public List<BlacksmithReceipts> receipts;
    public List<HealthForgedData> receiptHealthData;
    public InventoryItem coins;

    /// <summary>
    /// These caches stay null until the first call of the matching lookup fills them; the first two
    /// are keyed by crafted item ID and this one by ReceiptItem.
    /// </summary>
    private Dictionary<string, BlacksmithReceipts> _receiptItemsMaps;
    private Dictionary<ReceiptItem, int> _receiptHealthMap;
    private Dictionary<string, int> _weaponLevelMap;

    public int GetWeaponLevel(InventoryItem item)
    {
        if(item == null || receipts == null || receipts.Count == 0)
        {
            return 0;
        }

        string itemID = item.ItemID;
        if(string.IsNullOrEmpty(itemID))
        {
            return 0;
        }

        if(_weaponLevelMap == null)
        {
            _weaponLevelMap = new Dictionary<string, int>();
            foreach(var receipt in receipts)
            {
                if(receipt == null || receipt.itemCrafted == null || receipt.itemCrafted.inventoryItem == null)
                {
                    continue;
                }

                string craftedItemID = receipt.itemCrafted.inventoryItem.ItemID;
                if(string.IsNullOrEmpty(craftedItemID))
                {
                    continue;
                }

                // If two recipes craft the same item ID, the later one overwrites the earlier, so
                // the last entry in the list wins.
                _weaponLevelMap[craftedItemID] = receipt.itemCrafted.weaponLevel;
            }
        }

        if(!_weaponLevelMap.TryGetValue(itemID, out int weaponLevel))
        {
            return 0;
        }

        return weaponLevel;
    }

    public BlacksmithReceipts GetReceipt(InventoryItem itemToCraft)
    {
        if(receipts == null || receipts.Count == 0)
        {
            return null;
        }

        string itemID = itemToCraft != null ? itemToCraft.ItemID : null;

        if(_receiptItemsMaps == null)
        {
            _receiptItemsMaps = new Dictionary<string, BlacksmithReceipts>();
            foreach(var receipt in receipts)
            {
                if(receipt == null || receipt.itemCrafted == null || receipt.itemCrafted.inventoryItem == null)
                {
                    continue;
                }

                string craftedItemID = receipt.itemCrafted.inventoryItem.ItemID;
                if(string.IsNullOrEmpty(craftedItemID))
                {
                    continue;
                }

                _receiptItemsMaps[craftedItemID] = receipt;
            }
        }

        if(!string.IsNullOrEmpty(itemID) && _receiptItemsMaps.TryGetValue(itemID, out BlacksmithReceipts foundReceipt))
        {
            return foundReceipt;
        }

        // A null, empty or unknown ID gets the first recipe rather than null; null comes back only
        // when the list is null or empty.
        return receipts[0];
    }


    public int GetHealthData(ReceiptItem receipt)
    {
        if(receiptHealthData == null || receiptHealthData.Count == 0)
        {
            return 0;
        }

        if(_receiptHealthMap == null)
        {
            _receiptHealthMap = new Dictionary<ReceiptItem, int>();
            foreach(var data in receiptHealthData)
            {
                if(data == null || data.itemForged == null)
                {
                    continue;
                }

                // The key is the ReceiptItem object itself, and ReceiptItem defines no equality of
                // its own, so a lookup matches only that same instance held by a recipe asset and
                // not an equal copy.
                _receiptHealthMap[data.itemForged.itemCrafted] = data.healthLevel;
            }
        }

        if(receipt != null && _receiptHealthMap.TryGetValue(receipt, out int healthData))
        {
            return healthData;
        }

        // A null or unmatched receipt gets the health level of the first entry instead of 0.
        return receiptHealthData[0].healthLevel;
    }
}
