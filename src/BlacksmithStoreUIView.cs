/*
 * Builds and drives the shop's on-screen parts. At setup it clones a hidden template once per
 * ingredient under the items container and keys each clone by its ReceiptItem. On opening, all
 * clones are hidden and only those looked up for the offered receipt are shown. A separate preview
 * slot and the forge button show the current selection, and three text fields show messages from
 * the settings asset, or empty text when none is assigned. EnsureRuntimeState creates the
 * collections on demand, so calls made before Awake still work.
 */
using System;
using System.Collections.Generic;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;

public class BlacksmithStoreUIView : MonoBehaviour
{
    [Header("Dependencies")] 
    [SerializeField] private Transform storeCanvas;
    [SerializeField] private RectTransform itemsContainer;
    [SerializeField] private BlacksmithItemToForgeInteractable itemTemplate;
    [SerializeField] private BlacksmithItemToForgeInteractable itemToForge;
    [SerializeField] private BaseElementInteractable closeStoreButton;
    [SerializeField] private BaseElementInteractable forgeButton;
    [SerializeField] private Transform forgedValueFrame;

    [Header("TextBoxes")]
    [SerializeField] private TextMeshProUGUI forgedSignText;
    [SerializeField] private TextMeshProUGUI forgedStateText;
    [SerializeField] private TextMeshProUGUI itemForgeValueText;

    [Header("Settings")]
    [SerializeField] private BlacksmithStoreSettingsSO uiSettings;

    [Header("Debug")]
    [MMReadOnly] [SerializeField] private BlacksmithItemToForgeInteractable _currentItemToForge;

    /// <summary>
    /// Every clone made, kept so they can all be hidden at once.
    /// </summary>
    private List<BlacksmithItemToForgeInteractable> _itemToForgeList;
    /// <summary>
    /// Maps each ingredient entry to its clone; ShowItemAvailables finds clones only through this
    /// map.
    /// </summary>
    private Dictionary<ReceiptItem, BlacksmithItemToForgeInteractable> _itemToForgeMap;

    private void Awake()
    {
        EnsureRuntimeState();

        if (itemTemplate != null)
        {
            // The template stays hidden so only its clones appear.
            itemTemplate.gameObject.SetActive(false);
        }

        if (closeStoreButton != null)
        {
            closeStoreButton.SetActive(true);
        }

        SetActiveItemToForge(false);
        SetForgeSignText("=");
        SetForgedStateText(uiSettings != null ? uiSettings.initialMessage : string.Empty);
        SetItemForgeValue(uiSettings != null ? uiSettings.initialMessage : string.Empty, false);
        SetActiveStoreCanvas(false);
    }

    /// <summary>
    /// Both opening and closing reset the state text to the initial message and hide the price
    /// frame.
    /// </summary>
    public void SetActiveStoreCanvas(bool isActive)
    {
        if (storeCanvas != null)
        {
            storeCanvas.gameObject.SetActive(isActive);
        }

        var initialMessage = uiSettings != null ? uiSettings.initialMessage : string.Empty;
        SetForgedStateText(initialMessage);
        SetItemForgeValue(initialMessage, false);
    }

    public void CreateBlacksmithItems(ReceiptItem itemReceipt, ReceiptItem itemCrafted)
    {
        EnsureRuntimeState();

        if (itemTemplate == null || itemsContainer == null)
        {
            Debug.LogWarning($"{nameof(BlacksmithStoreUIView)} on {name} is missing its item template or items container.", this);
            return;
        }

        if (itemReceipt == null || itemReceipt.inventoryItem == null)
        {
            Debug.LogWarning($"{nameof(BlacksmithStoreUIView)} on {name} received an invalid receipt item.", this);
            return;
        }

        var itemToForge = Instantiate(itemTemplate, itemsContainer);
        // Clones start hidden; ShowItemAvailables turns on the ones for the offered receipt.
        itemToForge.gameObject.SetActive(false);
        itemToForge.ShowImage(itemReceipt.inventoryItem.Icon, true);
        itemToForge.ShowItemName(itemReceipt.inventoryItem.ItemName);
        itemToForge.ItemCrafted(itemCrafted);

        itemToForge.SetActive(false);

        _itemToForgeList.Add(itemToForge);
        // Dictionary.Add throws if the same ReceiptItem is already mapped, so each ingredient
        // entry can be created only once.
        _itemToForgeMap.Add(itemReceipt, itemToForge);
    }

