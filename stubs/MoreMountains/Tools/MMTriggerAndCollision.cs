// Stand-in for MoreMountains.Tools.MMTriggerAndCollision (MoreMountains Tools): turns 2D trigger and collision
// messages from objects on the chosen layers into UnityEvents.
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.Tools
{
    public class MMTriggerAndCollision : MonoBehaviour
    {
        [Header("Collision")]
        [Tooltip("the layers 3D collisions are reported for")]
        public LayerMask CollisionLayerMask;
        [Tooltip("the layers 2D collisions are reported for")]
        public LayerMask Collision2DLayerMask;
        public UnityEvent OnCollisionEnter2DEvent = new UnityEvent();
        public UnityEvent OnCollisionExit2DEvent = new UnityEvent();
        public UnityEvent OnCollisionStay2DEvent = new UnityEvent();

        [Header("Trigger")]
        [Tooltip("the layers 3D triggers are reported for")]
        public LayerMask TriggerLayerMask;
        [Tooltip("the layers 2D triggers are reported for")]
        public LayerMask Trigger2DLayerMask;
        public UnityEvent OnTriggerEnter2DEvent = new UnityEvent();
        public UnityEvent OnTriggerExit2DEvent = new UnityEvent();
        public UnityEvent OnTriggerStay2DEvent = new UnityEvent();

        protected virtual void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision != null && InMask(Collision2DLayerMask, collision.gameObject))
            {
                OnCollisionEnter2DEvent?.Invoke();
            }
        }

        protected virtual void OnCollisionExit2D(Collision2D collision)
        {
            if (collision != null && InMask(Collision2DLayerMask, collision.gameObject))
            {
                OnCollisionExit2DEvent?.Invoke();
            }
        }

        protected virtual void OnCollisionStay2D(Collision2D collision)
        {
            if (collision != null && InMask(Collision2DLayerMask, collision.gameObject))
            {
                OnCollisionStay2DEvent?.Invoke();
            }
        }

        protected virtual void OnTriggerEnter2D(Collider2D collider)
        {
            if (collider != null && InMask(Trigger2DLayerMask, collider.gameObject))
            {
                OnTriggerEnter2DEvent?.Invoke();
            }
        }

        protected virtual void OnTriggerExit2D(Collider2D collider)
        {
            if (collider != null && InMask(Trigger2DLayerMask, collider.gameObject))
            {
                OnTriggerExit2DEvent?.Invoke();
            }
        }

        protected virtual void OnTriggerStay2D(Collider2D collider)
        {
            if (collider != null && InMask(Trigger2DLayerMask, collider.gameObject))
            {
                OnTriggerStay2DEvent?.Invoke();
            }
        }

        private static bool InMask(LayerMask mask, GameObject other)
        {
            return other != null && (mask.value & (1 << other.layer)) != 0;
        }
    }
}
