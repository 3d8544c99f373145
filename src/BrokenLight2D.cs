using UnityEngine;

// Flicker driver for a Light2D with per-instance randomness (e.g. speed and seed).
// Other systems can dim the light through the external intensity multiplier.
public class BrokenLight2D : MonoBehaviour
{
    public enum FlickerMode
    {
        RandomStep,
        Noise,
        Sine,
        Cosine,
        Strobe
    }

    // Intensity settings define how bright the light can become.
    [Header("Intensity")]
    [SerializeField] private float minIntensity = 0.0f;
    [SerializeField] private float maxIntensity = 1.0f;

    // Timing settings control how often and how quickly the light changes.
    [Header("Timing")]
    [Tooltip("Base flickers per second for random mode, or oscillations per second for wave modes")]
    [SerializeField] private float flickerSpeed = 8f;

    [Tooltip("Adds randomness to timing so each flicker isn't uniform")]
    [Range(0f, 1f)]
    [SerializeField] private float randomness = 0.5f;

    // Behavior controls how the light reacts to each flicker step.
    [Header("Behavior")]
    [Tooltip("Chance the light stays OFF on any given flicker (0 = always on, 1 = always off)")]
    [Range(0f, 1f)]
    [SerializeField] private float offChance = 0.3f;

    [Tooltip("How quickly intensity transitions between states")]
    [SerializeField] private float smoothing = 30f;

    [Header("Mode")]
    // Different flicker modes produce different lighting personalities.
    [SerializeField] private FlickerMode flickerMode = FlickerMode.RandomStep;

    [Tooltip("Time offset so multiple lights don't flicker in sync")]
    [SerializeField] private float phaseOffset = 0.0f;

    [Tooltip("Keeps the wave from reaching fully dark when using sine or cosine")]
    [Range(0f, 1f)]
    [SerializeField] private float waveFloor = 0.35f;

    [Tooltip("Keeps the noise mode from reaching fully dark")]
    [Range(0f, 1f)]
    [SerializeField] private float noiseFloor = 0.25f;

    [Tooltip("Offsets the noise sample so similar lights don't move together")]
    [SerializeField] private float noiseSeed = 0f;

    [Tooltip("Assigns a different noise seed to each runtime instance")]
    [SerializeField] private bool randomizeNoiseSeedPerInstance = true;

    [Tooltip("Applies a per-instance speed multiplier so prefab copies don't animate at the same rate")]
    [SerializeField] private bool randomizeSpeedPerInstance = false;

    [Tooltip("Min and max multiplier applied to flicker speed when per-instance speed randomization is enabled")]
    [SerializeField] private Vector2 instanceSpeedMultiplierRange = new Vector2(0.85f, 1.15f);

    [Header("Strobe")]

    [Tooltip("Number of flashes per burst (e.g. 2 for a double-flash like airplane strobes)")]
    [SerializeField] private int burstCount = 2;

    [Tooltip("How long each flash stays ON, in seconds")]
    [SerializeField] private float flashOnDuration = 0.06f;

    [Tooltip("Gap between flashes within a burst, in seconds")]
    [SerializeField] private float flashOffDuration = 0.06f;

    [Tooltip("Pause between burst end and next burst start, in seconds")]
    [SerializeField] private float cycleInterval = 2.0f;

    [Tooltip("If enabled, strobe flashes only happen when TriggerStrobeBurst is called")]
    [SerializeField] private bool triggerStrobeManually = false;

    private UnityEngine.Rendering.Universal.Light2D _light;
    private float _targetIntensity;
    private float _nextFlickerTime;
    private float _runtimeNoiseSeed;
    private float _runtimeFlickerSpeed;
    private int _strobeFlashesRemaining;
    private bool _strobeIsOn;
    private bool _manualStrobeActive;
    private float _externalIntensityMultiplier = 1f;

