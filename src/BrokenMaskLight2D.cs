using UnityEngine;

/// <summary>
/// Flicker driver that drives sprite alpha instead of a Light2D. It applies the same modes plus a
/// thresholded scrolling-noise mask to every listed SpriteRenderer.
/// </summary>
public class BrokenMaskLight2D : MonoBehaviour
{
    public enum FlickerMode
    {
        RandomStep,
        Noise,
        ScrollingNoiseMask,
        Sine,
        Cosine,
        Strobe
    }

    // Targets are the sprites whose alpha is driven by the flicker.
    [Header("Targets")]
    [SerializeField] private SpriteRenderer[] maskRenderers;

    // Intensity settings define how bright the mask can become.
    [Header("Intensity")]
    [SerializeField] private Color glowColor = new Color(1f, 0.85f, 0.4f, 1f);
    [SerializeField] private float minIntensity = 0.0f;
    [SerializeField] private float maxIntensity = 1.0f;

    // Timing settings control how often and how quickly the mask changes.
    [Header("Timing")]
    [Tooltip("Base flickers per second for random mode, or oscillations per second for wave modes")]
    [SerializeField] private float flickerSpeed = 8f;

    [Tooltip("Adds randomness to timing so each flicker isn't uniform")]
    [Range(0f, 1f)]
    [SerializeField] private float randomness = 0.5f;

    // Behavior controls how the mask reacts to each flicker step.
    [Header("Behavior")]
    [Tooltip("Chance the mask stays OFF on any given flicker (0 = always on, 1 = always off)")]
    [Range(0f, 1f)]
    [SerializeField] private float offChance = 0.3f;

    [Tooltip("How quickly intensity transitions between states")]
    [SerializeField] private float smoothing = 30f;

    [Header("Mode")]
    // Different flicker modes produce different glow personalities.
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

    [Header("Scrolling Noise Mask")]
    [Tooltip("Larger values make the noise pattern evolve faster")]
    [SerializeField] private float scrollingNoiseScale = 1f;

    [Tooltip("Speed and direction of the scrolling noise sample")]
    [SerializeField] private Vector2 scrollingNoiseScrollSpeed = new Vector2(1f, 0.35f);

    [Tooltip("Above this value the mask shows, below it the mask hides")]
    [Range(0f, 1f)]
    [SerializeField] private float scrollingNoiseThreshold = 0.5f;

    [Tooltip("Inverts the on/off result from the scrolling noise threshold")]
    [SerializeField] private bool invertScrollingNoiseMask = false;

    [Header("Strobe")]
    [Tooltip("Number of flashes per burst (e.g. 2 for a double-flash like airplane strobes)")]
    [SerializeField] private int burstCount = 2;

    [Tooltip("How long each flash stays ON, in seconds")]
    [SerializeField] private float flashOnDuration = 0.06f;

    [Tooltip("Gap between flashes within a burst, in seconds")]
    [SerializeField] private float flashOffDuration = 0.06f;

    [Tooltip("Pause between burst end and next burst start, in seconds")]
    [SerializeField] private float cycleInterval = 2.0f;

    private float _targetIntensity;
    private float _currentIntensity;
    private float _nextFlickerTime;
    private float _runtimeNoiseSeed;
    private float _runtimeFlickerSpeed;
    private int _strobeFlashesRemaining;
    private bool _strobeIsOn;
    private float _externalIntensityMultiplier = 1f;

    void Awake()
    {
        CacheRenderers();
        if (!HasAnyRenderer())
        {
            Debug.LogWarning($"[BrokenMaskLight2D] No SpriteRenderer found on '{gameObject.name}'. Disabling flicker.", this);
            enabled = false;
            return;
        }

        InitializeRuntimeVariation();
        _targetIntensity = maxIntensity;
        _currentIntensity = maxIntensity;
        InitializeTiming(Time.time);
        // The visual is applied once here so the sprites show the starting intensity before the
        // first Update.
        ApplyVisual(_currentIntensity * _externalIntensityMultiplier);
    }

    void Update()
    {
        if (!HasAnyRenderer())
            return;

        Tick(Time.time, Time.deltaTime);
    }

