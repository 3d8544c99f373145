/*
 * Inventory item that on equip sets the owner's CharacterMovement walk speed to movingSpeed and on
 * unequip puts back the walk speed captured before the first equip. It can also forbid the
 * abilities listed in an asset while mounted and permit them again after. Both paths go through
 * EquipMount, which resolves and keeps the owner's Character.
 */
using System;
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using UnityEngine;

public class MountsInventory : InventoryItem
{
    [Header("Settings")]
    [SerializeField] private float movingSpeed;
    [SerializeField] private MountsAbilitiesDataSO characterAbilities;
    /// <summary>
    /// When true, the abilities named in characterAbilities are blocked on equip and permitted
    /// again on unequip.
    /// </summary>
    [SerializeField] private bool desactivateAbilities;
    
    private Character _character;
    /// <summary>
    /// -1 marks that the pre-mount walk speed has not been captured yet. Serialized so the copy the
    /// equipment inventory holds (and unequips) keeps it.
    /// </summary>
    [SerializeField, HideInInspector] private float _initialSpeed = -1;
    public override bool Equip(String playerID)
    {
        EquipMount(movingSpeed, playerID);
        HandlingAbilities(false);
        return true; // the equip was a success
    }
    
    public override bool UnEquip(String playerID)
    {
        if (TargetEquipmentInventory(playerID)==null) 
            return false;
        
        // The old walk speed is only restored while the equipment inventory still lists this item
        // id.
        if (TargetEquipmentInventory(playerID).InventoryContains(this.ItemID).Count>0)
        {
            EquipMount(_initialSpeed, playerID);
        }
        HandlingAbilities(true);
        return true; // the unequip was a success
    }

    protected virtual void EquipMount(float speed, String playerID)
    {
        if (TargetInventory(playerID).Owner == null) 
            return;

        // Resolved from the inventory owner's parents on the first call and reused afterward.
        if(_character == null)
            _character = TargetInventory(playerID).Owner.GetComponentInParent<Character>();

        
        CharacterMovement movement = _character.FindAbility<CharacterMovement>();
        if (movement == null)
            return;
        
        // Captured once, so a second equip does not store the mounted speed as the original.
        if (_initialSpeed < 0)
        {
            _initialSpeed = movement.WalkSpeed;
        }
        
        movement.WalkSpeed = speed;
        // ResetSpeed is called so the new WalkSpeed takes effect on the current movement speed.
        movement.ResetSpeed();
    }

    private void HandlingAbilities(bool isActive)
    {
        if (desactivateAbilities)
        {
            foreach (MountsAbilitiesData ability in characterAbilities.abilitiesData)
            {
                // Abilities are matched by their string name, not by the characterAbility field.
                CharacterAbility characterAbility = _character.FindAbilityByString(ability.ability);
                if (characterAbility != null)
                {
                    characterAbility.PermitAbility(isActive);
                }
            }
        }
    }
}
[Serializable]
public class MountsAbilitiesData
{
    public string ability;
    public CharacterAbility characterAbility;
}