    void Awake()
    {
        // Cache the Light2D once so the flicker logic can run efficiently during gameplay.
        CacheLight();

        // Without a Light2D there is nothing to animate, so the component disables itself.
        if (_light == null)
        {
            Debug.LogWarning($"[BrokenLight2D] No Light2D found on '{gameObject.name}'. Disabling flicker.", this);
            enabled = false;
            return;
        }

        InitializeRuntimeVariation();
        // Starting at full brightness means the first smoothed frames fade down from max instead
        // of popping up from zero.
        _targetIntensity = maxIntensity;
        // Strobe and the continuous modes are due immediately. RandomStep waits one scheduled
        // delay first.
        InitializeTiming(Time.time);
    }

    void Update()
    {
        // Guards against the Light2D being destroyed after Awake has cached it.
        if (_light == null)
            return;

        // Advance the flicker logic each frame using Unity's current clock.
        Tick(Time.time, Time.deltaTime);
    }

    /// <summary>
    /// The new multiplier only takes effect on the next Tick. Outside strobe mode the dim eases in
    /// at the smoothing rate.
    /// </summary>
    public void SetExternalIntensityMultiplier(float multiplier)
    {
        // Clamp the outside multiplier so other systems can safely dim the light without overdriving it.
        _externalIntensityMultiplier = Mathf.Clamp01(multiplier);
    }

    public void TriggerStrobeBurst()
    {
        // The light is looked up again here because this can be called before Awake has run, or
        // after the child Light2D has changed.
        CacheLight();
        if (_light == null)
            return;

        _manualStrobeActive = true;
        _strobeIsOn = true;
        // A burst begins with its first flash already lit, so only the rest are counted. For
        // example, burstCount 3 leaves 2 flashes remaining, and a burstCount of 0 or less is
        // treated as 1.
        _strobeFlashesRemaining = Mathf.Max(1, burstCount) - 1;
        _targetIntensity = maxIntensity;
        // The intensity is written directly so the flash shows this frame without waiting for the
        // next Tick.
        _light.intensity = maxIntensity * _externalIntensityMultiplier;
        // The 1 ms floor stops a zero or negative duration from making every frame a strobe
        // transition.
        _nextFlickerTime = Time.time + Mathf.Max(flashOnDuration, 0.001f);
    }

    private void CacheLight()
    {
        // The Light2D may sit on this object or on a child object.
        _light = GetComponentInChildren<UnityEngine.Rendering.Universal.Light2D>();
    }

    private void Tick(float currentTime, float deltaTime)
    {
        // First determine the target state for the current moment in time.
        UpdateTargetIntensity(currentTime);

        // External gameplay systems can dim the light briefly, such as on a light hit.
        float targetWithExternalMultiplier = _targetIntensity * _externalIntensityMultiplier;

        // The strobe path returns early, so smoothing never applies to it, even when the external
        // multiplier changes.
        if (flickerMode == FlickerMode.Strobe)
        {
            // Strobe mode uses hard on/off edges, so smoothing would soften the intended flash.
            _light.intensity = targetWithExternalMultiplier;
            return;
        }

        // Smoothly approach the target so even random flicker steps avoid harsh full-frame pops.
        _light.intensity = Mathf.MoveTowards(_light.intensity, targetWithExternalMultiplier, smoothing * deltaTime);
    }

