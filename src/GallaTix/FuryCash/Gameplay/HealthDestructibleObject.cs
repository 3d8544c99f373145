/*
 * Gives a breakable scene object health that goes down when a player's weapon hitbox touches it,
 * and then shatters it, sometimes after an exploding warning, and drops loot. Trigger callbacks
 * pass each contact through a chain of gates: attacker is a player, weapon tier is high enough,
 * collider and cooldown checks pass. Only then does the contact reach DamageObject, which either
 * saves the reduced health or starts the single destroy coroutine. That coroutine can warn and
 * explode, always ends in Shatter, and hides the visuals, spawns loot and saves. The isDestroyed
 * and currentHealth pair is what OnSave and OnLoad persist, and OnLoad restores a destroyed object
 * silently through SetDestroyed, with no effects or loot.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.InventoryEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace GallaTix.FuryCash.Gameplay
{
    public class HealthDestructibleObject : MMPersistentBase
    {
        /// <summary>
        /// When false, OnTriggerEnter2D ignores every contact, so the object can then only be
        /// broken through DestroyObject.
        /// </summary>
        [Header("Combat")]
        [SerializeField] private bool destroyOnAttack = true;
        /// <summary>
        /// Clamped to at least 1 in OnValidate and InitializeHealth, so a fresh or reset object
        /// never starts at zero health.
        /// </summary>
        [SerializeField] private float maxHealth = 3f;
        /// <summary>
        /// Damage used when useAttackDamage is off, or when the attack's DamageOnTouch gives no
        /// positive maximum; negatives are clamped to 0.
        /// </summary>
        [SerializeField] private float fallbackDamagePerHit = 1f;
        [Tooltip("When disabled, every valid hit uses Fallback Damage Per Hit. This is useful when Max Health should mean number of hits.")]
        [SerializeField] private bool useAttackDamage = false;
        /// <summary>
        /// The cooldown is shared by all colliders, not kept per collider. A second hitbox entering
        /// within this window is rejected even though it was never processed.
        /// </summary>
        [Tooltip("Prevents one weapon swing from being counted once per collider.")]
        [SerializeField] private float minimumSecondsBetweenHits = 0.2f;
        [Header("Loot")]
        [SerializeField] private LootTableSO lootTable;
        
        [Header("Components")]
        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] private Collider2D objectCollider;
        [SerializeField] private ParticleSystem shatterParticles;

        [Header("Explosion")]
        [SerializeField] private bool canExplode = false;
        /// <summary>
        /// Compared against Random.value, which can return exactly 1, so a chance of 1 always
        /// explodes when canExplode is set.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField] private float explosionChance = 0.25f;
        [SerializeField] private ParticleSystem warningSmokeParticles;
        [SerializeField] private float explosionWarningDuration = 0.6f;
        [SerializeField] private ParticleSystem explosionParticles;
        [SerializeField] private MMFeedbacks explosionFeedback;
        /// <summary>
        /// Measured as a 2D distance between this object's and each player's transform positions,
        /// ignoring z.
        /// </summary>
        [SerializeField] private float blastRadius = 1.5f;
        [SerializeField] private float blastDamage = 10f;
        [SerializeField] private float blastInvincibilityDuration = 0.5f;

        [Header("Hit Feedback")]
        [SerializeField] private ParticleSystem hitParticles;
        [SerializeField] private MMFeedbacks hitFeedback;
        [SerializeField] private float hitShakeDuration = 0.12f;
        [SerializeField] private float hitShakeStrength = 0.04f;
        [SerializeField] private int hitShakeVibrato = 8;

        [Header("Explosion Warning Shake")]
        [SerializeField] private float warningShakeStrength = 0.05f;
        [SerializeField] private int warningShakeVibrato = 12;

        /// <summary>
        /// Values of 0 or below skip the tier check entirely; any higher value also requires
        /// blacksmithSettings to be assigned or every hit is refused.
        /// </summary>
        [Header("Weapon Requirement")]
        [Tooltip("Minimum weapon tier required to damage this object. Any equipped weapon at this tier or higher will qualify. Pick '0 - Any' to disable the requirement.")]
        [WeaponLevel]
        [SerializeField] private int requiredWeaponLevel = 0;
        /// <summary>
        /// Looked up only when the attacker has no CharacterInventory ability exposing a weapon
        /// inventory.
        /// </summary>
        [Tooltip("Used to resolve the tier (weaponLevel) of each equipped weapon at runtime.")]
        [SerializeField] private BlacksmithSettingsSO blacksmithSettings;
        [SerializeField] private string weaponInventoryName = "KoalaWeaponInventory";

        [Header("Feedbacks")]
        [SerializeField] private MMFeedbacks destroyFeedback;

        [Header("Audio")]
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip destroyClip;
        [SerializeField] private AudioClip explosionWarningClip;
        [SerializeField] private AudioClip explosionClip;
        
        /// <summary>
        /// Both values are written by OnSave and read back by OnLoad; isDestroyed is set as soon as
        /// the destroy sequence starts, not when it finishes.
        /// </summary>
        [Header("Debug")]
        [MMReadOnly]
        [SerializeField] private bool isDestroyed;
        [MMReadOnly]
        [SerializeField] private float currentHealth;

        /// <summary>
        /// Holds only the Collider2D components on this GameObject itself, not on children;
        /// SetCollidersEnabled re-caches it if it is empty.
        /// </summary>
        private Collider2D[] _collidersToToggle;
        private Light2D[] _lights;
        private SpriteRenderer[] _spriteRenderers;
        /// <summary>
        /// Captured once in Awake; every shake offsets from it and snaps back to it, so moving the
        /// object after Awake would be undone by the next shake.
        /// </summary>
        private Vector3 _originalLocalPosition;
        private Coroutine _shakeCoroutine;
        private Coroutine _destroyRoutine;
        /// <summary>
        /// Colliders that already dealt a hit and have not yet left the trigger; OnTriggerExit2D
        /// removes them so a new swing can hit again.
        /// </summary>
        private readonly HashSet<Collider2D> _processedAttackColliders = new HashSet<Collider2D>();
        /// <summary>
        /// Starting at negative infinity makes the first hit pass the cooldown check whatever
        /// Time.time is.
        /// </summary>
        private float _lastAcceptedHitTime = float.NegativeInfinity;

        /// <summary>
        /// References are cached before health is set so later toggles and shakes have their arrays
        /// and rest position; InitializeHealth reads isDestroyed, which may already be set from
        /// serialized data.
        /// </summary>
        private void Awake()
        {
            ValidateGuid();
            CacheReferences();
            InitializeHealth();
        }

        /// <summary>
        /// Clamps inspector values and refreshes the collider cache whenever values change in the
        /// editor.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();
            CacheColliders();
            maxHealth = Mathf.Max(1f, maxHealth);
            fallbackDamagePerHit = Mathf.Max(0f, fallbackDamagePerHit);
            blastRadius = Mathf.Max(0f, blastRadius);
            blastDamage = Mathf.Max(0f, blastDamage);
            explosionWarningDuration = Mathf.Max(0f, explosionWarningDuration);
        }

        /// <summary>
        /// Gates run cheapest-first. The hit is recorded before damage is applied, so a collider
        /// that stays inside the trigger cannot be counted again until it exits.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!destroyOnAttack || isDestroyed || other == null)
            {
                return;
            }

            if (!IsAttackCollider(other))
            {
                return;
            }

            if (!HasRequiredWeapon(other))
            {
                return;
            }

            if (!CanRegisterHit(other))
            {
                return;
            }

            RegisterHit(other);
            DamageObject(GetAttackDamage(other));
        }

        /// <summary>
        /// Forgetting the collider here is what lets the same hitbox register a fresh hit on its
        /// next entry, subject to the shared cooldown.
        /// </summary>
        private void OnTriggerExit2D(Collider2D other)
        {
            if (other == null)
            {
                return;
            }

            _processedAttackColliders.Remove(other);
        }

        /// <summary>
        /// Skips hit feedback and damage but still rolls for an explosion and runs the full destroy
        /// sequence with loot and save.
        /// </summary>
        [ContextMenu("Destroy")]
        public void DestroyObject()
        {
            if (isDestroyed)
            {
                return;
            }

            StartDestroySequence(ShouldExplode());
        }

        [ContextMenu("Reset")]
        public void Restart()
        {
            StopDestroyRoutine();
            StopShakeFeedback();
            isDestroyed = false;
            currentHealth = Mathf.Max(1f, maxHealth);
            SetSpriteRendererEnabled(true);
            SetCollidersEnabled(true);
            SetLightsEnabled(true);
            _processedAttackColliders.Clear();
            _lastAcceptedHitTime = float.NegativeInfinity;

            if (warningSmokeParticles != null)
            {
                warningSmokeParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        /// <summary>
        /// Serializes only the destroyed flag and current health; the maximum comes from the
        /// inspector on load.
        /// </summary>
        public override string OnSave()
        {
            return JsonUtility.ToJson(new HealthDestructibleData
            {
                isDestroyed = isDestroyed,
                currentHealth = currentHealth
            });
        }

        /// <summary>
        /// Empty data leaves the object in its Awake state. A parse failure logs a warning and also
        /// leaves the state untouched, because the fields are assigned only after FromJson
        /// succeeds.
        /// </summary>
        public override void OnLoad(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            try
            {
                HealthDestructibleData saveData = JsonUtility.FromJson<HealthDestructibleData>(data);
                isDestroyed = saveData.isDestroyed;
                currentHealth = saveData.currentHealth;
            }
            catch (System.Exception exception)
            {
                Debug.LogWarning($"[{nameof(HealthDestructibleObject)}] Failed to load save data for '{name}': {exception.Message}", this);
                return;
            }

            // A destroyed object is restored straight into its broken state without replaying
            // effects, loot or another save.
            if (isDestroyed)
            {
                SetDestroyed();
                return;
            }

            // Out-of-range health is reset to full; for example, saved health 5 with maxHealth now
            // 3 becomes 3, and saved 0 on a live object becomes 3.
            if (currentHealth <= 0f || currentHealth > maxHealth)
            {
                InitializeHealth();
            }
        }

        /// <summary>
        /// Example: health 3 and damage 1 leave 2 and save; a later hit of 2.5 clamps health to 0
        /// and starts destruction. Destroyed objects ignore damage, and negative damage counts as
        /// 0.
        /// </summary>
        private void DamageObject(float damage)
        {
            if (isDestroyed)
            {
                return;
            }

            // Guards against a live object left at zero health, which would otherwise break on any
            // hit, even a zero-damage one.
            if (currentHealth <= 0f)
            {
                InitializeHealth();
            }

            currentHealth = Mathf.Max(0f, currentHealth - Mathf.Max(0f, damage));
            PlayHitFeedback();

            if (currentHealth <= 0f)
            {
                StartDestroySequence(ShouldExplode());
            }
            else
            {
                // Saving only happens when the persistence manager is the extended type; otherwise
                // damage is not persisted until some other save.
                var persistenceManager = MMPersistenceManager.Instance as MMPersistanceManagerExtended;
                if (persistenceManager != null) persistenceManager.SavePersistentObject(this);
            }
        }

        /// <summary>
        /// The running-routine check stops a second start from overlapping. isDestroyed is set and
        /// colliders are disabled right away, so no hits land during the explosion warning.
        /// SyncTransforms pushes the collider change to the physics engine immediately.
        /// </summary>
        private void StartDestroySequence(bool explode)
        {
            if (_destroyRoutine != null)
            {
                return;
            }

            isDestroyed = true;
            currentHealth = 0f;
            _processedAttackColliders.Clear();
            SetCollidersEnabled(false);
            Physics2D.SyncTransforms();
            _destroyRoutine = StartCoroutine(DestroySequenceCo(explode));
        }

        /// <summary>
        /// With an explosion, the hit shake is stopped so the warning shake starts from the rest
        /// position. The warning runs to completion before the blast. Both paths end in Shatter,
        /// after which the routine handle is cleared.
        /// </summary>
        private IEnumerator DestroySequenceCo(bool explode)
        {
            if (explode)
            {
                StopShakeFeedback();
                PlayWarningSmoke();
                yield return PlayWarningShake();
                Explode();
            }

            Shatter();
            _destroyRoutine = null;
        }

        /// <summary>
        /// The explosionChance &gt; 0 test matters because Random.value can return 0, which would
        /// otherwise pass a zero chance.
        /// </summary>
        private bool ShouldExplode()
        {
            return canExplode && explosionChance > 0f && Random.value <= explosionChance;
        }

        /// <summary>
        /// Smoke only stops emitting, so existing puffs fade out. Explosion particles are cleared
        /// and restarted so a replay after Restart starts fresh, and player damage is applied last.
        /// </summary>
        private void Explode()
        {
            if (warningSmokeParticles != null)
            {
                warningSmokeParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }

            if (explosionParticles != null)
            {
                explosionParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                explosionParticles.Play(true);
            }

            if (explosionFeedback != null)
            {
                explosionFeedback.PlayFeedbacks(transform.position, 1f, false);
            }

            if (audioSource != null && explosionClip != null)
            {
                audioSource.PlayOneShot(explosionClip);
            }

            DamagePlayersInBlastRadius();
        }

        /// <summary>
        /// Each player with live health within blastRadius takes blastDamage once, pushed in the
        /// direction from this object to the player. Dead players, missing health and out-of-range
        /// players are skipped.
        /// </summary>
        private void DamagePlayersInBlastRadius()
        {
            if (blastRadius <= 0f || blastDamage <= 0f)
            {
                return;
            }

            if (LevelManager.Instance == null || LevelManager.Instance.Players == null)
            {
                return;
            }

            for (int i = 0; i < LevelManager.Instance.Players.Count; i++)
            {
                Character character = LevelManager.Instance.Players[i];
                if (character == null)
                {
                    continue;
                }

                // Falls back to searching children when the Character has no Health reference
                // assigned.
                Health health = character.CharacterHealth != null ? character.CharacterHealth : character.GetComponentInChildren<Health>();
                if (health == null || health.CurrentHealth <= 0f)
                {
                    continue;
                }

                float distance = Vector2.Distance(transform.position, character.transform.position);
                if (distance > blastRadius)
                {
                    continue;
                }

                Vector3 direction = (character.transform.position - transform.position).normalized;
                health.Damage(blastDamage, gameObject, 0f, blastInvincibilityDuration, direction);
            }
        }

        /// <summary>
        /// The sprite is copied onto the shatter particles before the sprite renderers are hidden,
        /// so the shards show what the object looked like. Loot and the save happen last, after all
        /// visuals have changed.
        /// </summary>
        private void Shatter()
        {
            if (shatterParticles != null)
            {
                ApplySpriteToParticles();
                MatchParticleSorting();
            }

            SetSpriteRendererEnabled(false);
            SetLightsEnabled(false);
            DestroyBlobShadow();
            Physics2D.SyncTransforms();

            if (shatterParticles != null)
            {
                shatterParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                shatterParticles.Play(true);
            }

            if (destroyFeedback != null)
            {
                destroyFeedback.PlayFeedbacks(transform.position, 1f, false);
            }

            if (audioSource != null && destroyClip != null)
            {
                audioSource.PlayOneShot(destroyClip);
            }

            SpawnLoot();
            var persistenceManager = MMPersistenceManager.Instance as MMPersistanceManagerExtended;
            if (persistenceManager != null) persistenceManager.SavePersistentObject(this);
        }

        /// <summary>
        /// Example: DamageOnTouch min 2, max 5 gives a random float from 2 to 5. Min 4 with max 2
        /// raises max to 4, giving a fixed 4. A max of 0 falls through to fallbackDamagePerHit.
        /// </summary>
        private float GetAttackDamage(Collider2D attackCollider)
        {
            if (useAttackDamage)
            {
                DamageOnTouch damageOnTouch = attackCollider.GetComponent<DamageOnTouch>();
                if (damageOnTouch != null)
                {
                    float minDamage = Mathf.Max(0f, damageOnTouch.MinDamageCaused);
                    float maxDamage = Mathf.Max(minDamage, damageOnTouch.MaxDamageCaused);
                    if (maxDamage > 0f)
                    {
                        return Random.Range(minDamage, maxDamage);
                    }
                }
            }

            return Mathf.Max(0f, fallbackDamagePerHit);
        }

        /// <summary>
        /// Example: with the last accepted hit at time 10.0 and a 0.2 cooldown, the next hit is
        /// accepted from 10.2 onward, and only from a collider not still marked as processed.
        /// </summary>
        private bool CanRegisterHit(Collider2D attackCollider)
        {
            if (_processedAttackColliders.Contains(attackCollider))
            {
                return false;
            }

            return Time.time >= _lastAcceptedHitTime + Mathf.Max(0f, minimumSecondsBetweenHits);
        }

        private void RegisterHit(Collider2D attackCollider)
        {
            _processedAttackColliders.Add(attackCollider);
            _lastAcceptedHitTime = Time.time;
        }

        /// <summary>
        /// Accepts only hitboxes whose DamageOnTouch owner has a player Character somewhere up its
        /// hierarchy; enemy and ownerless damage is ignored.
        /// </summary>
        private bool IsAttackCollider(Collider2D other)
        {
            DamageOnTouch damageOnTouch = other.GetComponent<DamageOnTouch>();
            if (damageOnTouch == null || damageOnTouch.Owner == null)
            {
                return false;
            }

            Character owner = damageOnTouch.Owner.GetComponentInParent<Character>();
            return owner != null && owner.CharacterType == Character.CharacterTypes.Player;
        }

        /// <summary>
        /// Compares the tier of the attacker's equipped weapon, resolved through
        /// blacksmithSettings, with requiredWeaponLevel. An attacker without an equipped weapon is
        /// refused when a tier is required.
        /// </summary>
        private bool HasRequiredWeapon(Collider2D attackCollider)
        {
            if (requiredWeaponLevel <= 0)
            {
                return true;
            }

            if (blacksmithSettings == null)
            {
                Debug.LogWarning(
                    $"[{nameof(HealthDestructibleObject)}] '{name}' requires weapon tier {requiredWeaponLevel} but has no BlacksmithSettings assigned.",
                    this);
                return false;
            }

            DamageOnTouch damageOnTouch = attackCollider.GetComponent<DamageOnTouch>();
            if (damageOnTouch == null || damageOnTouch.Owner == null)
            {
                return false;
            }

            Character owner = damageOnTouch.Owner.GetComponentInParent<Character>();
            if (owner == null)
            {
                return false;
            }

            InventoryItem heldWeapon = GetEquippedWeapon(owner);
            if (heldWeapon == null)
            {
                return false;
            }

            int heldTier = blacksmithSettings.GetWeaponLevel(heldWeapon);
            return heldTier >= requiredWeaponLevel;
        }

        /// <summary>
        /// The equipped weapon is taken to be slot 0 of the weapon inventory. The inventory comes
        /// from the character's CharacterInventory ability, else from a lookup by name and the
        /// character's PlayerID.
        /// </summary>
        private InventoryItem GetEquippedWeapon(Character character)
        {
            if (character == null)
            {
                return null;
            }

            Inventory weaponInventory = character.FindAbility<CharacterInventory>()?.WeaponInventory;
            if (weaponInventory == null)
            {
                weaponInventory = Inventory.FindInventory(weaponInventoryName, character.PlayerID);
            }

            if (weaponInventory == null || weaponInventory.Content == null || weaponInventory.Content.Length == 0)
            {
                return null;
            }

            InventoryItem item = weaponInventory.Content[0];
            return InventoryItem.IsNull(item) ? null : item;
        }

        /// <summary>
        /// Lights and sprite renderers include inactive children, so toggling covers parts that are
        /// currently hidden.
        /// </summary>
        private void CacheReferences()
        {
            CacheColliders();
            _lights = GetComponentsInChildren<Light2D>(true);
            _spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
            _originalLocalPosition = transform.localPosition;
        }

        private void CacheColliders()
        {
            _collidersToToggle = GetComponents<Collider2D>();
        }

        /// <summary>
        /// A destroyed object is kept at 0; otherwise health is set to the clamped maximum.
        /// </summary>
        private void InitializeHealth()
        {
            maxHealth = Mathf.Max(1f, maxHealth);
            currentHealth = isDestroyed ? 0f : maxHealth;
        }

        /// <summary>
        /// Applies the broken state instantly with no particles, sound, loot or save, as used when
        /// loading a destroyed object.
        /// </summary>
        private void SetDestroyed()
        {
            StopDestroyRoutine();
            StopShakeFeedback();
            isDestroyed = true;
            currentHealth = 0f;
            SetSpriteRendererEnabled(false);
            SetCollidersEnabled(false);
            SetLightsEnabled(false);
            DestroyBlobShadow();
        }

        /// <summary>
        /// Both particle and feedback effects restart on every hit. The shake is skipped when its
        /// duration or strength is not positive.
        /// </summary>
        private void PlayHitFeedback()
        {
            if (hitParticles != null)
            {
                hitParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                hitParticles.Play(true);
            }

            if (hitFeedback != null)
            {
                hitFeedback.PlayFeedbacks(transform.position, 1f, false);
            }

            if (hitShakeDuration <= 0f || hitShakeStrength <= 0f)
            {
                return;
            }

            StartShake(hitShakeDuration, hitShakeStrength, hitShakeVibrato);
        }

        /// <summary>
        /// The warning sound plays whether or not smoke particles are assigned.
        /// </summary>
        private void PlayWarningSmoke()
        {
            if (warningSmokeParticles == null)
            {
                PlayExplosionWarningAudio();
                return;
            }

            warningSmokeParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            warningSmokeParticles.Play(true);
            PlayExplosionWarningAudio();
        }

        private void PlayExplosionWarningAudio()
        {
            if (audioSource != null && explosionWarningClip != null)
            {
                audioSource.PlayOneShot(explosionWarningClip);
            }
        }

        /// <summary>
        /// A zero duration lets the explosion happen in the same frame. A zero strength still waits
        /// the full duration, without moving the object.
        /// </summary>
        private IEnumerator PlayWarningShake()
        {
            if (explosionWarningDuration <= 0f)
            {
                yield break;
            }

            if (warningShakeStrength <= 0f)
            {
                yield return new WaitForSeconds(explosionWarningDuration);
                yield break;
            }

            yield return ShakeCo(explosionWarningDuration, warningShakeStrength, warningShakeVibrato);
        }

        /// <summary>
        /// A running shake is stopped and the position restored first, so a new shake never offsets
        /// from an already displaced position.
        /// </summary>
        private void StartShake(float duration, float strength, int vibrato)
        {
            if (_shakeCoroutine != null)
            {
                StopCoroutine(_shakeCoroutine);
                RestoreOriginalPosition();
            }

            _shakeCoroutine = StartCoroutine(ShakeCo(duration, strength, vibrato));
        }

        /// <summary>
        /// The offset shrinks linearly to zero, and y oscillates 1.37 times faster than x so the
        /// motion is not a straight line. Example: duration 0.12, strength 0.04, vibrato 8 at
        /// elapsed 0.06 gives a wave of about 3.02 rad and half strength, so each axis moves at
        /// most 0.02.
        /// </summary>
        private IEnumerator ShakeCo(float duration, float strength, int vibrato)
        {
            float elapsed = 0f;
            int safeVibrato = Mathf.Max(1, vibrato);

            while (elapsed < duration)
            {
                float normalizedTime = duration > 0f ? elapsed / duration : 1f;
                float remainingStrength = 1f - normalizedTime;
                float wave = elapsed * safeVibrato * Mathf.PI * 2f;
                Vector3 offset = new Vector3(Mathf.Sin(wave), Mathf.Cos(wave * 1.37f), 0f) * strength * remainingStrength;
                transform.localPosition = _originalLocalPosition + offset;
                elapsed += Time.deltaTime;
                yield return null;
            }

            // The rest position is restored at the end because the last frame still holds a small
            // offset.
            RestoreOriginalPosition();
            if (_shakeCoroutine != null)
            {
                _shakeCoroutine = null;
            }
        }

        /// <summary>
        /// Restores the rest position even when no shake was running.
        /// </summary>
        private void StopShakeFeedback()
        {
            if (_shakeCoroutine != null)
            {
                StopCoroutine(_shakeCoroutine);
                _shakeCoroutine = null;
            }

            RestoreOriginalPosition();
        }

        private void RestoreOriginalPosition()
        {
            transform.localPosition = _originalLocalPosition;
        }

        /// <summary>
        /// Clears the handle so StartDestroySequence can run again after Restart.
        /// </summary>
        private void StopDestroyRoutine()
        {
            if (_destroyRoutine == null)
            {
                return;
            }

            StopCoroutine(_destroyRoutine);
            _destroyRoutine = null;
        }

        /// <summary>
        /// Shards use the sprite's sorting layer one order higher, so they draw in front of where
        /// the object stood.
        /// </summary>
        private void MatchParticleSorting()
        {
            if (spriteRenderer == null || shatterParticles == null)
            {
                return;
            }

            ParticleSystemRenderer particleRenderer = shatterParticles.GetComponent<ParticleSystemRenderer>();
            if (particleRenderer == null)
            {
                return;
            }

            particleRenderer.sortingLayerID = spriteRenderer.sortingLayerID;
            particleRenderer.sortingOrder = spriteRenderer.sortingOrder + 1;
        }

        /// <summary>
        /// When the particle renderer has no material, one is built from the Sprites/Default
        /// shader; if that shader is not found, the particles keep their own look.
        /// </summary>
        private void ApplySpriteToParticles()
        {
            if (spriteRenderer == null || shatterParticles == null)
            {
                return;
            }

            Sprite sprite = spriteRenderer.sprite;
            if (sprite == null)
            {
                return;
            }

            ParticleSystemRenderer particleRenderer = shatterParticles.GetComponent<ParticleSystemRenderer>();
            if (particleRenderer == null)
            {
                return;
            }

            if (particleRenderer.sharedMaterial == null)
            {
                Shader shader = Shader.Find("Sprites/Default");
                if (shader == null)
                {
                    return;
                }

                particleRenderer.material = new Material(shader);
            }

            particleRenderer.material.mainTexture = sprite.texture;

            // Maps the sprite's atlas rectangle to UVs. Example: a 32x32 rect at (64, 0) in a
            // 256x128 texture gives offset (0.25, 0) and scale (0.125, 0.25).
            Rect spriteRect = sprite.textureRect;
            Vector2 textureSize = new Vector2(sprite.texture.width, sprite.texture.height);
            Vector2 offset = new Vector2(spriteRect.x / textureSize.x, spriteRect.y / textureSize.y);
            Vector2 scale = new Vector2(spriteRect.width / textureSize.x, spriteRect.height / textureSize.y);

            particleRenderer.material.mainTextureOffset = offset;
            particleRenderer.material.mainTextureScale = scale;
        }

        /// <summary>
        /// Only when this GameObject has no Collider2D at all does the serialized objectCollider
        /// get toggled instead.
        /// </summary>
        private void SetCollidersEnabled(bool enabled)
        {
            if (_collidersToToggle == null || _collidersToToggle.Length == 0)
            {
                CacheColliders();
            }

            if (_collidersToToggle != null && _collidersToToggle.Length > 0)
            {
                for (int i = 0; i < _collidersToToggle.Length; i++)
                {
                    if (_collidersToToggle[i] != null)
                    {
                        _collidersToToggle[i].enabled = enabled;
                    }
                }

                return;
            }

            if (objectCollider != null)
            {
                objectCollider.enabled = enabled;
            }
        }

        private void SetLightsEnabled(bool enabled)
        {
            if (_lights == null || _lights.Length == 0)
            {
                return;
            }

            for (int i = 0; i < _lights.Length; i++)
            {
                if (_lights[i] != null)
                {
                    _lights[i].enabled = enabled;
                }
            }
        }

        /// <summary>
        /// Re-enabling also reactivates a child named BlobShadow, because the blob shadow
        /// component's renderer is handled separately from the sprite renderers.
        /// </summary>
        private void SetSpriteRendererEnabled(bool enabled)
        {
            if (_spriteRenderers != null)
            {
                for (int i = 0; i < _spriteRenderers.Length; i++)
                {
                    if (_spriteRenderers[i] != null)
                    {
                        _spriteRenderers[i].enabled = enabled;
                    }
                }
            }

            BlobShadow blobShadow = GetComponent<BlobShadow>();
            if (blobShadow != null)
            {
                blobShadow.enabled = enabled;

                if (enabled)
                {
                    Transform childShadow = transform.Find("BlobShadow");
                    if (childShadow != null)
                    {
                        childShadow.gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the shadow's GameObject outright rather than hiding it. Destroy is used in play
        /// mode and DestroyImmediate in the editor, where the context menu can run this outside
        /// play.
        /// </summary>
        private void DestroyBlobShadow()
        {
            BlobShadow blobShadow = GetComponent<BlobShadow>();
            if (blobShadow == null)
            {
                return;
            }

            if (blobShadow.ShadowRenderer != null)
            {
                GameObject shadowObject = blobShadow.ShadowRenderer.gameObject;
                if (Application.isPlaying)
                {
                    Destroy(shadowObject);
                }
                else
                {
                    DestroyImmediate(shadowObject);
                }
            }

            blobShadow.enabled = false;
        }

        /// <summary>
        /// At most one prefab is spawned per destruction, at this object's position. A
        /// LootDropBounce is added when the prefab lacks one so every drop gets the bounce.
        /// </summary>
        private void SpawnLoot()
        {
            if (lootTable == null)
            {
                return;
            }

            GameObject lootPrefab = lootTable.GetRandomLoot();
            if (lootPrefab == null)
            {
                return;
            }

            GameObject spawnedLoot = Instantiate(lootPrefab, transform.position, Quaternion.identity);
            Vector2 dropDirection = GetDropDirection();
            LootDropBounce dropBounce = spawnedLoot.GetComponent<LootDropBounce>();
            if (dropBounce == null)
            {
                dropBounce = spawnedLoot.AddComponent<LootDropBounce>();
            }

            dropBounce.PlayDrop(dropDirection);
        }

        /// <summary>
        /// Example: object at (2, 0), first player at (0, 0) and random direction (0, 1) give (1,
        /// 0.35), normalized to about (0.944, 0.330).
        /// </summary>
        private Vector2 GetDropDirection()
        {
            Vector2 randomDirection = Random.insideUnitCircle.normalized;
            // Random.insideUnitCircle can return the zero vector, which stays zero after
            // normalizing, so a fixed direction replaces it.
            if (randomDirection == Vector2.zero)
            {
                randomDirection = Vector2.right;
            }

            if (LevelManager.Instance == null || LevelManager.Instance.Players == null || LevelManager.Instance.Players.Count == 0)
            {
                return randomDirection;
            }

            Character player = LevelManager.Instance.Players[0];
            if (player == null)
            {
                return randomDirection;
            }

            Vector2 awayFromPlayer = ((Vector2)transform.position - (Vector2)player.transform.position).normalized;
            // An object exactly on the player's position has no away direction, so the random one
            // is used alone.
            if (awayFromPlayer == Vector2.zero)
            {
                awayFromPlayer = randomDirection;
            }

            return (awayFromPlayer + (randomDirection * 0.35f)).normalized;
        }
    }
}