    public void SetBaseColor(Color color)
    {
        glowColor = color;
        // The tint is reapplied at once, so a color change is visible even while the intensity is
        // steady.
        ApplyVisual(_currentIntensity * _externalIntensityMultiplier);
    }

    public void SetExternalIntensityMultiplier(float multiplier)
    {
        _externalIntensityMultiplier = Mathf.Clamp01(multiplier);
        // Unlike the Light2D driver, the new multiplier is pushed to the sprites immediately
        // instead of waiting for the next Tick.
        ApplyVisual(_currentIntensity * _externalIntensityMultiplier);
    }

    private void CacheRenderers()
    {
        // A renderer list set in the inspector takes priority. Children are searched only when it
        // is empty, and the search includes inactive objects.
        if (maskRenderers != null && maskRenderers.Length > 0)
            return;

        maskRenderers = GetComponentsInChildren<SpriteRenderer>(true);
    }

    private bool HasAnyRenderer()
    {
        if (maskRenderers == null || maskRenderers.Length == 0)
            return false;

        // Null entries are tolerated. One live renderer is enough to keep the component running.
        for (int i = 0; i < maskRenderers.Length; i++)
        {
            if (maskRenderers[i] != null)
                return true;
        }

        return false;
    }

    private void Tick(float currentTime, float deltaTime)
    {
        // First determine the target state for the current moment in time.
        UpdateTargetIntensity(currentTime);

        if (flickerMode == FlickerMode.Strobe)
        {
            // Strobe mode uses hard on/off edges, so smoothing would soften the intended flash.
            _currentIntensity = _targetIntensity;
        }
        else
        {
            // Smoothly approach the target so even random flicker steps avoid harsh full-frame pops.
            _currentIntensity = Mathf.MoveTowards(_currentIntensity, _targetIntensity, smoothing * deltaTime);
        }

        // Applying the visual occurs after flicker logic so the current frame reflects
        // the newest target state. External gameplay systems can dim the mask, such as on a light
        // hit; _currentIntensity stays unscaled, as SetExternalIntensityMultiplier expects.
        ApplyVisual(_currentIntensity * _externalIntensityMultiplier);
    }

