/*
 * Turns a pointer click into a delayed FishingButtonPressed callback that carries the configured
 * ButtonReferenceSO. The _buttonPressed flag debounces clicks: the coroutine waits 0.1 s, invokes
 * the action, waits another 0.1 s and then clears the flag.
 */
using System;
using System.Collections;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.EventSystems;

public class SimulateKeyPress : MonoBehaviour, IPointerClickHandler
{
    public Action<ButtonReferenceSO> FishingButtonPressed;
    
    [Header("Settings")]
    [SerializeField] private ButtonReferenceSO keyToSimulate;
    
    private bool _buttonPressed;

    private void OnDisable()
    {
        // Deactivation halts the coroutine before it clears the flag, so the flag is reset here to
        // keep later clicks from being ignored.
        _buttonPressed = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnButtonPressed();
    }

    private void OnButtonPressed()
    {
        if (!_buttonPressed)
        {
            _buttonPressed = true;
            StartCoroutine(SimulateKeyPressCoroutine());
        }
    }

    private IEnumerator SimulateKeyPressCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        FishingButtonPressedMethod();
        yield return new WaitForSeconds(0.1f);
        _buttonPressed = false;
    }

    private void FishingButtonPressedMethod()
    {
        FishingButtonPressed?.Invoke(keyToSimulate);
    }
}
