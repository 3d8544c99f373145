/*
 * Lets an equippable melee weapon be forged stronger and later reset. On the first forge it lazily
 * caches every Weapon component on EquippableWeapon along with its starting min and max damage.
 * Each ForgeWeapon call multiplies the current values by the forge multipliers, writes them back
 * to the components, then runs the callback. RestartWeaponForged writes the starting values back
 * and clears the cache, so the next forge re-reads the components.
 */
using MoreMountains.TopDownEngine;
using System;
using System.Collections.Generic;
using UnityEngine;

public class InventoryWeaponExtended : InventoryWeapon
{

    [Tooltip("Prize of you want to forge this item in the Blacksmith Store")]
    public int PrizeToForge = 100;

    [Tooltip("Min weapon damage multiplier")]
    public float weaponForgedMinDamageMultiplier;

    [Tooltip("Max weapon damage multiplier")]
    public float weaponForgedMaxDamageMultiplier;


    List<MeleeWeapon> _weaponsAttached;

    float[] _currentMinWeaponDamage;
    float[] _currentMaxWeaponDamage;

    float[] _initialMinWeaponDamage;
    float[] _initialMaxWeaponDamage;

    /// <summary>
    /// Guards the one-time caching; RestartWeaponForged clears it so that a later forge rebuilds
    /// the arrays.
    /// </summary>
    bool _initialize;

    void Initialize()
    {
        if (!_initialize)
        {
            _initialize = true;

            _weaponsAttached = new List<MeleeWeapon>();

            Weapon[] weaponsComponents = EquippableWeapon.GetComponents<Weapon>();

            MeleeWeapon[] meleeWeaponsComponents = new MeleeWeapon[weaponsComponents.Length];

            _initialMinWeaponDamage = new float[weaponsComponents.Length];
            _initialMaxWeaponDamage = new float[weaponsComponents.Length];

            _currentMinWeaponDamage = new float[weaponsComponents.Length];
            _currentMaxWeaponDamage = new float[weaponsComponents.Length];

            for (int i = 0; i < weaponsComponents.Length; i++)
            {
                // Every Weapon component on EquippableWeapon must be a MeleeWeapon, since this
                // cast throws for any other type.
                meleeWeaponsComponents[i] = (MeleeWeapon)(weaponsComponents[i]);

                _initialMinWeaponDamage[i] = meleeWeaponsComponents[i].MinDamageCaused;
                _initialMaxWeaponDamage[i] = meleeWeaponsComponents[i].MaxDamageCaused;

                _currentMinWeaponDamage[i] = _initialMinWeaponDamage[i];
                _currentMaxWeaponDamage[i] = _initialMaxWeaponDamage[i];

                _weaponsAttached.Add(meleeWeaponsComponents[i]);
            }
        }
        
    }

    public void ForgeWeapon(Action OnForgedCompleted)
    {
        Initialize();

        for (int i = 0; i < _weaponsAttached.Count; i++)
        {
            // Multipliers compound: with min damage 10 and a 1.5 multiplier, one forge gives 15
            // and a second gives 22.5.
            _currentMinWeaponDamage[i] *= weaponForgedMinDamageMultiplier;
            _currentMaxWeaponDamage[i] *= weaponForgedMaxDamageMultiplier;

            _weaponsAttached[i].MinDamageCaused = _currentMinWeaponDamage[i];
            _weaponsAttached[i].MaxDamageCaused = _currentMaxWeaponDamage[i];
        }

        if (OnForgedCompleted != null) 
        { 
            OnForgedCompleted();
        }
    }

    public void RestartWeaponForged()
    {
        _initialize = false;

        // Nothing was cached if no forge ever ran, so there is nothing to restore.
        if (_weaponsAttached == null)
        {
            return;
        }

        for (int i = 0; i < _weaponsAttached.Count; i++)
        {
            _currentMinWeaponDamage[i] =  _initialMinWeaponDamage[i] ;
            _currentMaxWeaponDamage[i] = _initialMaxWeaponDamage[i];

            _weaponsAttached[i].MinDamageCaused = _currentMinWeaponDamage[i];
            _weaponsAttached[i].MaxDamageCaused = _currentMaxWeaponDamage[i];
        }

        _weaponsAttached.Clear();
    }
}
