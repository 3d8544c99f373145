// Stand-in for MoreMountains.TopDownEngine.Health (MoreMountains TopDownEngine, as edited by the game): hit points of a
// character or object. Takes damage (unless invulnerable, immune or in its invincibility time), heals, dies (OnDeath,
// OnDead, character condition Dead, model hidden / object disabled as set), revives, and raises HealthChangeEvent.
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.TopDownEngine
{
    public class Health : MonoBehaviour
    {
        public delegate void OnHitDelegate();
        public delegate void OnDeathDelegate();

        [Header("Bindings")]
        public GameObject Model;

        [Header("Status")]
        public float CurrentHealth;
        public bool Invulnerable = false;

        [Header("Health")]
        public float InitialHealth = 10f;
        public float MaximumHealth = 10f;

        [Header("Damage")]
        public bool ImmuneToDamage = false;
        public MMFeedbacks DamageMMFeedbacks;

        [Header("Death")]
        public bool DestroyOnDeath = true;
        public bool DisableModelOnDeath = true;

        [Header("Shared Health")]
        public Health MasterHealth;

        /// <summary>Raised when the health reaches zero (next to the OnDeath delegate).</summary>
        public UnityEvent OnDead = new UnityEvent();

        public OnHitDelegate OnHit;
        public OnDeathDelegate OnDeath;

        public float LastDamage { get; protected set; }

        /// <summary>False during the invincibility time after a hit.</summary>
        public bool CanTakeDamageThisFrame => _damageEnabled;

        protected Character _character;
        protected bool _damageEnabled = true;
        protected bool _initialized = false;

        protected virtual void Awake()
        {
            Initialization();
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnEnable()
        {
            if (_initialized && CurrentHealth <= 0f)
            {
                InitializeCurrentHealth();
            }
            _damageEnabled = true;
        }

        public virtual void Initialization()
        {
            _character = GetComponentInParent<Character>();
            if (Model == null && _character != null)
            {
                Model = _character.CharacterModel;
            }
            InitializeCurrentHealth();
            _initialized = true;
        }

        /// <summary>Sets the current health to the initial health (or the master's).</summary>
        public virtual void InitializeCurrentHealth()
        {
            SetHealth(MasterHealth != null && MasterHealth != this ? MasterHealth.CurrentHealth : InitialHealth);
        }

        /// <summary>Sets the current health and raises HealthChangeEvent.</summary>
        public virtual void SetHealth(float newValue)
        {
            CurrentHealth = newValue;
            UpdateHealthBar(false);
            HealthChangeEvent.Trigger(this, newValue);
        }

        /// <summary>
        /// Takes the damage unless invulnerable, immune, already dead or in invincibility
        /// time; then starts the invincibility time and dies at zero.
        /// </summary>
        public virtual void Damage(float damage, GameObject instigator, float flickerDuration, float invincibilityDuration, Vector3 damageDirection, List<TypedDamage> typedDamages = null)
        {
            if (MasterHealth != null && MasterHealth != this)
            {
                MasterHealth.Damage(damage, instigator, flickerDuration, invincibilityDuration, damageDirection, typedDamages);
                SetHealth(MasterHealth.CurrentHealth);
                return;
            }
            if (Invulnerable || ImmuneToDamage || !_damageEnabled || !enabled)
            {
                return;
            }
            if (CurrentHealth <= 0f && InitialHealth != 0f)
            {
                return;
            }

            LastDamage = damage;
            SetHealth(Mathf.Max(0f, CurrentHealth - damage));

            OnHit?.Invoke();
            if (DamageMMFeedbacks != null)
            {
                DamageMMFeedbacks.PlayFeedbacks(transform.position);
            }

            if (invincibilityDuration > 0f && CurrentHealth > 0f)
            {
                _damageEnabled = false;
                StartCoroutine(DamageEnabled(invincibilityDuration));
            }

            if (CurrentHealth <= 0f)
            {
                Kill();
            }
        }

        /// <summary>Adds health, up to the maximum.</summary>
        public virtual void ReceiveHealth(float health, GameObject instigator)
        {
            if (MasterHealth != null && MasterHealth != this)
            {
                MasterHealth.ReceiveHealth(health, instigator);
                SetHealth(MasterHealth.CurrentHealth);
                return;
            }
            SetHealth(Mathf.Min(CurrentHealth + health, MaximumHealth));
        }

        /// <summary>Sets the health back to the maximum.</summary>
        public virtual void ResetHealthToMaxHealth()
        {
            SetHealth(MaximumHealth);
        }

        /// <summary>Brings the health to zero and runs the death.</summary>
        public virtual void Kill()
        {
            if (ImmuneToDamage)
            {
                return;
            }
            SetHealth(0f);
            _damageEnabled = false;

            OnDeath?.Invoke();
            OnDead?.Invoke();

            if (_character != null)
            {
                _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Dead);
                _character.MovementState.ChangeState(CharacterStates.MovementStates.Idle);
            }

            foreach (Collider2D collider in GetComponents<Collider2D>())
            {
                collider.enabled = false;
            }

            if (DisableModelOnDeath && Model != null)
            {
                Model.SetActive(false);
            }

            if (DestroyOnDeath)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>Back to life: health reset, damage enabled, model shown, condition Normal.</summary>
        public virtual void Revive()
        {
            if (!_initialized)
            {
                return;
            }
            foreach (Collider2D collider in GetComponents<Collider2D>())
            {
                collider.enabled = true;
            }
            if (Model != null)
            {
                Model.SetActive(true);
            }
            InitializeCurrentHealth();
            _damageEnabled = true;
            if (_character != null)
            {
                _character.ResetCharacter();
            }
        }

        /// <summary>Enables damage again after the delay.</summary>
        public virtual IEnumerator DamageEnabled(float delay)
        {
            yield return new WaitForSeconds(delay);
            _damageEnabled = true;
        }

        /// <summary>Shows the health on the player's bar in the GUI, for a player character.</summary>
        public virtual void UpdateHealthBar(bool show)
        {
            if (_character != null && _character.CharacterType == Character.CharacterTypes.Player && GUIManager.HasInstance)
            {
                GUIManager.Instance.UpdateHealthBar(CurrentHealth, 0f, MaximumHealth, _character.PlayerID);
            }
        }
    }
}
