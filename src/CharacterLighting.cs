/*
 * Runs an oil-lamp state machine for the player. While the lamp item sits in its equipment
 * inventory, each ability update switches on lightStates to drain, refill or put out a Light2D,
 * using oil items from the main inventory. The drain calls do not write _currentFuel themselves.
 * The value comes back through DropValuEvent updates, which also feed the GUI fuel bar, and a
 * DropEnded event moves the lamp to Empty. Equipping starts a TimerCounter whose TimerEnded event
 * fills the tank and switches to Using. PlayerOnRoomEvent hides the lamp object while the player
 * is in a room.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class CharacterLighting : CharacterAbility, MMEventListener<TimeCounterEvent>, MMEventListener<DropValuEvent>,
    MMEventListener<PlayerOnRoomEvent>
{
    [Header("Dependencies")] [SerializeField]
    protected Light2D lampLight;

    [Header("Settings")] [SerializeField] protected CharacterLightSettingsSO settings;
    protected Inventory _mainInventory;
    protected Inventory _lightInventory;
    protected TimerCounter _timerCounter;
    protected DropVariableHandler _dropVariableHandler;
    /// <summary>
    /// The player ID and the two inventory names are the keys for Inventory.FindInventory. They
    /// stay unset until Initialization copies them from settings.
    /// </summary>
    protected string _playerID;
    protected string _lightInventoryString;
    protected string _mainInventoryString;

    protected float _maxFuelValue;
    protected float _limitFuelRecharge;
    protected float _minFuelValue;
    protected float _dropValueMultiplier;
    protected float _addValueMultiplier;
    protected float _innerRadiusLight;

    /// <summary>
    /// _lightEquiped mirrors the light inventory on every update. _isEquiped instead guards the
    /// one-time equip sequence in LightEquiped, and UnequipLight clears it.
    /// </summary>
    protected bool _lightEquiped;
    protected bool _isEquiped;
    protected bool _countingTime;
    protected bool _updatingTimer;
    protected bool playerOnRoom;

    [Header("Debug")]
    [MMReadOnly]
    [SerializeField]
    protected OilLightStates lightStates;

    [MMReadOnly] [SerializeField] protected float _currentFuel;

    public OilLightStates LightState => lightStates;
    public float CurrentFuel => _currentFuel;
    public float MaxFuel => _maxFuelValue;

    /// <summary>
    /// Avoids dividing by a zero or negative maximum and clamps the result. For example, fuel 3
    /// with maximum 6 gives 0.5, and fuel above the maximum gives 1.
    /// </summary>
    public float CurrentFuelNormalized => _maxFuelValue <= 0f ? 0f : Mathf.Clamp01(_currentFuel / _maxFuelValue);
    public bool HasLightEquipped => _lightEquiped;

    /// <summary>
    /// The 0.01 threshold counts a nearly dark lamp as not glowing. An inactive light object, which
    /// is the case while the player is in a room, also counts as not glowing.
    /// </summary>
    public bool IsLampGlowing =>
        lampLight != null && lampLight.gameObject.activeInHierarchy && lampLight.intensity > 0.01f;

    protected override void OnEnable()
    {
        base.OnEnable();
        this.MMEventStartListening<TimeCounterEvent>();
        this.MMEventStartListening<DropValuEvent>();
        this.MMEventStartListening<PlayerOnRoomEvent>();
        // Inventories are looked up by name and player ID, so they resolve only once
        // Initialization has filled those strings; Initialization looks them up again.
        GetInventories();
    }

    protected override void Initialization()
    {
        base.Initialization();
        // Takes the player ID of the first LevelManager player, so at least one player must be
        // registered when this ability initializes.
        _playerID = MMSingleton<LevelManager>.Instance.Players[0].PlayerID;
        _lightInventoryString = settings.lightItem.TargetEquipmentInventoryName;
        _mainInventoryString = settings.oilFuelItem.TargetInventoryName;
        _timerCounter = new TimerCounter();
        _maxFuelValue = settings.maxLightValue;
        _limitFuelRecharge = settings.limitToRechargeFuel;
        // Fuel starts at the minimum rather than the maximum. The drop handler below is seeded
        // with that same starting value.
        _currentFuel = settings.minLightValue;
        _minFuelValue = settings.minLightValue;
        _dropValueMultiplier = settings.dropValueMultiplier;
        _addValueMultiplier = settings.addValueMultiplier;
        _innerRadiusLight = 0f;

        _dropVariableHandler = new DropVariableHandler(_currentFuel);

        _lightEquiped = false;
        _countingTime = false;
        _isEquiped = false;
        // In None, SetLightIntensity does nothing, so the lamp stays idle until EquipLight is
        // called.
        UpdateLightState(OilLightStates.None);
        GetInventories();
    }

    public override void ProcessAbility()
    {
        if (_lightInventory == null) return;
        _lightEquiped = _lightInventory.GetQuantity(settings.lightItem.ItemID) > 0;
        if (!_lightEquiped) return;
        // The state handler runs before the timer update. A TimerEnded raised inside CountingTime
        // therefore switches to Using, and draining starts on the next update.
        SetLightIntensity();
        CountingTime();
    }

    protected virtual void GetInventories()
    {
        if (_mainInventory == null)
        {
            _mainInventory = Inventory.FindInventory(_mainInventoryString, _playerID);
        }

        if (_lightInventory == null)
        {
            _lightInventory = Inventory.FindInventory(_lightInventoryString, _playerID);
        }
    }

    protected virtual void CountingTime()
    {
        // The flag is true only for the length of the UpdateTimer call. OnMMEvent uses it to tell
        // this lamp's own timer ends from others.
        _updatingTimer = true;
        if (_countingTime)
            _timerCounter.UpdateTimer();
        _updatingTimer = false;
    }

    protected virtual void SetLightIntensity()
    {
        // None and Unequipped deliberately leave the light as it is.
        switch (lightStates)
        {
            case OilLightStates.None:
                break;
            case OilLightStates.Using:
                UsingLight();
                break;
            case OilLightStates.Recharging:
                Recharging();
                break;
            case OilLightStates.Empty:
                EmptyLight();
                break;
            case OilLightStates.NoOil:
                CharacterHasNoOil();
                break;
            case OilLightStates.Equiped:
                LightEquiped();
                break;
            case OilLightStates.Unequipped:
                break;
            default:
                break;
        }
    }

    public virtual void EquipLight()
    {
        UpdateLightState(OilLightStates.Equiped);
    }

    protected virtual void LightEquiped()
    {
        // Equipping needs at least one oil item. Without one, the state stays Equiped and this
        // check repeats on every update until oil arrives. With oil, one item is consumed and the
        // equip timer starts, once per equip.
        if (_mainInventory.GetQuantity(settings.oilFuelItem.ItemID) > 0)
        {
            if (!_isEquiped)
            {
                _isEquiped = true;
                this.MMEventStartListening<TimeCounterEvent>();
                _countingTime = true;
                _timerCounter.StartCounting(settings.timeEquipingLight);

                _mainInventory.RemoveItemByID(settings.oilFuelItem.ItemID, 1);
            }
        }
    }

    protected virtual void UsingLight()
    {
        _dropVariableHandler.DroppingValue(_dropValueMultiplier * Time.deltaTime);
        // Intensity is the raw fuel value. The inner radius scales linearly with fuel: maximum 10,
        // maxInnerRadius 2 and fuel 5 give a radius of 1.
        lampLight.intensity = _currentFuel;
        _innerRadiusLight = _currentFuel * settings.maxInnerRadius / _maxFuelValue;
        lampLight.pointLightInnerRadius = _innerRadiusLight;
    }

    protected virtual void Recharging()
    {
        _dropVariableHandler.StartDropValue(_maxFuelValue);
        // Passes the negated add rate to the same DroppingValue call that UsingLight drains with.
        // The cap check below expects this to raise the value.
        _dropVariableHandler.DroppingValue(-_addValueMultiplier * Time.deltaTime);

        // Once the value reaches the maximum, it is clamped to it and the lamp goes back to Using.
        if (_currentFuel >= _maxFuelValue)
        {
            _currentFuel = _maxFuelValue;
            UpdateLightState(OilLightStates.Using);
        }
    }

    protected virtual void EmptyLight()
    {
        // An empty lamp consumes one oil item and refills from zero. With no oil, it moves to
        // NoOil and goes dark in the same update.
        if (_mainInventory.GetQuantity(settings.oilFuelItem.ItemID) > 0)
        {
            _dropVariableHandler.StartDropValue(0);
            _mainInventory.RemoveItemByID(settings.oilFuelItem.ItemID, 1);
            UpdateLightState(OilLightStates.Recharging);
        }
        else
        {
            UpdateLightState(OilLightStates.NoOil);
            CharacterHasNoOil();
        }
    }

    protected virtual void CharacterHasNoOil()
    {
        lampLight.intensity = 0;
        lampLight.pointLightInnerRadius = 0;

        // NoOil keeps the light off on every update. It also checks for oil picked up later, and
        // on finding some starts recharging automatically.
        if (_mainInventory.GetQuantity(settings.oilFuelItem.ItemID) > 0)
        {
            _dropVariableHandler.StartDropValue(0);
            _mainInventory.RemoveItemByID(settings.oilFuelItem.ItemID, 1);
            UpdateLightState(OilLightStates.Recharging);
        }
    }

    public virtual void RechargeManually()
    {
        // Manual recharge works only at or below limitToRechargeFuel. With a limit of 3, fuel 2
        // starts Recharging, while fuel 5 adds one oil item to the main inventory instead. This
        // method removes no oil itself.
        if (CheckCurrentFuel())
        {
            UpdateLightState(OilLightStates.Recharging);
        }
        else
        {
            _mainInventory.AddItem(settings.oilFuelItem, 1);
        }
    }

    protected virtual bool CheckCurrentFuel()
    {
        return _currentFuel <= _limitFuelRecharge;
    }

    public virtual void UnequipLight()
    {
        UpdateLightState(OilLightStates.Unequipped);
        _isEquiped = false;
        // ProcessAbility stops once the lamp leaves its slot, so the light is put out here.
        lampLight.intensity = 0;
        lampLight.pointLightInnerRadius = 0;
    }

    protected void UpdateLightState(OilLightStates state)
    {
        lightStates = state;
    }

    public void OnMMEvent(TimeCounterEvent eventType)
    {
        // Ignores timer ends not raised by this lamp's own timer or once it is no longer mid-equip,
        // so another timer or one from an earlier equip cannot refill the lamp.
        if (eventType.EventType == TimeCounterTypes.TimerEnded && _updatingTimer && _isEquiped && lightStates == OilLightStates.Equiped)
        {
            _currentFuel = _maxFuelValue;
            _dropVariableHandler.StartDropValue(_currentFuel);
            UpdateLightState(OilLightStates.Using);
        }
    }

    public void OnMMEvent(DropValuEvent eventType)
    {
        // Mirrors every drop update into _currentFuel and forwards it to the GUI fuel bar with the
        // configured minimum, maximum and player ID.
        if (eventType.EventType == DropValueTypes.DroppingUpdated)
        {
            _currentFuel = eventType.CurrentValue;
            MMSingleton<GUIManagerExtended>.Instance.UpdateFuelBar(_currentFuel, _minFuelValue, _maxFuelValue, _playerID);
        }

        if (eventType.EventType == DropValueTypes.DropEnded)
        {
            // On the next update, Empty either uses an oil item to recharge or falls into NoOil.
            UpdateLightState(OilLightStates.Empty);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Mirrors the three subscriptions made in OnEnable.
        this.MMEventStopListening<TimeCounterEvent>();
        this.MMEventStopListening<DropValuEvent>();
        this.MMEventStopListening<PlayerOnRoomEvent>();
    }

    public void OnMMEvent(PlayerOnRoomEvent eventType)
    {
        playerOnRoom = eventType.playerOnRoom;
        // Only the light object is hidden. State handling keeps running, so fuel still drains
        // while the player is in a room.
        lampLight.gameObject.SetActive(!playerOnRoom);
    }
}
