/*
 * A companion that follows the first player in LevelManager. Start places it _offScreenDistance
 * away in a random upper-left or upper-right direction and sets EnteringScene. It flies straight
 * in and switches to Following near its offset point beside the player. ExitScene fixes a target
 * upward from its current position, and the companion destroys itself on reaching it. While
 * following, it flies only when far enough and the player moved recently, or when it has fallen
 * beyond catch-up range. Otherwise it hovers with a small bob.
 */
using GallaTix.FuryCash.Gameplay;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
public class PomiFollow : MonoBehaviour
{
    [Header("Follow Settings")]
    [SerializeField] private float _baseSpeed = 3f;
    [SerializeField] private float _catchUpSpeed = 6f;
    /// <summary>
    /// This works together with _catchUpDistance as the lower bound of the speed interpolation.
    /// </summary>
    [SerializeField] private float _stopDistance = 1.5f;
    /// <summary>
    /// Beyond this distance the bird always flies, at full _catchUpSpeed. Between the two
    /// distances, speed scales linearly: 2.75 units gives speedT 0.5 and a speed of 4.5.
    /// </summary>
    [SerializeField] private float _catchUpDistance = 4f;
    [SerializeField] private float _smoothTime = 0.4f;
    
    [Header("Reaction")]
    [SerializeField] private float _reactionDelay = 0.5f;
    
    [Header("Offset")]
    [SerializeField] private Vector2 _followOffset = new Vector2(0.8f, 0.6f);
    
    [Header("Idle Bobbing")]
    [SerializeField] private float _bobAmplitude = 0.05f;
    [SerializeField] private float _bobFrequency = 2f;
    
    [Header("Wander")]
    [SerializeField] private float _wanderStrength = 0.3f;
    [SerializeField] private float _wanderSpeed = 1.5f;

    [Header("Enter/Exit")]
    [SerializeField] private float _enterExitSpeed = 7f;
    [SerializeField] private float _offScreenDistance = 12f;

    /// <summary>
    /// This is +1 or -1 and selects which side of the player the bird targets.
    /// </summary>
    private int _offsetDirection = 1;
    
    private Transform _player;
    private Animator _animator;
    private SpriteRenderer _spriteRenderer;
    private Vector2 _velocity;
    private float _timeSincePlayerMoved;
    private Vector3 _lastPlayerPos;
    private float _wanderAngle;

    private static readonly int IsFlying = Animator.StringToHash("IsFlying");
    
    // --- Enter/Exit state ---
    private enum State { EnteringScene, Following, ExitingScene }
    private State _state;
    private Vector3 _exitTarget;

    void Start()
    {
        _animator = GetComponentInChildren<Animator>();
        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        var players = LevelManager.Instance?.Players;
        if (players != null && players.Count > 0)
        {
            _player = players[0].transform;
            _lastPlayerPos = _player.position;
        }

        _offsetDirection = Random.value > 0.5f ? 1 : -1;
        _wanderAngle = Random.Range(0f, Mathf.PI * 2f);

        // Spawn off-screen and start entering
        _state = State.EnteringScene;
        // (±1, 0.5) normalized is about (±0.894, 0.447). At 12 units this puts the bird about 10.7
        // to the side and 5.4 above the player.
        Vector3 enterDir = new Vector3(Random.value > 0.5f ? 1f : -1f, 0.5f, 0f).normalized;
        transform.position = _player.position + enterDir * _offScreenDistance;
        _animator.SetBool(IsFlying, true);
    }

    /// <summary>
    /// This can run before Start, as it does right after instantiation, because it only looks up
    /// EnvironmentDetail on this object. It does nothing if that component is missing.
    /// </summary>
    public void SetMessage(string speakerName, Sprite portrait, string message)
    {
        var detail = GetComponent<EnvironmentDetail>();
        if (detail != null)
        {
            detail.Configure(speakerName, portrait, message);
        }
    }

    /// <summary>
    /// The target is fixed from the current position when this is called and does not track the
    /// player. (±1, 1) normalized times 12 is about 8.5 units on each axis.
    /// </summary>
    public void ExitScene()
    {
        _state = State.ExitingScene;

        // Pick a random upward exit direction
        Vector3 exitDir = new Vector3(
            Random.value > 0.5f ? 1f : -1f,
            1f,
            0f
        ).normalized;

        _exitTarget = transform.position + exitDir * _offScreenDistance;
        _animator.SetBool(IsFlying, true);
    }

    void Update()
    {
        // Every state, exiting included, pauses while there is no player.
        if (_player == null) return;
        
        switch (_state)
        {
            case State.EnteringScene:
                UpdateEntering();
                break;
            case State.Following:
                UpdateFollowing();
                break;
            case State.ExitingScene:
                UpdateExiting();
                break;
        }
    }

