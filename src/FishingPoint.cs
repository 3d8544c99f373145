/*
 * Represents one fishing spot. Initialize configures its ButtonActivated and its FishingHandler,
 * and StartFishing begins an attempt only when the first player's inventory holds the point's
 * fishing rod. While an attempt runs, the activator is disabled. FailFishing and SuccessFishing,
 * passed to the handler, re-enable it and raise FishingFailed or FishingSuccessed for
 * FishingManager. A success first drops the prize item into the player's inventory through an
 * inventory event.
 */
using MoreMountains.InventoryEngine;
using UnityEngine;
using System;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;

public class FishingPoint : MonoBehaviour
{
    public Action FishingStarted;
    public Action FishingSuccessed;
    public Action FishingFailed;

    [Header("Settings")]
    [SerializeField] FishingPointSettingsSO settings;

    FishingHandler _fishingHandler;
    ButtonActivated _buttonActivator;

    //Interaction
    LayerMask _characterLayerMask;
    Character _character;
    /// <summary>
    /// Found from the rod's target inventory name and the player's ID, and cached once found.
    /// </summary>
    Inventory _mainInventory;

    public FishingHandler FishingHandler => _fishingHandler;

    public void Initialize(FishingSettingsSO settings, SimulateKeyPress[] fishingButtons)
    {
        if (settings == null)
        {
            Debug.LogWarning("[FishingPoint] Cannot initialize fishing point because fishing settings are missing.", this);
            return;
        }

        _characterLayerMask = settings.characterLayerMask;

        _buttonActivator = GetComponent<ButtonActivated>();
        if (_buttonActivator != null)
        {
            _buttonActivator.TargetLayerMask = _characterLayerMask;
        }

        if (_fishingHandler == null)
        {
            _fishingHandler = GetComponent<FishingHandler>();
        }

        // this.settings is the point's own FishingPointSettingsSO, not the shared
        // FishingSettingsSO passed in.
        if (_fishingHandler == null || this.settings == null)
        {
            Debug.LogWarning("[FishingPoint] Cannot initialize fishing handler because a required dependency is missing.", this);
            return;
        }

        _fishingHandler.Initialize(this.settings, fishingButtons);
    }
    public void StartFishing()
    {
        // Each lookup runs only for a value still missing, so a point whose Initialize stopped
        // early can still start here.
        ResolveComponents();
        GetCharacter();
        GetMainInventory();

        if (_character == null || _mainInventory == null || _fishingHandler == null || _buttonActivator == null || settings == null || settings.fishingRod == null)
        {
            Debug.LogWarning("[FishingPoint] Cannot start fishing because a required dependency is missing.", this);
            return;
        }

        // Without a rod in the inventory, StartFishing does nothing and logs nothing.
        if (_mainInventory.GetQuantity(settings.fishingRod.ItemID) > 0)
        {
            _fishingHandler.FishingStart(FailFishing, SuccessFishing);
            // Blocks a second activation until the handler reports success or failure.
            _buttonActivator.Activable = false;
            FishingStartedMethod();
        }
    }

    void GetCharacter()
    {
        if (_character == null)
        {
            if (!MMSingleton<LevelManager>.HasInstance || MMSingleton<LevelManager>.Instance.Players == null || MMSingleton<LevelManager>.Instance.Players.Count == 0)
            {
                return;
            }

            // Only the first registered player is used.
            _character = MMSingleton<LevelManager>.Instance.Players[0];
        }
    }

    void ResolveComponents()
    {
        if (_buttonActivator == null)
        {
            _buttonActivator = GetComponent<ButtonActivated>();
        }

        if (_fishingHandler == null)
        {
            _fishingHandler = GetComponent<FishingHandler>();
        }
    }

    void GetMainInventory()
    {
        if(_mainInventory == null)
        {
            if (_character == null || settings == null || settings.fishingRod == null)
            {
                return;
            }

            string playerID = _character.PlayerID;
            string targetInventory = settings.fishingRod.TargetInventoryName;
            _mainInventory = Inventory.FindInventory(targetInventory, playerID);
        }
    }

    void FailFishing()
    {
        if (_buttonActivator != null)
        {
            _buttonActivator.Activable = true;
        }

        FishingFailedMethod();
    }

    void SuccessFishing()
    {
        // FishingSuccessed is raised inside GivePrize after the pick event. If GivePrize's checks
        // fail, no success event reaches FishingManager.
        GivePrize();

        if (_buttonActivator != null)
        {
            _buttonActivator.Activable = true;
        }
    }

    void GivePrize()
    {
        if (_character == null || settings == null || settings.givenItem == null)
        {
            Debug.LogWarning("[FishingPoint] Cannot give fishing prize because a required dependency is missing.", this);
            return;
        }

        string playerID = _character.PlayerID;
        string targetInventory = settings.givenItem.TargetInventoryName;
        // The prize is picked through an MMInventoryEvent addressed by inventory name and player
        // ID, with itemQuantity items and the source tagged as fishing.
        MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, targetInventory, settings.givenItem, settings.itemQuantity, 0, playerID, ItemSourceType.Fishing);
        FishingSuccessedMethod();
    }

    void FishingStartedMethod() => FishingStarted?.Invoke();
    void FishingSuccessedMethod() => FishingSuccessed?.Invoke();
    void FishingFailedMethod() => FishingFailed?.Invoke();
}
