// Stand-in for MoreMountains.TopDownEngine.CharacterMovement (MoreMountains TopDownEngine, as edited by the game): turns
// the input (or the values set by code) into a movement for the controller, at MovementSpeed times the speed
// multipliers, restricted to the allowed directions; sets Idle/Walking. Stops while frozen or dead.
using System;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class CharacterMovement : CharacterAbility
    {
        public enum Movements
        {
            Free,
            Strict2DirectionsHorizontal,
            Strict2DirectionsVertical,
            Strict4Directions,
            Strict8Directions
        }

        [Header("Direction")]
        public Movements Movement = Movements.Free;

        [Header("Speed")]
        public float WalkSpeed = 6f;
        public float MovementSpeed;
        public float ContextSpeedMultiplier = 1f;

        /// <summary>Raised after this ability updated the animator.</summary>
        public event Action OnAnimatorUpdated;

        /// <summary>The character's animator.</summary>
        public Animator Animator => _animator;

        /// <summary>The character's movement state machine.</summary>
        public MMStateMachine<CharacterStates.MovementStates> MovementState => _character != null ? _character.MovementState : null;

        protected float _horizontalMovement;
        protected float _verticalMovement;
        protected Vector2 _currentInput;

        protected override void Initialization()
        {
            base.Initialization();
            if (MovementSpeed <= 0f)
            {
                ResetSpeed();
            }
        }

        protected override void HandleInput()
        {
            Vector2 input = _inputManager.PrimaryMovement;
            _horizontalMovement = input.x;
            _verticalMovement = input.y;
        }

        public virtual void SetMovement(Vector2 value)
        {
            _horizontalMovement = value.x;
            _verticalMovement = value.y;
        }

        public virtual void SetHorizontalMovement(float value)
        {
            _horizontalMovement = value;
        }

        public virtual void SetVerticalMovement(float value)
        {
            _verticalMovement = value;
        }

        public virtual void SetContextSpeedMultiplier(float multiplier)
        {
            ContextSpeedMultiplier = multiplier;
        }

        public virtual void ResetContextSpeedMultiplier()
        {
            ContextSpeedMultiplier = 1f;
        }

        public virtual void ResetSpeed()
        {
            MovementSpeed = WalkSpeed;
        }

        public override void ResetInput()
        {
            _horizontalMovement = 0f;
            _verticalMovement = 0f;
        }

        /// <summary>
        /// The movement is set straight from the clamped input every frame, with no easing. The
        /// engine's class instead eases toward the input through its acceleration and deceleration
        /// settings.
        /// </summary>
        public override void ProcessAbility()
        {
            base.ProcessAbility();
            if (_character == null || _controller == null)
            {
                return;
            }

            if (!AbilityAuthorized)
            {
                return;
            }
            CharacterStates.CharacterConditions condition = _character.ConditionState.CurrentState;
            if (condition == CharacterStates.CharacterConditions.ControlledMovement)
            {
                return;
            }
            if (condition == CharacterStates.CharacterConditions.Frozen || condition == CharacterStates.CharacterConditions.Dead
                || condition == CharacterStates.CharacterConditions.Paused)
            {
                _controller.SetMovement(Vector3.zero);
                return;
            }

            _currentInput = Restrict(new Vector2(_horizontalMovement, _verticalMovement));
            if (_currentInput.magnitude > 1f)
            {
                _currentInput = _currentInput.normalized;
            }
            Vector3 movement = (Vector3)_currentInput * MovementSpeed * ContextSpeedMultiplier;
            _controller.SetMovement(movement);

            CharacterStates.MovementStates state = _character.MovementState.CurrentState;
            if (state == CharacterStates.MovementStates.Idle || state == CharacterStates.MovementStates.Walking)
            {
                _character.MovementState.ChangeState(_currentInput.magnitude > 0.05f
                    ? CharacterStates.MovementStates.Walking
                    : CharacterStates.MovementStates.Idle);
            }
        }

        /// <summary>Keeps only the directions the Movement setting allows.</summary>
        protected virtual Vector2 Restrict(Vector2 input)
        {
            switch (Movement)
            {
                case Movements.Strict2DirectionsHorizontal:
                    return new Vector2(input.x, 0f);
                case Movements.Strict2DirectionsVertical:
                    return new Vector2(0f, input.y);
                case Movements.Strict4Directions:
                    return Mathf.Abs(input.x) >= Mathf.Abs(input.y) ? new Vector2(input.x, 0f) : new Vector2(0f, input.y);
                case Movements.Strict8Directions:
                    return new Vector2(Mathf.Round(input.x), Mathf.Round(input.y));
                default:
                    return input;
            }
        }

        /// <summary>Registers an animator parameter of another component among the character's parameters.</summary>
        public virtual void RegisterIndividualParameter(string parameterName, AnimatorControllerParameterType parameterType, out int parameter)
        {
            RegisterAnimatorParameter(parameterName, parameterType, out parameter);
        }

        /// <summary>
        /// Only raises OnAnimatorUpdated and writes no animator parameter. The engine's class
        /// updates its walking, idle and speed parameters here.
        /// </summary>
        public override void UpdateAnimator()
        {
            OnAnimatorUpdated?.Invoke();
        }
    }
}
