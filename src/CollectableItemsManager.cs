/*
 * Keeps scene collectable objects in step with the collectable inventory while this component is
 * enabled. On the first load of that inventory, it builds the item-to-object map. It then shows
 * each object whose item the first player holds and hides the rest. Each later pick into that
 * inventory shows the picked item's object.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using System.Collections.Generic;
using UnityEngine;

public class CollectableItemsManager : MonoBehaviour, MMEventListener<MMInventoryEvent>
{
    [Header("Dependencies")]
    [SerializeField] protected CollectableItemsView itemsView;

    [Header("Settings")]
    [SerializeField] protected CollectableSettingsSO settings;
    [SerializeField] protected List<CollectableItemData> itemsData;

    protected Inventory _collectableInventory;
    protected InventoryItem _currentStatueItem;
    protected string _inventoryName;
    protected bool _hasInitialized;

    protected void OnEnable()
    {
        this.MMEventStartListening();
    }

    protected virtual void InitializeInventory()
    {
        // Uses the first player's ID, so only that player's inventory is looked up.
        string playerID = LevelManager.Instance.Players[0].PlayerID;

        if (_collectableInventory == null)
        {
            // Looked up once; later calls reuse the inventory already found.
            _collectableInventory = Inventory.FindInventory(settings.collectableItemReference, playerID);
            _inventoryName = settings.collectableItemReference;
        }

        // The map must be built before the view is initialized and asked for objects.
        settings.Initialize(itemsData);
        itemsView.Initialize(settings);

        for (int i = 0; i < itemsData.Count; i++)
        {
            InventoryItem item = itemsData[i].collectableItem;
            if (item != null)
            {
                // A quantity above zero shows the object; zero hides it.
                LoadingInventory(item, _collectableInventory.GetQuantity(item.ItemID) > 0);
            }
        }
    }

    protected virtual void LoadingInventory(InventoryItem item, bool isActive)
    {
        if (item != null)
        {
            itemsView.UpdateView(item, isActive);
        }
    }

    protected virtual void UpdateInventoryView(string inventoryName)
    {
        // Picks count only after initialization and only for items sent to the collectable
        // inventory. For example, a pick into another inventory changes nothing.
        if (_collectableInventory != null &&
            string.Equals(inventoryName, _inventoryName) &&
            _currentStatueItem != null)
        {
            itemsView.UpdateView(_currentStatueItem, true);
        }
    }

    public void OnMMEvent(MMInventoryEvent eventType)
    {
        // Initialization runs on the first InventoryLoaded of the collectable inventory only; loads
        // of other inventories and later loads don't re-sync the statues.
        if (eventType.InventoryEventType == MMInventoryEventType.InventoryLoaded && !_hasInitialized &&
            eventType.TargetInventoryName == settings.collectableItemReference)
        {
            _hasInitialized = true;
            InitializeInventory();
        }

        if (eventType.InventoryEventType == MMInventoryEventType.Pick)
        {
            _currentStatueItem = eventType.EventItem;
            UpdateInventoryView(eventType.EventItem.TargetInventoryName);
        }
    }

    protected void OnDisable()
    {
        this.MMEventStopListening();
    }
}
