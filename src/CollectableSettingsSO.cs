/*
 * Asset that names the collectable inventory and maps each collectable item to its scene object
 * for lookups.
 */
using MoreMountains.InventoryEngine;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CollectableSettings", menuName = "ScriptableObjects/Collectables/Settings")]
public class CollectableSettingsSO : ScriptableObject
{
    public string collectableItemReference;

    private Dictionary<InventoryItem, Transform> _collectableMaps;

    public void Initialize(List<CollectableItemData> itemData)
    {
        // The map is rebuilt on every call, so it always reflects the data of the current
        // scene.
        _collectableMaps = new Dictionary<InventoryItem, Transform>();

        foreach (var data in itemData)
        {
            // Each item may appear only once and must not be null, because Dictionary.Add throws
            // on a duplicate or null key.
            _collectableMaps.Add(data.collectableItem, data.collectableObject);
        }
    }

    public Transform GetCollectableStatue(InventoryItem item)
    {
        Transform statueTransform = null;

        // An item missing from the map yields null.
        if (_collectableMaps.TryGetValue(item, out Transform result))
        {
            statueTransform = result;
        }

        return statueTransform;
    }
}
