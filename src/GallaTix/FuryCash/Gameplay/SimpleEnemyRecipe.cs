/*
 * Holds the authoring data for one simple enemy in an asset: a template prefab, art, money reward,
 * an output path, stats, AI tuning and collider shapes. Its AI fields share names with
 * IA_BasicEnemy's tuning fields.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    [CreateAssetMenu(fileName = "SimpleEnemyRecipe", menuName = "CashRPG/Enemies/Simple Enemy Recipe")]
    public class SimpleEnemyRecipe : ScriptableObject
    {
        [Header("Prefab")]
        public GameObject templatePrefab;

        [Header("Art")]
        public Sprite sprite;
        public RuntimeAnimatorController animatorController;
        /// <summary>
        /// Min accepts a float bound, but the value is stored as a whole number.
        /// </summary>
        [Min(0f)] public int moneyReward;

        public string enemyName = "NewEnemy";
        /// <summary>
        /// Project-relative folder path, kept as plain text.
        /// </summary>
        public string outputFolder = "Assets/CashRPG/Prefabs/Enemies/Authored";
        public Color tint = Color.white;
        public Vector3 modelLocalPosition = Vector3.zero;
        public Vector3 modelLocalScale = Vector3.one;
        public bool enableBlobShadow = true;

        [Header("Stats")]
        [Min(1f)] public float health = 6f;
        [Min(0f)] public float walkSpeed = 1.5f;
        [Min(0f)] public float contactDamage = 1f;
        [Min(0f)] public float attackDamage = 1f;

        [Header("AI")]
        [Min(0f)] public float detectionRadius = 3f;
        [Min(0f)] public float attackRadius = 1f;
        [Min(0f)] public float minimumDistance = 0.5f;
        /// <summary>
        /// Only Min(0) limits this field, while IA_BasicEnemy clamps its own invencibleTime to
        /// 0.1–2.
        /// </summary>
        [Min(0f)] public float invincibleTime = 1f;
        /// <summary>
        /// Its length is what matters when IA_BasicEnemy rotates its knockback force.
        /// </summary>
        public Vector3 knockbackForce = new Vector3(2f, 2f, 0f);

        [Header("Colliders")]
        public Vector2 hurtboxOffset = new Vector2(0f, 0.25f);
        public Vector2 hurtboxSize = new Vector2(0.9f, 0.55f);
        public Vector2 obstacleColliderOffset = Vector2.zero;
        public Vector2 obstacleColliderSize = new Vector2(0.55f, 0.15f);
    }
}
