/*
 * Weighted reward entries, either an inventory item with a quantity or an enemy prefab; the
 * inspector keeps each weight at zero or more.
 */
using MoreMountains.InventoryEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    [System.Serializable]
    public class TrickChestItemReward
    {
        public InventoryItem item;
        public int quantity = 1;
        [Min(0)] public int weight = 1;
    }

    [System.Serializable]
    public class TrickChestEnemyReward
    {
        public GameObject enemyPrefab;
        [Min(0)] public int weight = 1;
    }
}
