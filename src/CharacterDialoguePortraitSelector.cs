/*
 * Picks the player's dialogue portrait by the saved gender index. At Start it looks up the
 * Dialogue System actor named in the settings asset. If that index exists among the actor's sprite
 * portraits, it makes that sprite the actor's portrait and shows it on the optional view.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class CharacterDialoguePortraitSelector : MonoBehaviour
{
    [Header("Dependencies"), SerializeField]
    protected CharacterGenderPortraitView characterPortraitView;

    [Header("Settings")]
    [SerializeField]
    protected CharacterGenderSelectedSO settings;

    protected Actor _characterActor;
    protected int _genderSelected;

    private void Start()
    {
        // Read once, so a later change to the settings' gender isn't picked up here.
        _genderSelected = settings.genderSelection;
        if (DialogueManager.instance != null)
        {
            SetCharacterDialoguePortrait();
        }
    }

    protected virtual void SetCharacterDialoguePortrait()
    {
        if (!string.IsNullOrEmpty(settings.playerActorName))
        {
            // An unknown actor name yields null and nothing changes.
            _characterActor = DialogueManager.MasterDatabase.GetActor(settings.playerActorName);
            if (_characterActor != null)
            {
                // The gender index doubles as a position in the actor's portrait list, so portrait
                // order has to follow gender order.
                if (_genderSelected >= 0 && _genderSelected < _characterActor.spritePortraits.Count)
                {
                    var spriteSelected = _characterActor.spritePortraits[_genderSelected];
                    _characterActor.AssignPortraitSprite(sprite =>
                    {
                        sprite = _characterActor.spritePortraits[_genderSelected];
                    });
                    _characterActor.spritePortrait = spriteSelected;
                    if (characterPortraitView != null)
                    {
                        characterPortraitView?.SetPortrait(spriteSelected);
                    }
                }
            }
        }
    }
}
