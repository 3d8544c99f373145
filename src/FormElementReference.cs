/*
 * Base for a focusable form element, identified by a FormElementReferenceSO and pointing to the
 * next element in the cycle. Both activate and deactivate first fetch the T component from the
 * same GameObject, only once, so an override must call base before it uses _formElement.
 */
using UnityEngine;

public abstract class FormElementReference<T> : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] protected FormElementReferenceSO elementReference;
    [SerializeField] protected FormElementReferenceSO nextElementReference;

    public FormElementReferenceSO ElementReference => elementReference;
    public FormElementReferenceSO NextElementReference => nextElementReference;

    protected T _formElement;

    public virtual void ActivateFormElement()
    {
        GetFormElement();
    }

    public virtual void DesactivateFormElement()
    {
        GetFormElement();
    }

    protected virtual void GetFormElement()
    {
        if(_formElement == null)
        {
            _formElement = GetComponent<T>();
        }
    }
}
