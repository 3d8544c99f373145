/*
 * Spawns short-lived oval ripple sprites at requested world positions, reusing a pool of
 * SpriteRenderer objects parented under a container. When no prefab is assigned, Awake first
 * generates a soft-edged ring texture and sprite, so that renderers created afterwards can share
 * it, and then pre-creates the initial pool. Emit takes the first inactive instance, or creates
 * one, and randomizes its scale, lifetime and position jitter before showing it. Each Update grows
 * and fades active ripples through fadeCurve and steps any animation frames. It hides each ripple
 * once its lifetime is spent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoatRippleEmitter : MonoBehaviour
{
    [Header("Procedural Ripple")]
    [Tooltip("Texture resolution. Power-of-two recommended (16, 32, 64).")]
    [SerializeField]
    private int rippleTextureSize = 32;

    [Tooltip("Ring thickness in pixels.")]
    [SerializeField, Range(1f, 16f)]
    private float ringWidthPixels = 4f;

    [Tooltip("Y/X ratio of the oval. 1 = circle, 0.5 = half as tall as wide.")]
    [SerializeField, Range(0.1f, 1f)]
    private float ovalAspect = 0.45f;

    [Tooltip("Feather at ring edges in pixels.")]
    [SerializeField, Range(0f, 16f)]
    private float ringSoftness = 2.5f;

    [Tooltip("Sorting layer for generated renderers (ignored when Ripple Prefab is set).")]
    [SerializeField]
    private string rippleSortingLayer = "Default";

    [Header("Animation")]
    [SerializeField]
    private int initialPoolSize = 8;

    [SerializeField]
    private float rippleLifetime = 0.8f;

    [SerializeField]
    private Vector2 lifetimeMultiplierRange = new Vector2(0.9f, 1.15f);

    [SerializeField]
    private Vector2 startScaleRange = new Vector2(0.65f, 0.8f);

    [SerializeField]
    private Vector2 endScaleRange = new Vector2(1.2f, 1.55f);

    [SerializeField]
    private Color rippleColor = new Color(1f, 1f, 1f, 0.45f);

    [SerializeField]
    private AnimationCurve fadeCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);

    [SerializeField]
    private Vector2 lateralJitter = new Vector2(0.04f, 0.02f);

    [Header("Pixel Snap")]
    [SerializeField]
    private bool snapToPixelGrid = true;

    [SerializeField]
    private float pixelsPerUnit = 16f;

    /// <summary>
    /// Holds every created instance, active or not. Entries are reused rather than removed.
    /// </summary>
    private readonly List<RippleInstance> _pool = new List<RippleInstance>();

    [Header("References")]
    [SerializeField]
    private Transform rippleContainer;

    [Tooltip("Optional. Leave empty to generate a ripple sprite from the settings below.")]
    [SerializeField]
    private SpriteRenderer ripplePrefab;

    [SerializeField]
    private int rippleSortingOrder;

    [Tooltip("Material for generated renderers. Leave empty to use the built-in Sprites-Default material.")]
    [SerializeField]
    private Material rippleMaterial;

    [SerializeField]
    private Sprite[] animationFrames;

    /// <summary>
    /// Generated assets owned by this component. Both are destroyed in OnDestroy and before a
    /// rebuild.
    /// </summary>
    private Sprite _proceduralSprite;
    private Texture2D _proceduralTexture;

    private void Awake()
    {
        if (rippleContainer == null)
        {
            rippleContainer = transform;
        }

        // Must run before the pool is filled, because generated renderers copy _proceduralSprite
        // when they are created.
        if (ripplePrefab == null)
        {
            BuildProceduralSprite();
        }

        for (int index = 0; index < initialPoolSize; index++)
        {
            CreateRippleInstance();
        }
    }

    private void OnDestroy()
    {
        // Textures and sprites created at runtime are not freed with the GameObject, so they are
        // destroyed here.
        if (_proceduralSprite != null)
        {
            Destroy(_proceduralSprite);
        }

        if (_proceduralTexture != null)
        {
            Destroy(_proceduralTexture);
        }
    }

    private void OnValidate()
    {
        // Clamps inspector edits, then regenerates the sprite only when the procedural path is in
        // use.
        rippleTextureSize = Mathf.Max(16, rippleTextureSize);
        pixelsPerUnit = Mathf.Max(1f, pixelsPerUnit);

        if (ripplePrefab != null)
        {
            return;
        }

        RebuildProceduralSprite();
    }

    private void Update()
    {
        UpdateRipples(Time.deltaTime);
    }

    public void Emit(Vector3 worldPosition)
    {
        // Passing CreateRippleInstance lets the pool grow by one when every instance is busy.
        RippleInstance ripple = GetAvailableRipple(_pool, CreateRippleInstance);
        ActivateRipple(ripple, worldPosition);
    }

    private void UpdateRipples(float dt)
    {
        UpdateRipples(_pool, dt);
    }

    private RippleInstance GetAvailableRipple()
    {
        return GetAvailableRipple(_pool, CreateRippleInstance);
    }

    private RippleInstance CreateRippleInstance()
    {
        SpriteRenderer renderer;

        if (ripplePrefab != null)
        {
            renderer = Instantiate(ripplePrefab, rippleContainer);
        }
        else
        {
            GameObject instance = new GameObject("Ripple");
            instance.transform.parent = rippleContainer;

            renderer = instance.AddComponent<SpriteRenderer>();
            renderer.sprite = _proceduralSprite;
            renderer.sortingLayerName = rippleSortingLayer;
            renderer.sortingOrder = rippleSortingOrder;

            if (rippleMaterial != null)
            {
                renderer.sharedMaterial = rippleMaterial;
            }
        }

        // New instances start hidden until ActivateRipple sets them up.
        renderer.gameObject.SetActive(false);

        RippleInstance ripple = new RippleInstance
        {
            Renderer = renderer,
            BaseColor = rippleColor
        };

        _pool.Add(ripple);
        return ripple;
    }

    private void BuildProceduralSprite()
    {
        int size = Mathf.Max(16, rippleTextureSize);
        float center = (size - 1) * 0.5f;
        float centerY = (size - 1) * 0.5f;
        // Example at size 32: center is 15.5 and outerRadius is 14.5. ringWidth stays 4, under the
        // cap of 14.5 × 0.65 ≈ 9.4. innerRadius is 10.5 and softness is 2.5.
        float outerRadius = Mathf.Max(1f, center - 1f);
        float ringWidth = Mathf.Clamp(ringWidthPixels, 1f, outerRadius * 0.65f);
        float innerRadius = Mathf.Max(0f, outerRadius - ringWidth);
        float softness = Mathf.Clamp(ringSoftness, 0.01f, ringWidth);

        // Point filtering and clamping keep the ring's hard pixel edges and stop border texels
        // from bleeding.
        Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };

        Color32[] pixels = new Color32[size * size];

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float dx = x - center;
                // Dividing the vertical offset by ovalAspect stretches distances along Y. With
                // 0.45, a pixel 6.5 rows above center already measures about 14.4, so it lies at
                // the outer edge, and the ring comes out about 0.45 times as tall as it is wide.
                float dy = (y - centerY) / Mathf.Max(0.01f, ovalAspect);
                float distance = Mathf.Sqrt(dx * dx + dy * dy);

                // outerFade is 1 inside the outer edge and 0 beyond it, while innerFade is 0 in
                // the hole and 1 past the inner edge. Their product leaves only the band between
                // them, feathered by softness pixels on each side.
                float outerFade = 1f - Mathf.SmoothStep(outerRadius - softness, outerRadius + softness, distance);
                float innerFade = Mathf.SmoothStep(innerRadius - softness, innerRadius + softness, distance);
                float alpha = Mathf.Clamp01(outerFade * innerFade);

                pixels[y * size + x] = new Color32(255, 255, 255, (byte)(alpha * 255f));
            }
        }

        texture.SetPixels32(pixels);
        texture.Apply();
        _proceduralTexture = texture;
        // Using pixelsPerUnit here makes one texel match one step of the snapping grid.
        _proceduralSprite = Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), pixelsPerUnit);
        _proceduralSprite.name = "BoatRipple_Generated";
    }

    /// <summary>
    /// Frees the previous generated assets before building new ones. Renderers that already exist
    /// keep the sprite they were given.
    /// </summary>
    private void RebuildProceduralSprite()
    {
        if (_proceduralSprite != null)
        {
            Destroy(_proceduralSprite);
            _proceduralSprite = null;
        }

        if (_proceduralTexture != null)
        {
            Destroy(_proceduralTexture);
            _proceduralTexture = null;
        }

        BuildProceduralSprite();
    }

    private void ActivateRipple(RippleInstance ripple, Vector3 worldPosition)
    {
        ripple.StartScale = UnityEngine.Random.Range(startScaleRange.x, startScaleRange.y);
        ripple.EndScale = UnityEngine.Random.Range(endScaleRange.x, endScaleRange.y);
        // Re-reading rippleColor lets inspector color changes reach reused instances.
        ripple.BaseColor = rippleColor;
        ripple.Lifetime = rippleLifetime * UnityEngine.Random.Range(lifetimeMultiplierRange.x, lifetimeMultiplierRange.y);

        Vector3 emitPosition = worldPosition;
        // Jitter is symmetric. With (0.04, 0.02), the ripple lands up to 0.04 units left or right
        // and 0.02 up or down of the request, before snapping.
        emitPosition.x += UnityEngine.Random.Range(-lateralJitter.x, lateralJitter.x);
        emitPosition.y += UnityEngine.Random.Range(-lateralJitter.y, lateralJitter.y);

        if (snapToPixelGrid && pixelsPerUnit > 0f)
        {
            emitPosition.x = Mathf.Round(emitPosition.x * pixelsPerUnit) / pixelsPerUnit;
            emitPosition.y = Mathf.Round(emitPosition.y * pixelsPerUnit) / pixelsPerUnit;
        }

        SpriteRenderer renderer = ripple.Renderer;
        // Position is set in world space but scale is set locally, so a scaled container also
        // scales the ripple.
        renderer.transform.SetPositionAndRotation(emitPosition, Quaternion.identity);
        renderer.transform.localScale = Vector3.one * ripple.StartScale;
        renderer.color = rippleColor;
        renderer.gameObject.SetActive(true);

        if (animationFrames != null && animationFrames.Length > 0)
        {
            // Resets a reused instance to the first frame. Without frames, the sprite is left as
            // it is.
            renderer.sprite = animationFrames[0];
        }

        // Age restarts at zero so that UpdateRipples treats the reused instance as a fresh ripple.
        ripple.Age = 0f;
        ripple.IsActive = true;
    }

    private RippleInstance GetAvailableRipple(List<RippleInstance> pool, Func<RippleInstance> createRipple)
    {
        // The linear scan returns the earliest inactive entry. The factory runs only when none is
        // free, and it appends to the pool itself.
        for (int index = 0; index < pool.Count; index++)
        {
            if (!pool[index].IsActive)
            {
                return pool[index];
            }
        }

        return createRipple();
    }

    private void UpdateRipples(List<RippleInstance> pool, float dt)
    {
        for (int index = 0; index < pool.Count; index++)
        {
            RippleInstance ripple = pool[index];
            if (!ripple.IsActive)
            {
                continue;
            }

            ripple.Age += dt;
            // The floor on lifetime guards against a zero lifetime, which then ends the ripple on
            // its first update.
            float normalizedAge = Mathf.Clamp01(ripple.Age / Mathf.Max(ripple.Lifetime, 0.0001f));

            // Expired ripples are hidden, marked free, and skip the rest of this frame's update.
            if (normalizedAge >= 1f)
            {
                ripple.Renderer.gameObject.SetActive(false);
                ripple.IsActive = false;
                continue;
            }

            // Example: with lifetime 0.8 and age 0.4, normalizedAge is 0.5. A scale range of 0.7
            // to 1.4 then gives 1.05, and with four frames the index is floor(0.5 × 4) = 2.
            float scale = Mathf.Lerp(ripple.StartScale, ripple.EndScale, normalizedAge);
            ripple.Renderer.transform.localScale = Vector3.one * scale;

            Color color = ripple.BaseColor;
            // The curve multiplies the base alpha. The default 0.45 alpha therefore fades toward 0
            // as the ease-in-out curve falls from 1 to 0.
            color.a *= fadeCurve.Evaluate(normalizedAge);
            ripple.Renderer.color = color;

            if (animationFrames != null && animationFrames.Length > 0)
            {
                // Min caps the index at the last frame.
                int frameIndex = Mathf.Min(animationFrames.Length - 1, Mathf.FloorToInt(normalizedAge * animationFrames.Length));
                ripple.Renderer.sprite = animationFrames[frameIndex];
            }
        }
    }

    /// <summary>
    /// Per-renderer animation state. IsActive marks whether the entry is in use or free for reuse.
    /// </summary>
    private class RippleInstance
    {
        public SpriteRenderer Renderer;
        public Color BaseColor;
        public float Age;
        public float StartScale;
        public float EndScale;
        public float Lifetime;
        public bool IsActive;
    }
}
