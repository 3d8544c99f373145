using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the player character's portrait for the chosen gender in a UI image.
/// </summary>
public class CharacterGenderPortraitView : MonoBehaviour
{
    [SerializeField] private Image portraitImage;

    private void Awake()
    {
        if (portraitImage == null)
        {
            portraitImage = GetComponent<Image>();
        }
    }

    /// <summary>
    /// A null sprite hides the image.
    /// </summary>
    public void SetPortrait(Sprite portrait)
    {
        if (portraitImage == null)
        {
            return;
        }

        portraitImage.sprite = portrait;
        portraitImage.enabled = portrait != null;
    }
}
