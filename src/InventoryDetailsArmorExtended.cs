using System.Collections;
using MoreMountains.InventoryEngine;
using UnityEngine;

/// <summary>
/// Detail panel for armor; the quantity field shows the armor index instead of a stack count.
/// </summary>
public class InventoryDetailsArmorExtended : InventoryDetails
{
    /// <summary>
    /// Fills the detail fields.
    /// </summary>
    /// <param name="item">Item.</param>
    protected override IEnumerator FillDetailFields(InventoryItem item, float initialDelay)
    {
        // The delay lets the panel's fade finish before the fields change.
        yield return new WaitForSeconds(initialDelay);

        // we populate our UI's contents with the item's data
        ArmorItemExtended Armor = item as ArmorItemExtended;
        SetTitle(Armor.ItemName);
        SetShortDescription(Armor.ShortDescription);
        // The description's rarity line goes to its own field and is removed from the body text.
        SetDescription(RemoveRarityLine(Armor.Description));
        SetQuantity(Armor.ArmorIndex.ToString());
        SetRarity(ExtractRarity(Armor.Description));
        if (Icon != null)
        {
            Icon.sprite = Armor.Icon;
        }

        // if we're set to hide on empty slots, we hide the component
        if ((HideOnEmptySlot) && (!Hidden))
        {
            // The fields are filled before hiding, so an emptied slot fades out showing its last
            // data.
            if (item.Quantity == 0)
            {
                StartCoroutine(MoreMountains.Tools.MMFade.FadeCanvasGroup(_canvasGroup, _fadeDelay, 0f, true));
                Hidden = true;
            }
        }
    }
}
