// Stand-in for MoreMountains.TopDownEngine.CharacterAbility (MoreMountains TopDownEngine): the base of every character
// ability. Finds its character, controller, movement, health, input manager and animator; the character calls its
// Early/Process/LateProcessAbility and UpdateAnimator every frame, and HandleInput runs while the ability is authorized.
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class CharacterAbility : MonoBehaviour
    {
        [Header("Permission")]
        public bool AbilityPermitted = true;

        public bool AbilityInitialized => _abilityInitialized;

        protected Character _character;
        protected TopDownController _controller;
        protected TopDownController2D _controller2D;
        protected Health _health;
        protected CharacterMovement _characterMovement;
        protected InputManager _inputManager;
        protected Animator _animator;
        protected bool _abilityInitialized = false;

        /// <summary>True when the ability is permitted.</summary>
        public virtual bool AbilityAuthorized => AbilityPermitted;

        protected virtual void Awake()
        {
            PreInitialization();
        }

        protected virtual void Start()
        {
            Initialization();
        }

        /// <summary>Finds the character and its health early, so OnEnable can hook the health events.</summary>
        protected virtual void PreInitialization()
        {
            _character = GetComponentInParent<Character>();
            if (_character != null)
            {
                _health = _character.CharacterHealth != null ? _character.CharacterHealth : _character.GetComponent<Health>();
            }
        }

        /// <summary>Finds everything the ability works with.</summary>
        protected virtual void Initialization()
        {
            if (_character == null)
            {
                PreInitialization();
            }
            if (_character != null)
            {
                if (_character.ConditionState == null)
                {
                    _character.Initialization();
                }
                _controller = _character.GetComponent<TopDownController>();
                _controller2D = _character.GetComponent<TopDownController2D>();
                _characterMovement = _character.FindAbility<CharacterMovement>();
                _health = _character.CharacterHealth != null ? _character.CharacterHealth : _character.GetComponent<Health>();
                _inputManager = _character.LinkedInputManager;
            }
            BindAnimator();
            _abilityInitialized = true;
        }

        /// <summary>Runs Initialization again.</summary>
        public virtual void ForceInitialization()
        {
            Initialization();
        }

        /// <summary>Takes the character's animator and registers this ability's parameters.</summary>
        public virtual void BindAnimator()
        {
            if (_character != null)
            {
                _animator = _character.CharacterAnimator;
            }
            if (_animator != null)
            {
                InitializeAnimatorParameters();
            }
        }

        protected virtual void InitializeAnimatorParameters()
        {
        }

        /// <summary>Hashes the parameter name and records it among the character's animator parameters.</summary>
        protected virtual void RegisterAnimatorParameter(string parameterName, AnimatorControllerParameterType parameterType, out int parameter)
        {
            parameter = Animator.StringToHash(parameterName);
            if (_animator == null || _character == null)
            {
                return;
            }
            if (_character._animatorParameters == null)
            {
                _character._animatorParameters = new HashSet<int>();
            }
            _character._animatorParameters.Add(parameter);
        }

        protected virtual void HandleInput()
        {
        }

        public virtual void ResetInput()
        {
        }

        public virtual void EarlyProcessAbility()
        {
            if (AbilityAuthorized && _inputManager != null)
            {
                HandleInput();
            }
        }

        public virtual void ProcessAbility()
        {
        }

        public virtual void LateProcessAbility()
        {
        }

        public virtual void UpdateAnimator()
        {
        }

        /// <summary>Allows or forbids the ability.</summary>
        public virtual void PermitAbility(bool abilityPermitted)
        {
            AbilityPermitted = abilityPermitted;
        }

        public virtual void ResetAbility()
        {
        }

        /// <summary>Plays the ability's start feedbacks (none here).</summary>
        protected virtual void PlayAbilityStartFeedbacks()
        {
        }

        /// <summary>Stops the ability's start feedbacks (none here).</summary>
        protected virtual void StopStartFeedbacks()
        {
        }

        protected virtual void StopAbilityUsedSfx()
        {
        }

        protected virtual void OnDeath()
        {
        }

        protected virtual void OnHit()
        {
        }

        protected virtual void OnEnable()
        {
            if (_health == null)
            {
                PreInitialization();
            }
            if (_health != null)
            {
                _health.OnDeath += OnDeath;
                _health.OnHit += OnHit;
            }
        }

        protected virtual void OnDisable()
        {
            if (_health != null)
            {
                _health.OnDeath -= OnDeath;
                _health.OnHit -= OnHit;
            }
        }
    }
}
