// Stand-in for MoreMountains.TopDownEngine.CharacterSwitchModel (MoreMountains TopDownEngine): switches the character's
// visible model among its models (next or random) with the switch-character button, and binds its animator.
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class CharacterSwitchModel : CharacterAbility
    {
        public enum NextModelChoices
        {
            NextModelInTheList,
            RandomModel
        }

        [Header("Models")]
        public GameObject[] CharacterModels;
        public int CurrentIndex = 0;
        public NextModelChoices NextCharacterChoice = NextModelChoices.NextModelInTheList;

        [Header("Animator")]
        public bool AutoBindAnimator = true;

        protected ParticleSystem _instantiatedVFX;
        protected string _bindAnimatorMessage = "BindAnimator";

        /// <summary>
        /// Switches models without spawning the switch particle effect that the engine's class can
        /// instantiate and play.
        /// </summary>
        protected override void HandleInput()
        {
            if (_inputManager.SwitchCharacterButton.State.CurrentState != MMInput.ButtonStates.ButtonDown
                || CharacterModels == null || CharacterModels.Length <= 1)
            {
                return;
            }
            foreach (GameObject model in CharacterModels)
            {
                model.SetActive(false);
            }
            CurrentIndex = NextCharacterChoice == NextModelChoices.RandomModel
                ? Random.Range(0, CharacterModels.Length)
                : (CurrentIndex + 1) % CharacterModels.Length;
            CharacterModels[CurrentIndex].SetActive(true);
            _character.CharacterModel = CharacterModels[CurrentIndex];
            if (AutoBindAnimator)
            {
                _character.CharacterAnimator = CharacterModels[CurrentIndex].GetComponent<Animator>();
                _character.AssignAnimator(true);
            }
            PlayAbilityStartFeedbacks();
        }
    }
}
