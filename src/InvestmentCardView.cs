/*
 * A clickable investment card that shows an icon and a name label; the label is visible only while
 * the card is selected or hovered. References to the text, icon, label container and button are
 * found by searching child names, both in Awake and again in Bind, so binding works even before
 * Awake has run. Bind fills the card from an InvestData and stores a callback. Clicks from the
 * pointer or the Button invoke that callback with the card, and the owner decides selection
 * through SetSelected.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InvestmentCardView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler
{
    TextMeshProUGUI _nameText;
    Image _iconImage;
    GameObject _nameContainer;
    Button _button;

    InvestData _item;
    Action<InvestmentCardView> _onSelected;

    bool _isSelected;
    bool _isHovered;
    /// <summary>
    /// Guards the Button listener so that OnEnable and Bind together add Select at most once, and
    /// removal happens only if it was added.
    /// </summary>
    bool _callbacksRegistered;

    public InvestData Item => _item;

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

    /// <summary>
    /// Resets hover and selection, so a reused card starts with its label hidden. A null item gives
    /// an empty name and a hidden icon.
    /// </summary>
    public void Bind(InvestData item, Action<InvestmentCardView> onSelected)
    {
        AutoResolveReferences();
        RegisterCallbacks();

        _item = item;
        _onSelected = onSelected;
        _isHovered = false;

        if (_nameText != null)
        {
            _nameText.text = item != null ? item.ItemName : string.Empty;
        }

        if (_iconImage != null)
        {
            _iconImage.sprite = item != null ? item.ItemSprite : null;
            // The Image is disabled when there is no sprite, so an empty card shows nothing
            // instead of a plain filled rectangle.
            _iconImage.enabled = _iconImage.sprite != null;
            _iconImage.preserveAspect = true;
        }

        SetSelected(false);
    }

    public void SetSelected(bool selected)
    {
        _isSelected = selected;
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
    /// Keyboard or gamepad selection through the EventSystem counts as hovering, so navigating onto
    /// the card shows its label the same way the mouse does.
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

    private void RegisterCallbacks()
    {
        if (_button == null || _callbacksRegistered)
        {
            return;
        }

        _button.onClick.AddListener(Select);
        _callbacksRegistered = true;
    }

    private void UnregisterCallbacks()
    {
        if (_button == null || !_callbacksRegistered)
        {
            return;
        }

        _button.onClick.RemoveListener(Select);
        _callbacksRegistered = false;
    }

    private void Select()
    {
        _onSelected?.Invoke(this);
    }

    /// <summary>
    /// Prefers toggling the whole container and only falls back to the text's own GameObject when
    /// no container was found, so the two are never both switched.
    /// </summary>
    private void UpdateLabelVisibility()
    {
        bool shouldShowLabel = _isSelected || _isHovered;

        if (_nameContainer != null)
        {
            _nameContainer.SetActive(shouldShowLabel);
            return;
        }

        if (_nameText != null)
        {
            _nameText.gameObject.SetActive(shouldShowLabel);
        }
    }

    private void AutoResolveReferences()
    {
        if (_nameText == null)
        {
            _nameText = FindText("InvestmentNameText (TMP)", "InvestmentNameText", "NameText", "Text");
        }

        if (_iconImage == null)
        {
            _iconImage = FindImage("InvestmentIcon", "Icon");
        }

        if (_nameContainer == null)
        {
            _nameContainer = FindChild("InvestmentNameContainer", "InvestmentName_Container", "NameContainer");
        }

        // Looks on the card itself first, then in its children, including inactive ones.
        if (_button == null)
        {
            _button = GetComponent<Button>();
            if (_button == null)
            {
                _button = GetComponentInChildren<Button>(true);
            }
        }
    }

    private TextMeshProUGUI FindText(params string[] names)
    {
        Transform child = FindChildTransform(transform, names);
        return child != null ? child.GetComponent<TextMeshProUGUI>() : null;
    }

    private Image FindImage(params string[] names)
    {
        Transform child = FindChildTransform(transform, names);
        return child != null ? child.GetComponent<Image>() : null;
    }

    private GameObject FindChild(params string[] names)
    {
        Transform child = FindChildTransform(transform, names);
        return child != null ? child.gameObject : null;
    }

    /// <summary>
    /// Names are tried in order, and each one is searched across the whole subtree, so an earlier
    /// name wins over a later one even when the later one sits closer. For the name text, a child
    /// named "Text" is used only when none of the three more specific names exists anywhere.
    /// </summary>
    private Transform FindChildTransform(Transform root, params string[] names)
    {
        if (root == null || names == null)
        {
            return null;
        }

        for (int i = 0; i < names.Length; i++)
        {
            Transform match = FindChildRecursive(root, names[i]);
            if (match != null)
            {
                return match;
            }
        }

        return null;
    }

    /// <summary>
    /// Searches depth-first and checks the node itself before its children, so the root can match
    /// its own name. The first match in child order is returned.
    /// </summary>
    private Transform FindChildRecursive(Transform root, string childName)
    {
        if (root == null || string.IsNullOrEmpty(childName))
        {
            return null;
        }

        if (root.name == childName)
        {
            return root;
        }

        for (int i = 0; i < root.childCount; i++)
        {
            Transform match = FindChildRecursive(root.GetChild(i), childName);
            if (match != null)
            {
                return match;
            }
        }

        return null;
    }
}