    private void UpdateTargetIntensity(float currentTime)
    {
        switch (flickerMode)
        {
            case FlickerMode.Noise:
                // Noise mode uses Perlin noise to create a flame-like irregular rhythm.
                _targetIntensity = EvaluateNoise(currentTime);
                break;

            case FlickerMode.Sine:
                // Sine mode creates a smooth, repeating swell between the min and max intensity.
                _targetIntensity = EvaluateWave(currentTime, false);
                break;

            case FlickerMode.Cosine:
                // Cosine mode behaves like sine but starts from a different point in the wave.
                _targetIntensity = EvaluateWave(currentTime, true);
                break;

            case FlickerMode.Strobe:
            {
                // Strobe mode is used for emergency lights. Each burst has N flashes: ON/OFF alternation
                // paced by flashOnDuration and flashOffDuration. After the burst, a pause of cycleInterval
                // passes before the next burst begins.
                if (triggerStrobeManually && !_manualStrobeActive)
                {
                    // In manual mode with no burst in progress, the light idles at minIntensity
                    // until TriggerStrobeBurst is called.
                    _targetIntensity = minIntensity;
                    break;
                }

                // At most one strobe transition happens per frame. A long frame advances the
                // machine by one step rather than catching up on missed edges.
                if (currentTime < _nextFlickerTime)
                    break;

                AdvanceStrobeState(currentTime);
                break;
            }

            default:
                // Random mode jumps between random states at the configured rate;
                // how often the light drops out is controlled via offChance.
                if (currentTime >= _nextFlickerTime)
                {
                    // Step into a new random state only when the current timer expires.
                    FlickerRandomStep();

                    // Schedule the next jump after applying speed and randomness.
                    ScheduleNextFlicker(currentTime);
                }

                break;
        }
    }

    // Advances the strobe state machine by exactly one transition (on -> off, or off -> on).
    // _nextFlickerTime is the only timebase used by the strobe path.
    private void AdvanceStrobeState(float currentTime)
    {
        if (_strobeIsOn)
        {
            // After a flash stays on for flashOnDuration, always transition to flash-off, then either
            // start the next flash in this same burst (flashOffDuration gap) or end after the last
            // flash (cycleInterval gap before the next burst).
            _strobeIsOn = false;
            _targetIntensity = minIntensity;
            if (_strobeFlashesRemaining > 0)
            {
                // The gap between flashes also has a 1 ms floor, so a zero setting still spends
                // one frame dark between flashes.
                _nextFlickerTime = currentTime + Mathf.Max(flashOffDuration, 0.001f);
            }
            else
            {
                // Clearing the flag after the last flash leaves a manual strobe dark, because the
                // off-to-on branch below returns while the flag is false.
                _manualStrobeActive = false;
                // The pause between bursts has a 10 ms floor, so a zero cycleInterval still leaves
                // a short dark gap before the next burst.
                _nextFlickerTime = currentTime + Mathf.Max(cycleInterval, 0.01f);
            }
        }
        else
        {
            // Stops a manual strobe from starting a new burst on its own once the cycleInterval
            // pause expires.
            if (triggerStrobeManually && !_manualStrobeActive)
                return;

            if (_strobeFlashesRemaining <= 0)
            {
                // A finished burst starts over with a full set of flashes.
                _strobeFlashesRemaining = Mathf.Max(1, burstCount);
            }

            // Start the next flash and shorten the remaining burst count.
            _strobeFlashesRemaining--;
            _strobeIsOn = true;
            _targetIntensity = maxIntensity;
            _nextFlickerTime = currentTime + Mathf.Max(flashOnDuration, 0.001f);
        }
    }

    /// <summary>
    /// Smooth wave from sin or cos of (t + phaseOffset) * speed * 2π, mapped into the intensity range.
    /// </summary>
    private float EvaluateWave(float currentTime, bool useCosine)
    {
        // Convert speed into a looping wave input.
        float floor = Mathf.Clamp01(waveFloor);
        // One unit of speed is one full cycle per second. For example, flickerSpeed 8 gives 8
        // swells per second.
        float wave = (currentTime + phaseOffset) * GetCurrentFlickerSpeed() * Mathf.PI * 2f;

        // Sine or cosine creates a smooth repeating cycle between 0 and 1.
        float normalized = ((useCosine ? Mathf.Cos(wave) : Mathf.Sin(wave)) + 1f) * 0.5f;

        // Keep a floor so sine/cosine never reach black when the game wants visible emergency light.
        float floored = Mathf.Lerp(floor, 1f, normalized);

        // Map the normalized wave into the configured intensity range.
        return Mathf.Lerp(minIntensity, maxIntensity, floored);
    }

