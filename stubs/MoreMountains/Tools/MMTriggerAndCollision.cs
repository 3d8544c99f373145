// Stand-in for MoreMountains.Tools.MMTriggerAndCollision (MoreMountains Tools): turns 2D trigger enter messages from
// objects on the chosen layers into a UnityEvent.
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

        [Header("Trigger")]
        [Tooltip("the layers 3D triggers are reported for")]
        public LayerMask TriggerLayerMask;
        [Tooltip("the layers 2D triggers are reported for")]
        public LayerMask Trigger2DLayerMask;
        public UnityEvent OnTriggerEnter2DEvent = new UnityEvent();

        /// <summary>
        /// This stub reports only 2D trigger entry; the real component also reports collisions, 3D
        /// triggers, stays and exits.
        /// </summary>
        protected virtual void OnTriggerEnter2D(Collider2D collider)
        {
            if (collider != null && (Trigger2DLayerMask.value & (1 << collider.gameObject.layer)) != 0)
            {
                OnTriggerEnter2DEvent?.Invoke();
            }
        }
    }
}
