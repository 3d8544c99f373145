/*
 * Replaces the inventory's base death handling. It stops ability sounds and start feedbacks, and
 * when AutoUnequipWeapon is set it requests unequipping through an inventory event.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using UnityEngine;

public class CharacterInventoryExtended : CharacterInventory
{
    [Tooltip("if this is true, the current weapon handled will be unequipped")]
    public bool AutoUnequipWeapon;
    
    protected override void OnDeath()
    {
        // we stop all sounds currently playing
        this.StopAbilityUsedSfx();
        this.StopStartFeedbacks();
        if (WeaponInventory != null && AutoUnequipWeapon)
        {
            // Only the item in the weapon inventory's first slot is unequipped. The event carries
            // the inventory name and PlayerID to identify the target.
            MMInventoryEvent.Trigger(MMInventoryEventType.UnEquipRequest, null, WeaponInventoryName, WeaponInventory.Content[0], 0, 0, PlayerID);
        }
    }
}
