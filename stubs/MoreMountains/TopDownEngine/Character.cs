// Stand-in for MoreMountains.TopDownEngine.Character (MoreMountains TopDownEngine): a player or AI character. Holds its
// player ID, condition and movement state machines, model and animator, finds its abilities (on the object and its
// children) and runs them every frame; Freeze/UnFreeze switch its condition.
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class Character : MonoBehaviour
    {
        public enum CharacterTypes
        {
            Player,
            AI
        }

        public enum FacingDirections
        {
            West,
            East,
            North,
            South
        }

        [Header("Character")]
        public CharacterTypes CharacterType = CharacterTypes.AI;
        public string PlayerID = "";

        [Header("Bindings")]
        public GameObject CharacterModel;
        public Health CharacterHealth;
        public Animator CharacterAnimator;
        public GameObject CameraTarget;

        [Header("Animator")]
        public bool RunAnimatorSanityChecks = false;

        /// <summary>The hashes of the animator parameters the abilities registered.</summary>
        public HashSet<int> _animatorParameters;

        public MMStateMachine<CharacterStates.CharacterConditions> ConditionState;
        public MMStateMachine<CharacterStates.MovementStates> MovementState;

        /// <summary>The input manager whose PlayerID matches this character's.</summary>
        public InputManager LinkedInputManager { get; protected set; }

        protected CharacterAbility[] _characterAbilities = new CharacterAbility[0];

        protected virtual void Awake()
        {
            Initialization();
        }

        /// <summary>Creates the state machines and finds the health, animator, input manager and abilities.</summary>
        public virtual void Initialization()
        {
            if (ConditionState == null)
            {
                ConditionState = new MMStateMachine<CharacterStates.CharacterConditions>(gameObject, true);
                ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
            }
            if (MovementState == null)
            {
                MovementState = new MMStateMachine<CharacterStates.MovementStates>(gameObject, true);
                MovementState.ChangeState(CharacterStates.MovementStates.Idle);
            }
            if (CharacterHealth == null)
            {
                CharacterHealth = GetComponent<Health>();
            }
            if (CameraTarget == null)
            {
                CameraTarget = gameObject;
            }
            AssignAnimator();
            if (CharacterType == CharacterTypes.Player)
            {
                // The input manager with this character's player ID, else the only one there is.
                InputManager[] managers = FindObjectsOfType<InputManager>();
                LinkedInputManager = System.Array.Find(managers, manager => manager.PlayerID == PlayerID)
                    ?? (managers.Length == 1 ? managers[0] : null);
            }
            else
            {
                LinkedInputManager = null;
            }
            CacheAbilities();
        }

        /// <summary>Finds the animator (on the model, else on the character) and restarts the parameter list.</summary>
        public virtual void AssignAnimator(bool forceAssignation = false)
        {
            if (CharacterAnimator == null || forceAssignation)
            {
                Animator animator = null;
                if (CharacterModel != null)
                {
                    animator = CharacterModel.GetComponentInChildren<Animator>();
                }
                if (animator == null)
                {
                    animator = GetComponentInChildren<Animator>();
                }
                if (animator != null || forceAssignation)
                {
                    CharacterAnimator = animator;
                }
            }
            _animatorParameters = new HashSet<int>();
            if (forceAssignation)
            {
                foreach (CharacterAbility ability in _characterAbilities)
                {
                    ability.BindAnimator();
                }
            }
        }

        /// <summary>Collects the abilities on this object and its children.</summary>
        public virtual void CacheAbilities()
        {
            _characterAbilities = GetComponentsInChildren<CharacterAbility>(true);
        }

        public T FindAbility<T>() where T : CharacterAbility
        {
            CacheAbilities();
            foreach (CharacterAbility ability in _characterAbilities)
            {
                if (ability is T found)
                {
                    return found;
                }
            }
            return null;
        }

        public List<T> FindAbilities<T>() where T : CharacterAbility
        {
            CacheAbilities();
            List<T> list = new List<T>();
            foreach (CharacterAbility ability in _characterAbilities)
            {
                if (ability is T found)
                {
                    list.Add(found);
                }
            }
            return list;
        }

        /// <summary>The first ability whose class name is the given one.</summary>
        public CharacterAbility FindAbilityByString(string abilityName)
        {
            CacheAbilities();
            foreach (CharacterAbility ability in _characterAbilities)
            {
                if (ability.GetType().Name == abilityName)
                {
                    return ability;
                }
            }
            return null;
        }

        /// <summary>Runs the abilities' input, processing and animator steps.</summary>
        protected virtual void Update()
        {
            CacheAbilities();
            foreach (CharacterAbility ability in _characterAbilities)
            {
                if (ability.enabled && ability.AbilityInitialized)
                {
                    ability.EarlyProcessAbility();
                }
            }
            foreach (CharacterAbility ability in _characterAbilities)
            {
                if (ability.enabled && ability.AbilityInitialized)
                {
                    ability.ProcessAbility();
                }
            }
            foreach (CharacterAbility ability in _characterAbilities)
            {
                if (ability.enabled && ability.AbilityInitialized)
                {
                    ability.LateProcessAbility();
                }
            }
            foreach (CharacterAbility ability in _characterAbilities)
            {
                if (ability.enabled && ability.AbilityInitialized)
                {
                    ability.UpdateAnimator();
                }
            }
        }

        /// <summary>Puts the character in the Frozen condition (abilities that move it stop).</summary>
        public virtual void Freeze()
        {
            ConditionState.ChangeState(CharacterStates.CharacterConditions.Frozen);
        }

        /// <summary>Leaves the Frozen condition.</summary>
        public virtual void UnFreeze()
        {
            if (ConditionState.CurrentState == CharacterStates.CharacterConditions.Frozen)
            {
                ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
            }
        }

        /// <summary>Clears the input the abilities hold.</summary>
        public virtual void ResetInput()
        {
            CacheAbilities();
            foreach (CharacterAbility ability in _characterAbilities)
            {
                ability.ResetInput();
            }
        }

        /// <summary>Resets the abilities and the states after a death.</summary>
        public virtual void ResetCharacter()
        {
            CacheAbilities();
            foreach (CharacterAbility ability in _characterAbilities)
            {
                if (ability.enabled)
                {
                    ability.ResetAbility();
                }
            }
            ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
            MovementState.ChangeState(CharacterStates.MovementStates.Idle);
        }
    }
}
