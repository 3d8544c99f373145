/*
 * Recolors a SpriteRenderer from a hue with fixed saturation and value while keeping the original
 * alpha. It applies the hue once at Start or animates it with a coroutine. The original color is
 * captured once, in Reset or Awake, and serialized, and only its alpha is reused. AnimateHue
 * replaces any running animation, and the renderer is looked up again whenever the field is empty.
 */
using System.Collections;
using UnityEngine;

public class SpriteHueShift : MonoBehaviour
{
    [Header("Hue Settings")]
    [Range(0f, 1f)]
    [SerializeField] private float  hue           = 0f;
    [Range(0f, 1f)]
    [SerializeField] private float  saturation    = 1f;
    [Range(0f, 1f)]
    [SerializeField] private float  value         = 1f;

    [Header("Animation")]
    [SerializeField] private bool   animateOnStart = false;
    [Range(0f, 1f)]
    [SerializeField] private float  fromHue        = 0f;
    [Range(0f, 1f)]
    [SerializeField] private float  toHue          = 1f;
    [SerializeField] private float  duration       = 2f;
    [SerializeField] private bool   loop           = false;
    [SerializeField] private bool   pingPong       = false;

    [Header("Target")]
    [Tooltip("SpriteRenderer to shift. Leave empty to use one on this GameObject.")]
    [SerializeField] private SpriteRenderer spriteRenderer;

    /// <summary>
    /// Hidden but serialized so a color captured by Reset in the editor persists; the flag stops
    /// Awake from recapturing an already shifted color.
    /// </summary>
    [SerializeField, HideInInspector] private Color originalColor = Color.white;
    [SerializeField, HideInInspector] private bool originalColorCaptured;

    private Coroutine animationCoroutine;

    private void Reset()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        CaptureOriginalColor();
    }

    private void Awake()
    {
        // Falls back to a renderer on this GameObject when the field is empty; the result can
        // still be null.
        spriteRenderer = ResolveSpriteRenderer();

        if (!originalColorCaptured)
            CaptureOriginalColor();
    }

    private void Start()
    {
        if (spriteRenderer == null) return;

        if (animateOnStart)
            AnimateHue(fromHue, toHue, duration);
        else
            ApplyHue(hue);
    }

    /// <summary>Set hue directly from 0-1 without animating.</summary>
    public void SetHue(float newHue)
    {
        // A running animation is not stopped and overwrites this hue on its next frame.
        hue = Mathf.Clamp01(newHue);
        ApplyHue(hue);
    }

    /// <summary>Animate hue from one value to another over a duration.</summary>
    public void AnimateHue(float from, float to, float animDuration)
    {
        // Only one animation runs at a time, so the previous one is stopped first.
        if (animationCoroutine != null)
            StopCoroutine(animationCoroutine);
        animationCoroutine = StartCoroutine(HueAnimation(from, to, animDuration));
    }

    /// <summary>Stop the current animation.</summary>
    public void StopAnimation()
    {
        if (animationCoroutine != null)
        {
            StopCoroutine(animationCoroutine);
            animationCoroutine = null;
        }
    }

    private void CaptureOriginalColor()
    {
        var targetRenderer = ResolveSpriteRenderer();
        if (targetRenderer == null)
            return;

        originalColor = targetRenderer.color;
        originalColorCaptured = true;
    }

    private void ApplyHue(float h)
    {
        // Resolved on every call so an apply made before Awake still finds a renderer.
        spriteRenderer = ResolveSpriteRenderer();
        if (spriteRenderer == null) return;

        spriteRenderer.color = GetShiftedColor(h, saturation, value);
    }

    private IEnumerator HueAnimation(float from, float to, float animDuration)
    {
        // The do-while makes one pass even with loop off. With pingPong on, a pass goes from, to,
        // then back to from. With loop on, passes repeat until the animation is stopped or the
        // object is disabled.
        do
        {
            yield return Lerp(from, to, animDuration);
            if (pingPong)
                yield return Lerp(to, from, animDuration);
        }
        while (loop);
    }

    private IEnumerator Lerp(float from, float to, float animDuration)
    {
        float elapsed = 0f;
        // With duration 2 and a 0.5 s frame, t = 0.25 and the hue is a quarter of the way from
        // start to end. A zero or negative duration skips the loop entirely.
        while (elapsed < animDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / animDuration);
            ApplyHue(Mathf.Lerp(from, to, t));
            yield return null;
        }
        // Ensures the end hue is applied even when the loop never ran.
        ApplyHue(to);
    }

    private void OnDisable()
    {
        // Every coroutine on this component stops here, so the stored handle is cleared to match.
        StopAllCoroutines();
        animationCoroutine = null;
    }

    private SpriteRenderer ResolveSpriteRenderer()
    {
        return spriteRenderer != null
            ? spriteRenderer
            : GetComponent<SpriteRenderer>();
    }

    private Color GetShiftedColor(float h, float s, float v)
    {
        // Repeat wraps the hue, so 1.25 becomes 0.25, while saturation and value are clamped to
        // 0-1.
        Color c = Color.HSVToRGB(Mathf.Repeat(h, 1f), Mathf.Clamp01(s), Mathf.Clamp01(v));
        c.a = originalColor.a; // preserve original alpha
        return c;
    }
}
