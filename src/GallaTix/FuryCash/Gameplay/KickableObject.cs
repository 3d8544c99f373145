/*
 * Pushes this object with an impulse when a player's attack hitbox enters its trigger. The
 * entering collider needs a DamageOnTouch whose Owner has a Player-type Character among its
 * parents.
 */
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    public class KickableObject : MonoBehaviour
    {
        [Header("Colliders")]
        [Tooltip("Trigger collider that detects the player's damage collider on attack.")]
        [SerializeField] private Collider2D triggerCollider;

        private Rigidbody2D _rb;

        [Header("Attack Kick")]
        [SerializeField] private float attackForce = 8f;

        private void Awake()
        {
            _rb = GetComponent<Rigidbody2D>();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            DamageOnTouch dot = other.GetComponent<DamageOnTouch>();
            if (dot == null || dot.Owner == null) return;

            Character character = dot.Owner.GetComponentInParent<Character>();
            if (character == null || character.CharacterType != Character.CharacterTypes.Player) return;

            // The direction points from the attacker's owner to this object, so the push is always
            // away from the player; being normalized, it makes attackForce the whole impulse, 8 by
            // default.
            Vector2 direction = ((Vector2)transform.position - (Vector2)dot.Owner.transform.position).normalized;
            _rb.AddForce(direction * attackForce, ForceMode2D.Impulse);
        }
    }
}
