/*
 * Runs one drone that glides to a rotating slot around its operator's current position while
 * bobbing vertically, and fires projectiles at its target on a timer. The operator calls
 * Initialize right after instantiating it to give it an owner, target, slot index and orbit
 * radius. Every frame it checks the operator: a missing or defeated operator makes it destroy
 * itself. A drone that never had Initialize called does the same on its first Update.
 */
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    public class DroneSwarmUnit : MonoBehaviour
    {
        [Header("Movement")]
        [SerializeField] private float moveSpeed = 4f;
        /// <summary>
        /// Degrees per second added to the orbit angle. The hover frequency is in radians per
        /// second of game time.
        /// </summary>
        [SerializeField] private float orbitSpeed = 75f;
        [SerializeField] private float hoverAmplitude = 0.15f;
        [SerializeField] private float hoverFrequency = 2f;

        [Header("Weapon")]
        [SerializeField] private Projectile projectilePrefab;
        [SerializeField] private Transform projectileSpawnPoint;
        [SerializeField] private float fireInterval = 1.25f;
        [SerializeField] private float projectileSpeed = 60f;
        /// <summary>
        /// Passed straight to the projectile's SetDamage. Equal values give fixed damage.
        /// </summary>
        [SerializeField] private float minDamage = 2f;
        [SerializeField] private float maxDamage = 2f;
        /// <summary>
        /// Each projectile is destroyed after this many seconds whether or not it hit anything.
        /// </summary>
        [SerializeField] private float projectileLifetime = 4f;

        private DroneSwarmOperator _operator;
        private Transform _target;
        private int _swarmIndex;
        /// <summary>
        /// Starts at 1 and is clamped by Initialize to at least 1, so the slot-angle division never
        /// divides by zero.
        /// </summary>
        private int _swarmSize = 1;
        private float _orbitRadius;
        private float _angle;
        private float _nextFireTime;

        public void Initialize(DroneSwarmOperator owner, Transform target, int swarmIndex, int swarmSize, float orbitRadius)
        {
            _operator = owner;
            _target = target;
            _swarmIndex = swarmIndex;
            _swarmSize = Mathf.Max(1, swarmSize);
            _orbitRadius = orbitRadius;
            // Spreads drones evenly around the circle. For example, index 2 of size 4 gives (360 /
            // 4) × 2 = 180°.
            _angle = (360f / _swarmSize) * _swarmIndex;
            // A random first delay between 0 and fireInterval keeps drones spawned together from
            // firing in step.
            _nextFireTime = Time.time + Random.Range(0f, fireInterval);
        }

        private void Awake()
        {
            if (projectileSpawnPoint == null)
            {
                projectileSpawnPoint = transform;
            }
        }

        private void Update()
        {
            // Unity's null check is also true once the operator's GameObject has been destroyed.
            if (_operator == null || _operator.IsDefeated)
            {
                Shutdown();
                return;
            }

            if (_target == null)
            {
                _target = _operator.Target;
            }

            Move();
            TryFire();
        }

        public void Shutdown()
        {
            Destroy(gameObject);
        }

        private void Move()
        {
            if (_operator == null)
            {
                return;
            }

            _angle += orbitSpeed * Time.deltaTime;
            float radians = _angle * Mathf.Deg2Rad;
            Vector3 orbitOffset = new Vector3(Mathf.Cos(radians), Mathf.Sin(radians), 0f) * _orbitRadius;
            // The swarm index shifts the sine phase so drones bob out of sync. With amplitude
            // 0.15, each drone moves up to ±0.15 units.
            Vector3 hoverOffset = Vector3.up * (Mathf.Sin(Time.time * hoverFrequency + _swarmIndex) * hoverAmplitude);
            Vector3 destination = _operator.transform.position + orbitOffset + hoverOffset;
            // The step is capped at moveSpeed × deltaTime, so a new drone travels from its spawn
            // point to its slot instead of jumping there.
            transform.position = Vector3.MoveTowards(transform.position, destination, moveSpeed * Time.deltaTime);
        }

        private void TryFire()
        {
            if (_target == null || projectilePrefab == null || Time.time < _nextFireTime)
            {
                return;
            }

            Vector3 direction = (_target.position - projectileSpawnPoint.position).normalized;
            // A zero direction means the target sits exactly on the muzzle. No shot is fired and
            // the timer stays unchanged, so the next frame tries again.
            if (direction == Vector3.zero)
            {
                return;
            }

            Projectile projectile = Instantiate(projectilePrefab, projectileSpawnPoint.position, Quaternion.identity);
            projectile.Speed = projectileSpeed;
            projectile.SetOwner(gameObject);
            projectile.SetDamage(minDamage, maxDamage);
            // A LookRotation around the forward axis turns the projectile's up axis to the shot
            // direction in the 2D plane.
            projectile.SetDirection(direction, Quaternion.LookRotation(Vector3.forward, direction), true);
            Destroy(projectile.gameObject, projectileLifetime);
            _nextFireTime = Time.time + fireInterval;
        }
    }
}
