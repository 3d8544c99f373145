using System.Collections.Generic;
using MoreMountains.InventoryEngine;
using UnityEngine;


/// <summary>
/// Checks a recipe's ingredients against an inventory.
/// </summary>
[System.Serializable]
public class BlacksmithReceiptHandler
{
    /// <summary>
    /// Returns true only when the crafted item is not yet in the inventory and every ingredient is
    /// present in at least its required quantity; a recipe with no ingredients gives false.
    /// </summary>
    public bool ItemToCraft(Inventory inventory, BlacksmithReceipts receipt)
    {
        bool canCraft = receipt.receiptItems.Count > 0;

        foreach (var recipeItem in receipt.receiptItems)
        {
            InventoryItem inventoryItemCrafted = GetInventoryItem(inventory, receipt.itemCrafted.inventoryItem);
            InventoryItem inventoryItem = GetInventoryItem(inventory, recipeItem.inventoryItem);

            // Stops with false at the first ingredient missing or short, or when the crafted item is
            // already held.
            if (inventoryItem == null || inventoryItemCrafted != null || inventory.GetQuantity(recipeItem.inventoryItem.ItemID) < recipeItem.itemQuantity)
            {
                canCraft = false;
                break;
            }
        }

        return canCraft;
    }

    private InventoryItem GetInventoryItem(Inventory inventory, InventoryItem item)
    {
        InventoryItem inventoryItem = null;
        // Only the first matching slot is returned; quantities are counted separately with
        // GetQuantity.
        List<int> indexes = inventory.InventoryContains(item.ItemID);
        if (indexes.Count > 0)
        {
            inventoryItem = inventory.Content[indexes[0]];
        }
        return inventoryItem;
    }
}
