/*
 * Fades 2D lights and particle emission in for the evening and out for the morning, following the
 * in-game clock of a TimeOfDayHandler. Awake caches each light's starting intensity and each
 * particle system's base emission rates, along with any BrokenLight2D or ParticleTriggerZone2D
 * helper. Those caches must exist before ApplyIntensity runs, because its arrays are sized there.
 * Each frame, GetIntensityForHour produces a 0–1 multiplier. ApplyIntensity either scales the
 * cached values by it or passes it to a helper, which then takes over that light or system.
 * CurrentIntensityMultiplier and IsLightAllowed expose the latest clamped value to other code.
 */
using GallaTix.FuryCash.Handlers;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class LightTimeElement : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private Light2D[] lights;

    [SerializeField] private ParticleSystem[] particleSystems;

    [SerializeField] private float fadeDurationInGameMinutes = 30f;

    /// <summary>
    /// Stays 1 until the first apply; after that it holds the multiplier clamped to the 0–1 range.
    /// </summary>
    public float CurrentIntensityMultiplier { get; private set; } = 1f;
    /// <summary>
    /// The 0.001 threshold is the same one ApplyIntensity uses to decide whether particles should
    /// play.
    /// </summary>
    public bool IsLightAllowed => CurrentIntensityMultiplier > 0.001f;
    private TimeOfDayHandler handler;
    /// <summary>
    /// This array is indexed in step with lights, and the other cached arrays are indexed in step
    /// with particleSystems.
    /// </summary>
    private float[] maxIntensities;
    private BrokenLight2D[] brokenLights;
    private ParticleTriggerZone2D[] particleTriggerZones;
    private float[] baseEmissionOverTime;
    private float[] baseEmissionOverDistance;

    private const float FADE_IN_START = 18f;   // 6 PM
    private const float FADE_OUT_START = 5f;   // 5 AM

    private void Awake()
    {
        CacheDependencies();
    }

    private void Start()
    {
        // When a handler is found, TryResolveHandler has already synced, so the next call applies
        // the same value again; with no handler, it returns at once.
        TryResolveHandler();
        SyncToCurrentTime();
    }

    private void Update()
    {
        // The short-circuit means the scene search runs only while no handler is set, and it
        // repeats every frame until one is found.
        if (handler == null && !TryResolveHandler()) return;

        float hour = handler.ElapsedTime / 60;
        float targetIntensity = GetIntensityForHour(hour);
        ApplyIntensity(targetIntensity);
    }

    private void CacheDependencies()
    {
        if (lights == null)
        {
            lights = new Light2D[0];
        }

        if (particleSystems == null)
        {
            particleSystems = new ParticleSystem[0];
        }

        maxIntensities = new float[lights.Length];
        brokenLights = new BrokenLight2D[lights.Length];
        for (int i = 0; i < lights.Length; i++)
        {
            if (lights[i] == null)
            {
                continue;
            }

            // A light authored at zero or negative intensity is given 1 as its night maximum, so
            // it still becomes visible. A null light keeps 0 here and a null helper.
            maxIntensities[i] = lights[i].intensity > 0f ? lights[i].intensity : 1f;
            brokenLights[i] = lights[i].GetComponent<BrokenLight2D>();
        }

        baseEmissionOverTime = new float[particleSystems.Length];
        baseEmissionOverDistance = new float[particleSystems.Length];
        particleTriggerZones = new ParticleTriggerZone2D[particleSystems.Length];
        for (int i = 0; i < particleSystems.Length; i++)
        {
            if (particleSystems[i] == null)
            {
                continue;
            }

            // GetComponentInParent checks the particle system's own GameObject first and then its
            // ancestors.
            particleTriggerZones[i] = particleSystems[i].GetComponentInParent<ParticleTriggerZone2D>();

            ParticleSystem.EmissionModule emission = particleSystems[i].emission;
            // The base rates are captured only once, so later scaling is always relative to the
            // values present at Awake.
            baseEmissionOverTime[i] = emission.rateOverTimeMultiplier;
            baseEmissionOverDistance[i] = emission.rateOverDistanceMultiplier;
        }
    }

    private bool TryResolveHandler()
    {
        handler = FindObjectOfType<TimeOfDayHandler>();
        if (handler == null)
        {
            return false;
        }

        SyncToCurrentTime();
        return true;
    }

    /// <summary>
    /// With the default 30 minutes, fadeHours is 0.5. Between 18.0 and 18.5 the value ramps from 0
    /// to 1 (18.25 gives 0.5), between 5.0 and 5.5 it ramps from 1 to 0, and from 5.5 to 18 it is
    /// 0. A zero duration empties both ramp ranges, so no division by zero occurs.
    /// </summary>
    private float GetIntensityForHour(float hour)
    {
        float fadeHours = fadeDurationInGameMinutes / 60f;
        float fadeInEnd = FADE_IN_START + fadeHours;   // 6 PM + fade window
        float fadeOutEnd = FADE_OUT_START + fadeHours; // 5 AM + fade window

        // Night → Full intensity
        if (hour >= fadeInEnd || hour < FADE_OUT_START)
        {
            return 1f;
        }

        // Fade In: 6 PM – (6 PM + fadeDuration)
        if (hour >= FADE_IN_START && hour < fadeInEnd)
        {
            return (hour - FADE_IN_START) / fadeHours;
        }

        // Fade Out: 5 AM – (5 AM + fadeDuration)
        if (hour >= FADE_OUT_START && hour < fadeOutEnd)
        {
            return 1f - ((hour - FADE_OUT_START) / fadeHours);
        }

        // Day → No intensity
        return 0f;
    }

    private void SyncToCurrentTime()
    {
        if (handler == null) return;

        float hour = handler.ElapsedTime / 60f;
        float targetIntensity = GetIntensityForHour(hour);
        ApplyIntensity(targetIntensity);
    }

    private void ApplyIntensity(float targetIntensity)
    {
        // Only the stored property is clamped; lights and particles below receive targetIntensity
        // as it was passed in.
        CurrentIntensityMultiplier = Mathf.Clamp01(targetIntensity);

        for (int i = 0; i < lights.Length; i++)
        {
            if (lights[i] == null) continue;

            // A light with a BrokenLight2D only receives the multiplier, so its cached maximum
            // intensity is not used here.
            if (brokenLights[i] != null)
            {
                brokenLights[i].SetExternalIntensityMultiplier(targetIntensity);
                continue;
            }

            lights[i].intensity = maxIntensities[i] * targetIntensity;
        }

        for (int i = 0; i < particleSystems.Length; i++)
        {
            var ps = particleSystems[i];
            if (ps == null) continue;

            // When a trigger zone owns the system, it decides playback and emission, and the local
            // emission code is skipped.
            if (particleTriggerZones[i] != null)
            {
                particleTriggerZones[i].SetTimeOfDayState(targetIntensity > 0.001f, targetIntensity);
                continue;
            }

            var emission = ps.emission;

            bool shouldPlay = targetIntensity > 0.001f;
            emission.enabled = shouldPlay;
            emission.rateOverTimeMultiplier = baseEmissionOverTime[i] * targetIntensity;
            emission.rateOverDistanceMultiplier = baseEmissionOverDistance[i] * targetIntensity;

            // Play(true) also starts child systems. Stop with StopEmitting halts new emission but
            // lets particles already alive finish their lifetime.
            if (shouldPlay)
            {
                if (!ps.isPlaying)
                {
                    ps.Play(true);
                }
            }
            else if (ps.isPlaying)
            {
                ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }
    }
}
