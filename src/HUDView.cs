/*
 * Drives the main gameplay HUD: per-type canvas group visibility, time-of-day text and icon, two
 * coin counters with change feedback, a quests button, a puzzle reset button, and weapon and shoe
 * icons. Initialize applies item visibility, wires the reset button and draws the icons from the
 * current inventories. Afterwards inventory events keep the icons in sync while the object is
 * enabled, because OnEnable and OnDisable register and unregister the listener. Missing references
 * are resolved lazily by name searches through the children, and Update re-evaluates every frame
 * whether the reset button should show.
 */
using GallaTix.FuryCash.Gameplay;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;

public class HUDView : ViewBase,
    MMEventListener<MMInventoryEvent>
{
    /// <summary>
    /// Each entry pairs a type with a canvas group; several entries may share a type, and
    /// ShowCanvasGroup and HideCanvasGroup then change all of them.
    /// </summary>
    [Header("HUD items")]
    [SerializeField]
    private List<HudItems> hudItems = new List<HudItems>();

    [Header("Time")]
    [SerializeField]
    private TMP_Text timeOfDayText;
    [SerializeField]
    private Image iconDayAndNight;
    [SerializeField]
    private Sprite iconDay;
    [SerializeField]
    private Sprite iconNight;

    [Header("Coin")]
    [SerializeField]
    private TMP_Text coinText;
    [SerializeField]
    private TMP_Text orcCoinText;
    [SerializeField]
    private MoneyCounterFeedbackView moneyCounterFeedbackView;

    [Header("Buttons")]
    [SerializeField]
    private BaseElementInteractable showQuestsButton;
    [SerializeField]
    private BaseElementInteractable resetPuzzleButton;

    [Header("Equipable HUD Icons")]
    [SerializeField]
    private  GameObject weaponIconContainer;
    [SerializeField]
    private GameObject shoesIconContainer;

    [SerializeField]
    private Image weaponIcon;

    [SerializeField]
    private Image shoesIcon;

    /// <summary>
    /// Name of the subtree searched first for indicator objects and icon images; when it is absent,
    /// the whole HUD hierarchy is searched instead.
    /// </summary>
    [SerializeField]
    private string equipablesRootObjectName = "Equipables";

    [SerializeField]
    private string weaponIndicatorObjectName = "WeaponIndicator_BG";

    [SerializeField]
    private string shoesIndicatorObjectName = "ShoesIndicator_BG";
    [SerializeField] private string weaponIconObjectName = "Weapon_Icon";
    [SerializeField] private string shoesIconObjectName = "Shoes_Icon";

    [SerializeField]
    private string playerID = "Player1";
    [SerializeField]
    private string weaponInventoryName = "KoalaWeaponInventory";
    [SerializeField]
    private string shoesInventoryName = "KoalaKeyInventory";

    /// <summary>
    /// Guard flags so repeated Initialize or OnEnable calls never register the same handler or
    /// listener twice.
    /// </summary>
    private bool _subscribedToResetButton;
    private bool _subscribedToInventoryEvents;
    /// <summary>
    /// Objects toggled to show or hide each equipment slot; filled from the serialized containers,
    /// else by indicator name, else from the icon's parent.
    /// </summary>
    private GameObject _weaponIconVisibilityTarget;
    private GameObject _shoesIconVisibilityTarget;

    public override void Initialize()
    {
        ResolveMoneyReferences();
        CacheEquipmentIconReferences();
        RefreshEquipmentIconsFromInventories();

        // Because ShowCanvasGroup and HideCanvasGroup affect every entry of a type, two entries
        // sharing a type with different show flags both end with the later entry's setting.
        foreach (var item in hudItems)
        {
            if (!item.show)
            {
                HideCanvasGroup(item.nameType);
            }
            else
            {
                ShowCanvasGroup(item.nameType);
            }
        }

        if (showQuestsButton != null)
        {
            showQuestsButton.SetActive(true);
        }

        // Starts hidden; Update then recomputes the real state every frame.
        SetResetPuzzleButtonState(false);
        // Only Initialize subscribes, so after OnDisable drops the handler the button stays
        // unwired until Initialize runs again.
        SubscribeResetButton();
        InitializeMoneyFeedback();
    }

    public override void Disable()
    {
        if (showQuestsButton != null)
        {
            showQuestsButton.SetActive(false);
        }

        SetResetPuzzleButtonState(false);
    }

    public void ShowCanvasGroup(CanvasGroupType type)
    {
        foreach (var item in hudItems)
        {
            if (item.nameType == type)
            {
                // Only alpha changes; raycast blocking and interactability of the group stay as
                // they were.
                item.canvasGroup.alpha = 1.0f;
            }
        }
    }
    public void HideCanvasGroup(CanvasGroupType type)
    {
        foreach (var item in hudItems)
        {
            if (item.nameType == type)
            {
                item.canvasGroup.alpha = 0.0f;
            }
        }
    }

    public void SetTime(string newTime)
    {
        if (timeOfDayText == null)
        {
            return;
        }

        timeOfDayText.text = newTime;
    }

    public void SetDayOrNight(TimeOfDay timeOfDay)
    {
        if (iconDayAndNight == null)
        {
            return;
        }

        // Any value other than Day shows the night icon.
        if(timeOfDay == TimeOfDay.Day)
        {
            iconDayAndNight.sprite = iconDay;
        }
        else
        {
            iconDayAndNight.sprite = iconNight;
        }
    }

    public void SetCoins(string amount)
    {
        // Resolving here lets coins be set before Initialize has run.
        ResolveMoneyReferences();

        if (coinText == null)
        {
            return;
        }

        coinText.text = amount;
    }

    public void SetOrcCoins(string amount)
    {
        ResolveMoneyReferences();

        if (orcCoinText == null)
        {
            return;
        }

        orcCoinText.text = amount;
    }

    public void PlayMoneyFeedback(int amount, bool isOrc)
    {
        // Runs on every call, so the feedback view is re-initialized with the current text
        // references each time and is created if none exists.
        InitializeMoneyFeedback();

        if (moneyCounterFeedbackView != null)
        {
            moneyCounterFeedbackView.PlayMoneyChange(amount, isOrc);
        }
    }

    private void Update()
    {
        RefreshPuzzleResetButton();
    }

    private void OnDisable()
    {
        if (resetPuzzleButton != null)
        {
            resetPuzzleButton.OnButtonClicked -= HandleResetPuzzleButtonClicked;
        }

        _subscribedToResetButton = false;
        UnsubscribeInventoryEvents();
    }

    private void OnEnable()
    {
        SubscribeInventoryEvents();
    }

    public void OnMMEvent(MMInventoryEvent inventoryEvent)
    {
        // Edit-mode events and events for other players are ignored.
        if (!Application.isPlaying || inventoryEvent.PlayerID != playerID)
        {
            return;
        }

        // Retries any icon reference still missing; ones already found are kept.
        CacheEquipmentIconReferences();

        InventoryItem eventItem = inventoryEvent.EventItem;
        // Event types not listed below leave the icons unchanged.
        switch (inventoryEvent.InventoryEventType)
        {
            case MMInventoryEventType.ItemUsed:
                // A used weapon or shoe item is shown directly; used items of any other type
                // change nothing.
                if (eventItem is WeaponInventory)
                {
                    SetEquipmentIcon(weaponIcon, _weaponIconVisibilityTarget, eventItem);
                }
                else if (eventItem is ShoeInventory)
                {
                    SetEquipmentIcon(shoesIcon, _shoesIconVisibilityTarget, eventItem);
                }
                break;
            // These events rebuild both icons from inventory contents rather than from the event
            // item, but only when the event concerns equipment.
            case MMInventoryEventType.ItemUnEquipped:
            case MMInventoryEventType.Drop:
            case MMInventoryEventType.Destroy:
            case MMInventoryEventType.ContentChanged:
            case MMInventoryEventType.InventoryLoaded:
                RefreshEquipmentIconsForRelevantEvent(inventoryEvent, eventItem);
                break;
            case MMInventoryEventType.Pick:
                // A positive-quantity pickup shows the picked item directly, so a picked shoe
                // appears even if a higher-level shoe is already held, unlike the scan in
                // FindBestShoes. Zero-quantity or non-equipment pickups fall back to the relevance
                // check.
                if (inventoryEvent.Quantity > 0 && eventItem is WeaponInventory)
                {
                    SetEquipmentIcon(weaponIcon, _weaponIconVisibilityTarget, eventItem);
                }
                else if (inventoryEvent.Quantity > 0 && eventItem is ShoeInventory)
                {
                    SetEquipmentIcon(shoesIcon, _shoesIconVisibilityTarget, eventItem);
                }
                else
                {
                    RefreshEquipmentIconsForRelevantEvent(inventoryEvent, eventItem);
                }
                break;
        }
    }
	
	private void RefreshEquipmentIconsForRelevantEvent(MMInventoryEvent inventoryEvent, InventoryItem item)
    {
        // Relevant when the item is equipment or the target inventory is one of the two configured
        // ones; e.g. a ContentChanged on another inventory with no equipment item triggers
        // nothing.
        if (item is WeaponInventory ||
            item is ShoeInventory ||
            inventoryEvent.TargetInventoryName == weaponInventoryName ||
            inventoryEvent.TargetInventoryName == shoesInventoryName)
        {
            RefreshEquipmentIconsFromInventories();
        }
    }

    private void SubscribeResetButton()
    {
        if (_subscribedToResetButton || resetPuzzleButton == null)
        {
            return;
        }

        resetPuzzleButton.OnButtonClicked += HandleResetPuzzleButtonClicked;
        _subscribedToResetButton = true;
    }

    private void InitializeMoneyFeedback()
    {
        ResolveMoneyReferences();

        if (moneyCounterFeedbackView == null)
        {
            // Same child search ResolveMoneyReferences just did; if still absent, a feedback view
            // is added to this object so one exists before Initialize is called on it.
            moneyCounterFeedbackView = GetComponentInChildren<MoneyCounterFeedbackView>(true);
        }

        if (moneyCounterFeedbackView == null)
        {
            moneyCounterFeedbackView = gameObject.AddComponent<MoneyCounterFeedbackView>();
        }

        moneyCounterFeedbackView.Initialize(coinText, orcCoinText);
    }

    private void ResolveMoneyReferences()
    {
        // Only unassigned fields are searched, so Inspector assignments take precedence.
        if (coinText == null)
        {
            coinText = FindTextByObjectName("MoneyCounter");
        }

        if (orcCoinText == null)
        {
            orcCoinText = FindTextByObjectName("OrcMoneyCounter");
        }

        if (moneyCounterFeedbackView == null)
        {
            moneyCounterFeedbackView = GetComponentInChildren<MoneyCounterFeedbackView>(true);
        }
    }

    private TMP_Text FindTextByObjectName(string objectName)
    {
        if (string.IsNullOrEmpty(objectName))
        {
            return null;
        }

        // Inactive children are included; the first pass wants a text on an object with the exact
        // name.
        TMP_Text[] texts = GetComponentsInChildren<TMP_Text>(true);
        for (int i = 0; i < texts.Length; i++)
        {
            TMP_Text directMatch = texts[i];
            if (directMatch != null && directMatch.name == objectName)
            {
                return directMatch;
            }
        }

        // The second pass accepts a text whose parent carries the name, so a direct match anywhere
        // beats a parent match. E.g. a "MoneyCounter" object holding a child text "Label" is found
        // here only when no text object is itself named "MoneyCounter".
        for (int i = 0; i < texts.Length; i++)
        {
            TMP_Text text = texts[i];
            if (text != null &&
                text.transform.parent != null &&
                text.transform.parent.name == objectName)
            {
                return text;
            }
        }

        return null;
    }

    private void SubscribeInventoryEvents()
    {
        // Skipped outside play mode, so enabling in the editor never registers the listener.
        if (!Application.isPlaying || _subscribedToInventoryEvents)
        {
            return;
        }

        EventRegister.MMEventStartListening(this);
        _subscribedToInventoryEvents = true;
    }

    private void UnsubscribeInventoryEvents()
    {
        // Returns early when nothing was registered, so OnDisable can call it unconditionally.
        if (!_subscribedToInventoryEvents)
        {
            return;
        }

        EventRegister.MMEventStopListening(this);
        _subscribedToInventoryEvents = false;
    }

    private void CacheEquipmentIconReferences()
    {
        // Visibility targets are taken from the serialized container first, then the named
        // indicator object, then the icon's parent. Only null fields are filled, so a failed
        // search is retried on the next call.
        if (_weaponIconVisibilityTarget == null && weaponIconContainer != null)
        {
            _weaponIconVisibilityTarget = weaponIconContainer;
        }

        if (_shoesIconVisibilityTarget == null && shoesIconContainer != null)
        {
            _shoesIconVisibilityTarget = shoesIconContainer;
        }

        if (weaponIcon == null)
        {
            // Two names are tried, the configured one and a lowercase form.
            weaponIcon = FindEquipmentIcon(weaponIconObjectName, "weapon_icon");
        }

        if (shoesIcon == null)
        {
            shoesIcon = FindEquipmentIcon(shoesIconObjectName, "shoes_icon");
        }

        if (_weaponIconVisibilityTarget == null)
        {
            _weaponIconVisibilityTarget = FindEquipmentObject(weaponIndicatorObjectName);
            if (_weaponIconVisibilityTarget == null)
            {
                _weaponIconVisibilityTarget = GetVisibilityTarget(weaponIcon);
            }
        }

        if (_shoesIconVisibilityTarget == null)
        {
            _shoesIconVisibilityTarget = FindEquipmentObject(shoesIndicatorObjectName);
            if (_shoesIconVisibilityTarget == null)
            {
                _shoesIconVisibilityTarget = GetVisibilityTarget(shoesIcon);
            }
        }
    }

    private GameObject FindEquipmentObject(string objectName)
    {
        // The Equipables root is searched depth-first from this object; if it is missing, the
        // indicator is searched across the whole HUD.
        Transform equipables = FindChildTransform(transform, equipablesRootObjectName);
        if (equipables == null)
        {
            equipables = transform;
        }

        Transform target = FindChildTransform(equipables, objectName);
        return target != null ? target.gameObject : null;
    }

    private Image FindEquipmentIcon(params string[] objectNames)
    {
        Transform equipables = FindChildTransform(transform, equipablesRootObjectName);
        if (equipables == null)
        {
            equipables = transform;
        }

        // Images are the outer loop, so hierarchy order decides between names. If an image named
        // "weapon_icon" precedes one named "Weapon_Icon", the former is returned. Name comparison
        // is case-sensitive, and empty names are skipped.
        Image[] images = equipables.GetComponentsInChildren<Image>(true);
        for (int i = 0; i < images.Length; i++)
        {
            if (images[i] == null)
            {
                continue;
            }

            for (int j = 0; j < objectNames.Length; j++)
            {
                if (!string.IsNullOrEmpty(objectNames[j]) && images[i].name == objectNames[j])
                {
                    return images[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Pre-order depth-first search that also checks root itself; the first match in child order
    /// wins.
    /// </summary>
    private Transform FindChildTransform(Transform root, string objectName)
    {
        if (root == null || string.IsNullOrEmpty(objectName))
        {
            return null;
        }
        if (root.name == objectName)
        {
            return root;
        }
        for (int i = 0; i < root.childCount; i++)
        {
            Transform result = FindChildTransform(root.GetChild(i), objectName);
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }

    private void RefreshEquipmentIconsFromInventories()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        CacheEquipmentIconReferences();

        // The weapon is the first weapon item by slot order and the shoes are the highest level; a
        // null result clears and hides that slot's icon.
        WeaponInventory equippedWeapon = FindFirstItem<WeaponInventory>(weaponInventoryName);
        ShoeInventory equippedShoes = FindBestShoes(shoesInventoryName);

        SetEquipmentIcon(weaponIcon, _weaponIconVisibilityTarget, equippedWeapon);
        SetEquipmentIcon(shoesIcon, _shoesIconVisibilityTarget, equippedShoes);
    }

    private T FindFirstItem<T>(string inventoryName) where T : InventoryItem
    {
        Inventory inventory = FindInventory(inventoryName);
        if (inventory == null || inventory.Content == null)
        {
            return null;
        }

        // Empty and non-matching slots fail the as cast and are skipped; e.g. content [empty,
        // weapon item] returns the weapon item.
        for (int i = 0; i < inventory.Content.Length; i++)
        {
            T item = inventory.Content[i] as T;
            if (item != null)
            {
                return item;
            }
        }

        return null;
    }

    private ShoeInventory FindBestShoes(string inventoryName)
    {
        Inventory inventory = FindInventory(inventoryName);
        if (inventory == null || inventory.Content == null)
        {
            return null;
        }

        ShoeInventory bestShoe = null;
        for (int i = 0; i < inventory.Content.Length; i++)
        {
            ShoeInventory shoe = inventory.Content[i] as ShoeInventory;
            if (shoe == null)
            {
                continue;
            }

            // Strict comparison keeps the earliest slot on ties; e.g. levels 2, 3, 3 in slots 0 to
            // 2 pick slot 1.
            if (bestShoe == null || shoe.shoeLevel > bestShoe.shoeLevel)
            {
                bestShoe = shoe;
            }
        }

        return bestShoe;
    }

    private Inventory FindInventory(string inventoryName)
    {
        if (string.IsNullOrEmpty(inventoryName))
        {
            return null;
        }

        // Lookup is by both inventory name and this HUD's playerID.
        return Inventory.FindInventory(inventoryName, playerID);
    }

    private GameObject GetVisibilityTarget(Image icon)
    {
        if (icon == null)
        {
            return null;
        }

        // Falls back to the icon itself when it has no parent.
        return icon.transform.parent != null ? icon.transform.parent.gameObject : icon.gameObject;
    }

    private void SetEquipmentIcon(Image target, GameObject visibilityTarget, InventoryItem item)
    {
        if (target == null && visibilityTarget == null)
        {
            return;
        }

        // An item without an Icon counts as no equipment, so the slot is hidden rather than
        // showing an empty sprite.
        bool hasEquipment = item != null && item.Icon != null;

        if (target != null)
        {
            target.sprite = hasEquipment ? item.Icon : null;
            target.enabled = hasEquipment;
            target.preserveAspect = true;
        }

        if (visibilityTarget != null)
        {
            // When the target is the icon's parent, deactivating it hides the background and the
            // icon together.
            visibilityTarget.SetActive(hasEquipment);
        }
    }

    private void RefreshPuzzleResetButton()
    {
        if (resetPuzzleButton == null)
        {
            return;
        }

        // Visible only while input is forced to mobile mode and a scrap yard puzzle controller is
        // active; evaluated from Update every frame.
        bool shouldShow = IsMobileInputActive() &&
                          ScrapYardPuzzleController.HasActiveController;

        SetResetPuzzleButtonState(shouldShow);
    }

    private bool IsMobileInputActive()
    {
        // Returns false when no InputManager instance is available.
        return MMSingleton<InputManager>.Instance != null &&
               MMSingleton<InputManager>.Instance.InputForcedMode == InputManager.InputForcedModes.Mobile;
    }

    private void SetResetPuzzleButtonState(bool isActive)
    {
        if (resetPuzzleButton == null)
        {
            return;
        }

        // The GameObject and the element's own active state are set together.
        resetPuzzleButton.gameObject.SetActive(isActive);
        resetPuzzleButton.SetActive(isActive);
    }

    private void HandleResetPuzzleButtonClicked(BaseElementInteractable sender)
    {
        // The sender is ignored; the click only asks the active puzzle to refresh through its
        // static entry point.
        ScrapYardPuzzleController.TryRefreshActivePuzzle();
    }
}

/// <summary>
/// Inspector entry read by Initialize; show chooses whether the group starts at alpha 1 or 0, and
/// defaults to visible.
/// </summary>
[Serializable]
public class HudItems
{
    public CanvasGroupType nameType;
    public CanvasGroup canvasGroup;
    public bool show = true;
}
