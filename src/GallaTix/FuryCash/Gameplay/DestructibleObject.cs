/*
 * A persistent breakable prop. When a DamageOnTouch collider owned by a Player character enters
 * its trigger, and that character's equipped weapon meets any required tier, Shatter runs. Shatter
 * hides the sprites, colliders, lights and blob shadow, plays particles, feedback and sound, drops
 * one random loot item and saves the object. OnSave and OnLoad store only the destroyed flag as
 * JSON. A load that reads true goes through SetDestroyed, which hides the same parts but plays no
 * effects and drops no loot. Awake caches the colliders, child lights and child sprite renderers
 * that the toggle helpers rely on.
 */
namespace GallaTix.FuryCash.Gameplay
{
    using MoreMountains.InventoryEngine;
    using MoreMountains.Tools;
    using MoreMountains.TopDownEngine;
    using MoreMountains.Feedbacks;
    using UnityEngine;

    public class DestructibleObject : MMPersistentBase
    {
        [Header("Loot")]
        [SerializeField] private LootTableSO lootTable;

        [Header("Combat")]
        [SerializeField] private bool destroyOnAttack = true;

        [Header("Components")]
        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] private Collider2D objectCollider;
        [SerializeField] private ParticleSystem shatterParticles;

        [Header("Weapon Requirement")]
        [Tooltip("Minimum weapon tier required to destroy this object. Any equipped weapon at this tier or higher will qualify. Pick '0 — Any' to disable the requirement.")]
        [WeaponLevel]
        [SerializeField] private int requiredWeaponLevel;

        [Tooltip("Used to resolve the tier (weaponLevel) of each equipped weapon at runtime.")]
        [SerializeField] private BlacksmithSettingsSO blacksmithSettings;

        [SerializeField] private string weaponInventoryName = "KoalaWeaponInventory";

        [Header("Feedbacks")]
        [SerializeField] private MMFeedbacks destroyFeedback;

        [Header("Audio")]
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip destroyClip;

        [Header("Debug")]
        [MMReadOnly]
        [SerializeField] private bool isDestroyed;

        /// <summary>
        /// Holds every Collider2D on this GameObject itself, not on its children. It is refreshed
        /// in Awake and OnValidate.
        /// </summary>
        private Collider2D[] _collidersToToggle;
        private UnityEngine.Rendering.Universal.Light2D[] _lights;
        private SpriteRenderer[] _spriteRenderers;

        private void Awake()
        {
            ValidateGuid();
            CacheColliders();

            // Passing true includes inactive children, so lights and sprites under disabled
            // children are toggled too.
            _lights        = GetComponentsInChildren<UnityEngine.Rendering.Universal.Light2D>(true);
            _spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
        }

        /// <summary>
        /// Re-caching here keeps the collider list in step with component edits made in the editor.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();
            CacheColliders();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The isDestroyed check stops a second shatter once the first has run.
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

