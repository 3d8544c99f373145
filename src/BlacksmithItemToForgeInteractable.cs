/*
 * Shows one forge slot's item as a sprite and a name label, and stores the recipe item assigned to
 * it. Awake clears the display, so the slot starts with a hidden image and an empty name until
 * ShowImage and ShowItemName fill it.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BlacksmithItemToForgeInteractable : BaseElementInteractable
{
    [Header("Dependencies")]
    [SerializeField] private Image itemImage;
    [SerializeField] private TextMeshProUGUI itemNametext;

    [MMReadOnly] [SerializeField] private ReceiptItem _itemToCraft;

    public ReceiptItem ItemToCraft => _itemToCraft;

    private void Awake()
    {
        RestartItem();
    }

    public void ShowImage(Sprite image, bool show)
    {
        // A Unity Image with a null sprite draws a plain rectangle, so RestartItem disables the
        // component as well as clearing the sprite.
        itemImage.enabled = show;
        itemImage.sprite = image;
    }

    public void ShowItemName(string itemName)
    {
        itemNametext.text = itemName;
    }

    public void ItemCrafted(ReceiptItem item)
    {
        _itemToCraft = item;
    }

    public void RestartItem()
    {
        ShowImage(null, false);
        ShowItemName("");
    }
}
