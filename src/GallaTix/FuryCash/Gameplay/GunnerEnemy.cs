/*
 * Runs an enemy that fires pooled projectiles left or right in timed bursts, either while a player
 * is detected or from the moment it is enabled, and reacts to hits and death with animation, sound
 * and particles. PlayerEntered and PlayerExited count player colliders and start or stop a single
 * firing coroutine. That coroutine walks the FireWindow list, and each window calls Shoot at a
 * fixed interval. Shoot reuses an inactive GunnerProjectile2D from the pool, positions it and
 * launches it. A projectile moves by rigidbody velocity, damages a player's Health, and
 * deactivates itself on impact or expiry, which makes it free for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Firing, the hurt-state return and the attack animation are each tracked by one field, so
    /// repeated calls restart or skip work instead of stacking.
    /// </summary>
    [DisallowMultipleComponent]
    public class GunnerEnemy : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private Health health;
        [SerializeField] private Animator animator;
        [SerializeField] private Transform projectileOrigin;
        [SerializeField] private GunnerProjectile2D projectilePrefab;
        /// <summary>
        /// Handed to every projectile, which deactivates once its position leaves this collider and
        /// ignores contact with the collider itself.
        /// </summary>
        [SerializeField] private Collider2D projectileBounds;

        [Header("Detection")]
        [SerializeField] private bool requirePlayerDetection = true;
        /// <summary>
        /// Matched against the collider's own tag or the tag of its attached rigidbody.
        /// </summary>
        [SerializeField] private string playerTag = "Player";

        [Header("Aiming")]
        [SerializeField] private bool aimAtPlayer = true;
        /// <summary>
        /// Only the sign of x matters: negative fires left, zero or positive fires right, and a
        /// zero vector falls back to left.
        /// </summary>
        [SerializeField] private Vector2 fallbackDirection = Vector2.left;

        [Header("Pattern")]
        [SerializeField] private FireWindow[] sequence = { new FireWindow() };
        /// <summary>
        /// Pause after a full pass of the sequence. In the empty-sequence case it is clamped to at
        /// least 0.01 s.
        /// </summary>
        [SerializeField] private float loopCooldown = 0.4f;

        [Header("Projectile")]
        [SerializeField] private float projectileSpeed = 8f;
        [SerializeField] private float projectileDamage = 1f;
        [SerializeField] private float projectileInvincibilityDuration = 0.5f;
        /// <summary>
        /// Zero or less disables the time limit, so only a hit or leaving the bounds ends the
        /// projectile.
        /// </summary>
        [SerializeField] private float projectileLifetime = 4f;
        [Header("Shot Feedback")]
        [SerializeField] private BrokenLight2D[] shootingLights;
        [SerializeField] private GameObject deathParticlesPrefab;
        [SerializeField] private Vector3 deathParticlesOffset = Vector3.zero;

        [Header("Audio")]
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip shootSfx;
        [SerializeField] private AudioClip hurtSfx;
        [SerializeField] private AudioClip deathSfx;

        /// <summary>
        /// With no parent set, pooled projectiles are created at the scene root.
        /// </summary>
        [SerializeField] private Transform projectilePoolParent;
        [Header("Pooling")]
        [SerializeField] private int prewarmCount = 8;

        [Header("Animator Parameters")]
        [SerializeField] private string idleBoolParameter = "Idle";
        [SerializeField] private string attackBoolParameter = "Attacking";
        [SerializeField] private string hurtTriggerParameter = "Hurt";
        [Header("Animator States")]
        [SerializeField] private string idleStateName;
        [SerializeField] private string attackStateName;
        [SerializeField] private string hurtStateName;
        [SerializeField] private float hurtStateDuration = 0.45f;
        [SerializeField] private float animationCrossFadeDuration = 0.05f;

        /// <summary>
        /// A projectile counts as free exactly when its GameObject is inactive, so deactivating it
        /// is how it returns here.
        /// </summary>
        private readonly List<GunnerProjectile2D> _pool = new List<GunnerProjectile2D>();
        /// <summary>
        /// Non-null while a fire loop runs. StartFiring checks it so a second loop is never started
        /// alongside the first.
        /// </summary>
        private Coroutine _fireRoutine;
        private Coroutine _hurtRoutine;
        private Transform _target;
        /// <summary>
        /// Incremented per entering player collider, so a player with several tagged colliders adds
        /// several counts.
        /// </summary>
        private int _detectedPlayers;
        private bool _dead;
        /// <summary>
        /// Last attack state pushed to the animator, letting SetAttackAnimation skip calls that
        /// change nothing.
        /// </summary>
        private bool _isAttacking;

        /// <summary>
        /// Checked between shots and waits, so death or the last player leaving ends the loop at
        /// the next step rather than instantly.
        /// </summary>
        private bool ShouldFire => !_dead && (!requirePlayerDetection || _detectedPlayers > 0);

        /// <summary>
        /// Missing references are looked up on this object, or on its children for the animator.
        /// The origin defaults to this transform, so Shoot's origin check cannot fail after Awake.
        /// </summary>
        private void Awake()
        {
            if (health == null)
            {
                health = GetComponent<Health>();
            }

            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }

            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }

            if (projectileOrigin == null)
            {
                projectileOrigin = transform;
            }

            PrewarmPool();
            SetIdleAnimation(true);
        }

        /// <summary>
        /// Hit and death events are subscribed here and removed in OnDisable, so the pair stays
        /// balanced across enable cycles. Without detection, firing begins on enable.
        /// </summary>
        private void OnEnable()
        {
            if (health != null)
            {
                health.OnHit += HandleHit;
                if (health.OnDead != null)
                {
                    health.OnDead.AddListener(HandleDead);
                }
            }

            if (!requirePlayerDetection)
            {
                StartFiring();
            }
        }

        /// <summary>
        /// Clearing the coroutine handle here lets StartFiring run again after the component is
        /// re-enabled.
        /// </summary>
        private void OnDisable()
        {
            if (health != null)
            {
                health.OnHit -= HandleHit;
                if (health.OnDead != null)
                {
                    health.OnDead.RemoveListener(HandleDead);
                }
            }

            StopFiring();
        }

        /// <summary>
        /// Ignored after death. The most recent player to enter becomes the aiming target.
        /// </summary>
        public void PlayerEntered(Collider2D playerCollider)
        {
            if (_dead || !IsPlayer(playerCollider))
            {
                return;
            }

            _detectedPlayers++;
            _target = playerCollider.transform;
            StartFiring();
        }

        public void PlayerExited(Collider2D playerCollider)
        {
            if (!IsPlayer(playerCollider))
            {
                return;
            }

            // Clamped so extra exit calls cannot push the count below zero.
            _detectedPlayers = Mathf.Max(0, _detectedPlayers - 1);
            if (_detectedPlayers == 0 && requirePlayerDetection)
            {
                _target = null;
                StopFiring();
            }
        }

        /// <summary>
        /// Damages through Health with this object as instigator, zero flicker, one second of
        /// invincibility and an upward hit direction, then plays the hurt feedback.
        /// </summary>
        public void GetDamaged(float damage)
        {
            if (_dead || health == null)
            {
                return;
            }

            Vector3 hitDirection = Vector3.up;
            health.Damage(damage, gameObject, 0f, 1f, hitDirection, null);
            PlayHurtAnimation();
        }

        private void StartFiring()
        {
            if (_fireRoutine != null || !ShouldFire)
            {
                return;
            }

            _fireRoutine = StartCoroutine(FireSequence());
        }

        private void StopFiring()
        {
            if (_fireRoutine != null)
            {
                StopCoroutine(_fireRoutine);
                _fireRoutine = null;
            }

            SetAttackAnimation(false);
        }

        /// <summary>
        /// With one window of onDuration 1 and shotInterval 0.25, shots fire at 0, 0.25, 0.5 and
        /// 0.75 s. The window then waits offDuration, the loop waits loopCooldown, and the pass
        /// repeats.
        /// </summary>
        private IEnumerator FireSequence()
        {
            while (ShouldFire)
            {
                if (sequence == null || sequence.Length == 0)
                {
                    Shoot();
                    yield return new WaitForSeconds(Mathf.Max(0.01f, loopCooldown));
                    continue;
                }

                for (int i = 0; i < sequence.Length && ShouldFire; i++)
                {
                    FireWindow window = sequence[i];
                    if (window == null)
                    {
                        continue;
                    }

                    yield return RunFireWindow(window);
                }

                if (loopCooldown > 0f && ShouldFire)
                {
                    SetAttackAnimation(false);
                    yield return new WaitForSeconds(loopCooldown);
                }
            }

            // Reached only when ShouldFire turns false. The handle is cleared so a later
            // StartFiring can begin a new loop.
            _fireRoutine = null;
            SetAttackAnimation(false);
        }

        private IEnumerator RunFireWindow(FireWindow window)
        {
            float elapsed = 0f;
            // Clamped so elapsed always grows. With a zero interval the loop would never reach
            // onDuration.
            float interval = Mathf.Max(0.01f, window.shotInterval);
            SetAttackAnimation(true);

            while (elapsed < window.onDuration && ShouldFire)
            {
                Shoot();
                yield return new WaitForSeconds(interval);
                elapsed += interval;
            }

            if (window.offDuration > 0f && ShouldFire)
            {
                // The attack pose drops during the off period, and the next window's
                // SetAttackAnimation(true) restores it.
                SetAttackAnimation(false);
                yield return new WaitForSeconds(window.offDuration);
            }
        }

        private void Shoot()
        {
            if (projectilePrefab == null || projectileOrigin == null)
            {
                return;
            }

            Vector2 fireDirection = ResolveFireDirection();
            if (fireDirection.sqrMagnitude <= Mathf.Epsilon)
            {
                fireDirection = Vector2.left;
            }

            GunnerProjectile2D projectile = GetProjectile();
            // Position and rotation are reset before activation, and Launch then applies its own
            // rotation if one is set.
            projectile.transform.SetPositionAndRotation(projectileOrigin.position, Quaternion.identity);
            projectile.gameObject.SetActive(true);
            projectile.Launch(this, fireDirection.normalized, projectileSpeed, projectileDamage, projectileInvincibilityDuration, projectileLifetime, projectileBounds);
            TriggerShotFeedback();
            PlaySfx(shootSfx);
        }

        private void TriggerShotFeedback()
        {
            if (shootingLights == null)
            {
                return;
            }

            for (int i = 0; i < shootingLights.Length; i++)
            {
                if (shootingLights[i] != null)
                {
                    shootingLights[i].TriggerStrobeBurst();
                }
            }
        }

        /// <summary>
        /// Always returns a purely horizontal unit vector. A target at exactly the origin's x gets
        /// Vector2.right, because a difference of 0 is not below zero.
        /// </summary>
        private Vector2 ResolveFireDirection()
        {
            if (aimAtPlayer && _target != null)
            {
                return _target.position.x - projectileOrigin.position.x < 0f ? Vector2.left : Vector2.right;
            }

            if (fallbackDirection.sqrMagnitude > Mathf.Epsilon)
            {
                return fallbackDirection.x < 0f ? Vector2.left : Vector2.right;
            }

            return Vector2.left;
        }

        /// <summary>
        /// First-fit linear search that skips destroyed entries. When nothing is free, a new
        /// inactive instance is added to the pool and returned.
        /// </summary>
        private GunnerProjectile2D GetProjectile()
        {
            for (int i = 0; i < _pool.Count; i++)
            {
                if (_pool[i] != null && !_pool[i].gameObject.activeSelf)
                {
                    return _pool[i];
                }
            }

            GunnerProjectile2D projectile = Instantiate(projectilePrefab, projectilePoolParent);
            projectile.gameObject.SetActive(false);
            _pool.Add(projectile);
            return projectile;
        }

        private void PrewarmPool()
        {
            if (projectilePrefab == null || prewarmCount <= 0)
            {
                return;
            }

            for (int i = 0; i < prewarmCount; i++)
            {
                GunnerProjectile2D projectile = Instantiate(projectilePrefab, projectilePoolParent);
                projectile.gameObject.SetActive(false);
                _pool.Add(projectile);
            }
        }

        /// <summary>
        /// Accepts the collider if its own tag or its attached rigidbody's tag matches playerTag. A
        /// null collider is rejected.
        /// </summary>
        private bool IsPlayer(Collider2D playerCollider)
        {
            if (playerCollider == null)
            {
                return false;
            }

            if (playerCollider.CompareTag(playerTag))
            {
                return true;
            }

            return playerCollider.attachedRigidbody != null && playerCollider.attachedRigidbody.CompareTag(playerTag);
        }

        /// <summary>
        /// Sets the hurt trigger parameter, then also cross-fades to the named hurt state through
        /// PlayHurtAnimation.
        /// </summary>
        private void HandleHit()
        {
            if (animator != null && !string.IsNullOrEmpty(hurtTriggerParameter))
            {
                animator.SetTrigger(hurtTriggerParameter);
            }

            PlayHurtAnimation();
        }

        private void PlayHurtAnimation()
        {
            PlaySfx(hurtSfx);
            PlayAnimatorState(hurtStateName);
            // Restarting the coroutine means a new hit during the hurt state pushes the return
            // back by the full duration again.
            if (!string.IsNullOrEmpty(hurtStateName) && hurtStateDuration > 0f)
            {
                if (_hurtRoutine != null)
                {
                    StopCoroutine(_hurtRoutine);
                }

                _hurtRoutine = StartCoroutine(ReturnFromHurt());
            }
        }

        private IEnumerator ReturnFromHurt()
        {
            yield return new WaitForSeconds(hurtStateDuration);
            // Picks the state from _isAttacking at the moment the wait ends, so firing that
            // changed during the hurt pose is respected.
            PlayAnimatorState(_isAttacking ? attackStateName : idleStateName);
            _hurtRoutine = null;
        }

        /// <summary>
        /// _dead is set first so ShouldFire is false before anything else runs. The hurt state
        /// doubles as the death pose, and the component stays enabled.
        /// </summary>
        private void HandleDead()
        {
            _dead = true;
            StopFiring();
            PlaySfx(deathSfx);
            PlayAnimatorState(hurtStateName);
            SpawnDeathParticles();
        }

        private void PlaySfx(AudioClip clip)
        {
            if (audioSource == null || clip == null)
            {
                return;
            }

            audioSource.PlayOneShot(clip);
        }

        private void SpawnDeathParticles()
        {
            if (deathParticlesPrefab == null)
            {
                return;
            }

            Instantiate(deathParticlesPrefab, transform.position + deathParticlesOffset, Quaternion.identity);
        }

        /// <summary>
        /// Updates the attack bool, cross-fades to the attack or idle state, and sets the idle bool
        /// to the opposite value.
        /// </summary>
        private void SetAttackAnimation(bool attacking)
        {
            if (_isAttacking == attacking)
            {
                return;
            }

            _isAttacking = attacking;
            if (animator != null && !string.IsNullOrEmpty(attackBoolParameter))
            {
                animator.SetBool(attackBoolParameter, attacking);
            }

            PlayAnimatorState(attacking ? attackStateName : idleStateName);
            SetIdleAnimation(!attacking);
        }

        /// <summary>
        /// Called from Awake with true so the animator starts in idle before any firing.
        /// </summary>
        private void SetIdleAnimation(bool idle)
        {
            if (animator != null && !string.IsNullOrEmpty(idleBoolParameter))
            {
                animator.SetBool(idleBoolParameter, idle);
            }

            if (idle)
            {
                PlayAnimatorState(idleStateName);
            }
        }

        private void PlayAnimatorState(string stateName)
        {
            if (animator == null || string.IsNullOrEmpty(stateName))
            {
                return;
            }

            animator.CrossFade(stateName, animationCrossFadeDuration);
        }

        /// <summary>
        /// The Min attributes only constrain inspector input. shotInterval is also clamped at
        /// runtime in RunFireWindow.
        /// </summary>
        [System.Serializable]
        public class FireWindow
        {
            [Min(0f)] public float onDuration = 0.5f;
            [Min(0.01f)] public float shotInterval = 0.1f;
            [Min(0f)] public float offDuration = 0.2f;
        }
    }

    /// <summary>
    /// A projectile that moves at a constant launch velocity and stops itself on a player hit, on a
    /// blocking layer, after its lifetime, or when outside its bounds. Stopping only deactivates
    /// it, which hands it back to the owner's pool.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(Rigidbody2D))]
    public class GunnerProjectile2D : MonoBehaviour
    {
        [SerializeField] private string playerTag = "Player";
        [SerializeField] private bool rotateToDirection = true;
        /// <summary>
        /// Defaults to every layer, so any non-ignored collider stops the projectile.
        /// </summary>
        [SerializeField] private LayerMask blockingLayers = ~0;

        private Rigidbody2D _rigidbody;
        private Collider2D _collider;
        private GameObject _owner;
        private GunnerEnemy _ownerGunner;
        private Collider2D _bounds;

        private Vector2 _direction;
        private float _damage;
        private float _invincibilityDuration;
        private float _spawnTime;
        private float _lifetime;

        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody2D>();
            _collider = GetComponent<Collider2D>();
            // Forced to a gravity-free trigger so flight stays straight and contacts arrive
            // through OnTriggerEnter2D.
            _collider.isTrigger = true;
            _rigidbody.gravityScale = 0f;
        }

        private void OnEnable()
        {
            _spawnTime = Time.time;
        }

        private void Update()
        {
            // Lifetime is checked before bounds, and either one ends the flight.
            if (_lifetime > 0f && Time.time >= _spawnTime + _lifetime)
            {
                StopProjectile();
                return;
            }

            if (_bounds != null && !_bounds.OverlapPoint(transform.position))
            {
                StopProjectile();
            }
        }

        public void Launch(GunnerEnemy owner, Vector2 direction, float speed, float damage, float invincibilityDuration, float lifetime, Collider2D bounds)
        {
            _ownerGunner = owner;
            _owner = owner != null ? owner.gameObject : null;
            // The direction is renormalized and a zero vector becomes left, so velocity is always
            // speed in a definite direction.
            _direction = direction.sqrMagnitude > Mathf.Epsilon ? direction.normalized : Vector2.left;
            _damage = damage;
            _invincibilityDuration = invincibilityDuration;
            _lifetime = lifetime;
            _bounds = bounds;
            _spawnTime = Time.time;
            _collider.enabled = true;
            _rigidbody.velocity = _direction * speed;

            if (rotateToDirection)
            {
                // Example: Vector2.right gives 0° and Vector2.left gives 180°, so the sprite's +x
                // axis faces its travel.
                float angle = Mathf.Atan2(_direction.y, _direction.x) * Mathf.Rad2Deg;
                transform.rotation = Quaternion.Euler(0f, 0f, angle);
            }
        }

        /// <summary>
        /// Ignored contacts are filtered first, then a player hit deals damage and stops the
        /// projectile, and finally only layers in blockingLayers stop it.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!gameObject.activeInHierarchy || ShouldIgnore(other))
            {
                return;
            }

            if (IsPlayer(other))
            {
                DamagePlayer(other);
                StopProjectile();
                return;
            }

            if (IsBlockingCollider(other))
            {
                StopProjectile();
            }
        }

        private void DamagePlayer(Collider2D other)
        {
            Health targetHealth = other.GetComponent<Health>();
            if (targetHealth == null && other.attachedRigidbody != null)
            {
                targetHealth = other.attachedRigidbody.GetComponent<Health>();
            }

            // Targets at zero health are not damaged again, though the projectile still stops.
            if (targetHealth == null || targetHealth.CurrentHealth <= 0f)
            {
                return;
            }

            Vector3 hitDirection = _direction;
            // The gunner is credited as instigator when known, with zero flicker and the
            // invincibility time set at launch.
            targetHealth.Damage(_damage, _owner != null ? _owner : gameObject, 0f, _invincibilityDuration, hitDirection, null);
        }

        /// <summary>
        /// Skips the bounds collider, anything in the owner's hierarchy or under the same
        /// GunnerEnemy, and any non-player trigger such as detection zones.
        /// </summary>
        private bool ShouldIgnore(Collider2D other)
        {
            if (other == null || other == _bounds)
            {
                return true;
            }

            if (_owner != null && (other.gameObject == _owner || other.transform.IsChildOf(_owner.transform)))
            {
                return true;
            }

            if (_ownerGunner != null && other.GetComponentInParent<GunnerEnemy>() == _ownerGunner)
            {
                return true;
            }

            return other.isTrigger && !IsPlayer(other);
        }

        private bool IsPlayer(Collider2D other)
        {
            if (other.CompareTag(playerTag))
            {
                return true;
            }

            return other.attachedRigidbody != null && other.attachedRigidbody.CompareTag(playerTag);
        }

        private bool IsBlockingCollider(Collider2D other)
        {
            int otherLayer = other.gameObject.layer;
            // Bit test on the layer mask: a collider on layer 8 matches only if bit value 256 is
            // set.
            return (blockingLayers.value & (1 << otherLayer)) != 0;
        }

        /// <summary>
        /// Velocity is cleared and the collider disabled before deactivation. Launch re-enables the
        /// collider on the next reuse.
        /// </summary>
        private void StopProjectile()
        {
            _rigidbody.velocity = Vector2.zero;
            _collider.enabled = false;
            gameObject.SetActive(false);
        }
    }
}
