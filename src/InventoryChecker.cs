/*
 * Moves one specific item from the first player's main inventory into the weapon inventory as soon
 * as it appears there. CheckForItems subscribes to inventory events and caches both inventories.
 * Each later ContentChanged event on the main inventory searches for the item by ID, equips it,
 * adds it to the weapon inventory and removes it from the main one. One successful move
 * unsubscribes the listener, so another move needs another CheckForItems call. Disabling the
 * component also unsubscribes and clears every cached reference.
 */
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;

public class InventoryChecker : MonoBehaviour, MMEventListener<MMInventoryEvent>
{
    private Inventory _mainInventory;
    private Inventory _weaponInventory;

    private const string MainInventoryName = "KoalaMainInventory";
    private const string WeaponInventoryName = "KoalaWeaponInventory";

    Character _character;
    bool _isListening;
    /// <summary>
    /// Set during a move so that inventory events raised by the move itself return at once instead
    /// of re-entering.
    /// </summary>
    bool _isProcessing;

    public void CheckForItems()
    {
        StartChecking();
    }

    private void OnDisable()
    {
        StopCheking();

        _mainInventory = null;
        _weaponInventory = null;
        _character = null;
        _isProcessing = false;
    }

    void StartChecking()
    {
        if (!_isListening)
        {
            this.MMEventStartListening<MMInventoryEvent>();
            _isListening = true;
        }

        GetInventories();
    }

    bool GetInventories()
    {
        if (LevelManager.Instance == null || LevelManager.Instance.Players == null || LevelManager.Instance.Players.Count == 0)
        {
            return false;
        }

        _character = LevelManager.Instance.Players[0];

        if (_character == null)
        {
            return false;
        }

        string playerID = _character.PlayerID;

        // Refetched only when missing, or when the first player's ID no longer matches the cached
        // inventory's ID.
        if (_mainInventory == null || _mainInventory.PlayerID != playerID)
        {
            _mainInventory = Inventory.FindInventory(MainInventoryName, playerID);
        }

        if (_weaponInventory == null || _weaponInventory.PlayerID != playerID)
        {
            _weaponInventory = Inventory.FindInventory(WeaponInventoryName, playerID);
        }

        return _mainInventory != null && _weaponInventory != null;
    }

    public void OnMMEvent(MMInventoryEvent eventType)
    {
        if (_isProcessing)
        {
            return;
        }

        if (eventType.InventoryEventType != MMInventoryEventType.ContentChanged)
        {
            return;
        }

        if (!GetInventories())
        {
            return;
        }

        if (eventType.PlayerID != _character.PlayerID || eventType.TargetInventoryName != MainInventoryName)
        {
            return;
        }

        List<int> weaponsIndexes = _mainInventory.InventoryContains("Cash_PeinillaCortaRemade");

        if (weaponsIndexes.Count == 0)
        {
            return;
        }

        // Only the first matching slot is moved, and only one unit from it.
        InventoryItem weaponItem = _mainInventory.Content[weaponsIndexes[0]];

        if (weaponItem == null)
        {
            return;
        }

        _isProcessing = true;

        try
        {
            weaponItem.Equip(_character.PlayerID);
            // If the add is refused, nothing is removed and the listener stays subscribed; the
            // finally block still clears the flag.
            if (!_weaponInventory.AddItem(weaponItem, 1))
            {
                return;
            }
            _mainInventory.RemoveItemByID(weaponItem.ItemID, 1);

            StopCheking();
        }
        finally
        {
            _isProcessing = false;
        }

    }

    void StopCheking()
    {
        if (!_isListening)
        {
            return;
        }

        this.MMEventStopListening<MMInventoryEvent>();
        _isListening = false;
    }
}
