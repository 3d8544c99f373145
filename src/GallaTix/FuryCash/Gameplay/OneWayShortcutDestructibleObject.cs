/*
 * Implements a breakable barrier that the player's attacks wear down until it opens a shortcut,
 * with an optional allowed side and a minimum weapon tier. OnTriggerEnter2D passes each contact
 * through a chain of gates: a player-owned DamageOnTouch, contact with the target trigger, the
 * allowed side, the weapon tier, then per-collider and time throttling. Only then does
 * DamageShortcut lower the health. At zero it calls OpenShortcut, which hides or destroys the
 * barrier roots, disables the attack colliders, activates the teleporters, plays particles,
 * feedback and audio, spawns loot and saves. OnSave and OnLoad round-trip isOpened and
 * currentHealth as JSON, and ApplySavedState rebuilds the visuals without replaying effects or
 * loot. The component arrays cached by CacheReferences drive every enable, disable and shake step,
 * so they must be filled before any of those run.
 */
using MoreMountains.Feedbacks;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Persistent through MMPersistentBase; its saved state is only the opened flag and the
    /// remaining health, and everything else is rebuilt from the inspector setup.
    /// </summary>
    public class OneWayShortcutDestructibleObject : MMPersistentBase
    {
        /// <summary>
        /// Names the side the attacking character must stand on, measured from this object; Any
        /// skips the side check entirely.
        /// </summary>
        public enum OpeningSide
        {
            Any,
            Left,
            Right,
            Up,
            Down
        }

        /// <summary>
        /// Deactivate hides the barrier roots and lets Restart bring them back; Destroy removes
        /// them, and only in play mode.
        /// </summary>
        public enum BarrierOpenMode
        {
            Deactivate,
            Destroy
        }

        [Header("Shortcut")]
        [Tooltip("Child roots that visually and physically block the shortcut while it is closed.")]
        [SerializeField] private GameObject[] barrierObjects;
        /// <summary>
        /// Outside play mode, Destroy behaves like Deactivate, because OpenBarrier and
        /// SetBarrierClosed only honour it when Application.isPlaying is true.
        /// </summary>
        [SerializeField] private BarrierOpenMode barrierOpenMode = BarrierOpenMode.Deactivate;
        [Tooltip("Teleporters or room-connection helpers that should become available after the barrier opens.")]
        [SerializeField] private GameObject[] teleportersToActivate;
        /// <summary>
        /// Read in Awake while the shortcut is closed, and in ApplySavedState, where closed
        /// shortcuts get teleporters active exactly when this is false.
        /// </summary>
        [SerializeField] private bool deactivateTeleportersOnStart = true;

        [Header("One Way Opening")]
        [SerializeField] private OpeningSide allowedOpeningSide = OpeningSide.Any;
        [Tooltip("When enabled, Left/Right/Up/Down are evaluated in this object's local space.")]
        [SerializeField] private bool useLocalOpeningSide = true;
        /// <summary>
        /// Dead zone around the centre axis. With Right and 0.05, an attacker at relative x = 0.03
        /// is rejected and one at x = 0.06 is accepted.
        /// </summary>
        [SerializeField] private float sideTolerance = 0.05f;

        [Header("Combat")]
        [SerializeField] private bool openOnAttack = true;

        [Header("Loot")]
        [SerializeField] private LootTableSO lootTable;

        [Header("Health")]
        [SerializeField] private float maxHealth = 3f;
        /// <summary>
        /// Negative values are clamped to zero, so such a hit still plays feedback but removes no
        /// health.
        /// </summary>
        [SerializeField] private float fallbackDamagePerHit = 1f;
        /// <summary>
        /// CanRegisterHit compares Time.time with the last accepted hit plus this value, and
        /// negatives count as zero. With 0.2, hits accepted at 1.00 s and attempted at 1.15 s are
        /// refused, and one at 1.21 s passes.
        /// </summary>
        [Tooltip("Prevents one weapon swing from being counted once per barrier child collider.")]
        [SerializeField] private float minimumSecondsBetweenHits = 0.2f;

        [Header("Components")]
        [SerializeField] private SpriteRenderer particleSpriteSource;
        /// <summary>
        /// When set, it is the only collider toggled as the attack target and the one IsTouching is
        /// checked against. When null, every Collider2D on this GameObject is used and any player
        /// contact counts as a hit.
        /// </summary>
        [SerializeField] private Collider2D attackTriggerCollider;
        [SerializeField] private ParticleSystem shatterParticles;
        [Tooltip("When disabled, every valid hit uses Fallback Damage Per Hit. This is useful when Max Health should mean number of hits.")]
        [SerializeField] private bool useAttackDamage = false;
        [SerializeField] private MMFeedbacks hitFeedback;

        [Header("Hit Feedback")]
        [SerializeField] private float hitShakeDuration = 0.12f;
        [SerializeField] private float hitShakeStrength = 0.04f;
        /// <summary>
        /// Oscillations per second in ShakeBarrierCo; values below 1 are raised to 1.
        /// </summary>
        [SerializeField] private int hitShakeVibrato = 8;

        [Header("Weapon Requirement")]
        [Tooltip("Minimum weapon tier required to open this shortcut. Any equipped weapon at this tier or higher will qualify. Pick '0 - Any' to disable the requirement.")]
        [WeaponLevel]
        [SerializeField] private int requiredWeaponLevel = 0;
        /// <summary>
        /// Only consulted when the character's CharacterInventory gives no weapon inventory; the
        /// lookup also uses the character's PlayerID.
        /// </summary>
        [SerializeField] private string weaponInventoryName = "KoalaWeaponInventory";
        [Tooltip("Used to resolve the tier (weaponLevel) of each equipped weapon at runtime.")]
        [SerializeField] private BlacksmithSettingsSO blacksmithSettings;

        [Header("Feedbacks")]
        [SerializeField] private MMFeedbacks openFeedback;

        [Header("Audio")]
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip openClip;

        [Header("Debug")]
        [MMReadOnly]
        [SerializeField] private bool isOpened = false;
        [MMReadOnly]
        [SerializeField] private float currentHealth;

        /// <summary>
        /// Maps each collider found under a barrier root, inactive ones included, to that root's
        /// index in barrierObjects. GetTouchedBarrierIndices uses it to pick which roots to shake.
        /// A collider under more than one root keeps the last index written.
        /// </summary>
        private Dictionary<Collider2D, int> _barrierIndexByCollider = new Dictionary<Collider2D, int>();
        /// <summary>
        /// A collider that has scored a hit stays in this set, and cannot score again, until
        /// OnTriggerExit2D, OpenShortcut or Restart removes it.
        /// </summary>
        private readonly HashSet<Collider2D> _processedAttackColliders = new HashSet<Collider2D>();
        private Collider2D[] _attackColliders;
        private Collider2D[] _barrierColliders;
        private Light2D[] _barrierLights;
        private SpriteRenderer[] _barrierSpriteRenderers;
        /// <summary>
        /// Local positions captured at cache time, aligned by index with barrierObjects; shake
        /// offsets are added to these and restored from them.
        /// </summary>
        private Vector3[] _barrierOriginalLocalPositions;
        private Coroutine _shakeCoroutine;
        /// <summary>
        /// Starts at negative infinity so the first hit always passes the time gate.
        /// </summary>
        private float _lastAcceptedHitTime = float.NegativeInfinity;

        /// <summary>
        /// References are cached before health is set up so that the arrays exist for later
        /// toggling. Teleporters are hidden only for a shortcut that starts closed.
        /// </summary>
        private void Awake()
        {
            ValidateGuid();
            CacheReferences();
            InitializeHealth();

            if (!isOpened && deactivateTeleportersOnStart)
            {
                SetTeleportersActive(false);
            }
        }

        /// <summary>
        /// Re-caches in the editor so the cached arrays and the default particle sprite follow
        /// inspector edits to barrierObjects.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();
            CacheReferences();
        }

        /// <summary>
        /// The gates run in order, and the first failure ends the call. Only a contact that clears
        /// all of them registers a hit and deals damage.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!openOnAttack || isOpened || other == null)
            {
                return;
            }

            if (!IsAttackCollider(other))
            {
                return;
            }

            // A player swing that reaches the barrier but not the target trigger still shakes the
            // barrier roots it touches, as feedback only. If it touches none, every root shakes.
            // No damage is dealt and no side or weapon check applies.
            if (!IsHitTargetContact(other))
            {
                PlayHitFeedback(GetTouchedBarrierIndices(other));
                return;
            }

            // Failing the side or weapon check plays nothing at all, unlike the target-contact
            // case above.
            if (!IsAttackFromAllowedSide(other))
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

            // The hit is recorded before damage so the collider and timestamp are already blocked
            // if DamageShortcut opens the shortcut or saves.
            RegisterHit(other);
            DamageShortcut(GetAttackDamage(other));
        }

        /// <summary>
        /// Releasing the collider here lets the same weapon collider score again on its next entry.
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
        /// Runs only once per closed state. The particle sprite and sorting are copied before
        /// OpenBarrier, because the source renderer may belong to a barrier root about to be hidden
        /// or destroyed.
        /// </summary>
        [ContextMenu("Open Shortcut")]
        public void OpenShortcut()
        {
            if (isOpened)
            {
                return;
            }

            isOpened = true;
            currentHealth = 0f;

            if (shatterParticles != null)
            {
                ApplySpriteToParticles();
                MatchParticleSorting();
            }

            OpenBarrier();
            SetAttackCollidersEnabled(false);
            SetTeleportersActive(true);
            _processedAttackColliders.Clear();
            DestroyBlobShadow();
            // Pushes the transform changes made by the shake reset into the 2D physics world at
            // once rather than at the next simulation step.
            Physics2D.SyncTransforms();

            if (shatterParticles != null)
            {
                // Stopping and clearing before Play restarts the burst from empty even if a
                // previous emission is still alive.
                shatterParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                shatterParticles.Play(true);
            }

            if (openFeedback != null)
            {
                openFeedback.PlayFeedbacks(transform.position, 1.0f, false);
            }

            if (audioSource != null && openClip != null)
            {
                audioSource.PlayOneShot(openClip);
            }

            // Loot spawns only here, so a shortcut restored as opened through OnLoad drops nothing
            // again.
            SpawnLoot();
            // The save happens only when the active persistence manager is the extended type;
            // otherwise the opened state is not written here.
            var persistenceManager = MMPersistenceManager.Instance as MMPersistanceManagerExtended;
            if (persistenceManager != null) persistenceManager.SavePersistentObject(this);
        }

        [ContextMenu("Reset Shortcut")]
        public void Restart()
        {
            isOpened = false;
            // Same lower bound as InitializeHealth, without writing maxHealth.
            currentHealth = Mathf.Max(1f, maxHealth);
            CacheReferences();
            SetBarrierClosed();
            SetAttackCollidersEnabled(true);
            SetTeleportersActive(false);
            _processedAttackColliders.Clear();
            _lastAcceptedHitTime = float.NegativeInfinity;
        }

        /// <summary>
        /// Serializes only the opened flag and the current health, so a reload resumes a partly
        /// damaged barrier.
        /// </summary>
        public override string OnSave()
        {
            OneWayShortcutDestructibleData data = new OneWayShortcutDestructibleData();
            data.isOpened = isOpened;
            data.currentHealth = currentHealth;

            return JsonUtility.ToJson(data);
        }

        /// <summary>
        /// Empty data leaves the current state untouched. Data that cannot be parsed logs a warning
        /// and returns before ApplySavedState, so the visuals keep their current state.
        /// </summary>
        public override void OnLoad(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            try
            {
                OneWayShortcutDestructibleData savedData = JsonUtility.FromJson<OneWayShortcutDestructibleData>(data);
                isOpened = savedData.isOpened;
                currentHealth = savedData.currentHealth;
            }
            catch (Exception exception)
            {
                Debug.LogWarning($"[{nameof(OneWayShortcutDestructibleObject)}] Failed to load save data for '{name}': {exception.Message}", this);
                return;
            }

            ApplySavedState();
        }

        /// <summary>
        /// With maxHealth 3 and fallback damage 1, health goes 3, 2, 1, then 0, and the third
        /// accepted hit opens the shortcut. A closed shortcut holding zero health is first refilled
        /// to max, so a stray zero cannot make the next hit open it.
        /// </summary>
        private void DamageShortcut(float damage)
        {
            if (isOpened)
            {
                return;
            }

            if (currentHealth <= 0f)
            {
                InitializeHealth();
            }

            // Damage is clamped to be non-negative and health to be no lower than zero.
            currentHealth = Mathf.Max(0f, currentHealth - Mathf.Max(0f, damage));
            // Called without indices, so a damaging hit shakes every barrier root.
            PlayHitFeedback();

            if (currentHealth <= 0f)
            {
                OpenShortcut();
            }
            else
            {
                // Intermediate health is saved here; the opening save happens inside OpenShortcut.
                var persistenceManager = MMPersistenceManager.Instance as MMPersistanceManagerExtended;
                if (persistenceManager != null) persistenceManager.SavePersistentObject(this);
            }
        }

        /// <summary>
        /// With no target trigger assigned, any contact counts. A disabled or inactive trigger
        /// counts as no contact, which is also what happens after OpenShortcut disables it.
        /// </summary>
        private bool IsHitTargetContact(Collider2D attackCollider)
        {
            if (attackTriggerCollider == null)
            {
                return true;
            }

            return attackTriggerCollider.enabled
                && attackTriggerCollider.gameObject.activeInHierarchy
                && attackTriggerCollider.IsTouching(attackCollider);
        }

        /// <summary>
        /// Two gates must both pass: the collider has not already scored during this contact, and
        /// the minimum spacing since the last accepted hit has elapsed across all colliders.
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
        /// An opened state repeats the structural steps of OpenShortcut without particles,
        /// feedback, audio, loot or a save. A closed state with zero health is refilled, then the
        /// barrier is closed and the teleporters follow deactivateTeleportersOnStart.
        /// </summary>
        private void ApplySavedState()
        {
            if (isOpened)
            {
                OpenBarrier();
                SetAttackCollidersEnabled(false);
                SetTeleportersActive(true);
                DestroyBlobShadow();
                return;
            }

            if (currentHealth <= 0f)
            {
                InitializeHealth();
            }

            SetBarrierClosed();
            SetAttackCollidersEnabled(true);
            SetTeleportersActive(!deactivateTeleportersOnStart);
        }

        /// <summary>
        /// Accepts a collider only if it carries a DamageOnTouch whose Owner sits under a Character
        /// of type Player, so attacks owned by enemies or other characters are ignored.
        /// </summary>
        private bool IsAttackCollider(Collider2D other)
        {
            DamageOnTouch damageOnTouch = other.GetComponent<DamageOnTouch>();

            if (damageOnTouch == null || damageOnTouch.Owner == null)
            {
                return false;
            }

            Character ownerCharacter = damageOnTouch.Owner.GetComponentInParent<Character>();

            return ownerCharacter != null
                && ownerCharacter.CharacterType == Character.CharacterTypes.Player;
        }

        /// <summary>
        /// Measures from the attacking character's transform, not from the weapon collider. In
        /// local mode, InverseTransformPoint applies this object's rotation and scale, so the
        /// tolerance is in local units. For Left, a player at local x = -0.5 passes because -0.5
        /// &lt; -0.05.
        /// </summary>
        private bool IsAttackFromAllowedSide(Collider2D attackCollider)
        {
            if (allowedOpeningSide == OpeningSide.Any)
            {
                return true;
            }

            Transform attackOwnerTransform = GetAttackOwnerTransform(attackCollider);

            if (attackOwnerTransform == null)
            {
                // An attack with no resolvable owner fails any side restriction.
                return false;
            }

            Vector3 relativePosition = useLocalOpeningSide
                ? transform.InverseTransformPoint(attackOwnerTransform.position)
                : attackOwnerTransform.position - transform.position;

            switch (allowedOpeningSide)
            {
                case OpeningSide.Left:
                    return relativePosition.x < -sideTolerance;

                case OpeningSide.Right:
                    return relativePosition.x > sideTolerance;

                case OpeningSide.Up:
                    return relativePosition.y > sideTolerance;

                case OpeningSide.Down:
                    return relativePosition.y < -sideTolerance;

                default:
                    return true;
            }
        }

        /// <summary>
        /// Prefers the owning Character's transform, and otherwise uses the DamageOnTouch owner's
        /// own transform.
        /// </summary>
        private Transform GetAttackOwnerTransform(Collider2D attackCollider)
        {
            DamageOnTouch damageOnTouch = attackCollider.GetComponent<DamageOnTouch>();

            if (damageOnTouch == null || damageOnTouch.Owner == null)
            {
                return null;
            }

            Character ownerCharacter = damageOnTouch.Owner.GetComponentInParent<Character>();

            return ownerCharacter != null ? ownerCharacter.transform : damageOnTouch.Owner.transform;
        }

        /// <summary>
        /// With useAttackDamage on, a random value between the attack's minimum and maximum damage
        /// is used, after the maximum is raised to at least the minimum. Minimum 2 and maximum 1
        /// always yield 2. A non-positive maximum falls back to fallbackDamagePerHit.
        /// </summary>
        private float GetAttackDamage(Collider2D attackCollider)
        {
            if (useAttackDamage)
            {
                DamageOnTouch damageOnTouch = attackCollider.GetComponent<DamageOnTouch>();

                if (damageOnTouch != null)
                {
                    float minimumDamage = Mathf.Max(0f, damageOnTouch.MinDamageCaused);
                    float maximumDamage = Mathf.Max(minimumDamage, damageOnTouch.MaxDamageCaused);

                    if (maximumDamage > 0f)
                    {
                        return UnityEngine.Random.Range(minimumDamage, maximumDamage);
                    }
                }
            }

            return Mathf.Max(0f, fallbackDamagePerHit);
        }

        /// <summary>
        /// A required level of zero or less passes every weapon. Without blacksmithSettings, every
        /// qualifying hit logs a warning and is refused. Otherwise the tier that blacksmithSettings
        /// reports for the equipped weapon must be at least the requirement, so any higher tier
        /// also qualifies.
        /// </summary>
        private bool HasRequiredWeapon(Collider2D attackCollider)
        {
            if (requiredWeaponLevel <= 0)
            {
                return true;
            }

            if (blacksmithSettings == null)
            {
                Debug.LogWarning($"[{nameof(OneWayShortcutDestructibleObject)}] '{name}' requires weapon tier {requiredWeaponLevel} but has no BlacksmithSettings assigned.", this);
                return false;
            }

            DamageOnTouch damageOnTouch = attackCollider.GetComponent<DamageOnTouch>();

            if (damageOnTouch == null || damageOnTouch.Owner == null)
            {
                return false;
            }

            Character ownerCharacter = damageOnTouch.Owner.GetComponentInParent<Character>();

            if (ownerCharacter == null)
            {
                return false;
            }

            InventoryItem equippedWeapon = GetEquippedWeapon(ownerCharacter);

            if (equippedWeapon == null)
            {
                return false;
            }

            int weaponLevel = blacksmithSettings.GetWeaponLevel(equippedWeapon);

            return weaponLevel >= requiredWeaponLevel;
        }

        /// <summary>
        /// Returns the item in slot 0 of the weapon inventory, which is treated as the equipped
        /// weapon. A missing or empty inventory, or an empty slot per InventoryItem.IsNull, gives
        /// null, and HasRequiredWeapon then refuses the hit.
        /// </summary>
        private InventoryItem GetEquippedWeapon(Character character)
        {
            if (character == null)
            {
                return null;
            }

            CharacterInventory characterInventory = character.FindAbility<CharacterInventory>();
            Inventory weaponInventory = characterInventory?.WeaponInventory;

            if (weaponInventory == null)
            {
                weaponInventory = Inventory.FindInventory(weaponInventoryName, character.PlayerID);
            }

            if (weaponInventory == null || weaponInventory.Content == null || weaponInventory.Content.Length == 0)
            {
                return null;
            }

            InventoryItem equippedWeapon = weaponInventory.Content[0];

            return InventoryItem.IsNull(equippedWeapon) ? null : equippedWeapon;
        }

        /// <summary>
        /// The attack colliders are either the single assigned trigger or every Collider2D on this
        /// GameObject, not its children. The barrier component arrays include inactive children. An
        /// unassigned particleSpriteSource takes the first barrier sprite renderer found.
        /// </summary>
        private void CacheReferences()
        {
            _attackColliders = attackTriggerCollider != null
                ? new Collider2D[] { attackTriggerCollider }
                : GetComponents<Collider2D>();
            _barrierColliders = GetBarrierComponents<Collider2D>();
            CacheBarrierColliderIndexes();
            _barrierLights = GetBarrierComponents<Light2D>();
            _barrierSpriteRenderers = GetBarrierComponents<SpriteRenderer>();
            CacheBarrierOriginalPositions();

            if (particleSpriteSource == null
                && _barrierSpriteRenderers != null
                && _barrierSpriteRenderers.Length > 0)
            {
                particleSpriteSource = _barrierSpriteRenderers[0];
            }
        }

        /// <summary>
        /// Rebuilt from scratch on every cache so removed roots or colliders leave no stale
        /// entries; null roots keep their index slot but add nothing.
        /// </summary>
        private void CacheBarrierColliderIndexes()
        {
            _barrierIndexByCollider.Clear();

            if (barrierObjects == null)
            {
                return;
            }

            for (int barrierIndex = 0; barrierIndex < barrierObjects.Length; barrierIndex++)
            {
                if (barrierObjects[barrierIndex] == null)
                {
                    continue;
                }

                Collider2D[] barrierColliders = barrierObjects[barrierIndex].GetComponentsInChildren<Collider2D>(true);

                for (int colliderIndex = 0; colliderIndex < barrierColliders.Length; colliderIndex++)
                {
                    if (barrierColliders[colliderIndex] != null)
                    {
                        _barrierIndexByCollider[barrierColliders[colliderIndex]] = barrierIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Writes maxHealth back with a floor of 1. Health outside the range from just above zero
        /// to maxHealth is reset to max, while a loaded value inside it is kept, so 2 of 3 stays 2.
        /// An opened shortcut always holds zero.
        /// </summary>
        private void InitializeHealth()
        {
            maxHealth = Mathf.Max(1f, maxHealth);

            if (isOpened)
            {
                currentHealth = 0f;
            }
            else if (currentHealth <= 0f || currentHealth > maxHealth)
            {
                currentHealth = maxHealth;
            }
        }

        /// <summary>
        /// Null roots leave their slot at Vector3.zero; RestoreBarrierLocalPosition skips null
        /// roots, so those values are never applied.
        /// </summary>
        private void CacheBarrierOriginalPositions()
        {
            if (barrierObjects == null)
            {
                _barrierOriginalLocalPositions = Array.Empty<Vector3>();
                return;
            }

            _barrierOriginalLocalPositions = new Vector3[barrierObjects.Length];

            for (int i = 0; i < barrierObjects.Length; i++)
            {
                if (barrierObjects[i] != null)
                {
                    _barrierOriginalLocalPositions[i] = barrierObjects[i].transform.localPosition;
                }
            }
        }

        /// <summary>
        /// Flattens the matching components under every non-null root, inactive ones included, into
        /// one array; with no roots it returns an empty array rather than null.
        /// </summary>
        private T[] GetBarrierComponents<T>() where T : Component
        {
            if (barrierObjects == null || barrierObjects.Length == 0)
            {
                return Array.Empty<T>();
            }

            List<T> components = new List<T>();

            for (int i = 0; i < barrierObjects.Length; i++)
            {
                if (barrierObjects[i] == null)
                {
                    continue;
                }

                components.AddRange(barrierObjects[i].GetComponentsInChildren<T>(true));
            }

            return components.ToArray();
        }

        /// <summary>
        /// The shake is stopped first so every root is back at its original position before it is
        /// hidden or destroyed, and a later Restart in Deactivate mode shows the roots where they
        /// started.
        /// </summary>
        private void OpenBarrier()
        {
            StopShakeFeedback();

            if (barrierOpenMode == BarrierOpenMode.Destroy && Application.isPlaying)
            {
                DestroyBarrierObjects();
                return;
            }

            SetBarrierVisualsAndPhysics(false);
        }

        /// <summary>
        /// Roots are reactivated and moved back to their captured positions before their cached
        /// components are re-enabled.
        /// </summary>
        private void SetBarrierClosed()
        {
            if (barrierOpenMode == BarrierOpenMode.Destroy && Application.isPlaying)
            {
                return;
            }

            if (barrierObjects != null)
            {
                for (int i = 0; i < barrierObjects.Length; i++)
                {
                    if (barrierObjects[i] != null)
                    {
                        barrierObjects[i].SetActive(true);
                        RestoreBarrierLocalPosition(i);
                    }
                }
            }

            SetBarrierVisualsAndPhysics(true);
        }

        /// <summary>
        /// Toggles both the cached components and the roots' active state; components added under a
        /// root after the last CacheReferences are not in the arrays and are left as they are.
        /// </summary>
        private void SetBarrierVisualsAndPhysics(bool enabled)
        {
            SetComponentsEnabled(_barrierColliders, enabled);
            SetComponentsEnabled(_barrierLights, enabled);
            SetComponentsEnabled(_barrierSpriteRenderers, enabled);

            if (barrierObjects == null)
            {
                return;
            }

            for (int i = 0; i < barrierObjects.Length; i++)
            {
                if (barrierObjects[i] != null)
                {
                    barrierObjects[i].SetActive(enabled);
                }
            }
        }

        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame, and destroyed entries then compare
        /// equal to null, so later loops over barrierObjects skip them.
        /// </summary>
        private void DestroyBarrierObjects()
        {
            StopShakeFeedback();

            if (barrierObjects == null)
            {
                return;
            }

            for (int i = 0; i < barrierObjects.Length; i++)
            {
                if (barrierObjects[i] != null)
                {
                    Destroy(barrierObjects[i]);
                }
            }
        }

        /// <summary>
        /// Returns the distinct root indices whose enabled barrier colliders touch the attack
        /// collider, skipping the target trigger itself. Touching two colliders under root 1 and
        /// one under root 3 gives [1, 3]. No touches give null, which PlayHitFeedback treats as
        /// shake everything.
        /// </summary>
        private int[] GetTouchedBarrierIndices(Collider2D attackCollider)
        {
            if (attackCollider == null || _barrierColliders == null || _barrierColliders.Length == 0)
            {
                return null;
            }

            List<int> barrierIndices = null;

            for (int i = 0; i < _barrierColliders.Length; i++)
            {
                Collider2D barrierCollider = _barrierColliders[i];

                if (barrierCollider == null
                    || barrierCollider == attackTriggerCollider
                    || !barrierCollider.enabled
                    || !barrierCollider.IsTouching(attackCollider)
                    || !_barrierIndexByCollider.TryGetValue(barrierCollider, out int barrierIndex))
                {
                    continue;
                }

                if (barrierIndices == null)
                {
                    barrierIndices = new List<int>();
                }

                if (!barrierIndices.Contains(barrierIndex))
                {
                    barrierIndices.Add(barrierIndex);
                }
            }

            return barrierIndices == null || barrierIndices.Count == 0 ? null : barrierIndices.ToArray();
        }

        /// <summary>
        /// A running shake is stopped and all roots are restored first; otherwise a root left out
        /// of the new shake would stay displaced at its last offset.
        /// </summary>
        private void PlayHitFeedback(int[] barrierIndicesToShake = null)
        {
            if (hitFeedback != null)
            {
                hitFeedback.PlayFeedbacks(transform.position, 1.0f, false);
            }

            if (hitShakeDuration <= 0f || hitShakeStrength <= 0f)
            {
                return;
            }

            if (_shakeCoroutine != null)
            {
                StopCoroutine(_shakeCoroutine);
                RestoreBarrierLocalPositions();
            }

            _shakeCoroutine = StartCoroutine(ShakeBarrierCo(barrierIndicesToShake));
        }

        /// <summary>
        /// Amplitude fades linearly to zero over the duration. With duration 0.12 and strength
        /// 0.04, at 0.06 s the falloff is 0.5 and the offset radius is 0.02. Adding the root index
        /// to the angle puts roots out of phase, and the 1.37 factor on y keeps the path from being
        /// a circle.
        /// </summary>
        private IEnumerator ShakeBarrierCo(int[] barrierIndicesToShake)
        {
            if (barrierObjects == null || _barrierOriginalLocalPositions == null)
            {
                _shakeCoroutine = null;
                yield break;
            }

            float elapsed = 0f;
            int vibrato = Mathf.Max(1, hitShakeVibrato);

            while (elapsed < hitShakeDuration)
            {
                float normalizedTime = elapsed / hitShakeDuration;
                float falloff = 1f - normalizedTime;

                for (int i = 0; i < barrierObjects.Length; i++)
                {
                    if (!ShouldShakeBarrierIndex(i, barrierIndicesToShake)
                        || barrierObjects[i] == null
                        || i >= _barrierOriginalLocalPositions.Length)
                    {
                        continue;
                    }

                    float angle = elapsed * vibrato * Mathf.PI * 2f + i;
                    Vector3 offset = new Vector3(
                        Mathf.Sin(angle),
                        Mathf.Cos(angle * 1.37f),
                        0f) * hitShakeStrength * falloff;

                    barrierObjects[i].transform.localPosition = _barrierOriginalLocalPositions[i] + offset;
                }

                // Scaled frame time drives the shake; after the loop, every root is put back and
                // the handle is cleared so the next hit can tell that no shake is running.
                elapsed += Time.deltaTime;
                yield return null;
            }

            RestoreBarrierLocalPositions();
            _shakeCoroutine = null;
        }

        /// <summary>
        /// A null or empty selection means every root shakes.
        /// </summary>
        private bool ShouldShakeBarrierIndex(int index, int[] barrierIndicesToShake)
        {
            if (barrierIndicesToShake == null || barrierIndicesToShake.Length == 0)
            {
                return true;
            }

            for (int i = 0; i < barrierIndicesToShake.Length; i++)
            {
                if (barrierIndicesToShake[i] == index)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Restores positions even when no shake is running, so it can be called unconditionally
        /// before opening.
        /// </summary>
        private void StopShakeFeedback()
        {
            if (_shakeCoroutine != null)
            {
                StopCoroutine(_shakeCoroutine);
                _shakeCoroutine = null;
            }

            RestoreBarrierLocalPositions();
        }

        private void RestoreBarrierLocalPositions()
        {
            if (barrierObjects == null)
            {
                return;
            }

            for (int i = 0; i < barrierObjects.Length; i++)
            {
                RestoreBarrierLocalPosition(i);
            }
        }

        /// <summary>
        /// Bounds are checked against both arrays because barrierObjects can change length after
        /// positions were cached.
        /// </summary>
        private void RestoreBarrierLocalPosition(int index)
        {
            if (barrierObjects == null || _barrierOriginalLocalPositions == null)
            {
                return;
            }

            if (index < 0 || index >= barrierObjects.Length || index >= _barrierOriginalLocalPositions.Length)
            {
                return;
            }

            if (barrierObjects[index] != null)
            {
                barrierObjects[index].transform.localPosition = _barrierOriginalLocalPositions[index];
            }
        }

        /// <summary>
        /// After opening, this disables the target trigger (or this object's colliders), which also
        /// makes IsHitTargetContact fail.
        /// </summary>
        private void SetAttackCollidersEnabled(bool enabled)
        {
            SetComponentsEnabled(_attackColliders, enabled);
        }

        /// <summary>
        /// Null entries are skipped, so an empty slot in the inspector list is harmless.
        /// </summary>
        private void SetTeleportersActive(bool active)
        {
            if (teleportersToActivate == null)
            {
                return;
            }

            for (int i = 0; i < teleportersToActivate.Length; i++)
            {
                if (teleportersToActivate[i] != null)
                {
                    teleportersToActivate[i].SetActive(active);
                }
            }
        }

        /// <summary>
        /// The three overloads below share one loop shape: null arrays and null entries are
        /// skipped, and every other component gets the requested enabled flag.
        /// </summary>
        private void SetComponentsEnabled(Light2D[] lights, bool enabled)
        {
            if (lights == null)
            {
                return;
            }

            for (int i = 0; i < lights.Length; i++)
            {
                if (lights[i] != null)
                {
                    lights[i].enabled = enabled;
                }
            }
        }

        private void SetComponentsEnabled(SpriteRenderer[] spriteRenderers, bool enabled)
        {
            if (spriteRenderers == null)
            {
                return;
            }

            for (int i = 0; i < spriteRenderers.Length; i++)
            {
                if (spriteRenderers[i] != null)
                {
                    spriteRenderers[i].enabled = enabled;
                }
            }
        }

        private void SetComponentsEnabled(Collider2D[] colliders, bool enabled)
        {
            if (colliders == null)
            {
                return;
            }

            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i] != null)
                {
                    colliders[i].enabled = enabled;
                }
            }
        }

        /// <summary>
        /// Uses the sprite's sorting layer and one order above it, so the shatter particles draw in
        /// front of the barrier art.
        /// </summary>
        private void MatchParticleSorting()
        {
            if (particleSpriteSource == null || shatterParticles == null)
            {
                return;
            }

            ParticleSystemRenderer particleRenderer = shatterParticles.GetComponent<ParticleSystemRenderer>();

            if (particleRenderer == null)
            {
                return;
            }

            particleRenderer.sortingLayerID = particleSpriteSource.sortingLayerID;
            particleRenderer.sortingOrder = particleSpriteSource.sortingOrder + 1;
        }

        /// <summary>
        /// When the renderer has no material, one is created from the Sprites/Default shader.
        /// Reading .material gives this renderer its own instance, so the texture changes do not
        /// touch a shared asset.
        /// </summary>
        private void ApplySpriteToParticles()
        {
            if (particleSpriteSource == null || shatterParticles == null)
            {
                return;
            }

            Sprite sprite = particleSpriteSource.sprite;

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
                Shader defaultSpriteShader = Shader.Find("Sprites/Default");

                if (defaultSpriteShader == null)
                {
                    return;
                }

                particleRenderer.material = new Material(defaultSpriteShader);
            }

            particleRenderer.material.mainTexture = sprite.texture;

            Rect spriteRect = sprite.textureRect;
            Vector2 textureSize = new Vector2(sprite.texture.width, sprite.texture.height);
            // Maps the particle UVs onto the sprite's rectangle inside its texture. A 32x32 sprite
            // at (64, 0) in a 128x128 texture gives offset (0.5, 0) and scale (0.25, 0.25).
            Vector2 offset = new Vector2(spriteRect.x / textureSize.x, spriteRect.y / textureSize.y);
            Vector2 scale = new Vector2(spriteRect.width / textureSize.x, spriteRect.height / textureSize.y);

            particleRenderer.material.mainTextureOffset = offset;
            particleRenderer.material.mainTextureScale = scale;
        }

        /// <summary>
        /// Spawns at most one loot prefab from the table at this object's position, adding a
        /// LootDropBounce if the prefab lacks one, and launches it away from the player.
        /// </summary>
        private void SpawnLoot()
        {
            if (lootTable == null)
            {
                return;
            }

            GameObject loot = lootTable.GetRandomLoot();

            if (loot == null)
            {
                return;
            }

            GameObject spawnedLoot = Instantiate(loot, transform.position, Quaternion.identity);
            Vector2 dropDirection = GetDropDirection();
            LootDropBounce lootDropBounce = spawnedLoot.GetComponent<LootDropBounce>();

            if (lootDropBounce == null)
            {
                lootDropBounce = spawnedLoot.AddComponent<LootDropBounce>();
            }

            lootDropBounce.PlayDrop(dropDirection);
        }

        /// <summary>
        /// Pushes loot away from the first listed player with random jitter weighted 0.35, then
        /// normalizes the result. A player directly left with a random direction of (0, 1) gives
        /// (1, 0.35), which is about (0.944, 0.330). Without a usable player, or standing exactly
        /// on this position, the random direction is used alone.
        /// </summary>
        private Vector2 GetDropDirection()
        {
            Vector2 randomDirection = UnityEngine.Random.insideUnitCircle.normalized;

            // A zero random vector cannot be normalized into a direction, so right is used
            // instead.
            if (randomDirection == Vector2.zero)
            {
                randomDirection = Vector2.right;
            }

            if (LevelManager.Instance == null
                || LevelManager.Instance.Players == null
                || LevelManager.Instance.Players.Count == 0)
            {
                return randomDirection;
            }

            Character player = LevelManager.Instance.Players[0];

            if (player == null)
            {
                return randomDirection;
            }

            Vector2 awayFromPlayer = ((Vector2)transform.position - (Vector2)player.transform.position).normalized;

            if (awayFromPlayer == Vector2.zero)
            {
                awayFromPlayer = randomDirection;
            }

            return (awayFromPlayer + randomDirection * 0.35f).normalized;
        }

        /// <summary>
        /// Removes the shadow object with Destroy in play mode and with DestroyImmediate in the
        /// editor, where the context-menu open can run. The BlobShadow component is disabled either
        /// way.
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
        /// Draws a one-unit green line toward the allowed opening side while the object is
        /// selected; nothing is drawn for Any.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (allowedOpeningSide == OpeningSide.Any)
            {
                return;
            }

            Vector3 directionVector = GetOpeningSideDirection();
            Vector3 fromPosition = transform.position;
            Vector3 toPosition = fromPosition + directionVector;

            Gizmos.color = Color.green;
            Gizmos.DrawLine(fromPosition, toPosition);
            Gizmos.DrawSphere(toPosition, 0.08f);
        }

        /// <summary>
        /// TransformDirection applies only this object's rotation, so the gizmo keeps unit length
        /// even when the object is scaled.
        /// </summary>
        private Vector3 GetOpeningSideDirection()
        {
            Vector3 localDirection;

            switch (allowedOpeningSide)
            {
                case OpeningSide.Left:
                    localDirection = Vector3.left;
                    break;

                case OpeningSide.Right:
                    localDirection = Vector3.right;
                    break;

                case OpeningSide.Up:
                    localDirection = Vector3.up;
                    break;

                case OpeningSide.Down:
                    localDirection = Vector3.down;
                    break;

                default:
                    localDirection = Vector3.zero;
                    break;
            }

            if (!useLocalOpeningSide)
            {
                return localDirection;
            }

            return transform.TransformDirection(localDirection);
        }
    }
}
