/*
 * Forwards every collider that enters or leaves this object's 2D collider to the GunnerEnemy found
 * on this object or a parent. It does no filtering of its own. When the component is first added
 * in the editor, Reset marks the collider as a trigger and looks up the GunnerEnemy.
 */
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    [RequireComponent(typeof(Collider2D))]
    public class GunnerDetectionZone2D : MonoBehaviour
    {
        [SerializeField] private GunnerEnemy gunner;

        private void Reset()
        {
            GetComponent<Collider2D>().isTrigger = true;
            gunner = GetComponentInParent<GunnerEnemy>();
        }

        private void Awake()
        {
            if (gunner == null)
            {
                gunner = GetComponentInParent<GunnerEnemy>();
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (gunner != null)
            {
                gunner.PlayerEntered(other);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (gunner != null)
            {
                gunner.PlayerExited(other);
            }
        }
    }
}
