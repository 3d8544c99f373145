/*
 * Forwards Unity 2D trigger and collision enter and exit callbacks as C# events, passing true on
 * enter and false on exit along with the other object.
 */
using System;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(Rigidbody2D))]
    public class PhysicsEventSensor2D : MonoBehaviour
    {
        /// <summary>
        /// Reads activeSelf, so the value is this object's own flag and can be true even while an
        /// inactive parent keeps it from receiving physics callbacks.
        /// </summary>
        public bool IsEnabled => gameObject.activeSelf;

        public event Action<bool, GameObject> OnTrigger;

        public event Action<bool, GameObject> OnCollision;

        public void SetEnabled(bool enabled)
        {
            // Deactivating the whole GameObject, not just this component, switches off the
            // collider and stops these callbacks.
            gameObject.SetActive(enabled);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            OnTrigger?.Invoke(true, other.gameObject);
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            OnTrigger?.Invoke(false, other.gameObject);
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            OnCollision?.Invoke(true, collision.gameObject);
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            OnCollision?.Invoke(false, collision.gameObject);
        }
    }
}
