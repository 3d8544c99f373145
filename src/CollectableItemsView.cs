/*
 * Shows or hides the scene object mapped to an inventory item, looking it up through the settings
 * asset. Initialize must run before UpdateView, and items with no mapped object are ignored.
 */
using MoreMountains.InventoryEngine;
using UnityEngine;

public class CollectableItemsView : MonoBehaviour
{
    protected CollectableSettingsSO _settings;

    public virtual void Initialize(CollectableSettingsSO settings)
    {
        _settings = settings;
    }

    public virtual void UpdateView(InventoryItem item, bool isActive)
    {
        Transform statueTransform = _settings.GetCollectableStatue(item);
        SetActiveCollectableStatue(statueTransform, isActive);
    }

    protected virtual void SetActiveCollectableStatue(Transform statue, bool isActive)
    {
        if (statue != null)
        {
            statue.gameObject.SetActive(isActive);
        }
    }
}
