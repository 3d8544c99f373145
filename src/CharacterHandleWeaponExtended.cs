/*
 * Replaces the base death handling for weapons. On death it stops sounds, start feedbacks and
 * shooting, and unequips the weapon only when AutoUnequipWeapon is set.
 */
using MoreMountains.TopDownEngine;
using UnityEngine;

public class CharacterHandleWeaponExtended : CharacterHandleWeapon
{
    [Tooltip("if this is true, the current weapon handled will be unequipped")]
    public bool AutoUnequipWeapon;

    protected virtual void StopAbilitiesFeedbacks()
    {
        StopAbilityUsedSfx();
        StopStartFeedbacks();
        ShootStop();
    }

    protected override void OnDeath()
    {
        StopAbilitiesFeedbacks();
        
        if (CurrentWeapon != null && AutoUnequipWeapon)
        {
            // Passing null switches to no weapon.
            ChangeWeapon(null, "", false);
        }
    }
}
