// Stand-in for MoreMountains.TopDownEngine.CharacterStates (MoreMountains TopDownEngine): the condition and movement
// states a character's state machines take.
namespace MoreMountains.TopDownEngine
{
    public class CharacterStates
    {
        public enum CharacterConditions
        {
            Normal,
            ControlledMovement,
            Frozen,
            Paused,
            Dead,
            Stunned
        }

        public enum MovementStates
        {
            Null,
            Idle,
            Walking,
            Running,
            Dashing,
            Attacking
        }
    }
}