            Shatter();
        }

        private bool HasRequiredWeapon(Collider2D attackCollider)
        {
            // A tier of 0 or below means there is no requirement, so any player attack breaks the
            // object.
            if (requiredWeaponLevel <= 0)
            {
                return true;
            }

            if (blacksmithSettings == null)
            {
                Debug.LogWarning($"[{nameof(DestructibleObject)}] '{name}' requires weapon tier {requiredWeaponLevel} but has no BlacksmithSettings assigned.", this);
                return false;
            }

            // This follows the same path as IsAttackCollider: collider to DamageOnTouch owner,
            // then up to the Character. The tier is read from that character's inventory.
            var damageOnTouch = attackCollider.GetComponent<DamageOnTouch>();
            if (damageOnTouch == null || damageOnTouch.Owner == null)
            {
                return false;
            }

            var character = damageOnTouch.Owner.GetComponentInParent<Character>();
            if (character == null)
            {
                return false;
            }

            var equippedWeapon = GetEquippedWeapon(character);
            // The check passes only when a weapon is equipped and its tier from blacksmithSettings
            // is at least the required tier. For example, with required 2, tier 3 passes and tier
            // 1 fails.
            return equippedWeapon != null && blacksmithSettings.GetWeaponLevel(equippedWeapon) >= requiredWeaponLevel;
        }

        private InventoryItem GetEquippedWeapon(Character character)
        {
            if (character == null)
            {
                return null;
            }

            // The CharacterInventory ability's weapon inventory is preferred. If it is missing,
            // the inventory is looked up by weaponInventoryName and the character's PlayerID.
            var weaponInventory = character.FindAbility<CharacterInventory>()?.WeaponInventory;
            if (weaponInventory == null)
            {
                weaponInventory = Inventory.FindInventory(weaponInventoryName, character.PlayerID);
            }
            if (weaponInventory == null || weaponInventory.Content == null || weaponInventory.Content.Length == 0)
            {
                return null;
            }

            // Only slot 0 is treated as the equipped weapon, and an empty slot
            // (InventoryItem.IsNull) counts as no weapon.
            var item = weaponInventory.Content[0];
            return InventoryItem.IsNull(item) ? null : item;
        }

        private void Shatter()
        {
            // The flag is set first so that any later trigger callback returns early.
            isDestroyed = true;

            // The sprite is copied into the particle material, and the particles are drawn one
            // sorting step above it, so the shards look like pieces of this object.
            if (shatterParticles != null)
            {
                ApplySpriteToParticles();
                MatchParticleSorting();
            }

            SetSpriteRendererEnabled(false);
            SetCollidersEnabled(false);
            SetLightsEnabled(false);
            DestroyBlobShadow();

            // Transform changes are synced into the 2D physics scene now instead of waiting for
            // the next simulation step.
            Physics2D.SyncTransforms();

            if (shatterParticles != null)
            {
                // Clearing before Play restarts the burst from nothing if the system was still
                // emitting.
                shatterParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                shatterParticles.Play(true);
            }

            if (destroyFeedback != null)
            {
                destroyFeedback.PlayFeedbacks(transform.position);
            }

            if (audioSource != null && destroyClip != null)
            {
                audioSource.PlayOneShot(destroyClip);
            }

            SpawnLoot();
            // The save runs only when the persistence manager is an MMPersistanceManagerExtended.
            // With any other manager, or none, the destroyed state is not written here.
            var persistenceManager = MMPersistenceManager.Instance as MMPersistanceManagerExtended;
            if (persistenceManager != null) persistenceManager.SavePersistentObject(this);
        }

        private bool IsAttackCollider(Collider2D other)
        {
            var damageOnTouch = other.GetComponent<DamageOnTouch>();
            if (damageOnTouch == null)
            {
                return false;
            }

            if (damageOnTouch.Owner == null)
            {
                return false;
            }

            var ownerCharacter = damageOnTouch.Owner.GetComponentInParent<Character>();
            if (ownerCharacter == null)
            {
                return false;
            }

            // Only attacks owned by a Player-type character count. DamageOnTouch from any other
            // character type is ignored.
            return ownerCharacter.CharacterType == Character.CharacterTypes.Player;
        }

        private void MatchParticleSorting()
        {
            if (spriteRenderer == null || shatterParticles == null)
            {
                return;
            }

            var particleRenderer = shatterParticles.GetComponent<ParticleSystemRenderer>();
            if (particleRenderer == null)
            {
                return;
            }

            particleRenderer.sortingLayerID = spriteRenderer.sortingLayerID;
            // The particles go one order above the sprite on the same sorting layer, so they draw
            // in front of it.
            particleRenderer.sortingOrder = spriteRenderer.sortingOrder + 1;
        }

        private void ApplySpriteToParticles()
        {
            if (spriteRenderer == null || shatterParticles == null)
            {
                return;
            }

            var sprite = spriteRenderer.sprite;
            if (sprite == null)
            {
                return;
            }

            var particleRenderer = shatterParticles.GetComponent<ParticleSystemRenderer>();
            if (particleRenderer == null)
            {
                return;
            }

            // Build a runtime material that samples only this sprite's pixels from its atlas.
            // The particle UVs are 0–1 over the whole mesh, so we use material tiling/offset
            // to scale and shift that 0–1 range into the atlas UV rect of the sprite.
            if (particleRenderer.sharedMaterial == null)
            {
                // A material is created only when the renderer has none. If the Sprites/Default
                // shader cannot be found, the method leaves the renderer unchanged.
                var shader = Shader.Find("Sprites/Default");
                if (shader == null)
                {
                    return;
                }
                particleRenderer.material = new Material(shader);
            }

            // Reading .material gives this renderer its own material instance, so other renderers
            // sharing the original material are not retextured.
            particleRenderer.material.mainTexture = sprite.texture;

            var rect  = sprite.textureRect;
            var texW  = sprite.texture.width;
            var texH  = sprite.texture.height;

            // The offset and scale are the sprite rect divided by the texture size. For example, a
            // 32×32 sprite at (64,32) in a 256×128 atlas gives offset (0.25,0.25) and scale
            // (0.125,0.25).
            var offset = new Vector2(rect.x / texW, rect.y / texH);
            var scale  = new Vector2(rect.width / texW, rect.height / texH);

            particleRenderer.material.mainTextureOffset = offset;
            particleRenderer.material.mainTextureScale  = scale;
        }

        private void CacheColliders()
        {
            _collidersToToggle = GetComponents<Collider2D>();
        }

        private void SetCollidersEnabled(bool enabled)
        {
            // The list is re-cached if it is still empty, for example when this runs before Awake.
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
            }
            else if (objectCollider != null)
            {
                // This is reached only when the GameObject has no Collider2D of its own, so the
                // serialized objectCollider is toggled instead.
                objectCollider.enabled = enabled;
            }
        }

        private void SpawnLoot()
        {
            if (lootTable == null) return;

            // At most one item drops per break, and a null result from the loot table means no
            // drop.
            var loot = lootTable.GetRandomLoot();
            if (loot != null)
            {
                var drop = Instantiate(loot, transform.position, Quaternion.identity);
                var dropDirection = GetDropDirection();
                var dropBounce = drop.GetComponent<LootDropBounce>();

                if (dropBounce == null)
                {
                    // LootDropBounce is added at runtime when the prefab lacks it, so every drop
                    // can play the bounce.
                    dropBounce = drop.AddComponent<LootDropBounce>();
                }

                dropBounce.PlayDrop(dropDirection);
            }
        }

        private Vector2 GetDropDirection()
        {
            // Normalizing a zero vector gives zero in Unity, which is why Vector2.right is the
            // fallback.
            var randomDirection = Random.insideUnitCircle.normalized;
            if (randomDirection == Vector2.zero)
            {
                randomDirection = Vector2.right;
            }

            if (LevelManager.Instance == null || LevelManager.Instance.Players == null || LevelManager.Instance.Players.Count == 0)
            {
                return randomDirection;
            }

            // Only the first registered player is used as the reference point.
            var playerCharacter = LevelManager.Instance.Players[0];
            if (playerCharacter == null)
            {
                return randomDirection;
            }

            // This points from the player to the object, so loot flies away from the player. It
            // becomes zero when the two positions coincide.
            var outwardDirection = ((Vector2)transform.position - (Vector2)playerCharacter.transform.position).normalized;
            if (outwardDirection == Vector2.zero)
            {
                outwardDirection = randomDirection;
            }

            // The random part is weighted by 0.35 to scatter drops around the outward direction.
            // For example, outward (1,0) plus 0.35 × random (0,1) gives (1,0.35), which normalizes
            // to about (0.94,0.33).
            var blended = (outwardDirection + (randomDirection * 0.35f)).normalized;
            return blended;
        }

        /// <summary>
        /// This is the load-time counterpart of Shatter: it applies the same hiding with no
        /// particles, feedback, sound, loot or save.
        /// </summary>
        private void SetDestroyed()
        {
            isDestroyed = true;

            SetSpriteRendererEnabled(false);
            SetCollidersEnabled(false);
            SetLightsEnabled(false);
            DestroyBlobShadow();
        }

        [ContextMenu("Reset")]
        public void Restart()
        {
            isDestroyed = false;

            SetSpriteRendererEnabled(true);
            SetCollidersEnabled(true);
            SetLightsEnabled(true);
        }

        public override string OnSave()
        {
            var data = new DestructibleData
            {
                isDestroyed = this.isDestroyed
            };

            // Only the destroyed flag is written.
            return JsonUtility.ToJson(data);
        }

        public override void OnLoad(string data)
        {
            // Null or empty save data leaves the current state as it is.
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            try
            {
                var destructibleData = JsonUtility.FromJson<DestructibleData>(data);
                isDestroyed = destructibleData.isDestroyed;
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"[{nameof(DestructibleObject)}] Failed to load save data for '{name}': {e.Message}", this);
                return;
            }

            // A loaded value of false changes nothing visible; nothing is re-shown here.
            if (isDestroyed)
            {
                SetDestroyed();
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

            // The BlobShadow component follows the sprite state. When re-enabling, a child named
            // BlobShadow is also reactivated if one exists.
            var blobShadow = GetComponent<BlobShadow>();
            if (blobShadow != null)
            {
                blobShadow.enabled = enabled;

                if (enabled)
                {
                    var shadowTransform = transform.Find("BlobShadow");
                    if (shadowTransform != null)
                    {
                        shadowTransform.gameObject.SetActive(true);
                    }
                }
            }
        }

        private void DestroyBlobShadow()
        {
            var blobShadow = GetComponent<BlobShadow>();
            if (blobShadow == null)
            {
                return;
            }

            if (blobShadow.ShadowRenderer != null)
            {
                var shadowObject = blobShadow.ShadowRenderer.gameObject;

                // Deferred Destroy is used in play mode and DestroyImmediate in edit mode, because
                // Destroy cannot be used outside play mode.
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
    }
}
