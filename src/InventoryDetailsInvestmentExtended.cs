using System.Collections;
using MoreMountains.InventoryEngine;
using UnityEngine;

/// <summary>
/// Detail panel for investments; the quantity field shows the projected return estimate.
/// </summary>
public class InventoryDetailsInvestmentExtended : InventoryDetails
{
    /// <summary>
    /// Fills the detail fields.
    /// </summary>
    /// <param name="item">Item.</param>
    protected override IEnumerator FillDetailFields(InventoryItem item, float initialDelay)
    {
        yield return new WaitForSeconds(initialDelay);

        // we populate our UI's contents with the item's data
        InvestmentItem investment = item as InvestmentItem;
        SetTitle(investment.ItemName);
        SetShortDescription(investment.ShortDescription);
        // The rarity line is taken out of the description and shown in its own field.
        SetDescription(RemoveRarityLine(investment.Description));
        SetQuantity(investment.investData.GetProjectedReturnEstimate().ToString());
        SetRarity(ExtractRarity(investment.Description));
        if (Icon != null)
        {
            Icon.sprite = investment.Icon;
        }

        // if we're set to hide on empty slots, we hide the component
        if ((HideOnEmptySlot) && (!Hidden))
        {
            // Fades the panel out only for an emptied slot when hiding is enabled and it is not
            // already hidden.
            if (item.Quantity == 0)
            {
                StartCoroutine(MoreMountains.Tools.MMFade.FadeCanvasGroup(_canvasGroup, _fadeDelay, 0f, true));
                Hidden = true;
            }
        }
    }
}
