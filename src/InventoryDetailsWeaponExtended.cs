/*
 * Shows weapon details from inventory events in a standalone panel rather than through the
 * InventoryDetails base. By default it displays the first weapon found in the configured
 * inventory. A use request shows the requested weapon instead, falling back to that first weapon.
 * When no weapon exists, every text field is cleared and the default icon is used.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class InventoryDetailsWeaponExtended : MonoBehaviour, MMEventListener<MMInventoryEvent>
{
	/// <summary>
	/// When true, events from any inventory name are accepted, but the player ID must still match.
	/// </summary>
	[SerializeField] private bool Global;
	[SerializeField] private Sprite DefaultIcon;
	[FormerlySerializedAs("Icon")]
	[SerializeField] private Image WeaponIcon;
	[SerializeField] private Text Title;
	[SerializeField] private Text ShortDescription;
	[SerializeField] private Text Description;
	[SerializeField] private Text Quantity;
	[SerializeField] private Text attackText;
	[SerializeField] private Text attackSpeedText;
	[SerializeField] private string TargetInventoryName = "KoalaWeaponInventory";
	[SerializeField] private string PlayerID = "Player1";

	private void OnEnable()
	{
		// Listens only while enabled, paired with the unsubscribe in OnDisable.
		EventRegister.MMEventStartListening<MMInventoryEvent>(this);
	}

	void Start()
	{
		ShowCurrentWeapon();
	}

	private void OnDisable()
	{
		EventRegister.MMEventStopListening<MMInventoryEvent>(this);
	}

	public void OnMMEvent(MMInventoryEvent inventoryEvent)
	{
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
				ShowCurrentWeapon();
				break;
			case MMInventoryEventType.UseRequest:
				// A non-weapon item casts to null, and ShowDetails then displays the first weapon
				// in the inventory.
				ShowDetails(inventoryEvent.EventItem as WeaponInventory);
				break;
		}
	}

	private void ShowDetails(WeaponInventory weapon)
	{
		DisplayWeapon(weapon != null ? weapon : FindCurrentWeapon());
	}

	private void DisplayWeapon(WeaponInventory weapon)
	{
		if (weapon == null)
		{
			ShowDefaults();
			return;
		}

		if (Title != null)
		{
			Title.text = weapon.ItemName;
		}

		if (ShortDescription != null)
		{
			ShortDescription.text = weapon.ShortDescription;
		}

		if (Description != null)
		{
			Description.text = weapon.Description;
		}

		if (Quantity != null)
		{
			// The quantity field and the attack field both show strength.
			Quantity.text = FormatStat(weapon.strength);
		}

		if (attackText != null)
		{
			attackText.text = FormatStat(weapon.strength);
		}

		if (attackSpeedText != null)
		{
			attackSpeedText.text = FormatStat(weapon.attackSpeedMultiplier);
		}

		SetWeaponIcon(weapon.Icon);
	}

	/// <summary>
	/// Shows at most two decimals, so 1.25 shows as "1.25" and 3 as "3".
	/// </summary>
	private string FormatStat(float value)
	{
		return value.ToString("0.##");
	}

	private void ShowCurrentWeapon()
	{
		DisplayWeapon(FindCurrentWeapon());
	}

	private WeaponInventory FindCurrentWeapon()
	{
		Inventory inventory = Inventory.FindInventory(TargetInventoryName, PlayerID);

		if (inventory == null || inventory.Content == null)
		{
			return null;
		}

		// Takes the first weapon in slot order. There is no ranking, unlike the shoe panel's level
		// comparison.
		for (int i = 0; i < inventory.Content.Length; i++)
		{
			WeaponInventory weapon = inventory.Content[i] as WeaponInventory;

			if (weapon != null)
			{
				return weapon;
			}
		}

		return null;
	}

	private void ShowDefaults()
	{
		if (Title != null)
		{
			Title.text = string.Empty;
		}

		if (ShortDescription != null)
		{
			ShortDescription.text = string.Empty;
		}

		if (Description != null)
		{
			Description.text = string.Empty;
		}

		if (Quantity != null)
		{
			Quantity.text = string.Empty;
		}

		if (attackText != null)
		{
			attackText.text = string.Empty;
		}

		if (attackSpeedText != null)
		{
			attackSpeedText.text = string.Empty;
		}

		SetWeaponIcon(DefaultIcon);
	}

	private void SetWeaponIcon(Sprite sprite)
	{
		if (WeaponIcon == null)
		{
			return;
		}

		WeaponIcon.sprite = sprite;
		// Disabling the image when there is no sprite keeps Unity from drawing it as a plain
		// rectangle.
		WeaponIcon.enabled = sprite != null;
	}
}
