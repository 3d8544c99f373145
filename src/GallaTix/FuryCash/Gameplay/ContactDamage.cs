/*
 * Damages a Player-tagged collider that stays in this object's trigger, at most once per cooldown,
 * while this object's own Health, if it has one, is above zero, and pushes that player back
 * through its TopDownController.
 */
using UnityEngine;
using MoreMountains.TopDownEngine;

namespace GallaTix.FuryCash.Gameplay
{
    public class ContactDamage : MonoBehaviour
    {
        [SerializeField] private float contactDamage = 2f;
        /// <summary>
        /// Seconds between hits, shared by every player touching this object, since one timestamp
        /// is kept.
        /// </summary>
        [SerializeField] private float cooldown = 1f;
        [SerializeField] private float invincibilityDuration = 0.5f;
        [SerializeField] private Vector3 knockbackForce = new Vector3(10f, 10f, 0f);

        private Health _health;
        /// <summary>
        /// Starting at negative infinity lets the first contact hit at once.
        /// </summary>
        private float _lastDamageTime = -Mathf.Infinity;

        private void Awake()
        {
            _health = GetComponent<Health>();
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            if (_health != null && _health.CurrentHealth <= 0)
                return;

            if (Time.time < _lastDamageTime + cooldown)
                return;

            if (!other.CompareTag("Player"))
                return;

            Health playerHealth = other.GetComponent<Health>();
            if (playerHealth == null || playerHealth.CurrentHealth <= 0)
                return;

            // If the player sits exactly on this object, the direction is zero.
            Vector3 dirKnock = (other.transform.position - transform.position).normalized;

            // INFLIGIR DANO
            playerHealth.Damage(
                contactDamage,
                gameObject,
                0f,
                invincibilityDuration,
                dirKnock
            );

            // APLICAR KNOCKBACK NO CONTROLLER DO PLAYER
            TopDownController playerController = other.GetComponent<TopDownController>();
            if (playerController != null)
            {
                // The knockback pushes the player away from the foe on each axis, whichever side
                // it touches from; the knockback vector's length sets the force, about 14.1 for
                // the default (10, 10, 0).
                Vector3 knockback = new Vector3(
                    Mathf.Sign(dirKnock.x) * Mathf.Abs(knockbackForce.x),
                    Mathf.Sign(dirKnock.y) * Mathf.Abs(knockbackForce.y),
                    knockbackForce.z);
                // Direction and strength go to Impact separately. With a zero dirKnock,
                // Mathf.Sign(0) is 1, so the push goes toward +x and +y.
                playerController.Impact(knockback.normalized, knockback.magnitude);
            }

            // The cooldown restarts only after a hit actually lands, so rejected contacts do not
            // delay the next one.
            _lastDamageTime = Time.time;
        }

    }
}
