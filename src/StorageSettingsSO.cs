/*
 * Asset that configures a store: its items, its currency, its inflation profile and its
 * price-scaling multipliers. StoreItemData wraps one inventory item per list entry.
 */
using MoreMountains.InventoryEngine;
using System.Collections.Generic;
using UnityEngine;
using GallaTix.FuryCash.Gameplay;

[CreateAssetMenu(fileName = "Shop", menuName = "ScriptableObjects/Store/Items")]
public class StorageSettingsSO : ScriptableObject
{
    public List<StoreItemData> items;
    public MoneyType storeMoney;
    public InflationProfileSO inflationProfile;
    public float moneyScalizerMultiplier;
    public int itemScalizationMultiplier;
    public int orcItemPrizeMultiplier;
}

[System.Serializable]
public class StoreItemData {
    public InventoryItem item;
}
