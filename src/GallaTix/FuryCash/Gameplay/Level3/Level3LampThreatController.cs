/*
 * Maps the player's lamp state each frame to one of four threat tiers and rescales every cached
 * enemy's walk speed, chase minimum distance, detection radius and vision radius. The scaling
 * always starts from baseline values captured in Awake. Enemies are gathered once, from under
 * enemiesParent, in Awake. ApplyTier runs only when the tier changes. While the tier is Repellent,
 * Update takes over each enemy inside the safe radius: it turns off the enemy's brain and touch
 * damage and pushes it away from the player. Control returns to the enemy once it is outside that
 * radius, dies, or the tier changes. OnDisable releases every takeover.
 */
using System.Collections.Generic;
using MoreMountains.TopDownEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay.Level3
{
    /// <summary>
    /// Lamp fuel selects a threat tier that scales enemy speed, detection, vision and attack distance.
    /// </summary>
    public class Level3LampThreatController : MonoBehaviour
    {
        private enum LampThreatTier
        {
            Repellent,
            Normal,
            Aggressive,
            Frenzied
        }

        /// <summary>
        /// Per-enemy cache. Each Base array is index-aligned with its component array. Multipliers
        /// are always applied to these stored bases, so tier changes never compound. For example, a
        /// base walk speed of 2 becomes 2.4 under Aggressive and returns to exactly 2 under Normal.
        /// </summary>
        private sealed class EnemyRuntime
        {
            public AIBrain Brain;
            public Character Character;
            public CharacterMovement Movement;
            public AIActionMoveTowardsTarget2D[] ChaseActions;
            public AIDecisionDetectTargetRadius2D[] RadiusDecisions;
            public MMConeOfVision2D[] VisionCones;
            public DamageOnTouch[] TouchDamages;
            public float BaseWalkSpeed;
            public float[] BaseMinimumDistances;
            public float[] BaseDecisionRadii;
            public float[] BaseVisionRadii;
            /// <summary>
            /// Guards EnableRepelOverride and DisableRepelOverride so each one acts only on an
            /// actual change of state.
            /// </summary>
            public bool RepelOverrideActive;
        }

        [Header("Lamp Thresholds")]
        [SerializeField][Range(0f, 1f)] private float repellentFuelThreshold = 0.45f;
        /// <summary>
        /// Fuel at or below this value gives Aggressive, unless an earlier check in EvaluateTier
        /// has already chosen another tier.
        /// </summary>
        [SerializeField][Range(0f, 1f)] private float aggressiveFuelThreshold = 0.15f;

        [Header("Repellent")]
        [SerializeField] private float repelRadius = 3.5f;
        /// <summary>
        /// Widens the zone where the takeover holds. Enemies are pushed out to repelRadius +
        /// safeRadiusBuffer, which is 4.0 with the defaults.
        /// </summary>
        [SerializeField] private float safeRadiusBuffer = 0.5f;
        /// <summary>
        /// Applied on top of the tier walk speed while an enemy is being pushed. Repellent leaves
        /// the tier speed at 1, so a pushed enemy moves at 1.1 times its base speed.
        /// </summary>
        [SerializeField] private float repelSpeedMultiplier = 1.1f;
        [SerializeField] private float repellentDetectionMultiplier = 0.35f;
        [SerializeField] private float repellentVisionMultiplier = 0.5f;
        [SerializeField] private float repellentAttackDistanceMultiplier = 1.4f;

        [Header("Aggression")]
        [SerializeField] private float aggressiveSpeedMultiplier = 1.2f;
        [SerializeField] private float aggressiveDetectionMultiplier = 1.35f;
        [SerializeField] private float aggressiveVisionMultiplier = 1.25f;
        [SerializeField] private float aggressiveAttackDistanceMultiplier = 0.9f;
        [SerializeField] private float frenziedSpeedMultiplier = 1.45f;
        [SerializeField] private float frenziedDetectionMultiplier = 1.7f;
        [SerializeField] private float frenziedVisionMultiplier = 1.5f;
        [SerializeField] private float frenziedAttackDistanceMultiplier = 0.75f;

        [Header("Bindings")]
        [SerializeField] private Transform enemiesParent;
        [SerializeField] private CharacterLighting playerLighting;
        [SerializeField] private Transform playerTransform;

        [Header("Debug")]
        [SerializeField] private bool drawRepelRadius = true;

        private readonly List<EnemyRuntime> _enemies = new();
        /// <summary>
        /// Awake applies Normal first, which writes the base values back with all multipliers at 1.
        /// </summary>
        private LampThreatTier _currentTier = LampThreatTier.Normal;

        private void Awake()
        {
            ResolveBindings();
            CacheEnemies();
            ApplyTier(_currentTier);
        }

        private void Update()
        {
            // Runs every frame so a player spawned after Awake is still picked up. The search only
            // happens while playerLighting is null.
            ResolveBindings();
            if (playerLighting == null || playerTransform == null)
            {
                return;
            }

            var tier = EvaluateTier();
            if (tier != _currentTier)
            {
                _currentTier = tier;
                ApplyTier(_currentTier);
            }

            var repelling = _currentTier == LampThreatTier.Repellent;
            for (var i = 0; i < _enemies.Count; i++)
            {
                var enemy = _enemies[i];
                // Inactive enemies, and entries missing a core component, are skipped entirely for
                // this frame.
                if (enemy == null || enemy.Brain == null || enemy.Movement == null || enemy.Character == null || !enemy.Brain.gameObject.activeInHierarchy)
                {
                    continue;
                }

                // A dead enemy has its takeover released, which re-enables its brain and touch
                // damage.
                if (enemy.Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead)
                {
                    DisableRepelOverride(enemy);
                    continue;
                }

                if (!repelling)
                {
                    DisableRepelOverride(enemy);
                    continue;
                }

                // Vector2.Distance ignores z, so only the 2D plane counts.
                var distance = Vector2.Distance(enemy.Brain.transform.position, playerTransform.position);
                var safeRadius = repelRadius + safeRadiusBuffer;
                if (distance <= safeRadius)
                {
                    EnableRepelOverride(enemy);
                    RepelEnemy(enemy, distance);
                }
                else
                {
                    DisableRepelOverride(enemy);
                }
            }
        }

        private void ResolveBindings()
        {
            if (playerLighting == null)
            {
                // Takes the first active CharacterLighting that FindObjectOfType returns.
                playerLighting = FindObjectOfType<CharacterLighting>();
            }

            if (playerTransform == null && playerLighting != null)
            {
                // The lighting component's transform serves as the player's position.
                playerTransform = playerLighting.transform;
            }
        }

        private void CacheEnemies()
        {
            _enemies.Clear();
            if (enemiesParent == null)
            {
                return;
            }

            // Passing true includes inactive children, so enemies that start disabled are still
            // cached.
            var brains = enemiesParent.GetComponentsInChildren<AIBrain>(true);
            for (var i = 0; i < brains.Length; i++)
            {
                var brain = brains[i];
                if (brain == null)
                {
                    continue;
                }

                var character = brain.GetComponent<Character>();
                var movement = character != null ? character.FindAbility<CharacterMovement>() : null;
                // A brain without a Character or a CharacterMovement ability is not tracked at
                // all.
                if (character == null || movement == null)
                {
                    continue;
                }

                // Chase actions, radius decisions and vision cones are read from the brain's own
                // GameObject only. Touch damage, by contrast, is gathered from children as well.
                var chaseActions = brain.GetComponents<AIActionMoveTowardsTarget2D>();
                var radiusDecisions = brain.GetComponents<AIDecisionDetectTargetRadius2D>();
                var visionCones = brain.GetComponents<MMConeOfVision2D>();
                var runtime = new EnemyRuntime
                {
                    Brain = brain,
                    Character = character,
                    Movement = movement,
                    ChaseActions = chaseActions,
                    RadiusDecisions = radiusDecisions,
                    VisionCones = visionCones,
                    TouchDamages = brain.GetComponentsInChildren<DamageOnTouch>(true),
                    BaseWalkSpeed = movement.WalkSpeed
                };

                runtime.BaseMinimumDistances = new float[chaseActions.Length];
                for (var j = 0; j < chaseActions.Length; j++)
                {
                    // Only MinimumXDistance is stored and scaled, and it is the value the
                    // attack-distance multiplier acts on.
                    runtime.BaseMinimumDistances[j] = chaseActions[j].MinimumXDistance;
                }

                runtime.BaseDecisionRadii = new float[radiusDecisions.Length];
                for (var j = 0; j < radiusDecisions.Length; j++)
                {
                    runtime.BaseDecisionRadii[j] = radiusDecisions[j].Radius;
                }

                runtime.BaseVisionRadii = new float[visionCones.Length];
                for (var j = 0; j < visionCones.Length; j++)
                {
                    runtime.BaseVisionRadii[j] = visionCones[j].VisionRadius;
                }

                _enemies.Add(runtime);
            }
        }

        /// <summary>
        /// Checks run in a fixed order. With a light glowing at fuel 0.5, the result is Repellent.
        /// At fuel 0.3 it is Normal, and at 0.1 it is Aggressive. An Empty or NoOil state gives
        /// Frenzied, unless the first check has already returned Repellent.
        /// </summary>
        private LampThreatTier EvaluateTier()
        {
            // Without an equipped light the tier is Normal, whatever the fuel.
            if (!playerLighting.HasLightEquipped)
            {
                return LampThreatTier.Normal;
            }

            if (playerLighting.IsLampGlowing && playerLighting.CurrentFuelNormalized >= repellentFuelThreshold)
            {
                return LampThreatTier.Repellent;
            }

            if (playerLighting.LightState == OilLightStates.Empty || playerLighting.LightState == OilLightStates.NoOil)
            {
                return LampThreatTier.Frenzied;
            }

            return playerLighting.CurrentFuelNormalized <= aggressiveFuelThreshold ? LampThreatTier.Aggressive : LampThreatTier.Normal;
        }

        private void ApplyTier(LampThreatTier tier)
        {
            // All multipliers start at 1, so Normal restores the base values. Repellent leaves
            // speed at 1.
            var speed = 1f;
            var detection = 1f;
            var vision = 1f;
            var attackDistance = 1f;

            switch (tier)
            {
                case LampThreatTier.Repellent:
                    detection = repellentDetectionMultiplier;
                    vision = repellentVisionMultiplier;
                    attackDistance = repellentAttackDistanceMultiplier;
                    break;
                case LampThreatTier.Aggressive:
                    speed = aggressiveSpeedMultiplier;
                    detection = aggressiveDetectionMultiplier;
                    vision = aggressiveVisionMultiplier;
                    attackDistance = aggressiveAttackDistanceMultiplier;
                    break;
                case LampThreatTier.Frenzied:
                    speed = frenziedSpeedMultiplier;
                    detection = frenziedDetectionMultiplier;
                    vision = frenziedVisionMultiplier;
                    attackDistance = frenziedAttackDistanceMultiplier;
                    break;
            }

            for (var i = 0; i < _enemies.Count; i++)
            {
                var enemy = _enemies[i];
                if (enemy == null || enemy.Movement == null)
                {
                    continue;
                }

                enemy.Movement.WalkSpeed = enemy.BaseWalkSpeed * speed;
                // Copied so the current movement speed matches the new walk speed.
                enemy.Movement.MovementSpeed = enemy.Movement.WalkSpeed;

                for (var j = 0; j < enemy.ChaseActions.Length; j++)
                {
                    enemy.ChaseActions[j].MinimumXDistance = enemy.BaseMinimumDistances[j] * attackDistance;
                }

                for (var j = 0; j < enemy.RadiusDecisions.Length; j++)
                {
                    enemy.RadiusDecisions[j].Radius = enemy.BaseDecisionRadii[j] * detection;
                }

                for (var j = 0; j < enemy.VisionCones.Length; j++)
                {
                    enemy.VisionCones[j].VisionRadius = enemy.BaseVisionRadii[j] * vision;
                }

                // Leaving Repellent releases takeovers at once. Entering Repellent leaves each
                // takeover to Update's distance test.
                if (tier != LampThreatTier.Repellent)
                {
                    DisableRepelOverride(enemy);
                }
            }
        }

        private void EnableRepelOverride(EnemyRuntime enemy)
        {
            if (enemy.RepelOverrideActive)
            {
                return;
            }

            enemy.RepelOverrideActive = true;
            // The brain is turned off and its target cleared so the AI stops chasing while pushed.
            // Touch damage is disabled so the pushed enemy cannot hurt the player.
            enemy.Brain.BrainActive = false;
            enemy.Brain.Target = null;
            for (var i = 0; i < enemy.TouchDamages.Length; i++)
            {
                if (enemy.TouchDamages[i] != null)
                {
                    enemy.TouchDamages[i].enabled = false;
                }
            }
        }

        private void DisableRepelOverride(EnemyRuntime enemy)
        {
            if (!enemy.RepelOverrideActive)
            {
                return;
            }

            enemy.RepelOverrideActive = false;
            // Movement is zeroed so the last push direction does not persist, and MovementSpeed
            // drops from the boosted push speed back to the walk speed.
            enemy.Movement.SetMovement(Vector2.zero);
            enemy.Movement.MovementSpeed = enemy.Movement.WalkSpeed;
            for (var i = 0; i < enemy.TouchDamages.Length; i++)
            {
                if (enemy.TouchDamages[i] != null)
                {
                    enemy.TouchDamages[i].enabled = true;
                }
            }

            enemy.Brain.BrainActive = true;
            // Reactivates the brain and resets it through the library's ResetBrain before it
            // resumes.
            enemy.Brain.ResetBrain();
        }

        private void RepelEnemy(EnemyRuntime enemy, float distanceToPlayer)
        {
            // Points from the player to the enemy. If the two nearly coincide (within 0.01 units),
            // it falls back to up so that Normalize does not return zero.
            var away = (Vector2)(enemy.Brain.transform.position - playerTransform.position);
            if (away.sqrMagnitude <= 0.0001f)
            {
                away = Vector2.up;
            }
            away.Normalize();

            enemy.Movement.MovementSpeed = enemy.Movement.WalkSpeed * repelSpeedMultiplier;
            // With the defaults the edge is 3.5 + 0.5 = 4.0. At a distance of 3.0 the enemy is
            // pushed away; at exactly 4.0 it holds still. Beyond 4.0, Update has already released
            // it.
            if (distanceToPlayer >= repelRadius + safeRadiusBuffer)
            {
                enemy.Movement.SetMovement(Vector2.zero);
            }
            else
            {
                enemy.Movement.SetMovement(away);
            }
        }

        private void OnDisable()
        {
            for (var i = 0; i < _enemies.Count; i++)
            {
                // Returns every taken-over enemy to AI control.
                DisableRepelOverride(_enemies[i]);
            }
        }

        private void OnDrawGizmosSelected()
        {
            if (!drawRepelRadius)
            {
                return;
            }

            var anchor = playerTransform != null ? playerTransform : playerLighting != null ? playerLighting.transform : null;
            if (anchor == null)
            {
                return;
            }

            Gizmos.color = new Color(1f, 0.85f, 0.2f, 0.35f);
            // Draws repelRadius only, without safeRadiusBuffer.
            Gizmos.DrawWireSphere(anchor.position, repelRadius);
        }
    }
}
