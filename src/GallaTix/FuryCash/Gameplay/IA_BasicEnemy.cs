/*
 * Runs a top-down melee enemy as a small state machine, driven once per frame by a coroutine
 * rather than Update. Start subscribes to the death and animator events, waits for the first frame
 * to end, takes the object tagged "Player" as the target and launches SimulateUpdate, which acts
 * on the current state until the enemy dies. Idle turns to Moving inside detectionRadius. Moving
 * steers axis by axis and turns to Attacking once aligned, Attacking hits through an overlap
 * circle, and GetDamaged puts the enemy in Damaged for invencibleTime. On death the enemy drops
 * loot once, disables its colliders and destroys itself two seconds later.
 */
using System;
using System.Collections;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    public class IA_BasicEnemy : MonoBehaviour
    {
        [Header("Parameters")]
        [SerializeField, Range(0, 20)] private float detectionRadius = 3;
        /// <summary>
        /// Seconds the Damaged state lasts before GettingDamaged returns to Idle; it pauses only
        /// the AI, since GetDamaged still applies health damage during it.
        /// </summary>
        [SerializeField, Range(0.1f, 2)] private float invencibleTime = 1;
        /// <summary>
        /// Per-axis tolerance: inside it on one axis, MoveAgainsTarget stops that axis; inside it
        /// on both axes, the enemy switches to attacking.
        /// </summary>
        [SerializeField, Range(0, 2)] private float minimumDistance = 0.5f;
        /// <summary>
        /// Radius of the hit test, centred one unit above the pivot in both AttackAction and the
        /// gizmo.
        /// </summary>
        [SerializeField, Range(0.1f, 3)] private float attackRadius = 1;

        [Header("Components")]
        [SerializeField] private Health _health;
        [SerializeField] private Character _character;
        [SerializeField] private CharacterMovement _characterMovement;
        [SerializeField] private TopDownController _topDownController;
        /// <summary>
        /// Fallback drop, spawned from ItemDropPool only when no loot profile resolves.
        /// </summary>
        [SerializeField] private PickableItem itemToPick;
        [SerializeField] private EnemyLootProfileSO lootProfile;
        [SerializeField] private EnemyLootProfileSetSO lootProfileSet;
        [SerializeField] private DamageOnTouch _damageOnTouch;
        [SerializeField] private Rigidbody2D _rigidbody;

        /// <summary>
        /// Paid to the player on death only when no loot profile resolves.
        /// </summary>
        [SerializeField] private int givenMoneyAmount;
        /// <summary>
        /// Only its length is kept, because GetDamaged re-aims it along the hitter's speed plus
        /// this enemy's velocity.
        /// </summary>
        [SerializeField] private Vector3 _knockBackForce;
        public event Action<IA_BasicEnemy> OnEnemyDestroyed;

        protected const string attackParameterName = "Attacking";

        private float damagedTime;
        /// <summary>
        /// Animator parameter id filled in by RegisterIndividualParameter in Start.
        /// </summary>
        private int fightParameter;
        private Transform Target;
        private Vector3 _velocity;
        private Vector3 _lastPosition;
        private Vector3 _lastDamagePosition;

        [MMReadOnly, SerializeField] private EnemyState state;
        private bool isAlive;
        /// <summary>
        /// True from a successful hit until ResetAttack runs, so AttackAction does not hit again on
        /// every frame of the Attacking state.
        /// </summary>
        private bool impactPlayer;
        /// <summary>
        /// Makes DropLoot act once, even if the death event fires more than once.
        /// </summary>
        private bool lootDropped;

        /// <summary>
        /// While true, the loop skips the state machine and holds the enemy still, leaving state
        /// unchanged.
        /// </summary>
        [MMReadOnly, SerializeField] private bool isStanding;

        private IEnumerator Start()
        {
            state = EnemyState.Idle;
            isAlive = true;
            impactPlayer = false;

            _health.OnDead.AddListener(TriggerDead);

            _characterMovement.OnAnimatorUpdated += this._characterMovement_OnAnimatorUpdated;
            _characterMovement.RegisterIndividualParameter(attackParameterName, AnimatorControllerParameterType.Bool, out fightParameter);
            // The tag lookup runs only after the first frame ends, so a Player-tagged object must
            // exist by then; the loop starts after Target is set, because every state method reads
            // it.
            yield return new WaitForEndOfFrame();
            Target = GameObject.FindGameObjectWithTag("Player").transform;
            StartCoroutine(SimulateUpdate());
        }

        public void SetStanding(bool isStanding) => this.isStanding = isStanding;

        private void TriggerDead()
        {
            isAlive = false;
            DropLoot();
            // Turns off every child collider so the corpse stops colliding during the two-second
            // delay before removal.
            foreach (Collider2D colliderToDisable in GetComponentsInChildren<Collider2D>())
            {
                colliderToDisable.enabled = false;
            }
            // isAlive being false ends SimulateUpdate at its next check; Destroy then triggers
            // OnDestroy, which raises OnEnemyDestroyed.
            LeanTween.delayedCall(gameObject, 2f, () => Die());
        }

        private void Die()
        {
            Destroy(gameObject);
        }

        private void DropLoot()
        {
            EnemyLootProfileSO resolvedLootProfile = ResolveLootProfile();
            if (lootDropped)
            {
                return;
            }

            lootDropped = true;

            // A resolved profile replaces both the item drop and the money. Example: both profiles
            // null, itemToPick set and givenMoneyAmount 5 spawns the pooled item bouncing in a
            // random direction and pays 5.
            if (resolvedLootProfile != null)
            {
                resolvedLootProfile.Drop(transform.position);
            }
            else if (itemToPick != null)
            {
                var spawnedDrop = ItemDropPool.Instance.Get(itemToPick.gameObject, transform.position, itemToPick.transform.rotation);
                // Pooled drops may already carry a LootDropBounce, so one is added only when it is
                // missing.
                var bouncer = spawnedDrop.GetComponent<LootDropBounce>();
                if (bouncer == null)
                {
                    bouncer = spawnedDrop.AddComponent<LootDropBounce>();
                }

                bouncer.PlayDrop(UnityEngine.Random.insideUnitCircle.normalized);
            }

            if (resolvedLootProfile == null && givenMoneyAmount > 0)
            {
                MoneyHandler.AddMoneyToPlayer(givenMoneyAmount, ItemSourceType.Loot);
            }
        }

        private EnemyLootProfileSO ResolveLootProfile()
        {
            // A directly assigned profile wins over the set; the set chooses by active scene and
            // may itself return null.
            if (lootProfile != null)
            {
                return lootProfile;
            }

            if (lootProfileSet != null)
            {
                return lootProfileSet.ResolveForActiveScene();
            }

            return null;
        }

        private void OnDestroy()
        {
            OnEnemyDestroyed?.Invoke(this);
        }

        /// <summary>
        /// Copies the movement state into the Attacking animator bool on each animator update, so
        /// the animation follows the state AttackAction sets.
        /// </summary>
        private void _characterMovement_OnAnimatorUpdated()
            => _characterMovement.Animator.UpdateAnimatorBool(fightParameter, _characterMovement.MovementState.CurrentState == CharacterStates.MovementStates.Attacking, _character._animatorParameters, _character.RunAnimatorSanityChecks);

        private IEnumerator SimulateUpdate()
        {
            while (isAlive)
            {
                // Runs even while standing, so _lastPosition stays current for the next velocity
                // sample.
                ComputeVelocity();

                //Update the action from the state
                if (!isStanding)
                {
                    if (state == EnemyState.Idle)
                    {
                        WaitingForAnEnemy();
                    }
                    else if (state == EnemyState.Moving)
                    {
                        MoveAgainsTarget();
                    }
                    else if (state == EnemyState.Attacking)
                    {
                        AttackAction();
                    }
                    else if (state == EnemyState.Damaged)
                    {
                        GettingDamaged();
                    }

                }
                else
                {
                    Still();
                }
                yield return null;
            }
        }

        private void WaitingForAnEnemy()
        {
            float distanceFromEnemy = Vector3.Distance(transform.position, Target.position);

            // Only a strict comparison counts, so a target exactly on the radius stays undetected.
            if (distanceFromEnemy < detectionRadius)
            {
                state = EnemyState.Moving;
            }
        }

        /// <summary>
        /// Sends unit input toward the target on each axis, then zeroes any axis already within
        /// minimumDistance. Example: with minimumDistance 0.5 and the target offset by (2, 0.3),
        /// input is horizontal +1 and vertical 0, so the enemy walks level until x closes in too.
        /// </summary>
        private void MoveAgainsTarget()
        {
            //Walking
            if (transform.position.x < Target.position.x)
            {
                _characterMovement.SetHorizontalMovement(+1);
            }
            else
            {
                _characterMovement.SetHorizontalMovement(-1);
            }

            if (transform.position.y < Target.position.y)
            {
                _characterMovement.SetVerticalMovement(+1);
            }
            else
            {
                _characterMovement.SetVerticalMovement(-1);
            }

            if (Mathf.Abs(transform.position.x - Target.position.x) < minimumDistance)
            {
                _characterMovement.SetHorizontalMovement(0);
            }

            if (Mathf.Abs(transform.position.y - Target.position.y) < minimumDistance)
            {
                _characterMovement.SetVerticalMovement(0);
            }
            float distanceFromEnemy = Vector3.Distance(transform.position, Target.position);

            // Alignment on both axes triggers an attack; the attack overlap circle then decides
            // whether the player is hit.
            if (Mathf.Abs(transform.position.x - Target.position.x) < minimumDistance
                && Mathf.Abs(transform.position.y - Target.position.y) < minimumDistance)
            {
                Still();
                state = EnemyState.Attacking;
                return;
            }
            // Leaving detectionRadius stops movement and returns to Idle, where detection starts
            // over.
            if (distanceFromEnemy > detectionRadius)
            {
                Still();
                state = EnemyState.Idle;
            }
        }
        private void Still()
        {
            _characterMovement.SetHorizontalMovement(0);
            _characterMovement.SetVerticalMovement(0);
        }

        private void AttackAction()
        {
            // Set on every Attacking frame; the animator callback turns it into the Attacking
            // bool.
            _characterMovement.MovementState.ChangeState(CharacterStates.MovementStates.Attacking);

            // While a hit waits for ResetAttack, the state stays Attacking and no new overlap test
            // runs.
            if (impactPlayer)
            {
                return;
            }

            Collider2D[] cols = Physics2D.OverlapCircleAll(transform.position + Vector3.up, attackRadius);

            foreach (Collider2D col in cols)
            {
                // Every collider with a Health component in range is hit, except enemies (this one
                // included), and each hit schedules another ResetAttack.
                if (col.TryGetComponent(out Health targetHealth) && col.GetComponentInParent<IA_BasicEnemy>() == null)
                {
                    _damageOnTouch.Colliding(col.gameObject);
                    impactPlayer = true;
                    LeanTween.delayedCall(gameObject, .5f, () => ResetAttack());
                }
            }

            // A miss returns to Idle at once, so on the next frames the enemy re-detects and
            // chases again.
            if (impactPlayer == false)
            {
                state = EnemyState.Idle;
            }
        }

        private void ResetAttack()
        {
            impactPlayer = false;
            state = EnemyState.Idle;
        }

        public void GetDamaged(float damage, TopDownController _colliderTopDownController)
        {
            // Fixed upward direction passed to Health.Damage, whatever side the hit came from.
            Vector3 normal = Vector3.up;

            _health.Damage(damage, gameObject, 0, 1, normal, null);

            // Without both controllers the health loss still applies, but there is no knockback
            // and no Damaged state.
            if (_topDownController != null && _colliderTopDownController != null)
            {
                Vector3 otherDirection = _colliderTopDownController.Speed + _velocity;
                // A 10-radian step (more than pi) turns the vector fully onto the direction, and a
                // zero length step keeps its size. Example: _knockBackForce (2,2,0) and
                // otherDirection (3,0,0) give about (2.83,0,0).
                Vector3 forceToAdd = Vector3.RotateTowards(_knockBackForce, otherDirection.normalized, 10f, 0);

                //Stop
                Still();

                _topDownController.AddForce(forceToAdd);

                // Restarting the timer means each new hit extends the Damaged state.
                damagedTime = 0;
                state = EnemyState.Damaged;
            }
        }

        private void ComputeVelocity()
        {
            // A paused frame would divide by zero, so _velocity keeps its previous value.
            if (Time.deltaTime == 0) return;
            // Points from the current position back to the previous one: moving +0.1 in x over a
            // 0.02 s frame gives (-5,0,0).
            _velocity = (_lastPosition - transform.position) / Time.deltaTime;

            var distanceFromLastDamage = Vector3.Distance(_lastDamagePosition, transform.position);
            // Updated only after the enemy has moved more than 0.5 units from the stored point.
            if (distanceFromLastDamage > 0.5f)
            {
                _lastDamagePosition = transform.position;
            }

            _lastPosition = transform.position;
        }

        private void GettingDamaged()
        {
            damagedTime += Time.deltaTime;

            if (damagedTime > invencibleTime)
            {
                state = EnemyState.Idle;
            }
        }

        private void OnDrawGizmos()
        {
            // Green shows the detection range around the pivot; red shows the attack circle,
            // offset like the overlap test.
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, detectionRadius);

            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position + Vector3.up, attackRadius);
        }
    }
}
