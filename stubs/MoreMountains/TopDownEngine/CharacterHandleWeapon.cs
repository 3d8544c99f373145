// Stand-in for MoreMountains.TopDownEngine.CharacterHandleWeapon (MoreMountains TopDownEngine): lets a character hold a
// weapon (an instance of the weapon prefab under the character) and use it with the shoot button.
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class CharacterHandleWeapon : CharacterAbility
    {
        public delegate void OnWeaponChangeDelegate();

        [Header("Weapon")]
        public bool AutomaticallyBindAnimator = true;

        public Weapon CurrentWeapon { get; protected set; }
        public Animator CharacterAnimator { get; set; }

        /// <summary>Called after each weapon change.</summary>
        public OnWeaponChangeDelegate OnWeaponChange;

        protected override void Initialization()
        {
            base.Initialization();
            if (CharacterAnimator == null && _character != null)
            {
                CharacterAnimator = _character.CharacterAnimator;
            }
        }

        /// <summary>
        /// Only shoot presses and releases are read here; TopDownEngine's class also handles the
        /// reload button.
        /// </summary>
        protected override void HandleInput()
        {
            if (_inputManager.ShootButton.State.CurrentState == MMInput.ButtonStates.ButtonDown
                || _inputManager.ShootAxis == MMInput.ButtonStates.ButtonDown)
            {
                if (CurrentWeapon != null && AbilityAuthorized)
                {
                    PlayAbilityStartFeedbacks();
                    CurrentWeapon.WeaponInputStart();
                }
            }
            if (_inputManager.ShootButton.State.CurrentState == MMInput.ButtonStates.ButtonUp
                || _inputManager.ShootAxis == MMInput.ButtonStates.ButtonUp)
            {
                ShootStop();
            }
        }

        /// <summary>Replaces the held weapon with an instance of the new one (null removes it).</summary>
        public virtual void ChangeWeapon(Weapon newWeapon, string weaponID, bool combo = false)
        {
            if (CurrentWeapon != null)
            {
                ShootStop();
                Destroy(CurrentWeapon.gameObject);
                CurrentWeapon = null;
            }

            if (newWeapon != null)
            {
                // The copy goes under the character at its own position; TopDownEngine's class
                // uses the ability's weapon attachment point instead.
                CurrentWeapon = Instantiate(newWeapon, transform);
                CurrentWeapon.transform.position = transform.position;
                CurrentWeapon.WeaponID = weaponID;
                CurrentWeapon.Initialization();
                CurrentWeapon.SetOwner(_character, this);
            }

            OnWeaponChange?.Invoke();
        }

        public virtual void ShootStop()
        {
            if (CurrentWeapon == null || CurrentWeapon.WeaponState == null)
            {
                return;
            }
            CurrentWeapon.WeaponInputStop();
        }

        protected override void OnDeath()
        {
            base.OnDeath();
            ShootStop();
        }
    }
}
