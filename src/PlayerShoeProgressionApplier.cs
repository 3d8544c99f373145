/*
 * Allows or blocks the run ability based on the highest-level shoe item in the player's key
 * inventory, and shows the mobile run button only when running is allowed and mobile input is
 * active. ApplyBestOwnedShoes runs at Start and again on load, pick, content-change and
 * use-request events for this player's key inventory. Each call first syncs saved shoes into the
 * inventory, then applies the best pair or turns running off.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

public class PlayerShoeProgressionApplier : MonoBehaviour, MMEventListener<MMInventoryEvent>
{
    [SerializeField] private string keyInventoryName = "KoalaKeyInventory";
    [SerializeField] private bool disableRunWhenNoShoes = true;
    [SerializeField] private bool syncMobileRunButtonVisibility = true;
    [SerializeField] private string mobileRunButtonName = "ButtonB";

    private Character _character;
    private CharacterRun _characterRun;
    private Inventory _keyInventory;
    private GameObject _mobileRunButton;

    /// <summary>
    /// Prefers a CharacterRun on this object and falls back to the character's ability lookup.
    /// </summary>
    private void Awake()
    {
        _character = GetComponent<Character>();
        _characterRun = GetComponent<CharacterRun>();

        if (_characterRun == null && _character != null)
        {
            _characterRun = _character.FindAbility<CharacterRun>();
        }
    }

    private void Start()
    {
        ApplyBestOwnedShoes();
    }

    /// <summary>
    /// Does nothing without a run ability. Turning running back on is left to
    /// ShoeInventory.ApplyTo; this method itself only ever sets AbilityPermitted to false.
    /// </summary>
    public void ApplyBestOwnedShoes()
    {
        if (_characterRun == null)
        {
            return;
        }

        // Passes a null player id when no Character is present.
        ShoeSaveSync.EnsureSavedShoesInInventory(_character != null ? _character.PlayerID : null);

        Inventory inventory = ResolveKeyInventory();
        ShoeInventory bestShoes = FindBestShoes(inventory);

        if (bestShoes != null)
        {
            bestShoes.ApplyTo(gameObject);
            SetMobileRunButtonVisible(true);
            return;
        }

        if (disableRunWhenNoShoes)
        {
            _characterRun.AbilityPermitted = false;
        }

        SetMobileRunButtonVisible(false);
    }

    public void OnMMEvent(MMInventoryEvent inventoryEvent)
    {
        if (_character == null || inventoryEvent.PlayerID != _character.PlayerID)
        {
            return;
        }

        if (inventoryEvent.TargetInventoryName != keyInventoryName)
        {
            return;
        }

        switch (inventoryEvent.InventoryEventType)
        {
            case MMInventoryEventType.InventoryLoaded:
            case MMInventoryEventType.Pick:
            case MMInventoryEventType.ContentChanged:
            case MMInventoryEventType.UseRequest:
                ApplyBestOwnedShoes();
                break;
        }
    }

    private Inventory ResolveKeyInventory()
    {
        if (_character == null)
        {
            return null;
        }

        // Looks the inventory up again when none is cached or the cached one belongs to another
        // player id; SetOwner runs only after such a lookup.
        if (_keyInventory == null || _keyInventory.PlayerID != _character.PlayerID)
        {
            _keyInventory = Inventory.FindInventory(keyInventoryName, _character.PlayerID);
            if (_keyInventory != null)
            {
                _keyInventory.SetOwner(gameObject);
            }
        }

        return _keyInventory;
    }

    /// <summary>
    /// A later slot wins only with a strictly higher shoeLevel, so ties keep the earliest slot.
    /// Example: levels 1, 3, 3 pick the first 3. Returns null when no slot holds shoes.
    /// </summary>
    private ShoeInventory FindBestShoes(Inventory inventory)
    {
        if (inventory == null || inventory.Content == null)
        {
            return null;
        }

        ShoeInventory bestShoes = null;

        for (var i = 0; i < inventory.Content.Length; i++)
        {
            var shoes = inventory.Content[i] as ShoeInventory;
            if (shoes == null)
            {
                continue;
            }

            if (bestShoes == null || shoes.shoeLevel > bestShoes.shoeLevel)
            {
                bestShoes = shoes;
            }
        }

        return bestShoes;
    }

    private void SetMobileRunButtonVisible(bool canRun)
    {
        if (!syncMobileRunButtonVisibility || string.IsNullOrEmpty(mobileRunButtonName))
        {
            return;
        }

        GameObject button = ResolveMobileRunButton();
        if (button == null)
        {
            return;
        }

        // Without mobile input the button is hidden even when running is allowed.
        button.SetActive(canRun && IsMobileInputActive());
    }

    /// <summary>
    /// Searches inactive children too and caches the first Transform whose name matches; nothing is
    /// cached while the GUIManager or its Buttons are missing.
    /// </summary>
    private GameObject ResolveMobileRunButton()
    {
        if (_mobileRunButton != null)
        {
            return _mobileRunButton;
        }

        if (!MMSingleton<GUIManager>.HasInstance || MMSingleton<GUIManager>.Instance.Buttons == null)
        {
            return null;
        }

        Transform[] buttonTransforms = MMSingleton<GUIManager>.Instance.Buttons.GetComponentsInChildren<Transform>(true);
        for (var i = 0; i < buttonTransforms.Length; i++)
        {
            Transform candidate = buttonTransforms[i];
            if (candidate != null && candidate.name == mobileRunButtonName)
            {
                _mobileRunButton = candidate.gameObject;
                return _mobileRunButton;
            }
        }

        return null;
    }

    /// <summary>
    /// Uses InputManager's detected or forced mobile mode when an instance exists, and otherwise
    /// the platform flag.
    /// </summary>
    private bool IsMobileInputActive()
    {
        if (MMSingleton<InputManager>.HasInstance)
        {
            return MMSingleton<InputManager>.Instance.IsMobile ||
                MMSingleton<InputManager>.Instance.InputForcedMode == InputManager.InputForcedModes.Mobile;
        }

        return Application.isMobilePlatform;
    }

    private void OnEnable()
    {
        this.MMEventStartListening<MMInventoryEvent>();
    }

    private void OnDisable()
    {
        this.MMEventStopListening<MMInventoryEvent>();
    }
}
