/*
 * Gives the first player a starting set of items. While enabled, it listens for inventory events,
 * and on InventoryLoaded it adds one of each default item to the inventory that item targets.
 * HasDefaultItem lets other code check whether an item ID is in that set, and it returns the first
 * match.
 */
using UnityEngine;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;

public class EquipablesHandler : MonoBehaviour, MMEventListener<MMInventoryEvent>
{

    [Header("Dependencies")]
    [SerializeField] InventoryItem[] defaultItems;

    [SerializeField] StatusDisplay weaponDisplay;
    [SerializeField] StatusDisplay armorDisplay;

    Inventory _inventory;

    private void OnEnable()
    {
        this.MMEventStartListening<MMInventoryEvent>();
    }

    void AddDefaultItems()
    {
        string playerID = LevelManager.Instance.Players[0].PlayerID;

        foreach (InventoryItem item in defaultItems)
        {
            _inventory = Inventory.FindInventory(item.TargetInventoryName, playerID);
            _inventory.AddItem(item, 1);
        }
    }

    public bool HasDefaultItem(string itemId, out InventoryItem defaultItem)
    {
        defaultItem = null;

        foreach (InventoryItem defaultItemI in defaultItems)
        {
            if (defaultItemI.ItemID == itemId)
            {
                defaultItem = defaultItemI;
                return true;
            }
        }

        return false;
    }

    public void AddSavedItems()
    {
    }

    private void OnDisable()
    {
        this.MMEventStopListening<MMInventoryEvent>();
    }

    public void OnMMEvent(MMInventoryEvent eventType)
    {
        // Any InventoryLoaded event qualifies, whichever inventory or player raised it, and each
        // such event adds the whole default set again.
        if (eventType.InventoryEventType == MMInventoryEventType.InventoryLoaded)
        {
            AddDefaultItems();
        }
    }

}
