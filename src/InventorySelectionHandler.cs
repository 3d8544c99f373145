/*
 * Tracks which inventory slot the UI event system has selected and, while the inventory is open,
 * reselects a slot when the selection becomes empty. Each frame, Update reads the event system's
 * selection. A slot is cached both as the exposed current item and as a fallback. An empty
 * selection leads to RestoreSelection, which reselects the fallback if it is still usable, or else
 * asks the display to focus and caches whatever slot that leaves selected. Select and Click
 * inventory events also refresh the cache between OnEnable and OnDisable. Without an
 * InventoryInputManager on the same object, restoration never happens.
 */
using MoreMountains.InventoryEngine;
using UnityEngine;
using UnityEngine.EventSystems;
using MoreMountains.Tools;
using UnityEngine.UI;

public class InventorySelectionHandler : MonoBehaviour, MMEventListener<MMInventoryEvent>
{
    protected GameObject _currentSelection;
    protected InventoryInputManager _inventoryInputManager;
    protected InventoryDisplay _inventoryDisplay;
    /// <summary>
    /// Fallback target for RestoreSelection; it is only ever set to a non-null slot.
    /// </summary>
    protected InventorySlot _lastValidSelectedSlot;
    
    [Header("Debug")]
    [MMReadOnly]
    [SerializeField] protected InventorySlot _currentItemSelected;
    /// <summary>
    /// Keeps the last slot seen even after the selection moves to a non-slot object, because
    /// CacheSelection ignores null.
    /// </summary>
    public InventorySlot CurrentItemSelected { get { return GetCurrentItem(); } }
    
    protected virtual void Awake()
    {
        _inventoryInputManager = GetComponent<InventoryInputManager>();
        if (_inventoryInputManager != null)
        {
            _inventoryDisplay = _inventoryInputManager.TargetInventoryDisplay;
        }
    }
    
    protected virtual void OnEnable()
    {
        this.MMEventStartListening<MMInventoryEvent>();
    }

    protected virtual void Update()
    {
        // Without an event system there is nothing to read or restore, so the whole frame is
        // skipped.
        if (EventSystem.current == null)
        {
            return;
        }

        InventorySlot currentSlot = EventSystem.current.currentSelectedGameObject != null
            ? EventSystem.current.currentSelectedGameObject.MMGetComponentNoAlloc<InventorySlot>()
            : null;

        if (currentSlot != null)
        {
            CacheSelection(currentSlot);
            return;
        }

        // Reached when the selection is empty or is not a slot; only an empty selection with the
        // inventory open goes on to restore.
        if (!ShouldRestoreSelection())
        {
            return;
        }

        RestoreSelection();
    }
    
    protected virtual void SetCurrentItemSelected()
    {
        _currentSelection = EventSystem.current.currentSelectedGameObject;
        if (_currentSelection == null)
        {
            return;
        }
        CacheSelection(_currentSelection.gameObject.MMGetComponentNoAlloc<InventorySlot>());
    }

    protected virtual void CacheSelection(InventorySlot selectedSlot)
    {
        // A null slot leaves both cached fields unchanged, so the previous valid slot survives.
        if (selectedSlot == null)
        {
            return;
        }

        _currentItemSelected = selectedSlot;
        _lastValidSelectedSlot = selectedSlot;
    }

    protected virtual bool ShouldRestoreSelection()
    {
        if (_inventoryInputManager == null || !_inventoryInputManager.InventoryIsOpen)
        {
            return false;
        }

        if (EventSystem.current.currentSelectedGameObject != null)
        {
            return false;
        }

        return true;
    }

    protected virtual void RestoreSelection()
    {
        if (_lastValidSelectedSlot != null)
        {
            // A hidden, disabled or non-interactable slot is not reselected; control falls through
            // to the display focus instead.
            bool canRestoreLastSlot = _lastValidSelectedSlot.isActiveAndEnabled &&
                                      _lastValidSelectedSlot.interactable;

            if (canRestoreLastSlot)
            {
                EventSystem.current.SetSelectedGameObject(_lastValidSelectedSlot.gameObject);
                _currentItemSelected = _lastValidSelectedSlot;
                return;
            }
        }

        if (_inventoryDisplay == null)
        {
            return;
        }

        _inventoryDisplay.Focus();

        // After Focus the cache is refreshed from whatever the event system now has selected; if
        // that is not a slot, the cache keeps its previous value.
        InventorySlot focusedSlot = EventSystem.current.currentSelectedGameObject != null
            ? EventSystem.current.currentSelectedGameObject.MMGetComponentNoAlloc<InventorySlot>()
            : null;
        CacheSelection(focusedSlot);
    }
    
    protected InventorySlot GetCurrentItem()
    {
        return _currentItemSelected;
    }

    public void OnMMEvent(MMInventoryEvent eventType)
    {
        // Events without an item are ignored, even Select and Click.
        if (eventType.EventItem == null) { return; }

        MMInventoryEventType inventoryEventType = eventType.InventoryEventType;

        // Only Select and Click matter, and the selection is read from the event system rather
        // than from the event payload.
        switch (inventoryEventType)
        {
            case MMInventoryEventType.Select:
            case MMInventoryEventType.Click:
                SetCurrentItemSelected();
                break;
        }
    }
    
    protected virtual void OnDisable()
    {
        this.MMEventStopListening<MMInventoryEvent>();
    }
}
