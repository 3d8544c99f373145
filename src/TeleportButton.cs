/*
 * Turns a UI button into a teleport destination choice. Hovering shows the destination's name
 * label, plays a hover sound and raises ButtonEntered. Leaving hides the label and raises
 * ButtonExited. A click raises ButtonPressed with the button's TeleportNameSO and plays a click
 * sound through MMSfxEvent. Listeners such as TeleporterUIView subscribe to these Action fields to
 * learn which destination was picked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using MoreMountains.Tools;

public class TeleportButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{

    [Header("Dependencies")]
    [SerializeField] Transform teleportNameTransform;
    [SerializeField] TextMeshProUGUI teleportNameText;
    [Header("Settings")]
    [SerializeField] TeleportNameSO teleportReference;
    public TeleportNameSO TeleportReference => teleportReference;

    [Header("ClickSound")]
    [SerializeField] AudioClip clickSound;
    [SerializeField] AudioClip hoverSound;
    Button _button;

    public System.Action<TeleportNameSO> ButtonPressed;
    public System.Action<TeleportNameSO> ButtonEntered;
    public System.Action<TeleportNameSO> ButtonExited;

    void Awake()
    {
        // Expects a Button on the same GameObject. The click listener is attached here once.
        _button = GetComponent<Button>();
        _button.onClick.AddListener(ButtonPressedMethod);
        teleportNameText.text = teleportReference.teleportName;
        // The label starts hidden and is shown again only while the pointer is over the button.
        SetActiveTextBox(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        HoverIn();
    }

    void ButtonPressedMethod()
    {
        ButtonPressed?.Invoke(teleportReference);
        MMSfxEvent.Trigger(clickSound);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HoverOut();
    }

    void HoverIn()
    {
        SetActiveTextBox(true);
        ButtonEntered?.Invoke(teleportReference);
        MMSfxEvent.Trigger(hoverSound);
    }

    /// <summary>
    /// Leaving hides the label and notifies listeners but plays no sound, unlike HoverIn.
    /// </summary>
    void HoverOut()
    {
        SetActiveTextBox(false);
        ButtonExited?.Invoke(teleportReference);
    }


    public void SetActiveTextBox(bool isActive)
    {
        if (teleportNameTransform != null) teleportNameTransform.gameObject.SetActive(isActive);
    }
    
}