    private void UpdateTargetIntensity(float currentTime)
    {
        switch (flickerMode)
        {
            case FlickerMode.Noise:
                // Noise mode uses Perlin noise to create a flame-like irregular rhythm.
                _targetIntensity = EvaluateNoise(currentTime);
                break;

            case FlickerMode.ScrollingNoiseMask:
                // Scrolling noise mode produces a hard on/off mask using threshold-based sampling.
                _targetIntensity = EvaluateScrollingNoiseMask(currentTime);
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
                if (currentTime < _nextFlickerTime)
                    break;

                AdvanceStrobeState(currentTime);
                break;
            }

            default:
                // Random mode jumps between random states at the configured rate;
                // how often the mask drops out is controlled via offChance.
                if (currentTime >= _nextFlickerTime)
                {
                    // Step into a new random state only when the current timer expires.
                    FlickerRandomStep();

                    // Schedule the next flicker after applying speed and randomness.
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
            _strobeIsOn = false;
            _targetIntensity = minIntensity;

            // After a flash ends, either wait flashOffDuration before the next flash in this
            // burst or end the burst and wait for cycleInterval.
            if (_strobeFlashesRemaining > 0)
            {
                // The gap between flashes has a 1 ms floor, so a zero setting still gives a dark
                // frame between flashes.
                _nextFlickerTime = currentTime + Mathf.Max(flashOffDuration, 0.001f);
            }
            else
            {
                // The pause between bursts has a 10 ms floor, so zero still leaves a short gap
                // before the next burst starts.
                _nextFlickerTime = currentTime + Mathf.Max(cycleInterval, 0.01f);
            }
        }
        else
        {
            // When the count reaches zero the burst is refilled, so burstCount 0 or less still
            // produces single flashes.
            if (_strobeFlashesRemaining <= 0)
            {
                // A finished burst starts over with a full set of flashes.
                _strobeFlashesRemaining = Mathf.Max(1, burstCount);
            }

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
        float noise = Mathf.PerlinNoise((currentTime + phaseOffset) * GetCurrentFlickerSpeed() + _runtimeNoiseSeed, _runtimeNoiseSeed);
        float floored = Mathf.Lerp(floor, 1f, noise);

        // Output an in-between value rather than a hard binary switch.
        return Mathf.Lerp(minIntensity, maxIntensity, floored);
    }

    private float EvaluateScrollingNoiseMask(float currentTime)
    {
        // Speed scales the time axis, so the pattern evolves both faster and further through the
        // noise as speed rises.
        float time = (currentTime + phaseOffset) * GetCurrentFlickerSpeed();
        float scale = Mathf.Max(0.001f, scrollingNoiseScale);
        // For example, after 1 s at speed 8 with scale 1 and scroll (1, 0.35), the sample point
        // moves by (8, 2.8).
        Vector2 scroll = scrollingNoiseScrollSpeed * time * scale;

        // The y coordinate derives from the seed with a different factor, so the x and y offsets
        // of an instance do not match.
        float sample = Mathf.PerlinNoise(_runtimeNoiseSeed + scroll.x, (_runtimeNoiseSeed * 0.6180339f) + scroll.y);
        // The comparison is inclusive: a sample equal to the threshold shows the mask. A threshold
        // of 0 therefore shows it almost always.
        bool shouldShow = sample >= scrollingNoiseThreshold;

        if (invertScrollingNoiseMask)
            shouldShow = !shouldShow;

        // The output is strictly min or max. Any softening of the edges comes only from the
        // smoothing in Tick.
        if (!shouldShow)
            return minIntensity;

        return maxIntensity;
    }

    private void FlickerRandomStep()
    {
        // On a random off chance, abruptly dim the mask.
        if (Random.value < offChance)
        {
            _targetIntensity = minIntensity;
            return;
        }

        // Otherwise jump to any random brightness between the configured extremes.
        _targetIntensity = Random.Range(minIntensity, maxIntensity);
    }

    private void InitializeTiming(float currentTime)
    {
        // This class keeps no manual strobe flag, so only the flash count and on/off state need
        // resetting.
        _strobeIsOn = false;
        _strobeFlashesRemaining = 0;

        if (flickerMode == FlickerMode.RandomStep)
        {
            ScheduleNextFlicker(currentTime);
            return;
        }

        // Set to now so a strobe flashes on at the first Tick, and so non-random modes carry no
        // stale schedule.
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
        _runtimeNoiseSeed = randomizeNoiseSeedPerInstance ? noiseSeed + Random.value * 1000f : noiseSeed;

        if (!randomizeSpeedPerInstance)
        {
            // Without speed randomization, the configured speed is used for this component.
            _runtimeFlickerSpeed = flickerSpeed;
            return;
        }

        // Order the range so Min and Max can be safely entered in either order.
        float minMultiplier = Mathf.Min(instanceSpeedMultiplierRange.x, instanceSpeedMultiplierRange.y);
        float maxMultiplier = Mathf.Max(instanceSpeedMultiplierRange.x, instanceSpeedMultiplierRange.y);

        // Pick a stable speed multiplier for this runtime instance once, then reuse it each frame.
        _runtimeFlickerSpeed = flickerSpeed * Random.Range(minMultiplier, maxMultiplier);
    }

    private float GetCurrentFlickerSpeed()
    {
        return Mathf.Max(0.01f, _runtimeFlickerSpeed);
    }

    private void ApplyVisual(float intensity)
    {
        // A null array can occur only if no renderers were cached. Individual null entries are
        // skipped below.
        if (maskRenderers == null)
            return;

        // Multiply the chosen alpha only, not color, so SetBaseColor can still tint the mask.
        Color display = glowColor;
        // Intensity is clamped to 0 to 1 and scales the tint's own alpha. For example, a glow
        // alpha of 0.8 at intensity 0.5 displays at 0.4, and intensities above 1 cannot brighten
        // past the tint.
        display.a *= Mathf.Clamp01(intensity);
        for (int i = 0; i < maskRenderers.Length; i++)
        {
            // Every live renderer gets the same color, so all targets flicker in lockstep.
            SpriteRenderer sr = maskRenderers[i];
            if (sr != null)
                sr.color = display;
        }
    }

}
