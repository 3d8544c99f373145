using UnityEngine;

/// <summary>
/// The sprites of each fishing key: the key itself and the effect drawn over it when its slot is
/// selected or pressed.
/// </summary>
[CreateAssetMenu(fileName = "SequencerTemplateSettings", menuName = "ScriptableObjects/Fishing/SequencerTemplateSettings")]
public class SequencerTemplateSettingsSO : ScriptableObject
{
    public SequencerSpriteData[] spriteReferences;

    /// <summary>
    /// The key sprite for the button, or null when the button has no entry.
    /// </summary>
    public Sprite GetSprite(ButtonReferenceSO reference)
    {
        SequencerSpriteData data = GetCurrentSpriteData(reference);
        return data != null ? data.buttonSprite : null;
    }

    /// <summary>
    /// The first entry for the button. A button with no entry is logged and gives null.
    /// </summary>
    public SequencerSpriteData GetCurrentSpriteData(ButtonReferenceSO reference)
    {
        if (spriteReferences != null && reference != null)
        {
            foreach (SequencerSpriteData data in spriteReferences)
            {
                if (data != null && data.buttonReference == reference)
                {
                    return data;
                }
            }
        }

        Debug.LogWarning($"{nameof(SequencerTemplateSettingsSO)} {name} has no sprites for button {(reference != null ? reference.buttonName : "null")}.", this);
        return null;
    }

    [System.Serializable]
    public class SequencerSpriteData
    {
        public ButtonReferenceSO buttonReference;
        public Sprite buttonSprite;
        public Sprite buttonSelectedSprite;
    }
}
