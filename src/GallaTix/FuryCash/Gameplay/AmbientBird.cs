/*
 * Decorative bird with two states. While Grounded it alternates between idle and pecking, and each
 * phase lasts a random time drawn from its own range. The first trigger contact with a
 * player-tagged collider switches it once to FlyingAway. It then picks an escape direction, waits
 * a short random reaction delay, and accelerates along that direction. It destroys itself once it
 * is _offScreenDistance from where it stood in Awake.
 */
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    // Lightweight standalone ambient bird: no NPC/mission logic, just a grounded pecking loop
    // and a takeoff+despawn when the player gets close. Intended for map decoration.
    //
    // Animator parameters:
    //     IsFlying   (bool)  -> true once the bird takes off
    //     IsPecking  (bool)  -> true while the bird is pecking on the ground
    //
    [RequireComponent(typeof(Collider2D))]
    public class AmbientBird : MonoBehaviour
    {
        [Header("Grounded Behaviour")]
        [SerializeField] private Vector2 _idleDurationRange = new Vector2(2f, 5f);
        [SerializeField] private Vector2 _peckDurationRange = new Vector2(1.5f, 3.5f);

        [Header("Takeoff")]
        [SerializeField] private float _flySpeed = 6f;
        [SerializeField] private float _flyAcceleration = 12f;
        [Tooltip("Degrees, measured from horizontal. Takeoff direction is chosen randomly inside this range on the side opposite the player.")]
        [SerializeField] private Vector2 _takeoffAngleRange = new Vector2(35f, 75f);
        /// <summary>
        /// The actual delay is random between 0 and this value, so birds in a flock lift off at
        /// slightly different moments.
        /// </summary>
        [SerializeField] private float _reactionDelayMax = 0.25f;
        /// <summary>
        /// This is measured from the spawn position, and the bird does not move while grounded.
        /// </summary>
        [SerializeField] private float _offScreenDistance = 10f;

        [Header("Detection")]
        [SerializeField] private string _playerTag = "Player";

        [Header("Visuals")]
        [SerializeField] private bool _flipSpriteOnTakeoff = true;
        /// <summary>
        /// This is the upper bound of a random normalized start time for the first animation clip.
        /// </summary>
        [SerializeField] private float _initialAnimatorOffset = 1f;

        private Animator _animator;
        private SpriteRenderer _spriteRenderer;

        private enum State { Grounded, FlyingAway }
        /// <summary>
        /// This defaults to Grounded, the first enum member.
        /// </summary>
        private State _state;

        /// <summary>
        /// This starts false, so the first scheduled phase is idle and uses _idleDurationRange.
        /// </summary>
        private bool _isPecking;
        private float _nextStateSwitchTime;
        private float _reactionTimer;

        private Vector2 _flyDirection;
        private Vector2 _flyVelocity;
        private Vector3 _spawnPosition;

        /// <summary>
        /// Cached parameter hashes avoid string lookups on every SetBool.
        /// </summary>
        private static readonly int IsFlying = Animator.StringToHash("IsFlying");
        private static readonly int IsPecking = Animator.StringToHash("IsPecking");

        void Awake()
        {
            _animator = GetComponentInChildren<Animator>();
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            _spawnPosition = transform.position;
        }

        void Start()
        {
            ScheduleNextGroundedSwitch();

            // Stagger idle clips across instances so a group of just-placed birds does not all peck in sync.
            if (_animator != null)
            {
                // A state hash of 0 keeps the current state on layer 0 and only moves its playback
                // to a random normalized time.
                _animator.Play(0, 0, Random.Range(0f, _initialAnimatorOffset));
                _animator.SetBool(IsFlying, false);
                _animator.SetBool(IsPecking, _isPecking);
            }
        }

        void Update()
        {
            if (_state == State.Grounded)
            {
                UpdateGrounded();
            }
            else
            {
                UpdateFlying();
            }
        }

        private void UpdateGrounded()
        {
            if (Time.time >= _nextStateSwitchTime)
            {
                // The phase is flipped before rescheduling, so ScheduleNextGroundedSwitch picks
                // the range of the phase just entered.
                _isPecking = !_isPecking;
                if (_animator != null) _animator.SetBool(IsPecking, _isPecking);
                ScheduleNextGroundedSwitch();
            }
        }

        private void UpdateFlying()
        {
            if (_reactionTimer > 0f)
            {
                // During the reaction delay the animator already shows flying, but the position
                // stays still.
                _reactionTimer -= Time.deltaTime;
                return;
            }

            Vector2 desired = _flyDirection * _flySpeed;
            // Speed rises by at most _flyAcceleration per second. With the defaults, 12 units/s²
            // reaches 6 units/s in 0.5 s.
            _flyVelocity = Vector2.MoveTowards(_flyVelocity, desired, _flyAcceleration * Time.deltaTime);
            transform.position += (Vector3)(_flyVelocity * Time.deltaTime);

            // Both positions are converted to Vector2, so any z difference is ignored.
            if (Vector2.Distance(transform.position, _spawnPosition) >= _offScreenDistance)
            {
                Destroy(gameObject);
            }
        }

        private void ScheduleNextGroundedSwitch()
        {
            Vector2 range = _isPecking ? _peckDurationRange : _idleDurationRange;
            _nextStateSwitchTime = Time.time + Random.Range(range.x, range.y);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Once flying, further contacts are ignored, so TakeOff runs once per bird.
            if (_state == State.FlyingAway) return;
            if (!other.CompareTag(_playerTag)) return;

            TakeOff(other.transform.position);
        }

        private void TakeOff(Vector3 playerPosition)
        {
            _state = State.FlyingAway;
            _reactionTimer = Random.Range(0f, _reactionDelayMax);

            // Bird escapes opposite to the player: if the bird is to the right of the player,
            // it flies right; otherwise it flies left.
            float horizontalSign = transform.position.x >= playerPosition.x ? 1f : -1f;
            // Only the angle is random. The side is fixed by horizontalSign, so with 35 to 75
            // degrees the bird always climbs.
            float angleDeg = Random.Range(_takeoffAngleRange.x, _takeoffAngleRange.y);
            float angleRad = angleDeg * Mathf.Deg2Rad;

            // For example, 50 degrees with the player on the right (sign -1) gives about (-0.643,
            // 0.766), which is already unit length.
            _flyDirection = new Vector2(Mathf.Cos(angleRad) * horizontalSign, Mathf.Sin(angleRad)).normalized;

            if (_animator != null)
            {
                _animator.SetBool(IsPecking, false);
                _animator.SetBool(IsFlying, true);
            }

            if (_flipSpriteOnTakeoff && _spriteRenderer != null)
            {
                // The sprite is flipped when heading left and unflipped when heading right.
                _spriteRenderer.flipX = _flyDirection.x < 0f;
            }
        }
    }
}
