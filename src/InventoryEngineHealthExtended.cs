/*
 * A healing item that also grants a timed attack boost. After the base health use runs, it calls
 * BoostAttack with attackBonus and timeBoosting on the CharacterWeaponAttackBoost of the target
 * inventory's owner.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using MoreMountains.Tools;
using UnityEngine;

public class InventoryEngineHealthExtended : InventoryEngineHealth
{
    [Header("Attack")]
    [MMInformation("Here you need specify the attack boost when using this item.", MMInformationAttribute.InformationType.Info, false)]
    [Tooltip("the amount of attack boost when the item is used")]
    public float attackBonus;

    [MMInformation("Here you need specify the boost time when using this item.", MMInformationAttribute.InformationType.Info, false)]
    [Tooltip("the amount of time boosting when the item is used")]
    public float timeBoosting;

    public override bool Use(string playerID)
    {
        base.Use(playerID);

        if(TargetInventory(playerID).Owner == null )
        {
            return false;
        }

        // Health is fetched only to require its presence; the boost itself never touches it.
        Health characterHealth = TargetInventory(playerID).Owner.GetComponent<Health>();
        CharacterWeaponAttackBoost characterAttackBoost = TargetInventory(playerID).Owner.GetComponent<CharacterWeaponAttackBoost>();

        // Both components are required for the boost; base.Use has already applied the healing.
        if(characterHealth != null && characterAttackBoost != null )
        {
            characterAttackBoost.BoostAttack(attackBonus, timeBoosting);
            return true;
        }

        // The return value reports only whether the boost ran. The result of base.Use is
        // discarded, so false does not mean the item had no effect.
        return false;
    }

}
