using System.Collections.Generic;
using MoreMountains.TopDownEngine;
using UnityEngine;

/// <summary>
/// Keeps a weapon attachment and the weapon's particle effect lined up with the character's facing
/// direction, using per-direction data indexed at initialization. Each ability update moves the
/// attachment to the configured transform's world position. On the first update of a weapon use, it
/// also sets the particle start rotation and local position; _weaponUsed re-arms that step when the
/// weapon returns to idle. A weapon change clears the cached weapon and particle system and looks
/// them up again.
/// </summary>
public class CharacterOrientation2DWeaponHandler : CharacterOrientation2D
{
    [Header("WeaponPositions")]
    [SerializeField]
    protected WeaponPositionerData[] weaponPosition;
    
    [SerializeField]
    protected Transform weaponAttachment;
    /// <summary>
    /// Built only when it is still null, so a reset keeps the first map. A direction repeated in
    /// weaponPosition makes Dictionary.Add throw.
    /// </summary>
    protected Dictionary<Character.FacingDirections, WeaponPositionerData> _positionData;
    protected Weapon _weaponEquiped;
    protected ParticleSystem _particleSystem;
    protected bool _weaponUsed;
    protected override void Initialization()
    {
        base.Initialization();
        if (_positionData == null)
        {
            _positionData = new Dictionary<Character.FacingDirections, WeaponPositionerData>();

            foreach (var weapon in weaponPosition)
            {
                _positionData.Add(weapon.direction, weapon);
            }
        }
        
        CurrentWeapon();
        // Unsubscribing before subscribing stops repeated Initialization or ResetAbility calls
        // from attaching the handler more than once.
        _characterHandleWeapon.OnWeaponChange -= OnWeaponChange;
        _characterHandleWeapon.OnWeaponChange += OnWeaponChange;
        _weaponUsed = false;
    }    
    
    public override void ProcessAbility()
    {
        base.ProcessAbility();
        SetWeaponPosition();
        SetParticleOrientation();
    }
    
    public override void ResetAbility()
    {
        base.ResetAbility(); 
        CurrentWeapon();
        _characterHandleWeapon.OnWeaponChange -= OnWeaponChange;
        _characterHandleWeapon.OnWeaponChange += OnWeaponChange;
        _weaponUsed = false;
    }

    protected virtual void SetWeaponPosition()
    {
        if (_positionData.ContainsKey(CurrentFacingDirection))
        {
            // Copies the world position of the Transform stored in the data. A direction with no
            // entry leaves the attachment where it was.
            weaponAttachment.position = _positionData[CurrentFacingDirection].position.position;
        }
    }

    public virtual void RefreshWeaponPosition()
    {
        SetWeaponPosition();
    }

    protected virtual void CurrentWeapon()
    {
        _weaponEquiped = _characterHandleWeapon.CurrentWeapon;
        // A particle system is looked up only when none is cached, taking the first one among the
        // weapon's children. OnWeaponChange clears the cache first so a new weapon gets its own
        // lookup.
        if (_weaponEquiped != null && _particleSystem == null)
        {
            _particleSystem = _weaponEquiped.GetComponentInChildren<ParticleSystem>(); 
        }
    }

    protected virtual void SetParticleOrientation()
    {
        if (_weaponEquiped != null && _particleSystem != null)
        {
            if (_weaponEquiped.WeaponState.CurrentState == Weapon.WeaponStates.WeaponUse && _weaponUsed == false)
            {
                _weaponUsed = true;
                var mainModule = _particleSystem.main;
                // Unlike SetWeaponPosition, this reads the map without a ContainsKey check. Every
                // direction the character can face while using a weapon therefore needs an entry.
                float particleAngle = _positionData[CurrentFacingDirection].particleAngle;
                Vector3 particlePosition = _positionData[CurrentFacingDirection].particlePosition;
                // The Z start rotation is taken in radians, so 90 degrees becomes about 1.571.
                mainModule.startRotationZMultiplier = particleAngle * Mathf.Deg2Rad;
                _particleSystem.transform.localPosition = particlePosition;
            }

            // Only the idle state re-arms the flag. Other weapon states between use and idle keep
            // it set, so the orientation is applied once per use.
            if (_weaponEquiped.WeaponState.CurrentState == Weapon.WeaponStates.WeaponIdle)
            {
                if (_weaponUsed == true)
                {
                    _weaponUsed = false;
                }
            }
        }
    } 
    
    protected virtual void OnWeaponChange()
    {
        if (_particleSystem != null)
        {
            _particleSystem = null;
        }

        if (_weaponEquiped != null)
        {
            _weaponEquiped = null;
        }
        CurrentWeapon();
    }
}
