/*
 * A store card that shows an item's name, icon, price and quantity and reports clicks through its
 * Clicked event. Initialize fills any unassigned reference by searching the card's own hierarchy
 * for known child names. It supports TextMeshPro and legacy Text labels side by side. It hooks the
 * Button, or the BaseElementInteractable when no Button exists. Bind writes the labels from
 * StoreItemData and clears hover and selection. The name container shows only while the pointer
 * hovers or the card is selected. Initialize is guarded, and both Awake and Bind call it, so Bind
 * works even before Awake has run.
 */
using System;
using System.Globalization;
using MoreMountains.InventoryEngine;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GallaTix.FuryCash.UI
{
    [DisallowMultipleComponent]
    public class StoreItemCardV2 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// The Button is the preferred click source; the interactable is wired only when no Button
        /// is found.
        /// </summary>
        [SerializeField] private Button button;
        [SerializeField] private BaseElementInteractable interactable;
        /// <summary>
        /// Shown only while the card is hovered or selected; see RefreshNameVisibility.
        /// </summary>
        [SerializeField] private GameObject itemNameContainer;
        [SerializeField] private Image itemIcon;
        /// <summary>
        /// The TMP and legacy label slots are independent; SetText writes to whichever are present,
        /// so a card may use either kind or both.
        /// </summary>
        [SerializeField] private TMP_Text itemNameText;
        [SerializeField] private TMP_Text itemPriceText;
        [SerializeField] private TMP_Text itemQuantityText;
        [SerializeField] private Text legacyItemNameText;
        [SerializeField] private Text legacyItemPriceText;
        [SerializeField] private Text legacyItemQuantityText;

        /// <summary>
        /// Set after the first Initialize even if some lookups found nothing, so children added
        /// later are never searched for.
        /// </summary>
        private bool _initialized;
        private bool _isHovered;
        private bool _isSelected;

        /// <summary>
        /// Raised with this card from either click source.
        /// </summary>
        public event Action<StoreItemCardV2> Clicked;

        /// <summary>
        /// Price and quantity below keep the clamped values from the last Bind.
        /// </summary>
        public StoreItemData ItemData { get; private set; }
        public int UnitPrice { get; private set; }
        public int AvailableQuantity { get; private set; }

        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Detaches from both possible sources, because Initialize may have wired either one.
        /// </summary>
        private void OnDestroy()
        {
            if (button != null)
            {
                button.onClick.RemoveListener(HandleClicked);
            }

            if (interactable != null)
            {
                interactable.OnButtonClicked -= HandleInteractableClicked;
            }
        }

        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            // Looks on this object first, then anywhere below it, including inactive children.
            button = button != null ? button : GetComponent<Button>();
            button = button != null ? button : GetComponentInChildren<Button>(true);

            interactable = interactable != null ? interactable : GetComponent<BaseElementInteractable>();
            interactable = interactable != null ? interactable : GetComponentInChildren<BaseElementInteractable>(true);

            // FindChild returns null when no child has the name, hence the null-conditional
            // access.
            itemNameContainer = itemNameContainer != null ? itemNameContainer : FindChild("ItemNameContainer")?.gameObject;
            // Unlike the text lookups, this falls back to the first Image on the card or its
            // children when no named child matches, which can be an unrelated Image.
            itemIcon = itemIcon != null ? itemIcon : FindComponent<Image>("ItemIcon", "Icon");
            // Names are tried in order; returns null when none matches, leaving the label unset.
            itemNameText = itemNameText != null ? itemNameText : FindTMPText("ItemName_Text (TMP)", "ItemName", "PropertyNameText (TMP)");
            itemPriceText = itemPriceText != null ? itemPriceText : FindTMPText("ItemPrice_Value", "ItemPriceValue");
            itemQuantityText = itemQuantityText != null ? itemQuantityText : FindTMPText("ItemQuantity_Value", "ItemQuantityValue");
            legacyItemNameText = legacyItemNameText != null ? legacyItemNameText : FindLegacyText("ItemName_Text", "ItemName", "PropertyNameText");
            legacyItemPriceText = legacyItemPriceText != null ? legacyItemPriceText : FindLegacyText("ItemPrice_Value", "ItemPriceValue");
            legacyItemQuantityText = legacyItemQuantityText != null ? legacyItemQuantityText : FindLegacyText("ItemQuantity_Value", "ItemQuantityValue");

            if (button != null)
            {
                // Removing before adding keeps a second Initialize path from registering the
                // handler twice.
                button.onClick.RemoveListener(HandleClicked);
                button.onClick.AddListener(HandleClicked);
            }
            else if (interactable != null)
            {
                interactable.OnButtonClicked -= HandleInteractableClicked;
                interactable.OnButtonClicked += HandleInteractableClicked;
                interactable.SetActive(true);
            }

            // The flag is set before the refresh; with hover and selection both false, the name
            // container starts hidden.
            _initialized = true;
            RefreshNameVisibility();
        }

        public void Bind(StoreItemData itemData, int unitPrice, int availableQuantity)
        {
            Initialize();

            ItemData = itemData;
            // Negative input is clamped, e.g. unitPrice -5 becomes 0, which then leaves the price
            // label empty.
            UnitPrice = Mathf.Max(0, unitPrice);
            AvailableQuantity = Mathf.Max(0, availableQuantity);

            // A null itemData or item yields an empty name and no icon instead of an exception.
            var inventoryItem = itemData != null ? itemData.item : null;
            SetText(itemNameText, legacyItemNameText, inventoryItem != null ? inventoryItem.ItemName : string.Empty);
            // E.g. 1250 is shown as "$1,250"; a price of 0 shows nothing.
            SetText(itemPriceText, legacyItemPriceText, UnitPrice > 0 ? FormatPrice(UnitPrice) : string.Empty);
            // Quantity appears only above 1: 1 shows nothing, 2500 shows "2,500".
            SetText(itemQuantityText, legacyItemQuantityText, AvailableQuantity > 1 ? FormatNumber(AvailableQuantity) : string.Empty);

            if (itemIcon != null)
            {
                itemIcon.sprite = inventoryItem != null ? inventoryItem.Icon : null;
                // The Image is disabled when no sprite is set, since Unity draws a sprite-less
                // Image as a plain rectangle.
                itemIcon.enabled = itemIcon.sprite != null;
            }

            gameObject.SetActive(true);
            // Hover is cleared without a refresh of its own, because SetSelected(false) just below
            // refreshes the name visibility.
            _isHovered = false;
            SetSelected(false);
        }

        public void SetSelected(bool selected)
        {
            _isSelected = selected;
            RefreshNameVisibility();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isHovered = true;
            RefreshNameVisibility();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isHovered = false;
            RefreshNameVisibility();
        }

        private void HandleClicked()
        {
            Clicked?.Invoke(this);
        }

        private void HandleInteractableClicked(BaseElementInteractable sender)
        {
            HandleClicked();
        }

        private void RefreshNameVisibility()
        {
            if (itemNameContainer != null)
            {
                // Visible if either flag is true; hiding needs both hover and selection cleared.
                itemNameContainer.SetActive(_isHovered || _isSelected);
            }
        }

        /// <summary>
        /// The first named child carrying T wins; if none does, the first T anywhere in the
        /// hierarchy is returned.
        /// </summary>
        private T FindComponent<T>(params string[] names) where T : Component
        {
            for (int i = 0; i < names.Length; i++)
            {
                Transform child = FindChild(names[i]);
                if (child != null && child.TryGetComponent(out T component))
                {
                    return component;
                }
            }

            return GetComponentInChildren<T>(true);
        }

        /// <summary>
        /// For each name, takes the named object's own TMP_Text or else the first TMP_Text among
        /// its descendants.
        /// </summary>
        private TMP_Text FindTMPText(params string[] names)
        {
            for (int i = 0; i < names.Length; i++)
            {
                Transform child = FindChild(names[i]);
                if (child == null)
                {
                    continue;
                }

                if (child.TryGetComponent(out TMP_Text component))
                {
                    return component;
                }

                component = child.GetComponentInChildren<TMP_Text>(true);
                if (component != null)
                {
                    return component;
                }
            }

            return null;
        }

        private Text FindLegacyText(params string[] names)
        {
            for (int i = 0; i < names.Length; i++)
            {
                Transform child = FindChild(names[i]);
                if (child == null)
                {
                    continue;
                }

                if (child.TryGetComponent(out Text component))
                {
                    return component;
                }

                component = child.GetComponentInChildren<Text>(true);
                if (component != null)
                {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches this object and all descendants, inactive ones included, for an exact
        /// case-sensitive name. It returns the first match in hierarchy order. Each call walks the
        /// full hierarchy again.
        /// </summary>
        private Transform FindChild(string childName)
        {
            Transform[] transforms = GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < transforms.Length; i++)
            {
                if (transforms[i].name == childName)
                {
                    return transforms[i];
                }
            }

            return null;
        }

        private static void SetText(TMP_Text tmpText, Text legacyText, string value)
        {
            if (tmpText != null)
            {
                tmpText.text = value;
            }

            if (legacyText != null)
            {
                legacyText.text = value;
            }
        }

        private static string FormatPrice(int amount)
        {
            return "$" + FormatNumber(amount);
        }

        private static string FormatNumber(int amount)
        {
            // "#,0" with the invariant culture groups thousands with commas on any device locale,
            // e.g. 1234567 gives "1,234,567".
            return amount.ToString("#,0", CultureInfo.InvariantCulture);
        }
    }
}
