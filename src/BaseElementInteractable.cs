/*
 * Pointer-driven UI element that reports hover and click through UIEvent and through its own C#
 * events. Clicks do nothing while the element is inactive. Hover events always reach subscribers,
 * and only the UIEvent hover triggers depend on the active flag. Owners such as the store
 * controller enable it through SetActive, and the flag starts false.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BaseElementInteractable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("Settings")]
    [SerializeField] protected ButtonInteractableActionSO buttonAction;
    protected bool _isActive;
    public ButtonInteractableActionSO ButtonAction => buttonAction;

    public bool IsActive => _isActive;
    
    public delegate void ButtonClickedHandler(BaseElementInteractable sender);
    public event ButtonClickedHandler OnButtonClicked;
    public event ButtonClickedHandler OnButtonHoverEntered;
    public event ButtonClickedHandler OnButtonHoverExited;

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if(_isActive)
        {
            ButtonPressedMethod();
            OnButtonClicked?.Invoke(this);
        }
    }
    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (_isActive)
        {
            ButtonHoverEnteredMethod();
        }
        OnButtonHoverEntered?.Invoke(this);
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (_isActive)
        {
            ButtonHoverExitedMethod();
        }
        OnButtonHoverExited?.Invoke(this);
    }

    public void SetButtonAction(ButtonInteractableActionSO _buttonAction)
    {
        buttonAction = _buttonAction;
    }
    public void SetActive(bool active)
    {
        _isActive = active;
    }

    protected virtual void ButtonHoverEnteredMethod()
    {
        UIEvent.Trigger(UIEventTypes.HoverIn, this);
    }

    protected virtual void ButtonHoverExitedMethod()
    {
        UIEvent.Trigger(UIEventTypes.HoverExit, this);
    }

    protected virtual void ButtonPressedMethod()
    {
        // buttonAction must be assigned before an active element is clicked, since its
        // UIEventTypes value is read without a null check.
        UIEvent.Trigger(buttonAction.buttonAction, this);
    }

}
