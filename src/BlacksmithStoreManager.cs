/*
 * Runs a blacksmith shop where the player turns ingredient items into a forged weapon, armor or
 * other item. Setup is lazy: it runs on the first InventoryLoaded inventory event or the first
 * OpenForge UI event, takes the first player, finds its inventories by name and has the UI
 * controller build an entry per receipt ingredient. Opening freezes the player and shows the first
 * craftable receipt with its coin cost, and CloseForge unfreezes. After the UI reports a selection
 * and a forge request, ForgeItem re-checks ownership, ingredients and coins, then takes them, adds
 * and equips the result and sets health.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

public class BlacksmithStoreManager : MonoBehaviour, MMEventListener<MMInventoryEvent>, MMEventListener<UIEvent>
{
    [Header("Dependencies")]
    [SerializeField] private BlacksmithStoreUIController uiController;

    [Header("Settings")]
    [SerializeField] private BlacksmithSettingsSO settings;
    /// <summary>
    /// Crafting cap: a receipt is only offered when its crafted item's weaponLevel is at or below
    /// this value.
    /// </summary>
    [SerializeField] private int blackSmithLevel;

    /// <summary>
    /// Resolved by GetInventories from the inventory names in settings and the first player's ID;
    /// each is looked up again only while it is null.
    /// </summary>
    private Inventory _mainInventory;
    private Inventory _coinInventory;
    private Inventory _weaponInventory;
    private Inventory _armorInventory;
    private Inventory _keyInventory;
    private Character _character;
    private BlacksmithReceiptHandler _receiptHandler;
    /// <summary>
    /// Rebuilt on each open from the Armor and Weapon class items in the main inventory plus slot 0
    /// of the weapon and armor inventories.
    /// </summary>
    private List<InventoryItem> _inventoryItems;
    /// <summary>
    /// Ingredient entry picked in the UI; ForgeItem reads it and ForgedCompleted clears it after a
    /// forge.
    /// </summary>
    private ReceiptItem _itemToForge;

    /// <summary>
    /// Stays false until Initialize succeeds, so later InventoryLoaded events and every OpenForge
    /// retry setup.
    /// </summary>
    private bool _hasInitialized;
    /// <summary>
    /// Stops the same handlers being added twice, since subscription is tried from OnEnable and
    /// again on every controller resolve.
    /// </summary>
    private bool _uiControllerEventsSubscribed;

    /// <summary>
    /// The UI controller events are subscribed here only if the controller is already assigned;
    /// otherwise TryResolveUIController does it later.
    /// </summary>
    private void OnEnable()
    {
        this.MMEventStartListening<MMInventoryEvent>();
        this.MMEventStartListening<UIEvent>();
        SubscribeToUIControllerEvents();
    }

    /// <summary>
    /// Returns false on the first unmet requirement; callers store the result in _hasInitialized
    /// and try again on the next trigger.
    /// </summary>
    private bool Initialize()
    {
        if (LevelManager.Instance == null || LevelManager.Instance.Players == null || LevelManager.Instance.Players.Count == 0)
        {
            Debug.LogWarning($"{nameof(BlacksmithStoreManager)} on {name} couldn't find a player to initialize against.", this);
            return false;
        }

        if (settings == null || settings.receipts == null)
        {
            Debug.LogWarning($"{nameof(BlacksmithStoreManager)} on {name} is missing blacksmith settings.", this);
            return false;
        }

        if (!TryResolveUIController())
        {
            Debug.LogWarning($"{nameof(BlacksmithStoreManager)} on {name} is missing a {nameof(BlacksmithStoreUIController)} reference.", this);
            return false;
        }

        // Only the first LevelManager player is used, and its PlayerID selects which inventories
        // are found.
        _character = LevelManager.Instance.Players[0];
        if (_character == null)
        {
            Debug.LogWarning($"{nameof(BlacksmithStoreManager)} on {name} couldn't initialize because the first LevelManager player is null.", this);
            return false;
        }

        GetInventories();

        _inventoryItems = new List<InventoryItem>();
        _receiptHandler = new BlacksmithReceiptHandler();

        // Each non-null receipt gets its UI entries created once here; the view later only shows
        // or hides them.
        foreach (var itemReceipts in settings.receipts)
        {
            if (itemReceipts == null)
            {
                continue;
            }

            uiController.CreateBlacksmithItems(itemReceipts);
        }

        return true;
    }

    /// <summary>
    /// Falls back to searching the scene, inactive objects included, when no controller is
    /// assigned; subscription is tried on both paths and the flag stops duplicates.
    /// </summary>
    private bool TryResolveUIController()
    {
        if (uiController != null)
        {
            SubscribeToUIControllerEvents();
            return true;
        }

        uiController = FindObjectOfType<BlacksmithStoreUIController>(true);
        SubscribeToUIControllerEvents();
        return uiController != null;
    }

    private void SubscribeToUIControllerEvents()
    {
        if (uiController == null || _uiControllerEventsSubscribed)
        {
            return;
        }

        // ForgeItem runs when the UI raises StartForgeItem, and OnItemSelected stores the
        // selection it forges.
        uiController.StartForgeItem += ForgeItem;
        uiController.ItemToForgeSelected += OnItemSelected;
        _uiControllerEventsSubscribed = true;
    }

    private void UnsubscribeFromUIControllerEvents()
    {
        if (uiController == null || !_uiControllerEventsSubscribed)
        {
            return;
        }

        uiController.StartForgeItem -= ForgeItem;
        uiController.ItemToForgeSelected -= OnItemSelected;
        _uiControllerEventsSubscribed = false;
    }

    /// <summary>
    /// Only null fields are looked up, so inventories found once are kept across later calls.
    /// </summary>
    private void GetInventories()
    {
        var playerId = _character.PlayerID;

        if (_mainInventory == null)
        {
            _mainInventory = Inventory.FindInventory(settings.mainInventoryName, playerId);
        }

        if (_coinInventory == null)
        {
            _coinInventory = Inventory.FindInventory(settings.coinsInventoryName, playerId);
        }

        if (_weaponInventory == null)
        {
            _weaponInventory = Inventory.FindInventory(settings.weaponsInventoryName, playerId);
        }

        if (_armorInventory == null)
        {
            _armorInventory = Inventory.FindInventory(settings.armorsInventoryName, playerId);
        }

        if (_keyInventory == null)
        {
            _keyInventory = Inventory.FindInventory(settings.keyInventoryName, playerId);
        }
    }

    private void OpenBlacksmithStore()
    {
        if (!_hasInitialized)
        {
            _hasInitialized = Initialize();
        }

        if (!_hasInitialized || _character == null || _inventoryItems == null)
        {
            return;
        }

        if (!TryResolveUIController())
        {
            Debug.LogWarning($"{nameof(BlacksmithStoreManager)} on {name} can't open because no {nameof(BlacksmithStoreUIController)} is available.", this);
            return;
        }

        // Coin and key inventories aren't required to open: VerifyReceipts offers nothing without
        // coins, and key checks are skipped while that inventory is null.
        if (_mainInventory == null || _weaponInventory == null || _armorInventory == null)
        {
            Debug.LogWarning($"{nameof(BlacksmithStoreManager)} on {name} is missing one or more inventories for player {_character.PlayerID}.", this);
            return;
        }

        // Paired with UnFreeze in CloseBlacksmithStore, so the player stays still while the shop
        // is open.
        _character.Freeze();
        // Cleared first because the list is rebuilt from the inventories on each opening.
        _inventoryItems.Clear();

        // Guardamos los valores de cada uno de los items que hay en los distintos
        // inventarios, ya que haremos la comprobación de los items forjables
        AddItemFromMainInventory();
        AddItemFromWeaponInventory();
        AddItemFromArmorInventory();

        // Must come before VerifyReceipts: opening resets the state text and hides the price
        // frame, which would wipe the money message and price if done afterwards.
        uiController.BlacksmithStoreOpened();
        VerifyReceipts();
    }

    /// <summary>
    /// Scans every slot of the main inventory, skips empty ones and keeps Armor and Weapon items,
    /// each only once.
    /// </summary>
    private void AddItemFromMainInventory()
    {
        for (int i = 0; i < _mainInventory.Content.Length; i++)
        {
            if (_mainInventory.Content[i] != null)
            {
                if (_mainInventory.Content[i].ItemClass == ItemClasses.Armor &&
                    !_inventoryItems.Contains(_mainInventory.Content[i]))
                {
                    _inventoryItems.Add(_mainInventory.Content[i]);
                }

                if (_mainInventory.Content[i].ItemClass == ItemClasses.Weapon &&
                    !_inventoryItems.Contains(_mainInventory.Content[i]))
                {
                    _inventoryItems.Add(_mainInventory.Content[i]);
                }
            }
        }
    }

    private void AddItemFromWeaponInventory()
    {
        // Only slot 0 is read, the index AddItemForgedToInventory passes to EquipItem; it is added
        // without a duplicate check.
        if (_weaponInventory != null && _weaponInventory.Content.Length > 0 && _weaponInventory.Content[0] != null)
        {
            _inventoryItems.Add(_weaponInventory.Content[0]);
        }
    }

    private void AddItemFromArmorInventory()
    {
        if (_armorInventory != null && _armorInventory.Content.Length > 0 && _armorInventory.Content[0] != null)
        {
            _inventoryItems.Add(_armorInventory.Content[0]);
        }
    }

    private void AddItemFromKeyInventory()
    {
    }

    /// <summary>
    /// Looks for the first receipt whose ingredients all sit in one inventory and whose crafted
    /// item is within blackSmithLevel, then shows that receipt, its cost and whether money is
    /// short.
    /// </summary>
    private void VerifyReceipts()
    {
        if (settings == null || settings.receipts == null || _receiptHandler == null || uiController == null ||
            _coinInventory == null)
        {
            return;
        }

        foreach (var itemReceipts in settings.receipts)
        {
            if (itemReceipts == null || itemReceipts.itemCrafted == null)
            {
                continue;
            }

            var armors = _receiptHandler.ItemToCraft(_armorInventory, itemReceipts);
            var mainItems = _receiptHandler.ItemToCraft(_mainInventory, itemReceipts);
            var weapons = _receiptHandler.ItemToCraft(_weaponInventory, itemReceipts);
            // Short-circuits to false while the key inventory is null, so keys can't satisfy a
            // receipt then.
            var keys = _keyInventory != null && _receiptHandler.ItemToCraft(_keyInventory, itemReceipts);

            // Example: crafted weaponLevel 3 with blackSmithLevel 2 skips the receipt even when
            // every ingredient is held.
            if ((armors || mainItems || weapons || keys) && itemReceipts.itemCrafted.weaponLevel <= blackSmithLevel)
            {
                var moneyNeeded = itemReceipts.coinsNeeded;
                uiController.ShowCraftableItems(itemReceipts);
                uiController.ShowMoneyMessage(CompareMoney(moneyNeeded, _coinInventory.GetQuantity(settings.coins.ItemID)));

                uiController.ShowItemForgeValue(moneyNeeded);

                // Stops at the first match, so at most one receipt is displayed per opening.
                return;
            }
        }
    }

    /// <summary>
    /// Returns true when money is short, the flag the UI uses for its warning. Example: cost 50
    /// with 30 coins gives true, 50 with 50 gives false, and 0 coins gives true for any cost, even
    /// 0.
    /// </summary>
    private bool CompareMoney(int itemCraftValue, int inventoryMoney)
    {
        bool inventoryEmpty = inventoryMoney <= 0;
        return itemCraftValue > inventoryMoney || inventoryEmpty;
    }

    private void OnItemSelected(ReceiptItem item)
    {
        _itemToForge = null;
        _itemToForge = item;
    }

    /// <summary>
    /// Every check returns silently, so nothing is taken unless all pass: the selection maps to a
    /// receipt, no copy is owned, one inventory holds every ingredient, and coins cover the cost.
    /// </summary>
    private void ForgeItem()
    {
        if (_itemToForge != null)
        {
            var itemInventoryToAdd = _itemToForge.inventoryItem;
            if (itemInventoryToAdd == null || settings == null || _coinInventory == null)
            {
                return;
            }

            var craftableReceipts = settings.GetReceipt(itemInventoryToAdd);
            if (craftableReceipts == null)
            {
                return;
            }

            // A player already holding the item in any inventory can't forge another copy.
            if (InventoryContainsItem(_mainInventory, itemInventoryToAdd) ||
                InventoryContainsItem(_weaponInventory, itemInventoryToAdd) ||
                InventoryContainsItem(_armorInventory, itemInventoryToAdd) ||
                InventoryContainsItem(_keyInventory, itemInventoryToAdd))
            {
                return;
            }

            // Checked again as VerifyReceipts offers it: one inventory must still hold every ingredient.
            if (!(_receiptHandler.ItemToCraft(_mainInventory, craftableReceipts) || _receiptHandler.ItemToCraft(_weaponInventory, craftableReceipts) ||
                  _receiptHandler.ItemToCraft(_armorInventory, craftableReceipts) || (_keyInventory != null && _receiptHandler.ItemToCraft(_keyInventory, craftableReceipts))))
            {
                return;
            }

            // Example: coinsNeeded 40 with 35 coins stops here, before any ingredient is removed.
            if (_coinInventory.GetQuantity(settings.coins.ItemID) < craftableReceipts.coinsNeeded)
            {
                return;
            }

            // Eliminamos los items y el coste de creacion
            RemoveItemsFromInventory(craftableReceipts);
            RemoveMoneyFromInventory(craftableReceipts);

            // Añadimos el item forgeado y nos aseguramos de equiparlo
            AddItemForgedToInventory(_itemToForge);
        }
    }

    /// <summary>
    /// Each ingredient is taken in full from the first inventory holding its ID, checked in the
    /// order main, weapon, armor, key; an ingredient found in none is skipped.
    /// </summary>
    private void RemoveItemsFromInventory(BlacksmithReceipts receipt)
    {
        foreach (var item in receipt.receiptItems)
        {
            int quantityToRemove = item.itemQuantity;

            // Usamos un metodo aparte para comprobar si el item existe en el Inventario
            if (InventoryContainsItem(_mainInventory, item.inventoryItem))
            {
                _mainInventory.RemoveItemByID(item.inventoryItem.ItemID, quantityToRemove);
            }
            else if (InventoryContainsItem(_weaponInventory, item.inventoryItem))
            {
                _weaponInventory.RemoveItemByID(item.inventoryItem.ItemID, quantityToRemove);
            }
            else if (InventoryContainsItem(_armorInventory, item.inventoryItem))
            {
                _armorInventory.RemoveItemByID(item.inventoryItem.ItemID, quantityToRemove);
            }
            else if (InventoryContainsItem(_keyInventory, item.inventoryItem))
            {
                _keyInventory.RemoveItemByID(item.inventoryItem.ItemID, quantityToRemove);
            }
        }
    }

    /// <summary>
    /// Coins are deducted by raising a Pick inventory event with a negative quantity on the coin
    /// inventory's name, not by a direct removal call.
    /// </summary>
    private void RemoveMoneyFromInventory(BlacksmithReceipts receipt)
    {
        var playerId = _character.PlayerID;

        MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, _coinInventory.name,
            settings.coins, -receipt.coinsNeeded, 0, playerId, ItemSourceType.Other);
    }

    /// <summary>
    /// Weapons and armor go in as one unit and are equipped at index 0 of their own inventory;
    /// other classes go to the main inventory with the entry's itemQuantity.
    /// </summary>
    private void AddItemForgedToInventory(ReceiptItem item)
    {
        switch (item.inventoryItem.ItemClass)
        {
            case ItemClasses.Weapon:
            {
                _weaponInventory.AddItem(item.inventoryItem, 1);
                _weaponInventory.EquipItem(item.inventoryItem, 0);
            }
                break;

            case ItemClasses.Armor:
            {
                _armorInventory.AddItem(item.inventoryItem, 1);
                _armorInventory.EquipItem(item.inventoryItem, 0);
            }
                break;

            default:
            {
                _mainInventory.AddItem(item.inventoryItem, item.itemQuantity);
            }
                break;
        }

        AddToHealth(item);

        ForgedCompleted();
    }

    /// <summary>
    /// True when at least one slot holds the item's ID; a null inventory or item gives false, which
    /// lets callers pass the optional key inventory.
    /// </summary>
    private bool InventoryContainsItem(Inventory inventory, InventoryItem item)
    {
        return inventory != null && item != null && inventory.InventoryContains(item.ItemID).Count > 0;
    }

    /// <summary>
    /// Only unfreezes; the UI controller hides the canvas on the same CloseForge event.
    /// </summary>
    private void CloseBlacksmithStore()
    {
        if (_character != null)
        {
            _character.UnFreeze();
        }
    }

    /// <summary>
    /// Sets maximum and initial health to the value settings give for this item, then heals by that
    /// amount. Example: a value of 150 sets both to 150 and passes 150 to ReceiveHealth.
    /// </summary>
    private void AddToHealth(ReceiptItem item)
    {
        if (_character == null || settings == null || item == null)
        {
            return;
        }

        var receipt = settings.GetHealthData(item);
        _character.CharacterHealth.MaximumHealth = receipt;
        _character.CharacterHealth.InitialHealth = receipt;

        _character.CharacterHealth.ReceiveHealth(receipt, gameObject);
    }

    private void ForgedCompleted()
    {
        // Limpiamos los datos de los items a forjar
        _itemToForge = null;
    }

    /// <summary>
    /// Only InventoryLoaded triggers setup, and only until it has succeeded.
    /// </summary>
    public void OnMMEvent(MMInventoryEvent eventType)
    {
        if (!_hasInitialized && eventType.InventoryEventType == MMInventoryEventType.InventoryLoaded)
        {
            _hasInitialized = Initialize();
        }
    }

    public void OnMMEvent(UIEvent eventType)
    {
        // Only OpenForge goes on before a successful initialization, since OpenBlacksmithStore
        // retries it.
        if (!_hasInitialized && eventType.EventType != UIEventTypes.OpenForge)
        {
            return;
        }

        if (eventType.EventType == UIEventTypes.OpenForge)
        {
            OpenBlacksmithStore();
        }

        if (eventType.EventType == UIEventTypes.CloseForge)
        {
            CloseBlacksmithStore();
        }
    }

    /// <summary>
    /// Mirrors OnEnable; clearing the subscription flag lets a later OnEnable subscribe again.
    /// </summary>
    private void OnDisable()
    {
        this.MMEventStopListening<MMInventoryEvent>();
        this.MMEventStopListening<UIEvent>();
        UnsubscribeFromUIControllerEvents();
    }
}
