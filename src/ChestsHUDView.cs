/*
 * Shows a chest counter, a chest icon and a chest alert popup on the HUD. Any UI reference left
 * unassigned in the Inspector is filled on demand by searching this object's children, inactive
 * ones included. That lets the setters work even when called before Awake. Awake blanks the
 * counter and hides the popup, and ShowChestPopUp reactivates it before filling it with the
 * configured message and sprite.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChestsHUDView : MonoBehaviour
{
	[Header("Text Box")]
	[SerializeField]
	protected TextMeshProUGUI chestsCounterText;
	
	[Header("Chest Icon")]
	[SerializeField]
	protected Image chestIconImage;
	
	[Header("PopUp")]
	[SerializeField]
	protected AlertUI chestPopup;
	[SerializeField]
	protected string chestMessage;
	[SerializeField]
	protected Sprite chestIcon;
	
	protected void Awake()
	{
		ResolveReferences();
		SetChestCounterText(null);

		if (chestPopup != null)
		{
			chestPopup.gameObject.SetActive(false);
		}
	}

	public void SetChestIconImage(Sprite image)
	{
		ResolveReferences();

		if (chestIconImage == null)
		{
			return;
		}

		chestIconImage.sprite = image;
	}

	public void SetChestCounterText(string text)
	{
		ResolveReferences();

		if (chestsCounterText == null)
		{
			return;
		}

		chestsCounterText.text = text;
	}
  
    public void ShowChestPopUp()
    {
        if (chestPopup != null)
        {
            // Reactivated here because Awake deactivated it; HideChestPopUp only calls HideAlert
            // and leaves the object active.
            chestPopup.gameObject.SetActive(true); 
            chestPopup.SetAlert(chestMessage, chestIcon);
            chestPopup.ShowAlert();
        }
    }

    public void HideChestPopUp()
    {
        if (chestPopup != null)
        {
            chestPopup.HideAlert();
        }
    }

	protected void ResolveReferences()
	{
		if (chestsCounterText == null)
		{
			chestsCounterText = this.FindChildComponentByName<TextMeshProUGUI>("ChestCounterText");
		}

		if (chestIconImage == null)
		{
			chestIconImage = this.FindChildComponentByName<Image>("ChestIcon");
		}

		if (chestPopup == null)
		{
			chestPopup = GetComponentInChildren<AlertUI>(true);
		}
	}

	protected T FindChildComponentByName<T>(string objectName)
		where T : Component
	{
		// Includes inactive children and this object itself; the first component in hierarchy
		// order whose object name matches exactly wins, and null comes back when none does.
		T[] components = GetComponentsInChildren<T>(true);
		for (int i = 0; i < components.Length; i++)
		{
			T component = components[i];
			if (component != null && component.name == objectName)
			{
				return component;
			}
		}

		return null;
	}
}
