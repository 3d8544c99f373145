// Stand-in for MoreMountains.TopDownEngine.CharacterPause (MoreMountains TopDownEngine, as edited by the game): the pause
// button raises the TogglePause event (when canPause); PauseCharacter/UnPauseCharacter put the character in and out
// of the Paused condition.
using MoreMountains.Tools;

namespace MoreMountains.TopDownEngine
{
    public class CharacterPause : CharacterAbility
    {
        /// <summary>Whether the pause button may pause the game now.</summary>
        public bool canPause = true;

        protected CharacterStates.CharacterConditions _conditionBeforePause = CharacterStates.CharacterConditions.Normal;

        protected override void HandleInput()
        {
            if (canPause && _inputManager.PauseButton.State.CurrentState == MMInput.ButtonStates.ButtonDown)
            {
                TopDownEngineEvent.Trigger(TopDownEngineEventTypes.TogglePause, null);
            }
        }

        public virtual void PauseCharacter()
        {
            if (_character == null || _character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Paused)
            {
                return;
            }
            _conditionBeforePause = _character.ConditionState.CurrentState;
            _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Paused);
        }

        public virtual void UnPauseCharacter()
        {
            if (_character == null || _character.ConditionState.CurrentState != CharacterStates.CharacterConditions.Paused)
            {
                return;
            }
            _character.ConditionState.ChangeState(_conditionBeforePause);
        }
    }
}
