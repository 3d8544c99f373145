/*
 * Runs an enemy that, once activated, spawns drone units on a timer up to a cap and hands each one
 * itself, a target and an orbit slot. Awake resolves missing components from this object or its
 * children and caches animator parameter hashes before any animator call is made. OnEnable
 * subscribes to the Health hit and death delegates, and OnDisable unsubscribes them. Activate,
 * called by Start when activateOnStart is set or by outside code, turns on spawning in Update,
 * which shares the active-drone list and the isActive/isDefeated flags with the death handler.
 * HandleDeath shuts down every drone, disables colliders and can hide the sprites after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    public class DroneSwarmOperator : MonoBehaviour
    {
        /// <summary>
        /// Each component left empty in the inspector is filled in by Awake: health and
        /// damageReceiver from this object, the animator from the first match in the children
        /// (inactive ones included), and the spawn point from this transform.
        /// </summary>
        [Header("Components")]
        [SerializeField] private Health health;
        [SerializeField] private DamageOnTouch damageReceiver;
        [SerializeField] private Animator animator;
        [SerializeField] private Transform droneSpawnPoint;
        /// <summary>
        /// An empty or null array is replaced in Awake by every SpriteRenderer under this object,
        /// inactive children included.
        /// </summary>
        [SerializeField] private SpriteRenderer[] spriteRenderers;
        /// <summary>
        /// An empty or null array is replaced in Awake by every Collider2D under this object,
        /// inactive children included.
        /// </summary>
        [SerializeField] private Collider2D[] collidersToDisableOnDeath;

        [Header("Animation")]
        [SerializeField] private string idleBoolParameter = "Idle";
        [SerializeField] private string activeBoolParameter = "Active";
        [SerializeField] private string hurtTriggerParameter = "Hurt";
        [SerializeField] private string deathTriggerParameter = "Death";

        [Header("Swarm")]
        [SerializeField] private DroneSwarmUnit dronePrefab;
        /// <summary>
        /// Counts only drones that are still alive, because Update prunes destroyed drones from the
        /// list before it compares the count with this cap.
        /// </summary>
        [SerializeField] private int maxActiveDrones = 4;
        /// <summary>
        /// Seconds between spawns. Activate sets the next spawn time to the current time, so the
        /// first drone appears on the first active Update.
        /// </summary>
        [SerializeField] private float spawnInterval = 1f;
        /// <summary>
        /// Drones appear exactly this far from the spawn point, in a random direction. orbitRadius
        /// is passed on to each drone as its orbit distance.
        /// </summary>
        [SerializeField] private float spawnRadius = 0.75f;
        [SerializeField] private float orbitRadius = 2f;

        [Header("Feedbacks")]
        [SerializeField] private MMFeedbacks activationFeedback;
        [SerializeField] private MMFeedbacks deathFeedback;

        [Header("Death")]
        [SerializeField] private bool hideVisualsOnDeath;
        /// <summary>
        /// Zero or negative skips the wait, so the sprites are hidden in the same frame as the
        /// death.
        /// </summary>
        [SerializeField] private float hideVisualsDelay;

        [Header("Debug")]
        [SerializeField] private bool activateOnStart;
        /// <summary>
        /// These flags are serialized so they show in the inspector. isDefeated only goes from
        /// false to true, and nothing here resets it.
        /// </summary>
        [SerializeField] private bool isActive;
        [SerializeField] private bool isDefeated;

        /// <summary>
        /// Drones destroyed elsewhere stay in the list until PruneDroneList removes them. Unity's
        /// overloaded null check treats destroyed objects as null.
        /// </summary>
        private readonly List<DroneSwarmUnit> _activeDrones = new List<DroneSwarmUnit>();
        private Transform _target;
        private float _nextSpawnTime;
        private int _idleBoolHash;
        private int _activeBoolHash;
        private int _hurtTriggerHash;
        private int _deathTriggerHash;
        /// <summary>
        /// Each flag is true only if the animator has a parameter with the matching name and type.
        /// They gate every SetBool/SetTrigger call, so missing parameters are never touched.
        /// </summary>
        private bool _hasIdleBool;
        private bool _hasActiveBool;
        private bool _hasHurtTrigger;
        private bool _hasDeathTrigger;

        /// <summary>
        /// Drones read these every frame: IsDefeated makes them destroy themselves, and Target
        /// gives them a target when they have none.
        /// </summary>
        public bool IsDefeated => isDefeated;
        public Transform Target => _target;

        private void Awake()
        {
            if (health == null)
            {
                health = GetComponent<Health>();
            }

            if (damageReceiver == null)
            {
                damageReceiver = GetComponent<DamageOnTouch>();
            }

            if (damageReceiver != null)
            {
                // Sets the DamageOnTouch owner to this object and its DamageTakenHealth to the
                // resolved Health. When no Health was found, that field is set to null.
                damageReceiver.Owner = gameObject;
                damageReceiver.DamageTakenHealth = health;
            }

            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>(true);
            }

            if (droneSpawnPoint == null)
            {
                droneSpawnPoint = transform;
            }

            if (spriteRenderers == null || spriteRenderers.Length == 0)
            {
                spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
            }

            if (collidersToDisableOnDeath == null || collidersToDisableOnDeath.Length == 0)
            {
                collidersToDisableOnDeath = GetComponentsInChildren<Collider2D>(true);
            }

            // Feedbacks are initialized with this object as owner here, so they are ready before
            // Activate or HandleDeath plays them.
            activationFeedback?.Initialization(gameObject);
            deathFeedback?.Initialization(gameObject);

            // Needs the animator resolved above. Without cached flags, the starting Idle-on /
            // Active-off state below would not be applied.
            CacheAnimatorParameters();
            SetAnimatorBool(_hasIdleBool, _idleBoolHash, true);
            SetAnimatorBool(_hasActiveBool, _activeBoolHash, false);
        }

        private void OnEnable()
        {
            // Subscriptions are paired with OnDisable, so disabling and re-enabling the object
            // does not register the handlers twice.
            if (health != null)
            {
                health.OnHit += HandleHit;
                health.OnDeath += HandleDeath;
            }
        }

        private void Start()
        {
            if (activateOnStart)
            {
                // Start runs after every scene object's Awake. If no active object is tagged
                // Player, the target stays null and Update keeps searching.
                Activate(FindPlayerTarget());
            }
        }

        private void OnDisable()
        {
            if (health != null)
            {
                health.OnHit -= HandleHit;
                health.OnDeath -= HandleDeath;
            }
        }

        private void Update()
        {
            // An inactive or defeated operator neither prunes nor spawns, so destroyed drones stay
            // in the list until the next active frame.
            if (!isActive || isDefeated)
            {
                return;
            }

            PruneDroneList();

            if (_target == null)
            {
                // While no target exists, this tag search repeats every active frame.
                _target = FindPlayerTarget();
            }

            if (dronePrefab == null)
            {
                return;
            }

            // Example with cap 4 and interval 1: spawns happen at t, t+1, t+2 and t+3, then none.
            // Once a drone is destroyed, the next one spawns on the first frame with room, because
            // _nextSpawnTime is already in the past.
            if (_activeDrones.Count >= maxActiveDrones || Time.time < _nextSpawnTime)
            {
                return;
            }

            SpawnDrone();
            _nextSpawnTime = Time.time + spawnInterval;
        }

        public void Activate(Transform target)
        {
            if (isDefeated)
            {
                return;
            }

            // The target is updated even when already active, so a repeat call retargets without
            // resetting the spawn timer or replaying the feedback.
            _target = target != null ? target : FindPlayerTarget();

            if (isActive)
            {
                return;
            }

            isActive = true;
            _nextSpawnTime = Time.time;
            SetAnimatorBool(_hasIdleBool, _idleBoolHash, false);
            SetAnimatorBool(_hasActiveBool, _activeBoolHash, true);
            activationFeedback?.PlayFeedbacks(transform.position);
        }

        private void SpawnDrone()
        {
            Vector2 offset = Random.insideUnitCircle;
            // insideUnitCircle can return exactly zero, and normalizing zero leaves it zero.
            // Without this the drone would spawn on the spawn point itself.
            if (offset == Vector2.zero)
            {
                offset = Vector2.up;
            }

            Vector3 spawnPosition = droneSpawnPoint.position + (Vector3)(offset.normalized * spawnRadius);
            DroneSwarmUnit drone = Instantiate(dronePrefab, spawnPosition, Quaternion.identity);
            // The slot index is the live count before adding. With a cap of 4, the first four
            // drones get indices 0 to 3 and start at 0°, 90°, 180° and 270°.
            drone.Initialize(this, _target, _activeDrones.Count, maxActiveDrones, orbitRadius);
            _activeDrones.Add(drone);
        }

        private void PruneDroneList()
        {
            // The loop runs backward so RemoveAt does not shift an unvisited element into the
            // current index and skip it.
            for (int i = _activeDrones.Count - 1; i >= 0; i--)
            {
                if (_activeDrones[i] == null)
                {
                    _activeDrones.RemoveAt(i);
                }
            }
        }

        private Transform FindPlayerTarget()
        {
            GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
            // Returns null when no active object carries the Player tag. Callers treat null as "no
            // target yet".
            return playerObject != null ? playerObject.transform : null;
        }

        private void HandleHit()
        {
            // Hits that arrive after defeat do not restart the hurt animation over the death
            // animation.
            if (isDefeated)
            {
                return;
            }

            SetAnimatorTrigger(_hasHurtTrigger, _hurtTriggerHash);
        }

        private void HandleDeath()
        {
            // The guard makes repeated death notifications no-ops, so feedback, drone shutdown and
            // the hide coroutine each run once.
            if (isDefeated)
            {
                return;
            }

            isDefeated = true;
            isActive = false;
            SetAnimatorBool(_hasIdleBool, _idleBoolHash, false);
            SetAnimatorBool(_hasActiveBool, _activeBoolHash, false);
            SetAnimatorTrigger(_hasDeathTrigger, _deathTriggerHash);
            deathFeedback?.PlayFeedbacks(transform.position);

            // Shuts drones down at once instead of waiting for each drone's own IsDefeated check.
            // The list is cleared afterwards because every entry is destroyed.
            for (int i = _activeDrones.Count - 1; i >= 0; i--)
            {
                if (_activeDrones[i] != null)
                {
                    _activeDrones[i].Shutdown();
                }
            }

            _activeDrones.Clear();

            // Awake replaces a null array with a found (possibly empty) one, so this loop is fine
            // when nothing was found.
            for (int i = 0; i < collidersToDisableOnDeath.Length; i++)
            {
                if (collidersToDisableOnDeath[i] != null)
                {
                    collidersToDisableOnDeath[i].enabled = false;
                }
            }

            if (hideVisualsOnDeath)
            {
                StartCoroutine(HideVisualsAfterDelay());
            }
        }

        private void CacheAnimatorParameters()
        {
            // Without an animator, every has-parameter flag stays false, so all later animator
            // calls are skipped.
            if (animator == null)
            {
                return;
            }

            _idleBoolHash = Animator.StringToHash(idleBoolParameter);
            _activeBoolHash = Animator.StringToHash(activeBoolParameter);
            _hurtTriggerHash = Animator.StringToHash(hurtTriggerParameter);
            _deathTriggerHash = Animator.StringToHash(deathTriggerParameter);

            for (int i = 0; i < animator.parameters.Length; i++)
            {
                AnimatorControllerParameter parameter = animator.parameters[i];
                if (parameter.type == AnimatorControllerParameterType.Bool)
                {
                    // The |= keeps a flag true once any parameter matches, so the order of
                    // parameters does not matter.
                    _hasIdleBool |= parameter.nameHash == _idleBoolHash;
                    _hasActiveBool |= parameter.nameHash == _activeBoolHash;
                }
                else if (parameter.type == AnimatorControllerParameterType.Trigger)
                {
                    _hasHurtTrigger |= parameter.nameHash == _hurtTriggerHash;
                    _hasDeathTrigger |= parameter.nameHash == _deathTriggerHash;
                }
            }
        }

        private void SetAnimatorBool(bool hasParameter, int parameterHash, bool value)
        {
            if (animator != null && hasParameter)
            {
                animator.SetBool(parameterHash, value);
            }
        }

        private void SetAnimatorTrigger(bool hasParameter, int parameterHash)
        {
            if (animator != null && hasParameter)
            {
                animator.SetTrigger(parameterHash);
            }
        }

        private IEnumerator HideVisualsAfterDelay()
        {
            // Runs as a coroutine on this object, so the wait only happens when a positive delay
            // is set.
            if (hideVisualsDelay > 0f)
            {
                yield return new WaitForSeconds(hideVisualsDelay);
            }

            for (int i = 0; i < spriteRenderers.Length; i++)
            {
                if (spriteRenderers[i] != null)
                {
                    spriteRenderers[i].enabled = false;
                }
            }
        }
    }
}
