/*
 * Saves whether this object is active, plus each child PickableItem's GameObject name, picked flag
 * and active flag, as JSON. On load it matches saved entries to child items by name. Picked items
 * are marked as picked, the others get their saved active state, and finally this object's own
 * active state is restored.
 */
using System;
using System.Collections.Generic;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

/// <summary>
/// Holds one saved entry per child item, keyed by GameObject name on load.
/// </summary>
[Serializable]
public class PickableItemStateData
{
    public string itemName;
    public bool isPicked;
    public bool isActive;
}

public class PickableItemsStateSaver : MMPersistentBase
{
    public override string OnSave()
    {
        PickableItemsStateSaveData saveData = new PickableItemsStateSaveData();
        saveData.parentIsActive = gameObject.activeSelf;

        // Passing true includes inactive children, so hidden items are recorded as well.
        var items = GetComponentsInChildren<PickableItem>(true);
        for (int i = 0; i < items.Length; i++)
        {
            PickableItem pickableItem = items[i];
            if (pickableItem == null)
            {
                continue;
            }

            PickableItemStateData itemData = new PickableItemStateData();
            itemData.itemName = pickableItem.name;
            itemData.isPicked = pickableItem.IsPicked;
            itemData.isActive = pickableItem.gameObject.activeSelf;
            saveData.items.Add(itemData);
        }

        return JsonUtility.ToJson(saveData);
    }

    public override void OnLoad(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return;
        }

        PickableItemsStateSaveData saveData = JsonUtility.FromJson<PickableItemsStateSaveData>(data);
        if (saveData == null || saveData.items == null)
        {
            return;
        }

        Dictionary<string, PickableItemStateData> states = new Dictionary<string, PickableItemStateData>();
        for (int i = 0; i < saveData.items.Count; i++)
        {
            PickableItemStateData itemData = saveData.items[i];
            // Entries without a name are skipped, and for a repeated name only the first entry is
            // kept.
            if (itemData == null || string.IsNullOrEmpty(itemData.itemName) || states.ContainsKey(itemData.itemName))
            {
                continue;
            }

            states.Add(itemData.itemName, itemData);
        }

        var items = GetComponentsInChildren<PickableItem>(true);
        for (int i = 0; i < items.Length; i++)
        {
            PickableItem pickableItem = items[i];
            if (pickableItem == null)
            {
                continue;
            }

            if (!states.TryGetValue(pickableItem.name, out PickableItemStateData itemData))
            {
                continue;
            }

            // A picked item goes through SetPicked, and its saved active flag is not applied.
            if (itemData.isPicked)
            {
                pickableItem.SetPicked();
            }
            else
            {
                pickableItem.gameObject.SetActive(itemData.isActive);
            }
        }

        // Applied after the children, so a parent saved as inactive is hidden only once every
        // child has been restored.
        gameObject.SetActive(saveData.parentIsActive);
    }
}
