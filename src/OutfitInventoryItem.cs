/*
 * Inventory item that equips an outfit on the player. Equipping unlocks and equips the item's
 * outfit id on a PlayerOutfitController, and unequipping clears the outfit.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

[CreateAssetMenu(fileName = "OutfitItem", menuName = "ScriptableObjects/Character/Outfit Item")]
public class OutfitInventoryItem : InventoryItem
{
    [SerializeField] private OutfitDefinitionSO outfitDefinition;

    public OutfitDefinitionSO OutfitDefinition => outfitDefinition;
    /// <summary>
    /// Empty string when no definition is assigned.
    /// </summary>
    public string OutfitId => outfitDefinition != null ? outfitDefinition.outfitId : string.Empty;

    public override bool Equip(string playerID)
    {
        var outfitController = ResolveOutfitController(playerID);
        if (outfitController == null || outfitDefinition == null)
        {
            return false;
        }

        // The outfit is unlocked first, then equipped. EquipOutfit's result is returned as the
        // item's equip result.
        outfitController.UnlockOutfit(outfitDefinition.outfitId);
        return outfitController.EquipOutfit(outfitDefinition.outfitId);
    }

    public override bool UnEquip(string playerID)
    {
        var outfitController = ResolveOutfitController(playerID);
        if (outfitController == null)
        {
            return false;
        }

        outfitController.ClearOutfit();
        return true;
    }

    private PlayerOutfitController ResolveOutfitController(string playerID)
    {
        // Prefers the controller on or above the owner of the player's target inventory. Without
        // an owner it falls back to the first player registered in LevelManager, looked up on that
        // player object only.
        var targetInventory = TargetInventory(playerID);
        if (targetInventory != null && targetInventory.Owner != null)
        {
            return targetInventory.Owner.GetComponentInParent<PlayerOutfitController>();
        }

        if (MMSingleton<LevelManager>.Instance != null
            && MMSingleton<LevelManager>.Instance.Players != null
            && MMSingleton<LevelManager>.Instance.Players.Count > 0)
        {
            return MMSingleton<LevelManager>.Instance.Players[0].GetComponent<PlayerOutfitController>();
        }

        return null;
    }
}
