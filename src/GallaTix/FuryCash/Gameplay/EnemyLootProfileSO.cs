/*
 * Defines the drop table for an enemy. One weighted roll picks one of five outcomes (common item,
 * rare item, single coin, coin bundle or nothing), and the chosen branch spawns an item from a
 * weighted list or one or more coins. Every spawned object is placed near the origin, gets the
 * quantity written into its ItemPicker components, and can get a LootDropBounce that tosses it
 * outward. Prefabs with a PickableItem come from ItemDropPool, and all others are instantiated.
 */
using System;
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    [Serializable]
    public class EnemyLootItemEntry
    {
        public GameObject prefab;
        /// <summary>
        /// Relative chance of this entry within its list. Entries with zero weight or a null prefab
        /// are never picked.
        /// </summary>
        [Min(0)] public int weight = 1;
    }

    [CreateAssetMenu(menuName = "CashRPG/Enemies/Enemy Loot Profile", fileName = "EnemyLootProfile")]
    public class EnemyLootProfileSO : ScriptableObject
    {
        [Header("Outcome Weights")]
        [SerializeField, Min(0)] private int commonItemWeight = 45;
        [SerializeField, Min(0)] private int rareItemWeight = 5;
        [SerializeField, Min(0)] private int singleCoinWeight = 30;
        [SerializeField, Min(0)] private int coinBundleWeight = 18;
        [SerializeField, Min(0)] private int nothingWeight = 2;

        [Header("Items")]
        [SerializeField] private EnemyLootItemEntry[] commonItems;
        [SerializeField] private EnemyLootItemEntry[] rareItems;

        [Header("Coins")]
        [SerializeField] private GameObject coinPickupPrefab;
        /// <summary>
        /// The coin value is written as the pickup's ItemPicker quantity, clamped to at least 1.
        /// </summary>
        [SerializeField, Min(1)] private int singleCoinValue = 1;
        /// <summary>
        /// The bundle coin count is an inclusive range. If min and max are given in reverse order,
        /// SpawnCoinBundle swaps them.
        /// </summary>
        [SerializeField, Min(1)] private int coinBundleMin = 3;
        [SerializeField, Min(1)] private int coinBundleMax = 7;
        [SerializeField, Min(1)] private int coinBundleCoinValue = 1;

        [Header("Drop Feel")]
        [SerializeField] private bool useBounce = true;
        /// <summary>
        /// spawnRadius is the largest random offset of the spawn point. The min and max drop radii
        /// are handed to LootDropBounce.PlayDrop.
        /// </summary>
        [SerializeField, Min(0f)] private float spawnRadius = 0.12f;
        [SerializeField, Min(0f)] private float minDropRadius = 0.45f;
        [SerializeField, Min(0f)] private float maxDropRadius = 0.95f;

        public void Drop(Vector3 origin)
        {
            EnemyLootOutcome outcome = RollOutcome();

            // The Nothing outcome has no case here, so it spawns nothing.
            switch (outcome)
            {
                case EnemyLootOutcome.CommonItem:
                    SpawnWeightedPrefab(commonItems, origin);
                    break;
                case EnemyLootOutcome.RareItem:
                    SpawnWeightedPrefab(rareItems, origin);
                    break;
                case EnemyLootOutcome.SingleCoin:
                    SpawnCoin(origin, singleCoinValue);
                    break;
                case EnemyLootOutcome.CoinBundle:
                    SpawnCoinBundle(origin);
                    break;
            }
        }

        private EnemyLootOutcome RollOutcome()
        {
            // Trace with the default weights 45, 5, 30, 18 and 2 (total 100) and a roll of 52: the
            // common check leaves 7, the rare check leaves 2, and 2 < 30 selects SingleCoin.
            int totalWeight = commonItemWeight + rareItemWeight + singleCoinWeight + coinBundleWeight + nothingWeight;
            if (totalWeight <= 0)
            {
                return EnemyLootOutcome.Nothing;
            }

            // The integer Random.Range excludes its maximum, so the roll runs from 0 to total − 1
            // and each outcome gets exactly its weight's share.
            int roll = UnityEngine.Random.Range(0, totalWeight);

            if (ConsumeWeight(ref roll, commonItemWeight))
            {
                return EnemyLootOutcome.CommonItem;
            }

            if (ConsumeWeight(ref roll, rareItemWeight))
            {
                return EnemyLootOutcome.RareItem;
            }

            if (ConsumeWeight(ref roll, singleCoinWeight))
            {
                return EnemyLootOutcome.SingleCoin;
            }

            if (ConsumeWeight(ref roll, coinBundleWeight))
            {
                return EnemyLootOutcome.CoinBundle;
            }

            return EnemyLootOutcome.Nothing;
        }

        private static bool ConsumeWeight(ref int roll, int weight)
        {
            // A zero-weight outcome is never chosen and subtracts nothing, so it does not shift
            // the later outcomes.
            if (weight <= 0)
            {
                return false;
            }

            if (roll < weight)
            {
                return true;
            }

            roll -= weight;
            return false;
        }

        private void SpawnWeightedPrefab(EnemyLootItemEntry[] entries, Vector3 origin)
        {
            // If the chosen list is empty or all its weights are zero, the drop ends here with no
            // fallback to another outcome.
            GameObject prefab = RollWeightedPrefab(entries);
            if (prefab == null)
            {
                return;
            }

            SpawnPrefab(prefab, origin, 1);
        }

        private void SpawnCoinBundle(Vector3 origin)
        {
            int minCount = Mathf.Min(coinBundleMin, coinBundleMax);
            int maxCount = Mathf.Max(coinBundleMin, coinBundleMax);
            // The integer Range excludes its maximum, so the +1 makes the maximum reachable. For
            // example, 3 and 7 become Range(3, 8), which gives 3 to 7.
            int amount = UnityEngine.Random.Range(minCount, maxCount + 1);
            float baseAngle = UnityEngine.Random.Range(0f, 360f);

            for (int i = 0; i < amount; i++)
            {
                // Spreads coins evenly with ±12° of jitter. For example, 4 coins with a base of
                // 30° aim near 30°, 120°, 210° and 300°.
                float angle = baseAngle + ((360f / amount) * i) + UnityEngine.Random.Range(-12f, 12f);
                Vector2 direction = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
                SpawnCoin(origin, coinBundleCoinValue, direction);
            }
        }

        private void SpawnCoin(Vector3 origin, int value)
        {
            SpawnCoin(origin, value, GetDropDirection());
        }

        private void SpawnCoin(Vector3 origin, int value, Vector2 direction)
        {
            if (coinPickupPrefab == null)
            {
                return;
            }

            SpawnPrefab(coinPickupPrefab, origin, Mathf.Max(1, value), direction);
        }

        private GameObject SpawnPrefab(GameObject prefab, Vector3 origin, int quantity)
        {
            return SpawnPrefab(prefab, origin, quantity, GetDropDirection());
        }

        private GameObject SpawnPrefab(GameObject prefab, Vector3 origin, int quantity, Vector2 direction)
        {
            // Direction is kept nonzero because it sets both the spawn offset and the bounce
            // direction.
            if (direction == Vector2.zero)
            {
                direction = GetDropDirection();
            }

            Vector3 pivotPosition = origin + (Vector3)(direction * UnityEngine.Random.Range(0f, spawnRadius));
            GameObject instance;

            // Try to pull from the pool if the prefab is a PickableItem.
            if (prefab.TryGetComponent<PickableItem>(out PickableItem pickable))
            {
                // Pooled instances get the prefab's rotation. Instantiated ones get identity
                // rotation and have the prefab's scale copied over.
                instance = ItemDropPool.Instance.Get(pickable.gameObject, pivotPosition, pickable.transform.rotation);
            }
            else
            {
                instance = UnityEngine.Object.Instantiate(prefab, pivotPosition, Quaternion.identity);
                instance.transform.localScale = prefab.transform.localScale;
            }

            // Both Quantity and RemainingQuantity are set on every ItemPicker. Items always
            // receive a quantity of 1.
            ApplyQuantity(instance, quantity);

            if (useBounce && instance != null)
            {
                LootDropBounce bounce = instance.GetComponent<LootDropBounce>();
                // The component is added when missing, so every drop can bounce even if its prefab
                // has no LootDropBounce.
                if (bounce == null)
                {
                    bounce = instance.AddComponent<LootDropBounce>();
                }

                bounce.PlayDrop(direction, minDropRadius, maxDropRadius);
            }

            return instance;
        }

        private static void ApplyQuantity(GameObject instance, int quantity)
        {
            if (instance == null)
            {
                return;
            }

            ItemPicker[] pickers = instance.GetComponents<ItemPicker>();
            for (int i = 0; i < pickers.Length; i++)
            {
                if (pickers[i] == null)
                {
                    continue;
                }

                pickers[i].Quantity = quantity;
                pickers[i].RemainingQuantity = quantity;
            }
        }

        private static GameObject RollWeightedPrefab(EnemyLootItemEntry[] entries)
        {
            if (entries == null || entries.Length == 0)
            {
                return null;
            }

            // Works in two passes: first it sums the usable weights, then it subtracts them until
            // the roll goes negative. For weights 3, 0 and 2 with a roll of 3: 3−3=0, 0−0=0, then
            // 0−2=−2, which picks the third entry.
            int totalWeight = 0;
            for (int i = 0; i < entries.Length; i++)
            {
                if (entries[i] != null && entries[i].prefab != null)
                {
                    totalWeight += Mathf.Max(0, entries[i].weight);
                }
            }

            if (totalWeight <= 0)
            {
                return null;
            }

            int roll = UnityEngine.Random.Range(0, totalWeight);
            for (int i = 0; i < entries.Length; i++)
            {
                if (entries[i] == null || entries[i].prefab == null)
                {
                    continue;
                }

                roll -= Mathf.Max(0, entries[i].weight);
                if (roll < 0)
                {
                    return entries[i].prefab;
                }
            }

            return null;
        }

        private static Vector2 GetDropDirection()
        {
            Vector2 direction = UnityEngine.Random.insideUnitCircle.normalized;
            // Normalizing a zero vector leaves it zero, so Vector2.right takes its place.
            return direction == Vector2.zero ? Vector2.right : direction;
        }
    }
}
