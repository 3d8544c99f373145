/*
 * An item picker that attaches a loot source to each pick and sends Seed-source coins to the money
 * handler instead of an inventory. Outside play mode, the item goes straight into the target
 * inventory. In play mode, it is routed either to the money handler or to an inventory Pick event
 * carrying LootSource. Once past the checks, Item.Pick decides whether the picker's remaining
 * quantity drops.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using UnityEngine;

public class ItemPickerExtended : ItemPicker
{
    private const string CommonCoinItemId = "Coin";

    [Header("Item to pick")]
    [Tooltip("the source of the item that will be picked")]
    public ItemSourceType LootSource;

    public override void Pick(string targetInventoryName, string playerID = "Player1")
    {
        FindTargetInventory(targetInventoryName, playerID);

        if (_targetInventory == null)
        {
            return;
        }

        if (!Pickable())
        {
            PickFail();
            return;
        }

        DetermineMaxQuantity();

        if (!UnityEngine.Application.isPlaying)
        {
            if (!Item.ForceSlotIndex)
            {
                _targetInventory.AddItem(Item, 1);
            }
            else
            {
                _targetInventory.AddItemAt(Item, 1, Item.TargetIndex);
            }
        }
        else if (ShouldRouteThroughMoneyHandler())
        {
            GallaTix.FuryCash.Handlers.MoneyHandler.AddMoneyToPlayer(_pickedQuantity, LootSource);
        }
        else
        {
            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, Item.TargetInventoryName, Item, _pickedQuantity, 0, playerID, LootSource);
        }

        if (Item.Pick(playerID))
        {
            RemainingQuantity -= _pickedQuantity;
            PickSuccess();
            DisableObjectIfNeeded();
        }

    }

    /// <summary>
    /// All five conditions must hold; without a live MoneyHandler instance, coins fall back to the
    /// ordinary Pick event.
    /// </summary>
    private bool ShouldRouteThroughMoneyHandler()
    {
        return UnityEngine.Application.isPlaying
            && LootSource == ItemSourceType.Seed
            && Item != null
            && Item.ItemID == CommonCoinItemId
            && GallaTix.FuryCash.Handlers.MoneyHandler.instance != null;
    }
}
