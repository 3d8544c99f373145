/*
 * Shows shoe details in the inventory details panel, defaulting to the highest-level shoe found in
 * the target inventory. On Start, and on pick, content-change or load events, it picks the best
 * shoe again. On a use request it shows the requested item, falling back to the best shoe when
 * that item is not a shoe. After the initial delay, FillDetailFields writes the title, the
 * descriptions, the level in the quantity field, the rarity, the run speed and the icon.
 */
using System.Collections;
using MoreMountains.InventoryEngine;
using UnityEngine;
using UnityEngine.UI;

public class InventoryDetailsShoeExtended : InventoryDetails
{
    [SerializeField] private Text runSpeedText;

    protected override void Start()
    {
        base.Start();
        ShowBestOwnedShoes();
    }

    public override void OnMMEvent(MMInventoryEvent inventoryEvent)
    {
        // Events from other inventories pass only when Global is set, but the player ID must match
        // in every case.
        if (!Global && inventoryEvent.TargetInventoryName != TargetInventoryName)
        {
            return;
        }

        if (inventoryEvent.PlayerID != PlayerID)
        {
            return;
        }

        switch (inventoryEvent.InventoryEventType)
        {
            case MMInventoryEventType.Pick:
            case MMInventoryEventType.ContentChanged:
            case MMInventoryEventType.InventoryLoaded:
                ShowBestOwnedShoes();
                break;
            case MMInventoryEventType.UseRequest:
                // The cast yields null for any non-shoe item, and ShowDetails then substitutes the
                // best owned shoe.
                ShowDetails(inventoryEvent.EventItem as ShoeInventory);
                break;
        }
    }

    private void ShowDetails(ShoeInventory shoes)
    {
        DisplayDetails(shoes != null ? shoes : FindBestOwnedShoes());
    }

    /// <summary>
    /// Fills the detail fields.
    /// </summary>
    /// <param name="item">Item.</param>
    protected override IEnumerator FillDetailFields(InventoryItem item, float initialDelay)
    {
        yield return new WaitForSeconds(initialDelay);

        ShoeInventory Shoe = item as ShoeInventory;

        // A null or non-shoe item stops the coroutine before any field is written, so the panel
        // keeps its previous contents.
        if (Shoe == null)
        {
            yield break;
        }

        // we populate our UI's contents with the item's data
        SetTitle(Shoe.ItemName);
        SetShortDescription(Shoe.ShortDescription);
        SetDescription(RemoveRarityLine(Shoe.Description));
        SetQuantity(Shoe.shoeLevel.ToString());
        SetRarity(ExtractRarity(Shoe.Description));
        if (runSpeedText != null)
        {
            // Shows at most two decimals, so 1.5 shows as "1.5" and 2.0 as "2".
            runSpeedText.text = Shoe.runSpeed.ToString("0.##");
        }
        if (Icon != null)
        {
            Icon.sprite = Shoe.Icon;
        }

        // if we're set to hide on empty slots, we hide the component
        if ((HideOnEmptySlot) && (!Hidden))
        {
            if (item.Quantity == 0)
            {
                StartCoroutine(MoreMountains.Tools.MMFade.FadeCanvasGroup(_canvasGroup, _fadeDelay, 0f, true));
                Hidden = true;
            }
        }
    }

    private void ShowBestOwnedShoes()
    {
        DisplayDetails(FindBestOwnedShoes());
    }

    private ShoeInventory FindBestOwnedShoes()
    {
        Inventory inventory = Inventory.FindInventory(TargetInventoryName, PlayerID);
        
        if (inventory == null || inventory.Content == null)
        {
            return null;
        }

        ShoeInventory bestShoe = null;

        for (int i = 0; i < inventory.Content.Length; i++)
        {
            ShoeInventory currentShoe = inventory.Content[i] as ShoeInventory;

            if (currentShoe == null)
            {
                continue;
            }

            // The strict comparison keeps the earliest slot on ties, so levels 2, 3, 3 select the
            // first level-3 shoe.
            if (bestShoe == null || currentShoe.shoeLevel > bestShoe.shoeLevel)
            {
                bestShoe = currentShoe;
            }
        }

        return bestShoe;
    }
}
