/*
 * Makes a pickup bob up and down and glide toward a nearby player. A child object with a trigger
 * circle passes players entering, staying in and leaving the radius to SetTarget and ClearTarget.
 * Update then moves the pickup toward that target with rising speed, or else bobs it around a base
 * position that is re-taken whenever attraction stops. LockAttraction and LockMotion let other
 * code pause attraction, or all motion, for a time.
 */
using UnityEngine;
using MoreMountains.TopDownEngine;

[DisallowMultipleComponent]
public class CollectableFloatAttract : MonoBehaviour
{
    [Header("Float")]
    [SerializeField] private bool floatEnabled = true;
    [SerializeField] private float floatAmplitude = 0.08f;
    [SerializeField] private float floatSpeed = 1.8f;

    [Header("Attract")]
    [SerializeField] private bool attractEnabled = true;
    [SerializeField] private float attractRadius = 1.5f;
    [SerializeField] private float attractSpeed = 3f;
    [SerializeField] private float attractAcceleration = 8f;
    [SerializeField] private bool requirePlayerCharacter = true;

    private Transform _target;
    private Transform _radiusTrigger;
    private Vector3 _basePosition;
    private float _floatOffset;
    /// <summary>
    /// Starts at attractSpeed and grows while attracted; it is reset whenever the target is dropped
    /// or a lock begins.
    /// </summary>
    private float _currentAttractSpeed;
    private float _attractLockedUntil;
    private float _motionLockedUntil;
    private bool _initialized;

    private void Awake()
    {
        Initialize();
    }

    private void OnEnable()
    {
        Initialize();
        // Re-taken on every enable, so a moved object floats around its new spot instead of
        // snapping back.
        _basePosition = transform.position;
        _currentAttractSpeed = attractSpeed;
    }

    private void Update()
    {
        if (!_initialized)
        {
            Initialize();
        }

        if (!CanMove)
        {
            // The base follows the current position, so floating resumes from wherever the object
            // is when the lock ends.
            _basePosition = transform.position;
            return;
        }

        if (_target != null && attractEnabled && CanAttract)
        {
            // Speed grows linearly. With attractSpeed 3 and attractAcceleration 8, the speed is 7
            // units per second after 0.5 s. MoveTowards never steps past the target.
            _currentAttractSpeed += attractAcceleration * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, _target.position, _currentAttractSpeed * Time.deltaTime);
            _basePosition = transform.position;
            return;
        }

        if (!floatEnabled)
        {
            return;
        }