    private float EvaluateNoise(float currentTime)
    {
        // Noise mode blends between min and max using a floor and smooth Perlin variation.
        float floor = Mathf.Clamp01(noiseFloor);
        // Both noise coordinates use the per-instance seed, so each light samples its own row of
        // the noise field and moves along it as time passes.
        float noise = Mathf.PerlinNoise((currentTime + phaseOffset) * GetCurrentFlickerSpeed() + _runtimeNoiseSeed, _runtimeNoiseSeed);
        // Lerp clamps its t value, so small Perlin overshoots past 0 or 1 cannot push the result
        // past the floor or 1.
        float floored = Mathf.Lerp(floor, 1f, noise);

        // Output an in-between value rather than a hard binary switch.
        return Mathf.Lerp(minIntensity, maxIntensity, floored);
    }

    private void FlickerRandomStep()
    {
        // On a random off chance, abruptly dim the light.
        if (Random.value < offChance)
        {
            // An off step targets minIntensity, so it goes fully dark only when minIntensity is 0.
            _targetIntensity = minIntensity;
            return;
        }

        // Otherwise jump to any random brightness between the configured extremes.
        _targetIntensity = Random.Range(minIntensity, maxIntensity);
    }

    private void InitializeTiming(float currentTime)
    {
        // Strobe state is reset too, so re-enabling the component starts a fresh burst
        // instead of resuming a stale one.
        _strobeIsOn = false;
        _strobeFlashesRemaining = 0;
        _manualStrobeActive = false;

        if (flickerMode == FlickerMode.RandomStep)
        {
            ScheduleNextFlicker(currentTime);
            return;
        }

        // Because this is set to now, a strobe makes its first transition (a flash on) on the
        // first Tick.
        _nextFlickerTime = currentTime;
    }

    private void ScheduleNextFlicker(float currentTime)
    {
        // Base timing starts from the configured speed.
        float baseDelay = 1f / GetCurrentFlickerSpeed();

        // Add a small amount of randomness so the flicker cadence feels more organic.
        float jitter = baseDelay * randomness * Random.Range(-1f, 1f);

        // Save the time of the next random state change.
        _nextFlickerTime = currentTime + baseDelay + jitter;
    }

    private void InitializeRuntimeVariation()
    {
        // Optional per-instance noise seeding helps matched lights or props move out of phase.
        _runtimeNoiseSeed = randomizeNoiseSeedPerInstance ? Random.Range(0f, 10000f) : noiseSeed;

        if (!randomizeSpeedPerInstance)
        {
            // Without speed randomization, the configured speed is used for this component.
            _runtimeFlickerSpeed = Mathf.Max(flickerSpeed, 0.01f);
            return;
        }

        // Order the range so Min and Max can be safely entered in either order.
        float minMultiplier = Mathf.Min(instanceSpeedMultiplierRange.x, instanceSpeedMultiplierRange.y);
        float maxMultiplier = Mathf.Max(instanceSpeedMultiplierRange.x, instanceSpeedMultiplierRange.y);

        // Pick a stable speed multiplier for this runtime instance once, then reuse it each frame.
        float speedMultiplier = Random.Range(minMultiplier, maxMultiplier);
        // For example, speed 8 with a multiplier drawn from 0.85 to 1.15 gives a fixed rate
        // between 6.8 and 9.2 for this instance.
        _runtimeFlickerSpeed = Mathf.Max(flickerSpeed * speedMultiplier, 0.01f);
    }

    private float GetCurrentFlickerSpeed()
    {
        // Keep a tiny positive floor to avoid zero or negative timing math.
        return Mathf.Max(_runtimeFlickerSpeed, 0.01f);
    }

    void OnEnable()
    {
        if (Application.isPlaying)
            InitializeTiming(Time.time + phaseOffset);
    }
}