    void UpdateEntering()
    {
        // Fly toward the follow target
        Vector3 target = _player.position + new Vector3(
            _followOffset.x * _offsetDirection,
            _followOffset.y,
            0f
        );

        float distance = Vector2.Distance(transform.position, target);
        Vector3 dir = (target - transform.position).normalized;
        // Movement is a constant-speed straight line with no smoothing, so entry and exit look
        // direct.
        transform.position += dir * (_enterExitSpeed * Time.deltaTime);

        // Flip sprite
        if (_spriteRenderer != null && dir.x != 0)
            _spriteRenderer.flipX = dir.x < 0;

        // Once close enough, hand off to normal follow behavior
        if (distance < _stopDistance + 0.5f)
        {
            _state = State.Following;
            _animator.SetBool(IsFlying, false);
            _velocity = Vector2.zero;
        }
    }

    void UpdateExiting()
    {
        float distance = Vector2.Distance(transform.position, _exitTarget);
        Vector3 dir = (_exitTarget - transform.position).normalized;
        transform.position += dir * (_enterExitSpeed * Time.deltaTime);

        // Flip sprite toward exit direction
        if (_spriteRenderer != null && dir.x != 0)
            _spriteRenderer.flipX = dir.x < 0;

        // Destroy once the off-screen exit target is reached
        if (distance < 0.5f)
            Destroy(gameObject);
    }

    void UpdateFollowing()
    {
        // --- Check player activity ---
        bool playerMoving = Vector2.Distance(_player.position, _lastPlayerPos) > 0.01f;
        // The previous position is kept so the side-switch below can read this frame's horizontal
        // movement.
        Vector3 previousPlayerPos = _lastPlayerPos;
        _lastPlayerPos = _player.position;
        
        if (playerMoving)
            _timeSincePlayerMoved = 0f;
        else
            _timeSincePlayerMoved += Time.deltaTime;
        
        // --- Calculate target position ---
        Vector3 target = _player.position + new Vector3(
            _followOffset.x * _offsetDirection,
            _followOffset.y,
            0f
        );
        
        float distance = Vector2.Distance(transform.position, target);
        
        // --- Decide: fly or sit? ---
        bool shouldFly = distance > _stopDistance && _timeSincePlayerMoved < _reactionDelay;
        
        // Always fly to catch up if too far, regardless of activity
        if (distance > _catchUpDistance)
            shouldFly = true;

        _animator.SetBool(IsFlying, shouldFly);
        
        // --- Flying behavior ---
        if (shouldFly)
        {
            // Distance-based speed: closer = slower, farther = faster
            float speedT = Mathf.InverseLerp(_stopDistance, _catchUpDistance, distance);
            float currentSpeed = Mathf.Lerp(_baseSpeed, _catchUpSpeed, speedT);
            
            // Smooth wander
            _wanderAngle += Random.Range(-_wanderSpeed, _wanderSpeed) * Time.deltaTime;
            Vector2 wanderOffset = new Vector2(
                Mathf.Cos(_wanderAngle),
                Mathf.Sin(_wanderAngle)
            ) * _wanderStrength;
            
            // The random-walk angle adds a wobble of radius _wanderStrength to the heading toward
            // the target.
            Vector2 goalVelocity = ((Vector2)(target - transform.position)).normalized * currentSpeed + wanderOffset;
            Vector2 currentPos = transform.position;
            
            // The SmoothDamp target is one second of goal velocity ahead, and currentSpeed caps
            // the resulting speed.
            Vector2 newPos = Vector2.SmoothDamp(
                currentPos,
                currentPos + goalVelocity,
                ref _velocity,
                _smoothTime,
                currentSpeed
            );
            
            transform.position = new Vector3(newPos.x, newPos.y, transform.position.z);
            
            if (_spriteRenderer != null && _velocity.x != 0)
                _spriteRenderer.flipX = _velocity.x < 0;
            
            // --- Direction update: only while the player moves ---
            if (playerMoving)
            {
                float playerMoveX = _player.position.x - previousPlayerPos.x;
                if (Mathf.Abs(playerMoveX) > 0.01f)
                {
                    // Stay on the side behind the player's movement
                    _offsetDirection = playerMoveX > 0 ? -1 : 1;
                }
            }
        }
        else
        {
            // Idle: hover with subtle bob
            _velocity = Vector2.zero;
            
            // The sine sets a small per-frame nudge scaled by deltaTime. Height therefore
            // oscillates by roughly _bobAmplitude / _bobFrequency, 0.025 units with the defaults,
            // around where the bird stopped.
            float bobY = Mathf.Sin(Time.time * _bobFrequency) * _bobAmplitude;
            Vector3 pos = transform.position;
            pos.y += bobY * Time.deltaTime;
            transform.position = pos;
        }
    }
}
}
