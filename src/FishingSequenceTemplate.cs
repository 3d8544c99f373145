/*
 * Displays one step of a button sequence. SetButtonSprite picks the button's sprite from the
 * settings and remembers the reference. The effect methods use that reference to pick the effect
 * sprite, so SetButtonSprite must be called before them.
 */
using UnityEngine;
using UnityEngine.UI;

public class FishingSequenceTemplate : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] SequencerReferences _buttonImage;
    [SerializeField] SequencerReferences _buttonImageEffect;

    [Header("Settings")]
    [SerializeField] SequencerTemplateSettingsSO settings;

    ButtonReferenceSO currentButtonReference;

    public void SetButtonSprite(ButtonReferenceSO reference)
    {
        currentButtonReference = reference;
        _buttonImage.SetImageSprite(settings.GetSprite(reference));
    }

    public void SetEffectSpriteSelected()
    {
        _buttonImageEffect.SetImageSprite(settings.GetCurrentSpriteData(currentButtonReference).buttonSelectedSprite);
    }

    public void SetEffectSpritePressed()
    {
        _buttonImageEffect.SetImageSprite(settings.GetCurrentSpriteData(currentButtonReference).buttonSelectedSprite);
    }

    public void SetEnableEffectSprite(bool enable)
    {
        _buttonImageEffect.SetEnableSprite(enable);
    }
}
