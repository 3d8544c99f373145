/*
 * Overrides ArmorItem so that equipping and unequipping both return true at once, without running
 * any of the base ArmorItem logic.
 */
using MoreMountains.InventoryEngine;
using System;
using UnityEngine;

public class ArmorItemExtended : ArmorItem
{
    public override bool Equip(string playerID)
    {
        return true;
    }

    public override bool UnEquip(string playerID)
    {
        return true;
    }

    public void ForgeArmor(Action OnForgedCompleted)
    {

    }
}
