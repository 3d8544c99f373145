/*
 * Picks one prefab from a list at random, with each entry's chance proportional to its weight.
 */
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    [CreateAssetMenu(fileName = "LootTable", menuName = "ScriptableObjects/Gameplay/LootTable")]
    public class LootTableSO : ScriptableObject
    {
        public LootEntry[] entries;

        public GameObject GetRandomLoot()
        {
            if (entries == null || entries.Length == 0) return null;

            int totalWeight = 0;
            foreach (var e in entries) totalWeight += e.weight;
            if (totalWeight <= 0) return null;

            // Random.Range excludes the top value here: weights 1 and 3 give a roll of 0 to 3,
            // where 0 picks the first entry and 1 to 3 the second. Zero-weight entries are never
            // picked.
            int roll = Random.Range(0, totalWeight);
            int cumulative = 0;
            foreach (var e in entries)
            {
                cumulative += e.weight;
                if (roll < cumulative) return e.itemPrefab;
            }

            return entries[entries.Length - 1].itemPrefab;
        }
    }

    [System.Serializable]
    public class LootEntry
    {
        public GameObject itemPrefab;
        public int weight = 1;
    }
}
