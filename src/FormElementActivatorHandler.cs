/*
 * Moves focus in turn through the form elements found under a parent transform. SetActiveForm
 * activates the configured first element and starts listening; while active, each release of the
 * switch-character button deactivates the current element and activates the one named by its
 * NextElementReference. Elements are found through a map from FormElementReferenceSO to component,
 * built once on first use, which also deactivates each element as it is added. DesactiveForm stops
 * listening and deactivates every mapped element.
 */
using System.Collections.Generic;
using MoreMountains.TopDownEngine;
using MoreMountains.Tools;
using UnityEngine;


public abstract class FormElementActivatorHandler<T> : MonoBehaviour
{
    [Header("FirstElement")]
    [SerializeField] protected FormElementReferenceSO firstElementSelected;
    [Header("InputFieldParent")]
    [SerializeField] protected Transform inputFieldParent;

    protected InputManager _inputManager;
    protected Dictionary<FormElementReferenceSO, FormElementReference<T>> _formElementsMap;
    protected FormElementReference<T>[] _formElements;

    [MMReadOnly] [SerializeField] protected FormElementReference<T> _currentFormElement;
    [MMReadOnly] [SerializeField] protected bool _isActive;

    protected virtual void Awake()
    {
        _inputManager = MMSingleton<InputManager>.Instance;
    }

    protected virtual void Update()
    {
        if(_isActive)
        {
            // Acting on the release state advances one element per press and release.
            if(_inputManager.SwitchCharacterButton.State.CurrentState == MMInput.ButtonStates.ButtonUp)
            {
                SetActiveNextElement();
            }
        }
    }

    public void SetActiveForm()
    {
        SetActiveFirstElement();
        _isActive = true;
    }

    public void DesactiveForm()
    {
        _isActive = false;
        DesactiveFormElements();
    }

    protected void SetActiveElement(FormElementReferenceSO element)
    {
        // The current element is cleared first, so a next reference missing from the map leaves no
        // element current, and cycling stops until SetActiveForm is called again.
        _currentFormElement = null;
        CreateFormElementsMap();

        if(_formElementsMap == null || element == null)
        {
            return;
        }

        if(_formElementsMap.TryGetValue(element, out FormElementReference<T> nextElement))
        {
            _currentFormElement = nextElement;
            _currentFormElement.ActivateFormElement();
        }
    }

    protected void SetActiveFirstElement()
    {
        SetActiveElement(firstElementSelected);
    }

    protected void SetActiveNextElement()
    {
        if(_currentFormElement != null)
        {
            _currentFormElement.DesactivateFormElement();
            SetActiveElement(_currentFormElement.NextElementReference);
        }
    }

    protected void DesactiveFormElements()
    {
        CreateFormElementsMap();
        foreach(var element in _formElementsMap.Values)
        {
            element.DesactivateFormElement();
        }
    }

    protected void CreateFormElementsMap()
    {
        if(_formElementsMap == null)
        {
            // Only the children present at this first call are mapped; Dictionary.Add throws if
            // two elements share the same ElementReference.
            _formElements = inputFieldParent.GetComponentsInChildren<FormElementReference<T>>();
            _formElementsMap = new Dictionary<FormElementReferenceSO, FormElementReference<T>>();
            foreach(FormElementReference<T> element in _formElements)
            {
                element.DesactivateFormElement();
                _formElementsMap.Add(element.ElementReference, element);
            }
        }
    }
}
