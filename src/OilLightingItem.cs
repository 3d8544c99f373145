/*
 * Using this item calls RechargeManually on the CharacterLighting of the target inventory's owner.
 * It returns false when there is no owner or no such component.
 */
using MoreMountains.InventoryEngine;
using UnityEngine;

public class OilLightingItem : InventoryItem
{
    public override bool Use(string playerID)
    {
        base.Use(playerID);

        if (TargetInventory(playerID).Owner == null)
        {
            return false;
        }

        CharacterLighting characterLighting = TargetInventory(playerID).Owner.GetComponent<CharacterLighting>();

        if (characterLighting != null)
        {
            characterLighting.RechargeManually();
            return true;
        }

        return false;
    }
}
