/*
 * An inventory item that, on use, passes armorValue to ChangeArmorValue on the CharacterHealth of
 * the target inventory's owner object, and returns true only when both that owner and that
 * component exist.
 */
using UnityEngine;
using MoreMountains.TopDownEngine;
using MoreMountains.InventoryEngine;

/// <summary>
/// In the inventory engine this is actually an Armor Item.
/// </summary>
public class ArmorInventory : InventoryItem
{

    public float armorValue;
    public override bool Use(string playerID)
    {
        base.Use(playerID);

        if (TargetInventory(playerID).Owner == null)
        {
            return false;
        }

        CharacterHealth characterHealth;

        if (TargetInventory(playerID).Owner.TryGetComponent<CharacterHealth>(out characterHealth))
        {
            characterHealth.ChangeArmorValue(armorValue);
            return true;
        }

        return false;
    }

}
