// Stand-in for MoreMountains.TopDownEngine.CharacterRun (MoreMountains TopDownEngine): while the run button is held the
// character moves at RunSpeed and is Running.
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class CharacterRun : CharacterAbility
    {
        [Header("Speed")]
        public float RunSpeed = 16f;

        protected bool _running;

        /// <summary>
        /// No animator parameter is ever set, whereas the engine's class keeps a Running animator
        /// parameter up to date.
        /// </summary>
        protected override void HandleInput()
        {
            MMInput.ButtonStates state = _inputManager.RunButton.State.CurrentState;
            if (state == MMInput.ButtonStates.ButtonDown || state == MMInput.ButtonStates.ButtonPressed)
            {
                // Held: runs, when the character may.
                if (!AbilityAuthorized || _characterMovement == null || _character.ConditionState.CurrentState != CharacterStates.CharacterConditions.Normal)
                {
                    return;
                }
                _running = true;
                _characterMovement.MovementSpeed = RunSpeed;
                if (_character.MovementState.CurrentState == CharacterStates.MovementStates.Walking)
                {
                    _character.MovementState.ChangeState(CharacterStates.MovementStates.Running);
                }
                return;
            }
            // Released: back to walking.
            if (!_running)
            {
                return;
            }
            _running = false;
            if (_characterMovement != null)
            {
                _characterMovement.ResetSpeed();
            }
            if (_character.MovementState.CurrentState == CharacterStates.MovementStates.Running)
            {
                _character.MovementState.ChangeState(CharacterStates.MovementStates.Idle);
            }
        }
    }
}