        // The random starting phase set in Initialize keeps nearby items from bobbing in step.
        // With floatSpeed 1.8, one bob takes about 3.5 s, and the height stays within plus or
        // minus floatAmplitude of the base.
        _floatOffset += Time.deltaTime * floatSpeed;
        Vector3 floatingPosition = _basePosition;
        floatingPosition.y += Mathf.Sin(_floatOffset) * floatAmplitude;
        transform.position = floatingPosition;
    }

    public void LockAttraction(float duration)
    {
        if (duration <= 0f)
        {
            return;
        }

        _target = null;
        _currentAttractSpeed = attractSpeed;
        // Max keeps a shorter new lock from cutting an existing longer one short.
        _attractLockedUntil = Mathf.Max(_attractLockedUntil, Time.time + duration);
    }

    public void LockMotion(float duration)
    {
        if (duration <= 0f)
        {
            return;
        }

        _target = null;
        _currentAttractSpeed = attractSpeed;
        _motionLockedUntil = Mathf.Max(_motionLockedUntil, Time.time + duration);
    }

    public void SetTarget(Transform target)
    {
        // Calls during a lock are dropped, but stay events keep calling while the player remains
        // inside, so the player is picked up once the lock ends.
        if (!CanAttract)
        {
            return;
        }

        _target = target;
    }

    public void ClearTarget(Transform target)
    {
        // Only the current target can clear itself, so a different collider leaving does not stop
        // attraction.
        if (_target == target)
        {
            _target = null;
            _basePosition = transform.position;
            _currentAttractSpeed = attractSpeed;
        }
    }

    private void Initialize()
    {
        if (_initialized)
        {
            return;
        }

        _basePosition = transform.position;
        _floatOffset = Random.value * Mathf.PI * 2f;
        _currentAttractSpeed = attractSpeed;
        CreateOrUpdateRadiusTrigger();
        _initialized = true;
    }

    private bool CanAttract => Time.time >= _attractLockedUntil;
    private bool CanMove => Time.time >= _motionLockedUntil;

    private void OnValidate()
    {
        // Keeps the radius at least 0.05 and every speed and amplitude non-negative.
        attractRadius = Mathf.Max(0.05f, attractRadius);
        attractSpeed = Mathf.Max(0f, attractSpeed);
        attractAcceleration = Mathf.Max(0f, attractAcceleration);
        floatAmplitude = Mathf.Max(0f, floatAmplitude);
        floatSpeed = Mathf.Max(0f, floatSpeed);
    }

    private void CreateOrUpdateRadiusTrigger()
    {
        // Reusing a child with this name avoids piling up trigger objects when one already exists.
        Transform existingTrigger = transform.Find("__CollectableAttractRadius");
        if (existingTrigger == null)
        {
            GameObject triggerObject = new GameObject("__CollectableAttractRadius");
            // DontSave keeps the generated child out of saved scenes.
            triggerObject.hideFlags = HideFlags.DontSave;
            triggerObject.transform.SetParent(transform, false);
            triggerObject.transform.localPosition = Vector3.zero;
            triggerObject.transform.localRotation = Quaternion.identity;
            triggerObject.transform.localScale = Vector3.one;
            existingTrigger = triggerObject.transform;
        }

        _radiusTrigger = existingTrigger;

        CircleCollider2D collider2D = _radiusTrigger.GetComponent<CircleCollider2D>();
        if (collider2D == null)
        {
            collider2D = _radiusTrigger.gameObject.AddComponent<CircleCollider2D>();
        }

        collider2D.isTrigger = true;
        collider2D.radius = attractRadius;
        // With attraction off, the collider is disabled, so no trigger events reach the relay.
        collider2D.enabled = attractEnabled;

        CollectableAttractTrigger triggerRelay = _radiusTrigger.GetComponent<CollectableAttractTrigger>();
        if (triggerRelay == null)
        {
            triggerRelay = _radiusTrigger.gameObject.AddComponent<CollectableAttractTrigger>();
        }

        triggerRelay.Initialize(this, requirePlayerCharacter);
    }
}

/// <summary>
/// Hidden from the Add Component menu. CollectableFloatAttract adds this relay, which turns trigger
/// events on its circle into target changes on that owner.
/// </summary>
[AddComponentMenu("")]
public class CollectableAttractTrigger : MonoBehaviour
{
    private CollectableFloatAttract _owner;
    private bool _requirePlayerCharacter;

    public void Initialize(CollectableFloatAttract owner, bool requirePlayerCharacter)
    {
        _owner = owner;
        _requirePlayerCharacter = requirePlayerCharacter;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        TrySetTarget(other);
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        TrySetTarget(other);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (_owner == null)
        {
            return;
        }

        if (TryGetTarget(other, out Transform target))
        {
            _owner.ClearTarget(target);
        }
    }

    private void TrySetTarget(Collider2D other)
    {
        if (_owner == null)
        {
            return;
        }

        if (TryGetTarget(other, out Transform target))
        {
            _owner.SetTarget(target);
        }
    }

    private bool TryGetTarget(Collider2D other, out Transform target)
    {
        target = null;

        if (_requirePlayerCharacter)
        {
            // The target is the Character's own transform, not the touching collider, so
            // attraction heads for the character itself.
            Character character = other.GetComponentInParent<Character>();
            if (character == null || character.CharacterType != Character.CharacterTypes.Player)
            {
                return false;
            }

            target = character.transform;
            return true;
        }

        // Without the character requirement, only a collider tagged Player counts, and that
        // collider's transform becomes the target.
        if (!other.CompareTag("Player"))
        {
            return false;
        }

        target = other.transform;
        return true;
    }
}
