/*
 * A store entry that shows a StoreItemData's name, store price, icon and an action label. Pressing
 * its button raises OnItemClicked with that data and this entry. ShowAsOwned shows the same item
 * as already bought, with the button disabled, no price and a fixed label.
 */
using System;
using MoreMountains.InventoryEngine;
using UnityEngine;
using UnityEngine.UI;

namespace GallaTix.FuryCash.UI
{
    public class StoreItemTemplate : MonoBehaviour
    {
        [SerializeField] private Button itemButton;
        [SerializeField] private Text itemName;
        [SerializeField] private Text itemPrice;
        [SerializeField] private Text actionBtn;
        [SerializeField] private Image itemImage;

        /// <summary>
        /// Holds the data from the last Show or ShowAsOwned call; it is what OnItemClicked passes
        /// on, and null before either is called.
        /// </summary>
        private StoreItemData itemData;

        public event Action<StoreItemData, StoreItemTemplate> OnItemClicked;

        #region Cover Left Money

        [Header("Cover Left Money")] public GameObject notEnoughMoneyPanel;
        public GameObject notEnoughTypeMoneyORC, notEnoughTypeMoneyCommon;
        public Text leftMoneyText;

        #endregion

        void Start()
        {
            itemButton.onClick.AddListener(ItemClicked);
        }

        /// <summary>
        /// Dereferences itemData.item without checks, so both itemData and its item must be
        /// non-null.
        /// </summary>
        public void Show(StoreItemData itemData, string actionText)
        {
            this.itemData = itemData;

            // A price of zero or less disables the button; a positive price enables it.
            itemButton.interactable = itemData.item.PrizeInStore > 0;
            
            itemName.text = itemData.item.ItemName;
            // The price is shown as a raw integer, without thousands grouping or a currency sign.
            itemPrice.text = itemData.item.PrizeInStore.ToString();
            itemImage.sprite = itemData.item.Icon;
            actionBtn.text = actionText;

            gameObject.SetActive(true);
        }
        
        public void ShowAsOwned(StoreItemData itemData)
        {
            this.itemData = itemData;
            itemButton.interactable = false; // Bloquear clic en ítem ya comprado

            itemName.text = itemData.item.ItemName;
            itemPrice.text = ""; // No mostrar precio si ya fue comprado
            itemImage.sprite = itemData.item.Icon;
            actionBtn.text = "Adquirido";

            gameObject.SetActive(true);
        }

        private void ItemClicked()
        {
            // Sends the stored data rather than reading the labels, so callers get the item last
            // shown.
            OnItemClicked?.Invoke(itemData, this);
        }
    }
}
