using System.Collections;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using UnityEngine;

/// <summary>
/// Details panel that only shows items of its own itemClass. The Quantity field shows the item's
/// stat rather than a count.
/// </summary>
public class StatusDisplay : InventoryDetails
{       
	public ItemClasses itemClass;
	protected override void Start()
	{
		base.Start();
		// A null item does nothing in ShowDetails, so this does not clear the panel at start.
		ShowDetails(null);
	}

	public void ShowDetails(InventoryItem item)
	{
		if ((item != null) && (item.ItemClass == itemClass))
		{
			DisplayDetails(item);
		}
	}

	public override void OnMMEvent(MMInventoryEvent inventoryEvent)
	{
		// Only use requests update the panel, not selection.
		if (!Global && (inventoryEvent.TargetInventoryName != TargetInventoryName)) { return; }
		if (inventoryEvent.PlayerID != PlayerID) { return; }


		if (inventoryEvent.InventoryEventType == MMInventoryEventType.UseRequest)
		{
			ShowDetails(inventoryEvent.EventItem);
		}
	}

	/// <summary>
	/// A method used to display the details of a new item
	/// </summary>
	/// <param name="item"></param>
	public override void DisplayDetails(InventoryItem item)
	{
		if (InventoryItem.IsNull(item))
		{
			if (HideOnEmptySlot && !Hidden)
			{
				StartCoroutine(MMFade.FadeCanvasGroup(_canvasGroup, _fadeDelay, 0f, true));
				Hidden = true;
			}
			if (!HideOnEmptySlot)
			{
				StartCoroutine(FillDetailFieldsWithDefaults(0));
			}
			return;
		}
		StartCoroutine(FillDetailFields(item, 0));
		if (HideOnEmptySlot && Hidden)
		{
			StartCoroutine(MMFade.FadeCanvasGroup(_canvasGroup, _fadeDelay, 1f, true));
			Hidden = false;
		}
	}

	/// <summary>
    /// A coroutine used to fill this display's details based on the specified inventory item
    /// </summary>
    /// <param name="item"></param>
    /// <param name="initialDelay"></param>
    /// <returns></returns>
    protected override IEnumerator FillDetailFields(InventoryItem item, float initialDelay)
	{
	    // we wait for the desired delay
		yield return new WaitForSeconds(initialDelay);

		// we change the texts accordingly
		if (Title != null)
		{
			Title.text = item.ItemName;
		}

		if (ShortDescription != null)
		{
			ShortDescription.text = item.ShortDescription;
		}

		if (Description != null)
		{
			Description.text = item.Description;
		}

		if (Quantity != null)
		{
			// Weapon and Armor use a direct cast, so an item of that class that is not the
			// matching subtype throws here. Shoes are tested by type instead.
			if (itemClass == ItemClasses.Weapon) {
				WeaponInventory weapon = (WeaponInventory)item;
				// Shows up to two decimals, so 1.5 displays as "1.5" and 2 as "2".
				Quantity.text = weapon.strength.ToString("0.##");
			}
			else if (itemClass == ItemClasses.Armor) {
				ArmorInventory armor = (ArmorInventory)item;
				Quantity.text = armor.armorValue.ToString();
			}
			else if (item is ShoeInventory shoes) {
				Quantity.text = shoes.shoeLevel.ToString();
			}
		}
		if (Icon != null)
		{
			Icon.sprite = item.Icon;
		}

		// we hide the display if needed
		if (HideOnEmptySlot && !Hidden && (item.Quantity == 0))
		{
			StartCoroutine(MMFade.FadeCanvasGroup(_canvasGroup, _fadeDelay, 0f, true));
			Hidden = true;
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
	}
}
