/*
 * Switches the player between gendered character models. At initialization it takes the gender
 * from the loaded save when available, otherwise from the settings asset's own stored data, and
 * activates the matching model. Activating a model rebinds what was tied to the previous one: the
 * damage flicker renderer, the animator and weapon owners when AutoBindAnimator is on, and the
 * outfit appearance. It then plays the switch effects.
 */
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using MoreMountains.TopDownEngine;

public class CharacterGenderSelection : CharacterSwitchModel
{
    [Header("Settings")]
    [SerializeField]
    protected CharacterGenderSelectedSO settings;

    protected MMF_Player _damageFeedbacks;
    protected CharacterHandleWeapon _characterHandleWeapon;
    protected PlayerOutfitController _playerOutfitController;

    protected override void Initialization()
    {
        base.Initialization();
        if (!GameDataSaveLoaderController.TryGetCurrentLoadedGenderId(out var loadedGenderId))
        {
            // LoadData is only the fallback when no save has supplied a gender id.
            loadedGenderId = settings.LoadData();
        }

        settings.genderSelection = loadedGenderId;
        SelectGender(settings.genderSelection);
    }

    /// <summary>
    /// Left empty so models change only through SelectGender, not through the base ability's input
    /// handling.
    /// </summary>
    protected override void HandleInput()
    {
    }

    public virtual void SelectGender(int currentIndex)
    {
        SelectingCharacterModel(currentIndex);
    }

    protected virtual void SelectingCharacterModel(int selection)
    {
        // With one model or none, nothing changes, not even settings.genderSelection.
        if (CharacterModels.Length <= 1)
        {
            return;
        }

        for (int i = 0; i < CharacterModels.Length; i++)
        {
            // All models are hidden first, so an out-of-range selection leaves none active.
            CharacterModels[i].gameObject.SetActive(false);
        }

        CurrentIndex = selection;

        if (CurrentIndex >= 0 && CurrentIndex < CharacterModels.Length)
        {
            // The requested index is stored before any random pick, so the settings keep the
            // chosen gender even when RandomModel shows a different model.
            settings.genderSelection = CurrentIndex;
            if (NextCharacterChoice == NextModelChoices.RandomModel)
            {
                CurrentIndex = Random.Range(0, CharacterModels.Length);
            }

            CharacterModels[CurrentIndex].gameObject.SetActive(true);
            _character.CharacterModel = CharacterModels[CurrentIndex];
            // Rebound after the model change so damage flashes the visible sprite.
            AssigningSpriteToFlicker();

            if (AutoBindAnimator)
            {
                _character.CharacterAnimator = CharacterModels[CurrentIndex].gameObject.MMGetComponentNoAlloc<Animator>();
                _character.AssignAnimator(true);
                AssignCharacterHandlerWeaponAnimator();
                // Other components on this object may react to the rebinding through this message,
                // but a receiver isn't required.
                SendMessage(_bindAnimatorMessage, SendMessageOptions.DontRequireReceiver);
                // Weapons that opt into auto-binding and currently hold a weapon get the new
                // animator, and the weapon's owner is set again.
                foreach (CharacterHandleWeapon characterHandleWeapon in _character.FindAbilities<CharacterHandleWeapon>())
                {
                    if ((characterHandleWeapon.AutomaticallyBindAnimator) && (characterHandleWeapon.CurrentWeapon != null))
                    {
                        characterHandleWeapon.CharacterAnimator = _character.CharacterAnimator;
                        characterHandleWeapon.CurrentWeapon.SetOwner(_character, characterHandleWeapon);
                    }
                }
            }

            // Runs after the new model is active so the outfit is applied to that model.
            RefreshOutfitAppearance();

            if (_instantiatedVFX != null)
            {
                _instantiatedVFX.gameObject.SetActive(true);
                _instantiatedVFX.transform.position = transform.position;
                _instantiatedVFX.Play();
            }

            PlayAbilityStartFeedbacks();
        }
    }

    protected virtual void AssigningSpriteToFlicker()
    {
        if (_damageFeedbacks == null)
        {
            // Cached on first use. The cast yields null when the damage feedbacks aren't an
            // MMF_Player, and then no flicker is rebound.
            _damageFeedbacks = _character.CharacterHealth.DamageMMFeedbacks as MMF_Player;
        }

        if (_damageFeedbacks != null)
        {
            var flickerFeed = _damageFeedbacks.GetFeedbackOfType<MMF_Flicker>();
            if (flickerFeed != null)
            {
                // If the new model has no SpriteRenderer on its own object, the flicker is given
                // null.
                flickerFeed.BoundRenderer = CharacterModels[CurrentIndex].GetComponent<SpriteRenderer>();
            }
        }
    }

    protected virtual void AssignCharacterHandlerWeaponAnimator()
    {
        if (_characterHandleWeapon == null)
        {
            // Looked up once and cached, while the animator itself is reassigned on every model
            // change.
            _characterHandleWeapon = _character.FindAbility<CharacterHandleWeapon>();
        }

        _characterHandleWeapon.CharacterAnimator = _character.CharacterAnimator;
    }

    protected virtual void RefreshOutfitAppearance()
    {
        if (_playerOutfitController == null)
        {
            _playerOutfitController = GetComponent<PlayerOutfitController>();
        }

        if (_playerOutfitController != null)
        {
            _playerOutfitController.RefreshAppearance();
        }
    }
}
