// Stand-in for MoreMountains.TopDownEngine.CharacterOrientation2D (MoreMountains TopDownEngine): keeps the direction the
// character faces, from its movement (or set with Face).
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class CharacterOrientation2D : CharacterAbility
    {
        public Character.FacingDirections CurrentFacingDirection { get; protected set; }

        protected CharacterHandleWeapon _characterHandleWeapon;

        protected override void Initialization()
        {
            base.Initialization();
            CurrentFacingDirection = Character.FacingDirections.East;
            if (_character != null)
            {
                _characterHandleWeapon = _character.FindAbility<CharacterHandleWeapon>();
            }
        }

        /// <summary>Faces the given direction.</summary>
        public virtual void Face(Character.FacingDirections direction)
        {
            CurrentFacingDirection = direction;
        }

        /// <summary>
        /// Only records the facing direction; this stub never flips the model. The engine's class
        /// flips the model to match the direction it faces.
        /// </summary>
        public override void ProcessAbility()
        {
            base.ProcessAbility();
            if (_controller == null || !AbilityAuthorized)
            {
                return;
            }
            Vector3 movement = _controller.CurrentMovement;
            if (Mathf.Abs(movement.x) < 0.5f && Mathf.Abs(movement.y) < 0.5f)
            {
                return;
            }
            if (Mathf.Abs(movement.x) >= Mathf.Abs(movement.y))
            {
                CurrentFacingDirection = movement.x > 0f ? Character.FacingDirections.East : Character.FacingDirections.West;
            }
            else
            {
                CurrentFacingDirection = movement.y > 0f ? Character.FacingDirections.North : Character.FacingDirections.South;
            }
        }

        public override void ResetAbility()
        {
            base.ResetAbility();
            CurrentFacingDirection = Character.FacingDirections.East;
        }
    }
}
