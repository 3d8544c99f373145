using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using MoreMountains.Tools;
using UnityEngine;

/// <summary>
/// Health item that also gives a timed attack boost.
/// </summary>
public class InventoryEngineHealthExtended : InventoryEngineHealth
{
    [Header("Attack")]
    [MMInformation("Here you need specify the attack boost when using this item.", MMInformationAttribute.InformationType.Info, false)]
    [Tooltip("the amount of attack boost when the item is used")]
    public float attackBonus;

    [MMInformation("Here you need specify the boost time when using this item.", MMInformationAttribute.InformationType.Info, false)]
    [Tooltip("the amount of time boosting when the item is used")]
    public float timeBoosting;

    /// <summary>
    /// base.Use already runs before the checks, so a false return can follow its effects.
    /// </summary>
    public override bool Use(string playerID)
    {
        base.Use(playerID);

        if(TargetInventory(playerID).Owner == null )
        {
            return false;
        }

        Health characterHealth = TargetInventory(playerID).Owner.GetComponent<Health>();
        CharacterWeaponAttackBoost characterAttackBoost = TargetInventory(playerID).Owner.GetComponent<CharacterWeaponAttackBoost>();

        // Both components are required; with either missing neither healing nor boost is applied.
        if(characterHealth != null && characterAttackBoost != null )
        {
            characterHealth.ReceiveHealth(HealthBonus, TargetInventory(playerID).gameObject);
            characterAttackBoost.BoostAttack(attackBonus, timeBoosting);
            return true;
        }

        return false;
    }

}
