// Stand-in for MoreMountains.TopDownEngine.Weapon (MoreMountains TopDownEngine): a weapon held by a character. Plain: it
// keeps its owner and a state machine that goes to WeaponUse when used and back to WeaponIdle after TimeBetweenUses.
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class Weapon : MonoBehaviour
    {
        public enum WeaponStates
        {
            WeaponIdle,
            WeaponStart,
            WeaponDelayBeforeUse,
            WeaponUse,
            WeaponDelayBetweenUses,
            WeaponStop,
            WeaponInterrupted
        }

        [Header("Use")]
        public float TimeBetweenUses = 1f;

        public string WeaponID { get; set; }
        public Character Owner { get; protected set; }
        public CharacterHandleWeapon CharacterHandleWeapon { get; protected set; }
        public MMStateMachine<WeaponStates> WeaponState;

        protected float _lastUseTime = float.NegativeInfinity;

        protected virtual void Awake()
        {
            Initialization();
        }

        public virtual void Initialization()
        {
            if (WeaponState == null)
            {
                WeaponState = new MMStateMachine<WeaponStates>(gameObject, true);
                WeaponState.ChangeState(WeaponStates.WeaponIdle);
            }
        }

        public virtual void SetOwner(Character newOwner, CharacterHandleWeapon handleWeapon)
        {
            Owner = newOwner;
            CharacterHandleWeapon = handleWeapon;
        }

        /// <summary>Uses the weapon when TimeBetweenUses has passed since the last use.</summary>
        public virtual void WeaponInputStart()
        {
            // This stub goes straight to WeaponUse and checks only the elapsed time, unlike
            // TopDownEngine, where input is taken only in WeaponIdle and then passes through
            // WeaponStart and the delay states before use.
            if (Time.time - _lastUseTime < TimeBetweenUses)
            {
                return;
            }
            _lastUseTime = Time.time;
            WeaponUse();
        }

        public virtual void WeaponInputStop()
        {
            WeaponState.ChangeState(WeaponStates.WeaponIdle);
        }

        protected virtual void WeaponUse()
        {
            WeaponState.ChangeState(WeaponStates.WeaponUse);
        }

        protected virtual void Update()
        {
            if (WeaponState != null && WeaponState.CurrentState == WeaponStates.WeaponUse && Time.time - _lastUseTime >= TimeBetweenUses)
            {
                WeaponState.ChangeState(WeaponStates.WeaponIdle);
            }
        }
    }
}
