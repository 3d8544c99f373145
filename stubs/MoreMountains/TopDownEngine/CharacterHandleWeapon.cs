// Stand-in for MoreMountains.TopDownEngine.CharacterHandleWeapon (MoreMountains TopDownEngine): lets a character hold a
// weapon (an instance of the weapon prefab under the attachment) and use it with the shoot button.
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class CharacterHandleWeapon : CharacterAbility
    {
        public delegate void OnWeaponChangeDelegate();

        [Header("Weapon")]
        public Weapon InitialWeapon;
        public Transform WeaponAttachment;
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
            if (InitialWeapon != null && CurrentWeapon == null)
            {
                ChangeWeapon(InitialWeapon, InitialWeapon.WeaponName, false);
            }
        }

        protected override void HandleInput()
        {
            if (_inputManager.ShootButton.State.CurrentState == MMInput.ButtonStates.ButtonDown
                || _inputManager.ShootAxis == MMInput.ButtonStates.ButtonDown)
            {
                ShootStart();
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
                Transform parent = WeaponAttachment != null ? WeaponAttachment : transform;
                CurrentWeapon = Instantiate(newWeapon, parent);
                CurrentWeapon.transform.position = parent.position;
                CurrentWeapon.WeaponID = weaponID;
                CurrentWeapon.Initialization();
                CurrentWeapon.SetOwner(_character, this);
            }

            OnWeaponChange?.Invoke();
        }

        public virtual void ShootStart()
        {
            if (CurrentWeapon == null || !AbilityAuthorized)
            {
                return;
            }
            PlayAbilityStartFeedbacks();
            CurrentWeapon.WeaponInputStart();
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
