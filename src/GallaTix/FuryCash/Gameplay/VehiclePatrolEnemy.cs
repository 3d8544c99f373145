/*
 * Patrols an enemy vehicle through serialized waypoints in FixedUpdate, in loop or ping-pong
 * order. It accelerates toward a per-point or default speed and pauses for each point's wait time.
 * Direction bools on the Animator reflect its travel direction. On trigger or collision contact it
 * damages and knocks back anything in a player-tagged hierarchy, limited by a cooldown. Awake
 * fills in missing references from its own hierarchy, can set Health to maxHealth, and, when it
 * handles death itself, turns off Health's own destroy and disable so HandleDeath can stop
 * movement, disable colliders, play particles, hide sprites and optionally destroy the object.
 */
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    public class VehiclePatrolEnemy : MonoBehaviour
    {
        /// <summary>
        /// Each value except none maps to one Animator bool; SetFacing keeps at most one of them
        /// true.
        /// </summary>
        private enum FacingDirection
        {
            Idle,
            Up,
            Down,
            Left,
            Right
        }

        private enum PatrolMode
        {
            Loop,
            PingPong
        }

        /// <summary>
        /// A SpeedOverride of 0 means patrolSpeed is used; WaitTime is the number of seconds held
        /// after arriving. Entries with a null Point are skipped at runtime.
        /// </summary>
        [System.Serializable]
        private struct PatrolPoint
        {
            public Transform Point;

            [Min(0f)]
            public float SpeedOverride;

            [Min(0f)]
            public float WaitTime;
        }

        [Header("Components")]
        [SerializeField]
        private Health health;

        [SerializeField]
        private DamageOnTouch damageReceiver;

        [SerializeField]
        private Rigidbody2D body;

        [SerializeField]
        private Animator animator;

        [SerializeField]
        private SpriteRenderer[] spriteRenderers;

        /// <summary>
        /// If left empty, Awake fills it with every Collider2D in the hierarchy, contact colliders
        /// included, so a defeated vehicle stops touching the player.
        /// </summary>
        [SerializeField]
        private Collider2D[] collidersToDisableOnDeath;

        [Header("Health")]
        [SerializeField]
        private bool configureHealthOnAwake = true;

        /// <summary>
        /// Written to InitialHealth, MaximumHealth and current health only when
        /// configureHealthOnAwake is set.
        /// </summary>
        [SerializeField]
        private float maxHealth = 250f;

        /// <summary>
        /// When true, Health's own destroy and model-disable on death are switched off, and
        /// OnEnable subscribes HandleDeath to OnDeath.
        /// </summary>
        [SerializeField]
        private bool handleDeathInThisComponent = true;

        [Header("Patrol")]
        [SerializeField]
        private PatrolPoint[] patrolPoints;

        [SerializeField]
        private PatrolMode patrolMode = PatrolMode.Loop;

        /// <summary>
        /// When true, Awake starts at the nearest non-null point; otherwise it keeps the serialized
        /// currentPatrolIndex, clamped into range.
        /// </summary>
        [SerializeField]
        private bool startAtClosestPoint = true;

        [SerializeField]
        private float patrolSpeed = 2.5f;

        /// <summary>
        /// The change in speed per second; the default of 16 takes the vehicle from rest to 2.5 in
        /// about 0.16 s.
        /// </summary>
        [SerializeField]
        private float acceleration = 16f;

        /// <summary>
        /// Because Vector2.MoveTowards never overshoots, the vehicle lands exactly on the point, so
        /// this threshold is always reached.
        /// </summary>
        [SerializeField]
        private float waypointReachDistance = 0.05f;

        [SerializeField]
        private bool faceDirectionOfTravel = true;

        [Header("Contact Damage")]
        [SerializeField]
        private string playerTag = "Player";

        [SerializeField]
        private float contactDamage = 15f;

        /// <summary>
        /// A single timestamp covers every collider, so a player touching with several colliders is
        /// still hit at most once per cooldown.
        /// </summary>
        [SerializeField]
        private float damageCooldown = 0.75f;

        [SerializeField]
        private float invincibilityDuration = 0.35f;

        /// <summary>
        /// Only the absolute x and y matter, since their signs come from where the player is; z is
        /// passed through as it is.
        /// </summary>
        [SerializeField]
        private Vector3 knockbackForce = new Vector3(12f, 12f, 0f);

        [Header("Animation")]
        [SerializeField]
        private string idleBoolParameter = "Idle";

        [SerializeField]
        private string upBoolParameter = "Up";

        [SerializeField]
        private string downBoolParameter = "Down";

        [SerializeField]
        private string leftBoolParameter = "Left";

        [SerializeField]
        private string rightBoolParameter = "Right";

        [SerializeField]
        private string deathTriggerParameter = "Death";

        [Header("Death")]
        [SerializeField]
        private ParticleSystem deathParticles;

        [SerializeField]
        private bool detachDeathParticles = true;

        [SerializeField]
        private bool destroyAfterDeath;

        [SerializeField]
        private bool hideVisualsOnDeath = true;

        /// <summary>
        /// Delay before HideVisuals runs via Invoke; it applies only when hideVisualsOnDeath is
        /// set.
        /// </summary>
        [SerializeField]
        private float hideVisualsDelay = 0.1f;

        /// <summary>
        /// Used only when destroyAfterDeath is set.
        /// </summary>
        [SerializeField]
        private float destroyDelay = 2f;

        [Header("Debug")]
        [SerializeField]
        private bool isDefeated;

        [SerializeField]
        private int currentPatrolIndex;

        /// <summary>
        /// +1 moves forward and -1 backward through the array; only ping-pong mode reads it.
        /// </summary>
        private int _patrolDirection = 1;
        private float _currentSpeed;
        /// <summary>
        /// Patrol holds while Time.time is below this value; it starts at 0, so there is no wait at
        /// startup.
        /// </summary>
        private float _waitUntil;
        /// <summary>
        /// Starting at negative infinity lets the very first contact deal damage right away.
        /// </summary>
        private float _lastDamageTime = float.NegativeInfinity;

        /// <summary>
        /// -1 is not a defined member, so the first SetFacing(Idle) in Awake is not skipped by the
        /// equality check.
        /// </summary>
        private FacingDirection _currentFacing = (FacingDirection)(-1);

        private int _idleBoolHash;
        private int _upBoolHash;
        private int _downBoolHash;
        private int _leftBoolHash;
        private int _rightBoolHash;
        private int _deathTriggerHash;

        /// <summary>
        /// These flags are true only when the controller declares a parameter with that name and
        /// type; otherwise writes to it are skipped.
        /// </summary>
        private bool _hasIdleBool;
        private bool _hasUpBool;
        private bool _hasDownBool;
        private bool _hasLeftBool;
        private bool _hasRightBool;
        private bool _hasDeathTrigger;

        // Prepara referencias, configura vida y elige el punto de patrulla inicial.
        private void Awake()
        {
            if (health == null) health = GetComponent<Health>();
            if (damageReceiver == null) damageReceiver = GetComponent<DamageOnTouch>();
            if (body == null) body = GetComponent<Rigidbody2D>();

            // The true argument includes inactive children in the search.
            if (animator == null) animator = GetComponentInChildren<Animator>(true);
            if (spriteRenderers == null || spriteRenderers.Length == 0)
                spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);

            if (collidersToDisableOnDeath == null || collidersToDisableOnDeath.Length == 0)
                collidersToDisableOnDeath = GetComponentsInChildren<Collider2D>(true);

            if (health != null && configureHealthOnAwake)
            {
                health.InitialHealth = maxHealth;
                health.MaximumHealth = maxHealth;
                health.SetHealth(maxHealth);
            }

            if (health != null && handleDeathInThisComponent)
            {
                health.DestroyOnDeath = false;
                health.DisableModelOnDeath = false;
            }

            if (damageReceiver != null)
            {
                // Sets this vehicle as the DamageOnTouch owner and points it at the vehicle's own
                // Health.
                damageReceiver.Owner = gameObject;
                damageReceiver.DamageTakenHealth = health;
            }

            // Hashes must exist before SetFacing writes any bool, and the patrol index is chosen
            // last.
            CacheAnimatorParameters();
            SetFacing(FacingDirection.Idle);
            InitializePatrolIndex();
        }

        private void OnEnable()
        {
            // The subscription depends on the flag, but OnDisable always unsubscribes; removing a
            // handler that was never added does nothing.
            if (health != null && handleDeathInThisComponent) health.OnDeath += HandleDeath;
        }

        private void OnDisable()
        {
            if (health != null) health.OnDeath -= HandleDeath;
        }

        private void FixedUpdate()
        {
            if (isDefeated) return;

            Patrol();
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            // Trigger overlaps and solid contacts both call TryDamagePlayer on every physics step
            // while contact lasts; the cooldown limits the actual hits.
            TryDamagePlayer(other != null ? other.gameObject : null);
        }

        private void OnCollisionStay2D(Collision2D collision)
        {
            TryDamagePlayer(collision != null ? collision.gameObject : null);
        }

        // Mueve el Rigidbody hacia el waypoint actual y ejecuta espera, avance o reversa según el modo configurado.
        private void Patrol()
        {
            // With no usable waypoint the vehicle stays idle, and its speed is reset so it starts
            // from rest later.
            if (patrolPoints == null || patrolPoints.Length == 0 || !HasValidPatrolPoint())
            {
                _currentSpeed = 0f;
                SetFacing(FacingDirection.Idle);
                return;
            }

            // While waiting the vehicle does not move, but its speed decays, at 0.32 per step with
            // acceleration 16 and a 0.02 step, so it leaves the point from near rest.
            if (Time.time < _waitUntil)
            {
                _currentSpeed = Mathf.MoveTowards(_currentSpeed, 0f, acceleration * Time.fixedDeltaTime);
                SetFacing(FacingDirection.Idle);
                return;
            }

            Transform target = patrolPoints[currentPatrolIndex].Point;
            // A null target is skipped right away, with no wait.
            if (target == null)
            {
                AdvancePatrolPoint();
                return;
            }

            Vector2 currentPosition = body != null ? body.position : (Vector2)transform.position;
            Vector2 targetPosition = target.position;
            Vector2 toWaypoint = targetPosition - currentPosition;

            // On arrival, that point's wait starts and the index advances at once, so after the
            // wait the vehicle heads for the next point.
            if (toWaypoint.magnitude <= waypointReachDistance)
            {
                _waitUntil = Time.time + patrolPoints[currentPatrolIndex].WaitTime;
                AdvancePatrolPoint();
                return;
            }

            float targetSpeed = patrolPoints[currentPatrolIndex].SpeedOverride > 0f
                ? patrolPoints[currentPatrolIndex].SpeedOverride
                : patrolSpeed;

            // The speed moves toward the target speed in either direction, so a lower override on
            // the next point slows the vehicle gradually.
            _currentSpeed = Mathf.MoveTowards(_currentSpeed, targetSpeed, acceleration * Time.fixedDeltaTime);

            // The direction is taken before the move and is used only for facing.
            Vector2 moveDirection = toWaypoint.normalized;
            // The step length is speed × fixed delta: at 2.5 and 0.02 that is 0.05 per step, the
            // same as the default reach distance.
            Vector2 newPosition = Vector2.MoveTowards(currentPosition, targetPosition, _currentSpeed * Time.fixedDeltaTime);

            if (body != null)
                body.MovePosition(newPosition);
            else
                transform.position = newPosition;

            if (faceDirectionOfTravel)
                SetFacing(GetFacingFromDirection(moveDirection));
        }

        // Daña y expulsa al jugador tras cooldown, validando la pertenencia del collider contra su tag/jerarquía.
        private void TryDamagePlayer(GameObject other)
        {
            // Cheap checks come first; the cooldown compares against the last successful hit.
            if (isDefeated || other == null || Time.time < _lastDamageTime + damageCooldown) return;
            if (!IsPlayerObject(other)) return;

            // Health is looked up in the parents too, since the touching collider may be a child
            // of the player.
            Health playerHealth = other.GetComponentInParent<Health>();
            // Players who are already dead are not hit or pushed.
            if (playerHealth == null || playerHealth.CurrentHealth <= 0f) return;

            Vector3 direction = (other.transform.position - transform.position).normalized;
            playerHealth.Damage(contactDamage, gameObject, 0f, invincibilityDuration, direction);

            TopDownController controller = other.GetComponentInParent<TopDownController>();
            // Knockback is split into direction and magnitude for Impact; the default (12,12,0)
            // pushes diagonally with strength about 16.97, away from the vehicle on each axis.
            if (controller != null && knockbackForce != Vector3.zero)
            {
                // Mathf.Sign returns 1 for zero, so a player straight above or to one side is
                // still pushed along the positive other axis; a player up and to the left gets
                // (-12, 12, 0).
                Vector3 knockback = new Vector3(
                    Mathf.Sign(direction.x) * Mathf.Abs(knockbackForce.x),
                    Mathf.Sign(direction.y) * Mathf.Abs(knockbackForce.y),
                    knockbackForce.z);
                controller.Impact(knockback.normalized, knockback.magnitude);
            }

            // The stamp is updated only after a hit lands, so rejected contacts do not restart the
            // cooldown.
            _lastDamageTime = Time.time;
        }

        /// <summary>
        /// Checks the object, then each ancestor up to the root, and returns true on the first
        /// match.
        /// </summary>
        private bool IsPlayerObject(GameObject target)
        {
            if (target == null) return false;
            if (target.CompareTag(playerTag)) return true;

            Transform parent = target.transform.parent;
            while (parent != null)
            {
                if (parent.CompareTag(playerTag)) return true;
                parent = parent.parent;
            }

            return false;
        }

        private bool HasValidPatrolPoint()
        {
            for (int i = 0; i < patrolPoints.Length; i++)
            {
                if (patrolPoints[i].Point != null) return true;
            }

            return false;
        }

        // Si startAtClosestPoint está activo, busca el punto de patrulla más cercano.
        private void InitializePatrolIndex()
        {
            if (patrolPoints == null || patrolPoints.Length == 0)
            {
                currentPatrolIndex = 0;
                return;
            }

            if (!startAtClosestPoint)
            {
                currentPatrolIndex = Mathf.Clamp(currentPatrolIndex, 0, patrolPoints.Length - 1);
                return;
            }

            // The strict < means ties go to the lower index; if every point is null, the index
            // stays at 0 and Patrol stays idle.
            float bestDistance = float.PositiveInfinity;
            int bestIndex = 0;

            for (int i = 0; i < patrolPoints.Length; i++)
            {
                if (patrolPoints[i].Point == null) continue;

                float distance = Vector2.Distance(transform.position, patrolPoints[i].Point.position);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestIndex = i;
                }
            }

            currentPatrolIndex = bestIndex;
        }

        // Determina el siguiente waypoint válido de patrolPoints según el modo de patrulla.
        private void AdvancePatrolPoint()
        {
            // With a single point the index never changes, so the vehicle reaches it and stays
            // there.
            if (patrolPoints == null || patrolPoints.Length <= 1) return;

            if (patrolMode == PatrolMode.Loop)
            {
                currentPatrolIndex = GetNextValidIndex(currentPatrolIndex + 1, 1);
                return;
            }

            // Ping-pong example: with 3 points at index 2 going +1, next would be 3, so the
            // direction flips to -1 and next becomes 1.
            int nextIndex = currentPatrolIndex + _patrolDirection;
            if (nextIndex < 0 || nextIndex >= patrolPoints.Length)
            {
                _patrolDirection *= -1;
                nextIndex = currentPatrolIndex + _patrolDirection;
            }

            // Steps in the current direction past null entries, wrapping at either end.
            currentPatrolIndex = GetNextValidIndex(nextIndex, _patrolDirection);
        }

        private int GetNextValidIndex(int startIndex, int direction)
        {
            int safety = patrolPoints.Length;
            // The double modulo maps negatives into range: with startIndex -1 and length 3, ((-1 %
            // 3) + 3) % 3 gives 2.
            int index = ((startIndex % safety) + safety) % safety;

            // Each slot is checked at most once; if all are null, the current index is kept.
            for (int i = 0; i < safety; i++)
            {
                if (patrolPoints[index].Point != null) return index;
                index = ((index + direction) % safety + safety) % safety;
            }

            return currentPatrolIndex;
        }

        private FacingDirection GetFacingFromDirection(Vector2 direction)
        {
            if (direction == Vector2.zero) return FacingDirection.Idle;

            // Strictly greater means exact diagonals resolve to Up or Down.
            if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
                return direction.x < 0f ? FacingDirection.Left : FacingDirection.Right;

            return direction.y < 0f ? FacingDirection.Down : FacingDirection.Up;
        }

        // Dispara la animación de muerte, oculta los visuales con Invoke y destruye el objeto con retraso.
        private void HandleDeath()
        {
            // Repeated OnDeath calls after the first do nothing.
            if (isDefeated) return;

            isDefeated = true;
            _currentSpeed = 0f;
            // All direction bools are cleared before the death trigger fires, and isDefeated stops
            // FixedUpdate from setting them again.
            SetAllDirectionBools(false);
            SetAnimatorTrigger(_hasDeathTrigger, _deathTriggerHash);

            if (body != null)
            {
                body.velocity = Vector2.zero;
            }

            // Disabling these stops further trigger and collision callbacks, and with them any
            // contact damage.
            for (int i = 0; i < collidersToDisableOnDeath.Length; i++)
            {
                if (collidersToDisableOnDeath[i] != null)
                    collidersToDisableOnDeath[i].enabled = false;
            }

            PlayDeathParticles();

            if (hideVisualsOnDeath)
                Invoke(nameof(HideVisuals), hideVisualsDelay);

            if (destroyAfterDeath)
                Destroy(gameObject, destroyDelay);
        }

        private void PlayDeathParticles()
        {
            if (deathParticles == null) return;

            // Unparenting keeps the world position, so the effect stays at the death spot and is
            // not removed when this object is destroyed.
            if (detachDeathParticles)
                deathParticles.transform.SetParent(null, true);

            // Stopping and clearing first makes every death play from a fresh start.
            deathParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            deathParticles.Play(true);
        }

        private void HideVisuals()
        {
            for (int i = 0; i < spriteRenderers.Length; i++)
            {
                if (spriteRenderers[i] != null)
                    spriteRenderers[i].enabled = false;
            }
        }

        /// <summary>
        /// Names are hashed once and then matched against the controller's parameters; a name that
        /// exists with a different type leaves its flag false.
        /// </summary>
        private void CacheAnimatorParameters()
        {
            if (animator == null) return;

            _idleBoolHash = Animator.StringToHash(idleBoolParameter);
            _upBoolHash = Animator.StringToHash(upBoolParameter);
            _downBoolHash = Animator.StringToHash(downBoolParameter);
            _leftBoolHash = Animator.StringToHash(leftBoolParameter);
            _rightBoolHash = Animator.StringToHash(rightBoolParameter);
            _deathTriggerHash = Animator.StringToHash(deathTriggerParameter);

            AnimatorControllerParameter[] parameters = animator.parameters;
            for (int i = 0; i < parameters.Length; i++)
            {
                AnimatorControllerParameter parameter = parameters[i];

                if (parameter.type == AnimatorControllerParameterType.Bool)
                {
                    _hasIdleBool |= parameter.nameHash == _idleBoolHash;
                    _hasUpBool |= parameter.nameHash == _upBoolHash;
                    _hasDownBool |= parameter.nameHash == _downBoolHash;
                    _hasLeftBool |= parameter.nameHash == _leftBoolHash;
                    _hasRightBool |= parameter.nameHash == _rightBoolHash;
                }
                else if (parameter.type == AnimatorControllerParameterType.Trigger)
                {
                    _hasDeathTrigger |= parameter.nameHash == _deathTriggerHash;
                }
            }
        }

        private void SetFacing(FacingDirection facing)
        {
            // Repeating the current facing is a no-op, so the per-step calls from Patrol do not
            // rewrite the Animator.
            if (_currentFacing == facing) return;

            _currentFacing = facing;
            // Clearing every bool before setting one keeps at most one direction true.
            SetAllDirectionBools(false);

            switch (facing)
            {
                case FacingDirection.Idle:
                    SetAnimatorBool(_hasIdleBool, _idleBoolHash, true);
                    break;
                case FacingDirection.Up:
                    SetAnimatorBool(_hasUpBool, _upBoolHash, true);
                    break;
                case FacingDirection.Down:
                    SetAnimatorBool(_hasDownBool, _downBoolHash, true);
                    break;
                case FacingDirection.Left:
                    SetAnimatorBool(_hasLeftBool, _leftBoolHash, true);
                    break;
                case FacingDirection.Right:
                    SetAnimatorBool(_hasRightBool, _rightBoolHash, true);
                    break;
            }
        }

        private void SetAllDirectionBools(bool value)
        {
            SetAnimatorBool(_hasIdleBool, _idleBoolHash, value);
            SetAnimatorBool(_hasUpBool, _upBoolHash, value);
            SetAnimatorBool(_hasDownBool, _downBoolHash, value);
            SetAnimatorBool(_hasLeftBool, _leftBoolHash, value);
            SetAnimatorBool(_hasRightBool, _rightBoolHash, value);
        }

        private void SetAnimatorBool(bool hasParameter, int parameterHash, bool value)
        {
            if (animator != null && hasParameter)
                animator.SetBool(parameterHash, value);
        }

        private void SetAnimatorTrigger(bool hasParameter, int parameterHash)
        {
            if (animator != null && hasParameter)
                animator.SetTrigger(parameterHash);
        }

        // Dibuja los puntos de patrulla y las líneas entre ellos según el modo de patrulla.
        private void OnDrawGizmosSelected()
        {
            if (patrolPoints == null || patrolPoints.Length == 0) return;

            Gizmos.color = Color.cyan;
            for (int i = 0; i < patrolPoints.Length; i++)
            {
                if (patrolPoints[i].Point == null) continue;

                Gizmos.DrawWireSphere(patrolPoints[i].Point.position, 0.15f);

                // The last point links back to the first only in loop mode; ping-pong skips that
                // line.
                int nextIndex = (i + 1) % patrolPoints.Length;
                if (patrolMode == PatrolMode.PingPong && i == patrolPoints.Length - 1)
                    continue;

                if (patrolPoints[nextIndex].Point != null)
                    Gizmos.DrawLine(patrolPoints[i].Point.position, patrolPoints[nextIndex].Point.position);
            }
        }
    }
}
