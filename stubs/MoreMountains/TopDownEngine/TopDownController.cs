// Stand-in for MoreMountains.TopDownEngine.TopDownController (MoreMountains TopDownEngine): the character's mover. No
// physics simulation: each frame the position advances by the current movement plus any impact force (which fades),
// with no collision.
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class TopDownController : MonoBehaviour
    {
        /// <summary>The velocity applied last frame.</summary>
        public Vector3 Speed { get; set; }

        /// <summary>The movement asked for (units per second).</summary>
        public Vector3 CurrentMovement { get; set; }

        protected Vector3 _impact;
        protected Vector3 _addedForce;

        /// <summary>Sets the movement the controller applies.</summary>
        public virtual void SetMovement(Vector3 movement)
        {
            CurrentMovement = movement;
        }

        /// <summary>Pushes the controller in a direction; the push fades over time.</summary>
        public virtual void Impact(Vector3 direction, float force)
        {
            _impact += direction.normalized * force;
        }

        /// <summary>Adds a force applied on the next frame.</summary>
        public virtual void AddForce(Vector3 movement)
        {
            _addedForce += movement;
        }

        protected virtual void Update()
        {
            Vector3 velocity = CurrentMovement + _impact + _addedForce;
            _addedForce = Vector3.zero;
            Speed = velocity;
            transform.position += velocity * Time.deltaTime;
            _impact = Vector3.Lerp(_impact, Vector3.zero, Mathf.Clamp01(5f * Time.deltaTime));
        }
    }
}