    /// <summary>
    /// Turns off both the interactable state and the GameObject of every clone, and drops the
    /// current entry.
    /// </summary>
    public void DesactiveWholeItems()
    {
        EnsureRuntimeState();

        foreach (var itemToForge in _itemToForgeList)
        {
            itemToForge.SetActive(false);
            itemToForge.gameObject.SetActive(false);
        }

        _currentItemToForge = null;
    }

    public void ShowItemAvailables(ReceiptItem itemReceipt, ReceiptItem itemCrafted)
    {
        EnsureRuntimeState();

        // Ingredients without a clone from setup are ignored.
        if (_itemToForgeMap.TryGetValue(itemReceipt, out var itemToForge))
        {
            // After a receipt's loop this holds the last ingredient shown.
            _currentItemToForge = itemToForge;
            _currentItemToForge.gameObject.SetActive(true);
            _currentItemToForge.ShowImage(itemReceipt.inventoryItem.Icon, true);
            _currentItemToForge.ShowItemName(itemReceipt.inventoryItem.ItemName);
            _currentItemToForge.ItemCrafted(itemCrafted);
            _currentItemToForge.SetActive(true);
        }
    }

    public void RemoveFromItemToForge(BlacksmithItemToForgeInteractable item)
    {
        EnsureRuntimeState();

        // The forged message below is set even when the entry isn't one of the clones.
        if (_itemToForgeList.Contains(item))
        {
            // Hides the created entry itself, independent of the container's child order.
            item.gameObject.SetActive(false);
            ClearItemToForge();
        }

        // Example: a forged message of Forged and an item named Sword give Forged Sword.
        var message = (uiSettings != null ? uiSettings.forgedItemMessage : string.Empty) + " " + item.ItemToCraft.inventoryItem.ItemName;
        SetForgedStateText(message);
        SetItemForgeValue(uiSettings != null ? uiSettings.initialMessage : string.Empty, false);
    }

    /// <summary>
    /// Fills the separate preview slot, not one of the clones.
    /// </summary>
    public void SetItemToForge(ReceiptItem item)
    {
        itemToForge.ShowImage(item.inventoryItem.Icon, true);
        itemToForge.ShowItemName(item.inventoryItem.ItemName);
        itemToForge.SetActive(true);
    }

    /// <summary>
    /// Resets the preview, hides the forge button and restores the initial message.
    /// </summary>
    public void ClearItemToForge()
    {
        if (itemToForge != null)
        {
            itemToForge.RestartItem();
            itemToForge.SetActive(false);
        }

        SetActiveItemToForge(false);
        SetForgedStateText(uiSettings != null ? uiSettings.initialMessage : string.Empty);
    }

    public void ShowNotEnoughMoney()
    {
        SetForgedStateText(uiSettings != null ? uiSettings.notEnoughMoneyMessage : string.Empty);
    }

    /// <summary>
    /// Toggles both the GameObject and the interactable's own state.
    /// </summary>
    public void SetActiveItemToForge(bool isActive)
    {
        if (forgeButton != null)
        {
            forgeButton.gameObject.SetActive(isActive);
            forgeButton.SetActive(isActive);
        }
    }

    private void SetForgedStateText(string text)
    {
        if (forgedStateText != null)
        {
            forgedStateText.text = text;
        }
    }

    private void SetForgeSignText(string text)
    {
        if (forgedSignText != null)
        {
            forgedSignText.text = text;
        }
    }

    /// <summary>
    /// Text and frame are set separately; callers pass false to hide the frame when the text is a
    /// message rather than a price.
    /// </summary>
    public void SetItemForgeValue(string text, bool showFrame)
    {
        if (itemForgeValueText != null)
        {
            itemForgeValueText.text = text;
        }

        if (forgedValueFrame != null)
        {
            forgedValueFrame.gameObject.SetActive(showFrame);
        }
    }

    private void EnsureRuntimeState()
    {
        if (_itemToForgeList == null)
        {
            _itemToForgeList = new List<BlacksmithItemToForgeInteractable>();
        }

        if (_itemToForgeMap == null)
        {
            _itemToForgeMap = new Dictionary<ReceiptItem, BlacksmithItemToForgeInteractable>();
        }
    }
}
