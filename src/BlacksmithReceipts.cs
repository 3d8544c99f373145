/*
 * Defines a crafting recipe asset: its coin cost, the item it produces, and its ingredients, each
 * with a quantity, a weapon level and an inventory item.
 */
using System.Collections.Generic;
using MoreMountains.InventoryEngine;
using UnityEngine;


[CreateAssetMenu(fileName = "CraftReceipt", menuName = "ScriptableObjects/Crafting/Receipt")]
public class BlacksmithReceipts : ScriptableObject
{
    public int coinsNeeded;
    public ReceiptItem itemCrafted;
    public List<ReceiptItem> receiptItems;
}

[System.Serializable]
public class ReceiptItem
{
    public int itemQuantity;
    public int weaponLevel;
    public InventoryItem inventoryItem;
}
