/*
 * Switches a set of Light2D on while a player is inside the trigger and off otherwise, scaling
 * each light's cached base intensity by an optional LightTimeElement multiplier that can also
 * forbid lighting. The on or off state is recomputed from the overlap count and the time element
 * in every trigger callback, in each public call, and in every LateUpdate after Start, so
 * time-of-day changes are followed frame by frame. Lights default to this object's children when
 * none are assigned.
 */
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.Rendering.Universal;

[RequireComponent(typeof(Collider2D))]
public class LightTriggerZone2D : MonoBehaviour
{
    [Header("Lights")]
    [SerializeField] private Light2D[] lights;

    [Header("Behavior")]
    [SerializeField] private bool turnOnOnStart;
    [SerializeField] private bool turnOffWhenPlayerExits = true;
    [SerializeField] private string playerTag = "Player";

    private Collider2D _trigger;
    private LightTimeElement _lightTimeElement;
    private int _playerOverlapCount;
    /// <summary>
    /// Indexed like lights: entry i is the intensity restored for lights[i] when on.
    /// </summary>
    private float[] _baseIntensities;
    /// <summary>
    /// Set in Start so LateUpdate does not apply state before Start has run.
    /// </summary>
    private bool _initialized;

    private void Reset()
    {
        _trigger = GetComponent<Collider2D>();
        if (_trigger != null)
        {
            _trigger.isTrigger = true;
        }
    }

    private void Awake()
    {
        _trigger = GetComponent<Collider2D>();
        if (_trigger != null)
        {
            _trigger.isTrigger = true;
        }

        if (lights == null || lights.Length == 0)
        {
            // Inactive children are included, so lights disabled in the scene are still managed.
            lights = GetComponentsInChildren<Light2D>(true);
        }

        _lightTimeElement = GetComponent<LightTimeElement>();
        // Cached after the lights are resolved, before ApplyLightState can write 0 into any
        // intensity.
        CacheBaseIntensities();
    }

    private void Start()
    {
        _initialized = true;
    }

    private void LateUpdate()
    {
        if (!_initialized)
        {
            return;
        }

        ApplyLightState();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!IsPlayer(other))
        {
            return;
        }

        _playerOverlapCount++;
        ApplyLightState();
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (!IsPlayer(other))
        {
            return;
        }

        _playerOverlapCount = Mathf.Max(0, _playerOverlapCount - 1);
        ApplyLightState();
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        // Recovers a player already inside while the count is 0, for example after TurnOffLights;
        // the count is set to 1 rather than incremented.
        if (_playerOverlapCount > 0 || !IsPlayer(other))
        {
            return;
        }

        _playerOverlapCount = 1;
        ApplyLightState();
    }

    public void TurnOnLights()
    {
        // Acts as if a player were inside; the next player exit drops the count to 0 and turns the
        // lights off again.
        _playerOverlapCount = Mathf.Max(_playerOverlapCount, 1);
        ApplyLightState();
    }

    public void TurnOffLights()
    {
        // If a player is still inside, OnTriggerStay2D will raise the count back to 1 on a later
        // physics step.
        _playerOverlapCount = 0;
        ApplyLightState();
    }

    private void CacheBaseIntensities()
    {
        if (lights == null)
        {
            _baseIntensities = new float[0];
            return;
        }

        _baseIntensities = new float[lights.Length];
        for (int i = 0; i < lights.Length; i++)
        {
            if (lights[i] == null)
            {
                continue;
            }

            // A light authored at 0 or below gets 1, so it is still visible when switched on.
            _baseIntensities[i] = lights[i].intensity > 0f ? lights[i].intensity : 1f;
        }
    }

    private void ApplyLightState()
    {
        if (lights == null || _baseIntensities == null)
        {
            return;
        }

        bool shouldTurnOn = ShouldLightsBeOn();
        // Example: base 2 and multiplier 0.5 give intensity 1; without a time element the
        // multiplier is 1.
        float timeMultiplier = _lightTimeElement != null ? _lightTimeElement.CurrentIntensityMultiplier : 1f;

        for (int i = 0; i < lights.Length; i++)
        {
            if (lights[i] == null)
            {
                continue;
            }

            lights[i].enabled = shouldTurnOn;
            if (i < _baseIntensities.Length)
            {
                lights[i].intensity = shouldTurnOn ? _baseIntensities[i] * timeMultiplier : 0f;
            }
        }
    }

    private bool ShouldLightsBeOn()
    {
        // The time element's veto wins over player presence.
        if (_lightTimeElement != null && !_lightTimeElement.IsLightAllowed)
        {
            return false;
        }

        if (_playerOverlapCount > 0)
        {
            return true;
        }

        // With no player inside, lights stay on only when turnOnOnStart is set and
        // turnOffWhenPlayerExits is off.
        return turnOnOnStart && !turnOffWhenPlayerExits;
    }

    private bool IsPlayer(Collider2D other)
    {
        if (other.CompareTag(playerTag))
        {
            return true;
        }

        if (other.attachedRigidbody != null && other.attachedRigidbody.CompareTag(playerTag))
        {
            return true;
        }

        Character character = other.GetComponentInParent<Character>();
        return character != null && character.CharacterType == Character.CharacterTypes.Player;
    }
}
