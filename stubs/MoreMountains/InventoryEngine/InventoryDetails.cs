// Stand-in for MoreMountains.InventoryEngine.InventoryDetails (MoreMountains InventoryEngine, as edited by the game): a
// panel that shows the name, descriptions, quantity, rarity and icon of an item of its target inventory when the
// player selects or uses it. Nothing is drawn; the UI components hold the values.
using System;
using System.Collections;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace MoreMountains.InventoryEngine
{
    public class InventoryDetails : MonoBehaviour, MMEventListener<MMInventoryEvent>
    {
        [Header("Target")]
        public string TargetInventoryName;
        public string PlayerID = "Player1";
        public bool Global = false;

        [Header("Behaviour")]
        public bool HideOnEmptySlot = true;
        public bool Hidden;

        [Header("Default values")]
        public Sprite DefaultIcon;

        [Header("Bindings")]
        public Image Icon;
        public Text Title;
        public Text ShortDescription;
        public Text Description;
        public Text Quantity;
        public Text Rarity;

        protected float _fadeDelay = 0.2f;
        protected CanvasGroup _canvasGroup;

        /// <summary>Marks a description line as the rarity line ("Rarity: Epic" / "Rareza: Épica").</summary>
        private static readonly string[] RarityPrefixes = { "Rarity:", "Rareza:" };

        protected virtual void Start()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            if (HideOnEmptySlot && !Hidden)
            {
                if (_canvasGroup != null)
                {
                    _canvasGroup.alpha = 0f;
                }
                Hidden = true;
            }
        }

        protected virtual void OnEnable()
        {
            this.MMEventStartListening<MMInventoryEvent>();
        }

        protected virtual void OnDisable()
        {
            this.MMEventStopListening<MMInventoryEvent>();
        }

        /// <summary>Shows the item, or hides the panel / shows the defaults for an empty slot.</summary>
        public virtual void DisplayDetails(InventoryItem item)
        {
            if (InventoryItem.IsNull(item))
            {
                if (HideOnEmptySlot && !Hidden)
                {
                    StartCoroutine(MMFade.FadeCanvasGroup(_canvasGroup, _fadeDelay, 0f, true));
                    Hidden = true;
                }
                if (!HideOnEmptySlot)
                {
                    StartCoroutine(FillDetailFieldsWithDefaults(0));
                }
                return;
            }

            StartCoroutine(FillDetailFields(item, 0f));
            if (HideOnEmptySlot && Hidden)
            {
                StartCoroutine(MMFade.FadeCanvasGroup(_canvasGroup, _fadeDelay, 1f, true));
                Hidden = false;
            }
        }

        /// <summary>Fills the fields from the item after the delay.</summary>
        protected virtual IEnumerator FillDetailFields(InventoryItem item, float initialDelay)
        {
            yield return new WaitForSeconds(initialDelay);
            SetTitle(item.ItemName);
            SetShortDescription(item.ShortDescription);
            SetDescription(RemoveRarityLine(item.Description));
            SetQuantity(item.Quantity.ToString());
            SetRarity(ExtractRarity(item.Description));
            if (Icon != null)
            {
                Icon.sprite = item.Icon;
            }
            if (HideOnEmptySlot && !Hidden && item.Quantity == 0)
            {
                StartCoroutine(MMFade.FadeCanvasGroup(_canvasGroup, _fadeDelay, 0f, true));
                Hidden = true;
            }
        }

        /// <summary>Clears the texts and shows the default icon after the delay.</summary>
        protected virtual IEnumerator FillDetailFieldsWithDefaults(float initialDelay)
        {
            yield return new WaitForSeconds(initialDelay);
            SetTitle(null);
            SetShortDescription(null);
            SetDescription(null);
            SetQuantity(null);
            SetRarity(string.Empty);
            if (Icon != null)
            {
                Icon.sprite = DefaultIcon;
            }
        }

        protected virtual void SetTitle(string value)
        {
            if (Title != null)
            {
                Title.text = value;
            }
        }

        protected virtual void SetShortDescription(string value)
        {
            if (ShortDescription != null)
            {
                ShortDescription.text = value;
            }
        }

        protected virtual void SetDescription(string value)
        {
            if (Description != null)
            {
                Description.text = value;
            }
        }

        protected virtual void SetQuantity(string value)
        {
            if (Quantity != null)
            {
                Quantity.text = value;
            }
        }

        protected virtual void SetRarity(string value)
        {
            if (Rarity != null)
            {
                Rarity.text = value;
            }
        }

        /// <summary>The description without its rarity line.</summary>
        protected virtual string RemoveRarityLine(string description)
        {
            if (string.IsNullOrEmpty(description))
            {
                return description;
            }
            string[] lines = description.Split('\n');
            var kept = new System.Collections.Generic.List<string>();
            foreach (string line in lines)
            {
                if (RarityValue(line) == null)
                {
                    kept.Add(line);
                }
            }
            return string.Join("\n", kept).Trim();
        }

        /// <summary>The value of the description's rarity line, or an empty string.</summary>
        protected virtual string ExtractRarity(string description)
        {
            if (string.IsNullOrEmpty(description))
            {
                return string.Empty;
            }
            foreach (string line in description.Split('\n'))
            {
                string value = RarityValue(line);
                if (value != null)
                {
                    return value;
                }
            }
            return string.Empty;
        }

        private static string RarityValue(string line)
        {
            string trimmed = line.Trim();
            foreach (string prefix in RarityPrefixes)
            {
                if (trimmed.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return trimmed.Substring(prefix.Length).Trim();
                }
            }
            return null;
        }

        /// <summary>Shows the item the player selects or asks to use in the target inventory.</summary>
        public virtual void OnMMEvent(MMInventoryEvent inventoryEvent)
        {
            if (!Global && inventoryEvent.TargetInventoryName != TargetInventoryName)
            {
                return;
            }
            if (inventoryEvent.PlayerID != PlayerID)
            {
                return;
            }
            switch (inventoryEvent.InventoryEventType)
            {
                case MMInventoryEventType.Select:
                case MMInventoryEventType.UseRequest:
                    DisplayDetails(inventoryEvent.EventItem);
                    break;
                case MMInventoryEventType.InventoryOpens:
                    DisplayDetails(inventoryEvent.EventItem);
                    break;
            }
        }
    }
}
