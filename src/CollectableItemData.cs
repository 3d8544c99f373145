/*
 * Serializable pair linking an inventory item to its scene object.
 */
using MoreMountains.InventoryEngine;
using UnityEngine;

[System.Serializable]
public class CollectableItemData
{
    public InventoryItem collectableItem;
    public Transform collectableObject;
}
