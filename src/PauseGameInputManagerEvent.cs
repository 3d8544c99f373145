/*
 * Holds input and UI state used while the game is paused and turns inventory and minimap toggles
 * into `MMGameEvent` broadcasts. `Initialize` must be called before `ToggleInventory` or
 * `InputManagerEnable`, since both read the stored inventory manager. The minimap toggle depends
 * on a flag set from outside through `SetMinimapOpened`. The read-only serialized booleans expose
 * the last input reads in the inspector.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

public class PauseGameInputManagerEvent : MonoBehaviour
{
    [Header("MinimapUI")]
    [SerializeField] private MinimapUIController minimapUIController;
    
    protected InventoryInputManager _inventoryInputManager;
    protected bool _initialized;

    [Header("Debug")] [MMReadOnly] [SerializeField] protected bool _inventoryTogglePressed;
    [MMReadOnly] [SerializeField] protected bool _mapTogglePressed;
    [MMReadOnly] [SerializeField] protected bool _isActive;
    [MMReadOnly] [SerializeField] protected bool _minimapOpened;

    private void Awake()
    {
        _initialized = false;
    }

    protected void Update()
    {
        
    }

    public void Initialize(InventoryInputManager inventoryInputManager)
    {
        _initialized = true;
        _inventoryInputManager = inventoryInputManager;
    }

    public void SetIsActive(bool isActive)
    {
        _isActive = isActive;
    }

    public void SetMinimapOpened(bool minimapOpened)
    {
        _minimapOpened = minimapOpened;
    }

    /// <summary>
    /// The event is chosen from the current state: an open inventory triggers "inventoryClosing", a
    /// closed one "inventoryOpenning".
    /// </summary>
    protected void ToggleInventory()
    {
        if (_inventoryInputManager.InventoryIsOpen)
        {
            MMGameEvent.Trigger("inventoryClosing");
        }
        else
        {
            MMGameEvent.Trigger("inventoryOpenning");
        }
    }

    protected void ToggleMinimap()
    {
        // Without a prior `SetMinimapOpened(true)` no minimap event is sent.
        if (!_minimapOpened)
        {
            return;
        }
        if (minimapUIController.MinimapView.IsActive)
        {
            MMGameEvent.Trigger("MinimapClosed");
        }
        else
        {
            MMGameEvent.Trigger("MinimapOpenning");
        }
    }

    protected bool InventoryKeyCode(KeyCode inventory, KeyCode inventoryAlt)
    {
        // True only in the frame either key goes down.
        _inventoryTogglePressed = Input.GetKeyDown(inventory) || Input.GetKeyDown(inventoryAlt);
        return _inventoryTogglePressed;
    }

    protected bool MapKeyCode()
    {
        // The map toggle reads the engine's switch-weapon button and is true only in the frame it
        // is pressed.
        _mapTogglePressed =
            InputManager.Instance.SwitchWeaponButton.State.CurrentState == MMInput.ButtonStates.ButtonDown;
        return _mapTogglePressed;
    }

    protected bool InputManagerEnable()
    {
        return _inventoryInputManager.enabled;
    }
}
