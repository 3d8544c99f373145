/*
 * Fades a set of sprite masks in at night, using the same 18:00 and 5:00 fade curve as
 * LightTimeElement. Start looks up the TimeOfDayHandler once, collects the distinct
 * BrokenMaskLight2D parents of the masks and applies the current time; Update then reapplies it
 * every frame. If no handler exists at Start, Update does nothing from then on. Masks under a
 * BrokenMaskLight2D are driven through that component, while all other masks get their color or
 * alpha set directly.
 */
using System.Collections.Generic;
using GallaTix.FuryCash.Handlers;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class MaskLightTimeElement : MonoBehaviour
{
    [Header("Glow Settings")]
    [Tooltip("When disabled, the time element only drives opacity/intensity and keeps each mask's existing color.")]
    [SerializeField] private bool applyGlowColor = true;
    [SerializeField] private Color nightGlowColor = new Color(1f, 0.85f, 0.4f, 1f);
    [SerializeField, Range(0f, 1f)] private float maxOpacity = 1f;
    [SerializeField] private float fadeDurationInGameMinutes = 30f;

    [Header("Mask Renderers")]
    [SerializeField] private SpriteRenderer[] maskRenderers;

    private TimeOfDayHandler handler;
    private BrokenMaskLight2D[] brokenMaskLights;

    private const float FADE_IN_START = 18f;
    private const float FADE_OUT_START = 5f;

    private void Start()
    {
        handler = FindObjectOfType<TimeOfDayHandler>();
        CacheBrokenMaskLights();
        SyncToCurrentTime();
    }

    private void Update()
    {
        if (handler == null) return;

        float hour = handler.ElapsedTime / 60f;
        ApplyIntensity(GetIntensityForHour(hour));
    }

    private float GetIntensityForHour(float hour)
    {
        float fadeHours = fadeDurationInGameMinutes / 60f;
        float fadeInEnd = FADE_IN_START + fadeHours;
        float fadeOutEnd = FADE_OUT_START + fadeHours;

        // With the default 30-minute fade, hour 18.25 returns 0.5, hour 5.25 returns 0.5, and any
        // hour from 5.5 up to 18 returns 0.
        if (hour >= fadeInEnd || hour < FADE_OUT_START) return 1f;
        if (hour >= FADE_IN_START && hour < fadeInEnd) return (hour - FADE_IN_START) / fadeHours;
        if (hour >= FADE_OUT_START && hour < fadeOutEnd) return 1f - ((hour - FADE_OUT_START) / fadeHours);
        return 0f;
    }

    private void SyncToCurrentTime()
    {
        if (handler == null) return;

        float hour = handler.ElapsedTime / 60f;
        ApplyIntensity(GetIntensityForHour(hour));
    }

    private void ApplyIntensity(float intensity)
    {
        // The alpha here uses the unclamped intensity; with glow alpha 1, maxOpacity 1 and
        // intensity 0.5, the mask alpha is 0.5.
        Color targetColor = new Color(
            nightGlowColor.r,
            nightGlowColor.g,
            nightGlowColor.b,
            nightGlowColor.a * maxOpacity * intensity);

        float clampedIntensity = Mathf.Clamp01(intensity);

        if (brokenMaskLights != null)
        {
            foreach (BrokenMaskLight2D maskLight in brokenMaskLights)
            {
                if (maskLight == null) continue;
                if (applyGlowColor)
                {
                    // The base color carries the full glow opacity without the time factor,
                    // because the time fade is passed separately as the multiplier.
                    maskLight.SetBaseColor(new Color(nightGlowColor.r, nightGlowColor.g, nightGlowColor.b, nightGlowColor.a * maxOpacity));
                }
                maskLight.SetExternalIntensityMultiplier(clampedIntensity);
            }
        }

        foreach (SpriteRenderer mask in maskRenderers)
        {
            if (mask == null) continue;
            // Masks owned by a BrokenMaskLight2D were already handled above, so they are skipped
            // here to avoid being written twice; this parent lookup runs for each mask on every
            // apply.
            if (mask.GetComponentInParent<BrokenMaskLight2D>() != null) continue;
            if (applyGlowColor)
            {
                mask.color = targetColor;
                continue;
            }

            // Only alpha is replaced here, so the mask keeps its authored RGB.
            Color keptColor = mask.color;
            keptColor.a = nightGlowColor.a * maxOpacity * clampedIntensity;
            mask.color = keptColor;
        }
    }

    private void CacheBrokenMaskLights()
    {
        if (maskRenderers == null || maskRenderers.Length == 0)
        {
            brokenMaskLights = System.Array.Empty<BrokenMaskLight2D>();
            return;
        }

        // The HashSet removes duplicates when several masks share one parent, so each
        // BrokenMaskLight2D is called only once per apply.
        HashSet<BrokenMaskLight2D> found = new HashSet<BrokenMaskLight2D>();
        foreach (SpriteRenderer mask in maskRenderers)
        {
            if (mask == null) continue;

            BrokenMaskLight2D broken = mask.GetComponentInParent<BrokenMaskLight2D>();
            if (broken != null)
            {
                found.Add(broken);
            }
        }

        brokenMaskLights = new BrokenMaskLight2D[found.Count];
        found.CopyTo(brokenMaskLights);
    }
}
