/*
 * Shows one property as a clickable card with its name, level, yield and icon, in a list where the
 * caller decides which card is selected. Bind fills the labels and stores a callback. A click
 * through either the Button or the BaseElementInteractable calls Select, which only reports the
 * card to that callback; the caller then marks it with SetSelected. The name label is visible only
 * while the card is selected, hovered or focused. Any reference left empty in the inspector is
 * filled by searching child objects by name.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RealEstatePropertyCardView : MonoBehaviour,
    IPointerEnterHandler,
    IPointerExitHandler,
    IPointerClickHandler,
    ISelectHandler,
    IDeselectHandler
{
    [Header("Display")]
    [SerializeField] private TextMeshProUGUI propertyNameText;
    [SerializeField] private TextMeshProUGUI propertyLevelText;
    [SerializeField] private TextMeshProUGUI propertyYieldText;
    [SerializeField] private Image   propertyIconImage;
    [SerializeField] private RawImage propertyIconRawImage;
    [SerializeField] private GameObject propertyNameContainer;
    [SerializeField] private GameObject selectedState;

    [Header("Input")]
    [SerializeField] private Button button;
    [SerializeField] private BaseElementInteractable interactableButton;

    /// <summary>
    /// Set only by Bind; the public properties expose them so the selection callback can tell which
    /// property was picked.
    /// </summary>
    private FarmUpgradeManager _farm;
    private FarmSettingsSO _settings;
    private string _propertyId;
    private Action<RealEstatePropertyCardView> _onSelected;
    private bool _isSelected;
    private bool _isHovered;

    public FarmUpgradeManager Farm => _farm;
    public FarmSettingsSO Settings => _settings;
    public string PropertyId => _propertyId;

    private void Awake()
    {
        AutoResolveReferences();
    }

    private void OnEnable()
    {
        RegisterCallbacks();
    }

    private void OnDisable()
    {
        UnregisterCallbacks();
    }

    public void Bind(FarmUpgradeManager farm, Sprite icon, string levelText, string yieldText, Action<RealEstatePropertyCardView> onSelected)
    {
        // Takes settings and id from the farm; with a null farm the settings are null and the id
        // is empty, so the name label ends up empty.
        Bind(farm, farm != null ? farm.Settings : null, farm != null ? farm.PropertyId : string.Empty, icon, levelText, yieldText, onSelected);
    }

    public void Bind(FarmUpgradeManager farm, FarmSettingsSO settings, string propertyId, Sprite icon, string levelText, string yieldText, Action<RealEstatePropertyCardView> onSelected)
    {
        // Resolving again lets Bind work even if Awake has not run yet; fields already set are
        // kept because each lookup is guarded by a null check.
        AutoResolveReferences();
        _farm = farm;
        _settings = settings;
        _propertyId = propertyId;
        _onSelected = onSelected;
        // Hover is cleared here and selection is reset below, so a reused card starts unselected,
        // with its name hidden and its input enabled.
        _isHovered = false;

        if (propertyNameText != null)
        {
            propertyNameText.text = GetPropertyName();
        }

        if (propertyLevelText != null)
        {
            propertyLevelText.text = levelText;
        }

        if (propertyYieldText != null)
        {
            propertyYieldText.text = yieldText;
        }

        SetIcon(icon);
        SetSelected(false);
        SetInputActive(true);
        UpdateLabelVisibility();
    }

    /// <summary>
    /// Only changes how the card looks; it does not invoke the selection callback, so selecting and
    /// marking a card are separate steps.
    /// </summary>
    public void SetSelected(bool selected)
    {
        _isSelected = selected;

        if (selectedState != null)
        {
            selectedState.SetActive(selected);
        }

        UpdateLabelVisibility();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _isHovered = true;
        UpdateLabelVisibility();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _isHovered = false;
        UpdateLabelVisibility();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Select();
    }

    /// <summary>
    /// Keyboard or gamepad focus shares _isHovered with the pointer, so either leaving event hides
    /// the label even if the other still applies.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        _isHovered = true;
        UpdateLabelVisibility();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        _isHovered = false;
        UpdateLabelVisibility();
    }

    private void SetIcon(Sprite icon)
    {
        if (propertyIconImage != null)
        {
            propertyIconImage.sprite = icon;
            // A null icon hides both image components instead of leaving them drawn with no
            // sprite.
            propertyIconImage.enabled = icon != null;
            propertyIconImage.preserveAspect = true;
        }

        if (propertyIconRawImage != null)
        {
            propertyIconRawImage.texture = icon != null ? icon.texture : null;
            propertyIconRawImage.enabled = icon != null;
        }
    }

    private void SetInputActive(bool active)
    {
        if (button != null)
        {
            button.interactable = active;
        }

        if (interactableButton != null)
        {
            interactableButton.SetActive(active);
        }
    }

    private void UpdateLabelVisibility()
    {
        // Example: unselected but hovered gives true, so the label shows; on pointer exit, with
        // the card still unselected, it hides again.
        bool visible = _isSelected || _isHovered;

        if (propertyNameContainer != null)
        {
            propertyNameContainer.SetActive(visible);
            // When a container exists, only the container is toggled; the name text object is
            // toggled only when no container was found.
            return;
        }

        if (propertyNameText != null)
        {
            propertyNameText.gameObject.SetActive(visible);
        }
    }

    private void RegisterCallbacks()
    {
        if (button != null)
        {
            // Listeners are added in OnEnable and removed in OnDisable, so repeated enable cycles
            // do not double clicks; Awake has already resolved the references by then.
            button.onClick.AddListener(HandleButtonClicked);
        }

        if (interactableButton != null)
        {
            interactableButton.OnButtonClicked += HandleInteractableClicked;
        }
    }

    private void UnregisterCallbacks()
    {
        if (button != null)
        {
            button.onClick.RemoveListener(HandleButtonClicked);
        }

        if (interactableButton != null)
        {
            interactableButton.OnButtonClicked -= HandleInteractableClicked;
        }
    }

    private void HandleButtonClicked()
    {
        Select();
    }

    private void HandleInteractableClicked(BaseElementInteractable sender)
    {
        Select();
    }

    private void Select()
    {
        // Does nothing until Bind has supplied a callback.
        _onSelected?.Invoke(this);
    }

    private string GetPropertyName()
    {
        if (_farm != null)
        {
            // The farm's own name wins; the settings' farmName is used only when no farm is bound,
            // and the result is empty when neither is set.
            return _farm.PropertyName;
        }

        return _settings != null ? _settings.farmName : string.Empty;
    }

    private void AutoResolveReferences()
    {
        if (propertyNameText == null)
        {
            // Names are tried in the order listed, so the generic "Text" fallback is used only if
            // none of the more specific names exists anywhere under the card.
            propertyNameText = FindText("PropertyNameText", "PropertyNameText (TMP)", "FarmNameText", "FarmNameText (TMP)", "NameText", "Title", "Text");
        }

        if (propertyNameContainer == null)
        {
            propertyNameContainer = FindChild("PropertyNameContainer", "FarmNameContainer", "NameContainer", "PropertyLabel", "FarmLabel");
        }

        if (propertyLevelText == null)
        {
            propertyLevelText = FindText("PropertyLevelText", "FarmLevelText", "LevelText");
        }

        if (propertyYieldText == null)
        {
            propertyYieldText = FindText("PropertyYieldText", "YieldValue", "YieldText");
        }

        if (propertyIconImage == null)
        {
            // Image and RawImage use the same names, so either icon type works; if no name
            // matches, each falls back to the first such component anywhere under the card,
            // including inactive ones.
            propertyIconImage = FindImage("PropertyIcon", "FarmIcon", "Icon", "Image");
        }

        if (propertyIconRawImage == null)
        {
            propertyIconRawImage = FindRawImage("PropertyIcon", "FarmIcon", "Icon", "Image");
        }

        if (selectedState == null)
        {
            selectedState = FindChild("SelectedState", "Selected", "Active", "Highlight", "Selection");
        }

        if (button == null)
        {
            // Unity's overloaded null check is used so that a missing component on this object
            // falls through to the child lookup.
            button = GetComponent<Button>();
            if (button == null)
            {
                button = GetComponentInChildren<Button>(true);
            }
        }

        if (interactableButton == null)
        {
            interactableButton = GetComponent<BaseElementInteractable>();
            if (interactableButton == null)
            {
                interactableButton = GetComponentInChildren<BaseElementInteractable>(true);
            }
        }
    }

    private TextMeshProUGUI FindText(params string[] names)
    {
        var child = FindChildTransform(transform, names);
        // Unlike the image lookups, text has no fallback: an unmatched name leaves the field null,
        // and every use checks for that.
        return child != null ? child.GetComponent<TextMeshProUGUI>() : null;
    }

    private Image FindImage(params string[] names)
    {
        var child = FindChildTransform(transform, names);
        return child != null ? child.GetComponent<Image>() : GetComponentInChildren<Image>(true);
    }

    private RawImage FindRawImage(params string[] names)
    {
        var child = FindChildTransform(transform, names);
        return child != null ? child.GetComponent<RawImage>() : GetComponentInChildren<RawImage>(true);
    }

    private GameObject FindChild(params string[] names)
    {
        var child = FindChildTransform(transform, names);
        return child != null ? child.gameObject : null;
    }

    private Transform FindChildTransform(Transform root, params string[] names)
    {
        if (root == null || names == null)
        {
            return null;
        }

        // Priority follows the list of names, not depth: the whole tree is searched for one name
        // before the next is tried, so a deep "PropertyIcon" wins over a direct child named
        // "Icon".
        for (int i = 0; i < names.Length; i++)
        {
            var found = FindChildRecursive(root, names[i]);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    private Transform FindChildRecursive(Transform root, string childName)
    {
        if (root == null || string.IsNullOrEmpty(childName))
        {
            return null;
        }

        // The root is checked first, so the card's own object can match a name; the search then
        // goes depth-first in child order and returns the first hit.
        if (root.name == childName)
        {
            return root;
        }

        for (int i = 0; i < root.childCount; i++)
        {
            var found = FindChildRecursive(root.GetChild(i), childName);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }
}
