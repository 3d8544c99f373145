/*
 * Plays a set of particle systems while a player is inside the trigger and stops them otherwise,
 * with a time-of-day gate and emission multiplier pushed in through SetTimeOfDayState. Base
 * emission rates are cached once in Awake, and each state change rescales from those bases, so
 * repeated calls never compound. Trigger callbacks, PlayParticles, StopParticles and
 * ApplyParticleState all end in SetTimeOfDayState, which re-applies rates, the emission flag and
 * play or stop for each system.
 */
using MoreMountains.TopDownEngine;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class ParticleTriggerZone2D : MonoBehaviour
{
    [Header("Particles")]
    [SerializeField] private ParticleSystem[] particleSystems;

    [Header("Behavior")]
    [SerializeField] private bool playOnStart;
    [SerializeField] private bool stopWhenPlayerExits = true;
    [SerializeField] private bool clearOnStop;

    private Collider2D _trigger;
    private int _playerOverlapCount;
    /// <summary>
    /// Both arrays are indexed like particleSystems.
    /// </summary>
    private float[] _baseEmissionOverTime;
    private float[] _baseEmissionOverDistance;
    /// <summary>
    /// Until SetTimeOfDayState is called, particles are allowed at full rate.
    /// </summary>
    private bool _timeOfDayAllowed = true;
    private float _timeOfDayIntensityMultiplier = 1f;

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

        if (particleSystems == null || particleSystems.Length == 0)
        {
            // Inactive children are included.
            particleSystems = GetComponentsInChildren<ParticleSystem>(true);
        }

        // The cache must exist before ApplyParticleState reads it; the apply puts the systems in
        // their idle state, stopped unless playOnStart is set and stopWhenPlayerExits is off.
        CacheBaseEmissionRates();
        ApplyParticleState();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!IsPlayer(other))
        {
            return;
        }

        _playerOverlapCount++;
        ApplyParticleState();
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (!IsPlayer(other))
        {
            return;
        }

        _playerOverlapCount = Mathf.Max(0, _playerOverlapCount - 1);
        ApplyParticleState();
    }

    public void PlayParticles()
    {
        _playerOverlapCount = Mathf.Max(_playerOverlapCount, 1);
        ApplyParticleState();
    }

    public void StopParticles()
    {
        _playerOverlapCount = 0;
        ApplyParticleState();
    }

    public void SetTimeOfDayState(bool allowed, float intensityMultiplier)
    {
        _timeOfDayAllowed = allowed;
        // Clamped to 0 to 1, so 1.5 becomes 1 and the rate never exceeds the cached base.
        _timeOfDayIntensityMultiplier = Mathf.Clamp01(intensityMultiplier);

        if (particleSystems == null)
        {
            return;
        }

        ParticleSystemStopBehavior stopBehavior = clearOnStop
            ? ParticleSystemStopBehavior.StopEmittingAndClear
            : ParticleSystemStopBehavior.StopEmitting;

        for (int i = 0; i < particleSystems.Length; i++)
        {
            if (particleSystems[i] == null)
            {
                continue;
            }

            ParticleSystem.EmissionModule emission = particleSystems[i].emission;
            // Example: base 10 with multiplier 0.4 gives 4; a later call with 0.5 gives 5, not 2,
            // because it starts again from the base.
            emission.rateOverTimeMultiplier = _baseEmissionOverTime[i] * _timeOfDayIntensityMultiplier;
            emission.rateOverDistanceMultiplier = _baseEmissionOverDistance[i] * _timeOfDayIntensityMultiplier;

            bool shouldEmit = ShouldParticlesBePlaying();

            emission.enabled = shouldEmit;

            if (shouldEmit)
            {
                // Play is skipped when already playing, so a running system is not restarted.
                if (!particleSystems[i].isPlaying)
                {
                    particleSystems[i].Play(true);
                }
            }
            else
            {
                // With clearOnStop, live particles vanish at once; otherwise they finish their
                // lifetime.
                particleSystems[i].Stop(true, stopBehavior);
            }
        }
    }

    private void CacheBaseEmissionRates()
    {
        _baseEmissionOverTime = new float[particleSystems.Length];
        _baseEmissionOverDistance = new float[particleSystems.Length];

        for (int i = 0; i < particleSystems.Length; i++)
        {
            if (particleSystems[i] == null)
            {
                continue;
            }

            ParticleSystem.EmissionModule emission = particleSystems[i].emission;
            _baseEmissionOverTime[i] = emission.rateOverTimeMultiplier;
            _baseEmissionOverDistance[i] = emission.rateOverDistanceMultiplier;
        }
    }

    private void ApplyParticleState()
    {
        SetTimeOfDayState(_timeOfDayAllowed, _timeOfDayIntensityMultiplier);
    }

    private bool ShouldParticlesBePlaying()
    {
        if (!_timeOfDayAllowed)
        {
            return false;
        }

        if (_playerOverlapCount > 0)
        {
            return true;
        }

        // With no player inside, particles keep playing only when playOnStart is set and
        // stopWhenPlayerExits is off.
        return playOnStart && !stopWhenPlayerExits;
    }

    private bool IsPlayer(Collider2D other)
    {
        // Unlike a tag check, only a parent Character of Player type counts here.
        Character character = other.GetComponentInParent<Character>();
        return character != null && character.CharacterType == Character.CharacterTypes.Player;
    }
}
