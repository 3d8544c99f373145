/*
 * Drives the in-game pause state from engine and game events. Pause and UnPause engine events show
 * or hide the panel, while named game events for cinematics, the minimap, the store and the
 * inventory also freeze or release the player character and block or allow pausing. Button methods
 * mostly raise events instead of acting directly, so state changes go through the OnMMEvent
 * handlers, and the two non-UI handlers end by copying inventory and input state into debug
 * fields. The player character and its pause ability are looked up on first need and cached. Event
 * listening and the two Lua functions exist only between OnEnable and OnDisable.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Video;

public class PauseMenuController : MonoBehaviour,MMEventListener<TopDownEngineEvent>,MMEventListener<MMGameEvent>,MMEventListener<UIEvent>
{
    [Header("Dependencies")]
    [SerializeField] private InventorySelectionHandler inventorySelectionHandler = default;
    [SerializeField] private BaseElementInteractable closeGameButton = default;
    [SerializeField] private TutorialView tutorialView;

    [Header("InventoryInput")]
    [SerializeField] private InventoryInputManager inventoryInputManager;

    [Header("Control")]
    [SerializeField] private CanvasGroup _controlsPanel = default;

    [Header("Settings")]
    [SerializeField] private string loginSceneName;

    public UnityEngine.Events.UnityEvent OnUnPause { get; private set; }
    
    
    /// <summary>
    /// Cached first player from the level manager and its pause ability, filled by GetCharacter on
    /// first need; both stay null while no level manager or player exists.
    /// </summary>
    private Character _character;
    private CharacterPause _characterPause;

    /// <summary>
    /// Inspector-only mirrors: _isPaused is set by ShowingPanel and HidingPanel, and the other two
    /// are refreshed by UpdateInventoryInputState; nothing in this class reads them back.
    /// </summary>
    [Header("Debug")]
    [MMReadOnly]
    [SerializeField]
    private bool _isPaused;

    [MMReadOnly]
    [SerializeField]
    private bool _inventoryCanOpen;

    [MMReadOnly]
    [SerializeField]
    private bool _inputManagerEnable;
    private void OnEnable()
    {
        EventRegister.MMEventStartListening<TopDownEngineEvent>(this);
        EventRegister.MMEventStartListening<MMGameEvent>(this);
        EventRegister.MMEventStartListening<UIEvent>(this);
        // Lets dialogue Lua scripts call these two methods by name; the names must equal the
        // strings passed to UnregisterFunction in OnDisable.
        Lua.RegisterFunction(
            nameof(PlayingCinematic),
            this,
            SymbolExtensions.GetMethodInfo(() => PlayingCinematic()));
        Lua.RegisterFunction(
            nameof(CinematicStopped),
            this,
            SymbolExtensions.GetMethodInfo(() => CinematicStopped()));
        SetActiveExitButton(true);

    }
    /// <summary>
    /// Raising ShowCinematic comes back into OnMMEvent(MMGameEvent) on this controller, which hides
    /// the pause screen, freezes the character and blocks pausing.
    /// </summary>
    public void PlayingCinematic()
    {
        MMGameEvent.Trigger("ShowCinematic");
    }
    public void CinematicStopped()
    {
        MMGameEvent.Trigger("CloseCinematic");
    }
    /// <summary>
    /// Makes the controls panel visible, clickable and able to block raycasts behind it; it raises
    /// no pause event itself.
    /// </summary>
    public void HandleControlsPanel()
    {
        _controlsPanel.alpha = 1;
        _controlsPanel.interactable = true;
        _controlsPanel.blocksRaycasts = true;
    }

    /// <summary>
    /// Raises the engine Pause event rather than pausing directly, so the state change happens in
    /// OnMMEvent(TopDownEngineEvent) for this and every other listener.
    /// </summary>
    public void ShowControlsPanel()
    {
        TopDownEngineEvent.Trigger(TopDownEngineEventTypes.Pause,null);
    }

    /// <summary>
    /// Shared entry for every pausing path: marks paused, hides the tutorial and tells minigame
    /// listeners to show their instructions.
    /// </summary>
    private void ShowingPanel()
    {
        SetIsPaused(true);
        HideTutorialView();
        MinigameTutorialEvent.Trigger(MinigameTutorialType.ShowInstructions);
    }

    public void HideControlsPanel()
    {
        TopDownEngineEvent.Trigger(TopDownEngineEventTypes.UnPause,null);
    }

    /// <summary>
    /// Shared exit for every resuming path; unlike ShowingPanel it also turns off the GUI manager's
    /// pause screen.
    /// </summary>
    private void HidingPanel()
    {
        HideTutorialView();
        SetIsPaused(false);
        SetActivePausePanel(false);
        MinigameTutorialEvent.Trigger(MinigameTutorialType.HideInstructions);
    }

    private void HideTutorialView()
    {
        tutorialView.Show(false);
    }

    public void EquipOrUseItem()
    {
        InventorySlot itemSelected = inventorySelectionHandler.CurrentItemSelected;
        if(itemSelected == null)
            return;
        // The two checks are independent, so an item that is both equippable and usable is
        // equipped and then used.
        if (itemSelected.Equippable())
        {
            itemSelected.Equip();
        }

        if (itemSelected.Usable())
        {
            itemSelected.Use();
        }
    }

    public void DropItem()
    {
        InventorySlot itemSelected = inventorySelectionHandler.CurrentItemSelected;
        if(itemSelected == null )
            return;
        if (itemSelected.Droppable())
        {
            itemSelected.Drop();
        }
    }

    private void SetActivePausePanel(bool active)
    {
        if (MMSingleton<GUIManager>.HasInstance)
        {
            MMSingleton<GUIManager>.Instance.SetPauseScreen(active);
        }
    }

    private void SetIsPaused(bool isPaused)
    {
        _isPaused = isPaused;
    }

    private void UpdateInventoryInputState()
    {
        // A null inventory manager reads as false, and so does a missing or disabled InputManager.
        _inventoryCanOpen = inventoryInputManager != null && inventoryInputManager.canOpenInventory;
        _inputManagerEnable = MMSingleton<InputManager>.HasInstance &&
                              MMSingleton<InputManager>.Instance.enabled;
    }

    private void SetInventoryInputActive(bool isActive)
    {
        if (inventoryInputManager == null)
        {
            return;
        }

        inventoryInputManager.SetCanOpenInventory(isActive);
    }

    private void SetActiveExitButton(bool isActive)
    {
        if (closeGameButton != null)
        {
            closeGameButton.SetActive(isActive);
        }
    }

    /// <summary>
    /// A character with no CharacterPause ability is left unfrozen, even though only Freeze is
    /// called here.
    /// </summary>
    private void FreezeCharacter()
    {
        GetCharacter();
        if(_character == null)
            return;
        if(_characterPause == null)
            return;
        _character.Freeze();
    }

    private void UnFreezeCharacter()
    {
        GetCharacter();
        if(_character == null)
            return;
        if(_characterPause == null)
            return;
        _character.UnFreeze();
    }

    private void GetCharacter()
    {
        // Looks up a player only while none is cached; the first entry in Players is taken and
        // registered with the GameManager once per cache fill.
        if(_character == null
           && MMSingleton<LevelManager>.HasInstance
           && MMSingleton<LevelManager>.Instance.Players != null
           && MMSingleton<LevelManager>.Instance.Players.Count > 0)
        {
            _character = MMSingleton<LevelManager>.Instance.Players[0];
            
            if (MMPersistentSingleton<GameManager>.HasInstance)
            {
                MMPersistentSingleton<GameManager>.Instance.SetPersistentCharacter(_character);
            }
        }

        // The ability lookup is retried on each call while it is still null.
        if (_character != null && _characterPause == null)
        {
            _characterPause =  _character.FindAbility<CharacterPause>();
        }
    }

    private void SetCharacterCanPause(bool canPause)
    {
        GetCharacter();
        if (_characterPause != null)
        {
            _characterPause.canPause = canPause;
        }
    }

    public void HandleQuit()
    {
        Application.Quit();
    }

    public void ReturnToLogin()
    {
        ReturnToLoginRuntimeReset.StartReturn(loginSceneName);
    }

    public void OnMMEvent(TopDownEngineEvent eventType)
    {
        switch (eventType.EventType)
        {
            case TopDownEngineEventTypes.Pause:
                ShowingPanel();
                break;
            case TopDownEngineEventTypes.UnPause:
                HidingPanel();
                break;
        }
        // Runs after every engine event, including types not handled above.
        UpdateInventoryInputState();
    }

    public void OnMMEvent(MMGameEvent eventType)
    {
        switch (eventType.EventName)
        {
            // Cinematic, minimap and store all take over from the pause menu: the pause screen is
            // hidden, inventory opening is refused, the character is frozen and pausing is turned
            // off until the matching closing event.
            case "ShowCinematic":
            case "MinimapOpened":
            case "StoreOpens":
                SetActivePausePanel(false);
                SetInventoryInputActive(false);
                ShowingPanel();
                FreezeCharacter();
                SetCharacterCanPause(false);
                break;
            // ToggleInventory is called on both opening and closing, so the two events must come
            // in pairs to keep the inventory's open state in step.
            case "inventoryOpenning":
                SetActivePausePanel(false);
                ShowingPanel();
                GetCharacter();
                inventoryInputManager?.ToggleInventory();
                SetCharacterCanPause(false);
                break;
            case "CloseCinematic":
            case "MinimapClosed":
            case "StoreCloses":
                SetInventoryInputActive(true);
                HidingPanel();
                // HidingPanel has already run, so this UnPause event re-enters
                // OnMMEvent(TopDownEngineEvent) and runs HidingPanel a second time, while also
                // telling other listeners to unpause.
                TopDownEngineEvent.Trigger(TopDownEngineEventTypes.UnPause, null);
                UnFreezeCharacter();
                SetCharacterCanPause(true);
                break;
            // Unlike the cinematic close, this path does not re-enable inventory input or unfreeze
            // the character, since the opening path neither disabled nor froze them.
            case "inventoryClosing":
                inventoryInputManager?.ToggleInventory();
                HidingPanel();
                GetCharacter();
                SetCharacterCanPause(true);
                TopDownEngineEvent.Trigger(TopDownEngineEventTypes.UnPause, null);
                break;
        }
        UpdateInventoryInputState();
    }

    public void OnMMEvent(UIEvent eventType)
    {
        switch (eventType.EventType)
        {
            case UIEventTypes.CloseGame:
                HandleQuit();
                break;
        }
    }
    private void OnDisable()
    {
        EventRegister.MMEventStopListening<TopDownEngineEvent>(this);
        EventRegister.MMEventStopListening<MMGameEvent>(this);
        EventRegister.MMEventStopListening<UIEvent>(this);
        Lua.UnregisterFunction("PlayingCinematic");
        Lua.UnregisterFunction("CinematicStopped");
        // The exit button is hidden whenever this controller is disabled, mirroring the show in
        // OnEnable.
        SetActiveExitButton(false);

    }

   
}
