/*
 * Each frame reads the in-game clock from a TimeOfDayHandler, turns it into hours and maps the
 * hour to a 0–1 night blend. That blend interpolates six shader values between a day profile and a
 * night profile, and the results are written to every target renderer through one reused
 * MaterialPropertyBlock. Before each use, EnsureReferences fills an empty handler by searching the
 * scene and an empty renderer list with this object's own Renderer. Because a property block
 * overrides values per renderer, the shared material asset itself is left unchanged.
 */
using GallaTix.FuryCash.Handlers;
using UnityEngine;

/// Controls subtle forest shadow/light overlay strength based on time of day.
/// Intended as an atmosphere element (not gameplay collision).
[DisallowMultipleComponent]
public class ForestShadowTimeElement : MonoBehaviour
{
    [Header("Targets")]
    [SerializeField] private Renderer[] targetRenderers;
    [SerializeField] private TimeOfDayHandler handler;

    [Header("Day Profile")]
    [SerializeField, Range(0f, 1f)] private float dayEffectStrength = 1f;
    [SerializeField, Range(0f, 1f)] private float dayShadowFloor = 0.42f;
    [SerializeField] private float dayLightSpotStrength = 1.1f;
    [SerializeField, Range(0f, 1f)] private float daySunFleckStrength = 0.12f;
    [SerializeField] private Color dayShadowTint = Color.white;
    [SerializeField] private Color dayHighlightTint = Color.white;

    [Header("Night Profile")]
    [SerializeField, Range(0f, 1f)] private float nightEffectStrength = 0.12f;
    [SerializeField, Range(0f, 1f)] private float nightShadowFloor = 0.72f;
    [SerializeField] private float nightLightSpotStrength = 0.35f;
    [SerializeField, Range(0f, 1f)] private float nightSunFleckStrength = 0.02f;
    [SerializeField] private Color nightShadowTint = new Color(0.82f, 0.88f, 1f, 1f);
    [SerializeField] private Color nightHighlightTint = new Color(0.78f, 0.86f, 1f, 1f);

    /// <summary>
    /// The property IDs are resolved once, so the per-frame Set calls avoid looking up names as
    /// strings.
    /// </summary>
    private static readonly int EffectStrengthId = Shader.PropertyToID("_EffectStrength");
    private static readonly int ShadowFloorId = Shader.PropertyToID("_ShadowFloor");
    private static readonly int LightSpotStrengthId = Shader.PropertyToID("_LightSpotStrength");
    private static readonly int SunFleckStrengthId = Shader.PropertyToID("_SunFleckStrength");
    private static readonly int ShadowTintId = Shader.PropertyToID("_ShadowTint");
    private static readonly int HighlightTintId = Shader.PropertyToID("_HighlightTint");

    /// <summary>
    /// A single block is shared by all targets; it is refilled from each renderer before writing,
    /// so other overrides already on that renderer are kept.
    /// </summary>
    private MaterialPropertyBlock _propertyBlock;

    private void Awake()
    {
        EnsureReferences();
        _propertyBlock = new MaterialPropertyBlock();
    }

    private void Start()
    {
        ApplyCurrentTime();
    }

    private void Update()
    {
        ApplyCurrentTime();
    }

    private void ApplyCurrentTime()
    {
        EnsureReferences();
        // With no handler in the scene or no renderer to drive, the frame is skipped and the
        // search is repeated on the next Update.
        if (handler == null || targetRenderers == null || targetRenderers.Length == 0)
        {
            return;
        }

        // ElapsedTime is treated as minutes, so 1080 becomes hour 18.0, which falls in dusk and
        // gives a night blend of 0.5.
        float hour = handler.ElapsedTime / 60f;
        ApplyAtHour(hour);
    }

    private void ApplyAtHour(float hour)
    {
        // The reference check and the lazy creation of the block let this method work even if
        // Awake has not run yet.
        EnsureReferences();
        if (targetRenderers == null || targetRenderers.Length == 0) return;
        if (_propertyBlock == null)
        {
            _propertyBlock = new MaterialPropertyBlock();
        }

        // With the default profiles at hour 18, the blend is 0.5, so effectStrength becomes
        // Lerp(1, 0.12, 0.5) = 0.56 and shadowFloor becomes Lerp(0.42, 0.72, 0.5) = 0.57.
        float nightBlend = GetNightBlend(hour);

        float effectStrength = Mathf.Lerp(dayEffectStrength, nightEffectStrength, nightBlend);
        float shadowFloor = Mathf.Lerp(dayShadowFloor, nightShadowFloor, nightBlend);
        float lightSpotStrength = Mathf.Lerp(dayLightSpotStrength, nightLightSpotStrength, nightBlend);
        float sunFleckStrength = Mathf.Lerp(daySunFleckStrength, nightSunFleckStrength, nightBlend);
        Color shadowTint = Color.Lerp(dayShadowTint, nightShadowTint, nightBlend);
        Color highlightTint = Color.Lerp(dayHighlightTint, nightHighlightTint, nightBlend);

        for (int i = 0; i < targetRenderers.Length; i++)
        {
            Renderer target = targetRenderers[i];
            if (target == null) continue;

            // Reading the renderer's current block before setting values keeps any properties that
            // other code has already placed on it.
            target.GetPropertyBlock(_propertyBlock);
            _propertyBlock.SetFloat(EffectStrengthId, effectStrength);
            _propertyBlock.SetFloat(ShadowFloorId, shadowFloor);
            _propertyBlock.SetFloat(LightSpotStrengthId, lightSpotStrength);
            _propertyBlock.SetFloat(SunFleckStrengthId, sunFleckStrength);
            _propertyBlock.SetColor(ShadowTintId, shadowTint);
            _propertyBlock.SetColor(HighlightTintId, highlightTint);
            target.SetPropertyBlock(_propertyBlock);
        }
    }

    /// <summary>
    /// FindObjectOfType searches the scene, so it runs on every call while no handler exists. The
    /// renderer fallback applies only when the array is null or empty; null slots inside a filled
    /// array are left as they are.
    /// </summary>
    private void EnsureReferences()
    {
        if (handler == null)
        {
            handler = FindObjectOfType<TimeOfDayHandler>();
        }

        if ((targetRenderers == null || targetRenderers.Length == 0))
        {
            Renderer localRenderer = GetComponent<Renderer>();
            if (localRenderer != null)
            {
                targetRenderers = new[] { localRenderer };
            }
        }
    }

    private static float GetNightBlend(float hour)
    {
        // Night  : [0,4), [19,24)
        // Dawn   : [4,6)
        // Day    : [6,17)
        // Dusk   : [17,19)
        if (hour >= 4f && hour < 6f)
        {
            // Dawn ramps the blend down linearly from 1 to 0; for example, hour 5 gives 1 − (1 /
            // 2) = 0.5.
            return 1f - ((hour - 4f) / 2f);
        }

        if (hour >= 6f && hour < 17f)
        {
            return 0f;
        }

        if (hour >= 17f && hour < 19f)
        {
            // Dusk ramps the blend up from 0 to 1; for example, hour 18.5 gives 1.5 / 2 = 0.75.
            return (hour - 17f) / 2f;
        }

        // Any hour outside 4–19 counts as full night, including negative values and values of 24
        // or more.
        return 1f;
    }
}
