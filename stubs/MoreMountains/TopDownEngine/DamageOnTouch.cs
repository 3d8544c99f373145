// Stand-in for MoreMountains.TopDownEngine.DamageOnTouch (MoreMountains TopDownEngine, as edited by the game): deals a
// damage between MinDamageCaused and MaxDamageCaused to the Health of what it touches (never its owner), and lets an
// attacker damage the health it protects (SelfDamage).
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class DamageOnTouch : MonoBehaviour
    {
        [Header("Targets")]
        public LayerMask TargetLayerMask = ~0;
        public GameObject Owner;

        [Header("Damage caused")]
        public float MinDamageCaused = 10f;
        public float MaxDamageCaused = 10f;

        [Header("Damage taken")]
        /// <summary>The health that SelfDamage hurts (the owner's, when not set).</summary>
        public Health DamageTakenHealth;

        protected virtual void Awake()
        {
            if (Owner == null)
            {
                Owner = gameObject;
            }
        }

        /// <summary>Damages the touched object's health (found on it or its parents).</summary>
        public virtual void Colliding(GameObject collider)
        {
            if (!isActiveAndEnabled || collider == null)
            {
                return;
            }
            if (Owner != null && (collider == Owner || collider.transform.IsChildOf(Owner.transform)))
            {
                return;
            }
            if ((TargetLayerMask.value & (1 << collider.layer)) == 0)
            {
                return;
            }
            Health health = collider.GetComponentInParent<Health>();
            if (health == null || !health.CanTakeDamageThisFrame)
            {
                return;
            }
            float damage = Random.Range(MinDamageCaused, Mathf.Max(MinDamageCaused, MaxDamageCaused));
            Vector3 direction = (collider.transform.position - transform.position).normalized;
            health.Damage(damage, Owner != null ? Owner : gameObject, 0f, 0.5f, direction);
        }

        /// <summary>The attacker (its controller) hurts the health this object stands for.</summary>
        public virtual void SelfDamage(float damage, TopDownController attacker)
        {
            Health health = DamageTakenHealth;
            if (health == null)
            {
                health = Owner != null ? Owner.GetComponentInParent<Health>() : GetComponentInParent<Health>();
            }
            if (health == null)
            {
                return;
            }
            Vector3 direction = attacker != null ? (transform.position - attacker.transform.position).normalized : Vector3.zero;
            health.Damage(damage, attacker != null ? attacker.gameObject : null, 0f, 0.5f, direction);
        }

        public virtual void OnTriggerEnter2D(Collider2D collider)
        {
            if (collider != null)
            {
                Colliding(collider.gameObject);
            }
        }

        public virtual void OnTriggerStay2D(Collider2D collider)
        {
            if (collider != null)
            {
                Colliding(collider.gameObject);
            }
        }
    }
}
