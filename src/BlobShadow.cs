/*
 * Gives its GameObject a soft elliptical ground shadow, drawn by a child SpriteRenderer named
 * "BlobShadow", in edit mode as well as in play. The sprite comes from a static cache keyed by
 * softness, so instances with the same softness share one generated texture and sprite.
 * EnsureShadowExists reuses or creates the child and swaps the sprite when softness changes.
 * UpdateShadowTransform applies offset and size, UpdateShadowAppearance applies color, alpha and
 * sorting, and EnsureShadowReady runs all three in that order.
 */
using UnityEngine;

[ExecuteAlways]
public class BlobShadow : MonoBehaviour
{
    protected const string SharedSpriteName = "BlobShadow_Shared";

    protected const int TextureSize = 64;
    protected const float PixelsPerUnit = 100f;

    /// <summary>
    /// Keyed by softness times 1000, rounded. Textures are kept alongside their sprites, both are
    /// shared by every instance, and nothing in this class removes entries.
    /// </summary>
    protected static readonly System.Collections.Generic.Dictionary<int, Sprite> SharedSpritesBySoftness = new System.Collections.Generic.Dictionary<int, Sprite>();
    protected static readonly System.Collections.Generic.Dictionary<int, Texture2D> SharedTexturesBySoftness = new System.Collections.Generic.Dictionary<int, Texture2D>();

    [Header("Shadow Settings")]
    [SerializeField] protected Vector2 shadowSize = new Vector2(0.6f, 0.25f);
    [SerializeField] protected Vector2 shadowOffset = new Vector2(0f, -0.35f);
    [SerializeField, Range(0f, 1f)] protected float shadowAlpha = 0.35f;
    [SerializeField] protected int sortingOrder = -1;
    [SerializeField] protected string sortingLayerOverride = "";
    [Range(0.5f, 5f)] [Tooltip("Higher = softer/more feathered edges. Lower = harder/sharper edges.")]
    [SerializeField] protected float softness = 1.5f;
    [Tooltip("Base color of the shadow (alpha is controlled by shadowAlpha).")]
    [SerializeField] protected Color shadowColor = Color.black;

    protected SpriteRenderer _shadowRenderer;
    protected GameObject _shadowObject;
    /// <summary>
    /// Starts at 0, below the inspector range of 0.5 to 5, so the first EnsureShadowExists call
    /// always assigns a sprite.
    /// </summary>
    protected float _lastSoftness;

    public SpriteRenderer ShadowRenderer => _shadowRenderer;
    /// <summary>
    /// Returns the stored alpha, not the renderer's current alpha, which a subclass tween can move
    /// away from it.
    /// </summary>
    public float CurrentAlpha => shadowAlpha;

    protected virtual void Awake()
    {
        // OnEnable also calls EnsureShadowExists in both modes under ExecuteAlways. A second call
        // finds the child and a matching sprite and changes nothing.
        if (Application.isPlaying)
        {
            EnsureShadowExists();
        }
    }

    protected virtual void Update()
    {
    }

    protected virtual void OnEnable()
    {
        EnsureShadowExists();
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual void OnDestroy()
    {
        if (_shadowObject != null)
        {
            // Destroy works only in play mode, so in the editor the child goes through
            // DestroyImmediate.
            if (Application.isPlaying)
            {
                Destroy(_shadowObject);
            }
            else
            {
                DestroyImmediate(_shadowObject);
            }
        }
    }

    public virtual void EnsureShadowReady()
    {
        EnsureShadowExists();
        UpdateShadowTransform();
        UpdateShadowAppearance();
    }

    protected virtual void EnsureShadowExists()
    {
        if (_shadowObject == null)
        {
            // _shadowObject isn't serialized, so after it resets to null the earlier child is
            // found by name rather than a second one being added.
            var existing = transform.Find("BlobShadow");
            if (existing != null)
            {
                _shadowObject = existing.gameObject;
                _shadowRenderer = _shadowObject.GetComponent<SpriteRenderer>();
            }
        }

        if (_shadowObject == null)
        {
            CreateShadow();
        }

        // Regenerate sprite if softness changed or sprite is missing
        if ((_shadowRenderer != null && (_shadowRenderer.sprite == null || _shadowRenderer.sprite != GetSharedSprite(softness))) || !Mathf.Approximately(_lastSoftness, softness))
        {
            // The sprite is compared against the cache entry for the current softness, so a
            // destroyed or rebuilt cached sprite also triggers a reassign. A reused child keeps
            // its old transform and color until EnsureShadowReady or the update methods run.
            RegenerateSprite();
        }
    }

    protected virtual void CreateShadow()
    {
        // Named exactly as EnsureShadowExists searches, so later calls find it again.
        _shadowObject = new GameObject("BlobShadow");
        // Parenting makes the offset and size below apply in the owner's local space.
        _shadowObject.transform.SetParent(transform);
        _shadowRenderer = _shadowObject.AddComponent<SpriteRenderer>();
        RegenerateSprite();
        UpdateShadowTransform();
        UpdateShadowAppearance();
    }

    protected virtual void RegenerateSprite()
    {
        if (_shadowRenderer != null)
        {
            _shadowRenderer.sprite = GetSharedSprite(softness);
        }
        _lastSoftness = softness;
    }

    protected static Sprite GetSharedSprite(float softness)
    {
        // For example, 1.5 becomes 1500; softness values within about 0.0005 of each other map to
        // the same key and share a sprite.
        var key = Mathf.RoundToInt(softness * 1000f);
        // Unity's overloaded null check treats a destroyed sprite as missing, so it is rebuilt and
        // overwrites the entry.
        if (SharedSpritesBySoftness.TryGetValue(key, out var existing) && existing != null)
        {
            return existing;
        }

        var texture = GenerateEllipseTexture(TextureSize, TextureSize, softness);
        // A centered pivot and 100 pixels per unit make the 64-pixel sprite 0.64 units across
        // before scaling.
        var sprite = Sprite.Create(
            texture,
            new Rect(0, 0, TextureSize, TextureSize),
            new Vector2(0.5f, 0.5f),
            PixelsPerUnit);
        sprite.name = SharedSpriteName;
        // Hidden and not saved with the scene, like its texture.
        sprite.hideFlags = HideFlags.HideAndDontSave;

        SharedTexturesBySoftness[key] = texture;
        SharedSpritesBySoftness[key] = sprite;
        return sprite;
    }

    protected virtual void UpdateShadowTransform()
    {
        if (_shadowObject == null) return;
        _shadowObject.transform.localPosition = new Vector3(shadowOffset.x, shadowOffset.y, 0f);
        // Scale multiplies the 0.64-unit sprite: the default (0.6, 0.25) gives about 0.384 by 0.16
        // units in parent space.
        _shadowObject.transform.localScale = new Vector3(shadowSize.x, shadowSize.y, 1f);
    }

    protected virtual void UpdateShadowAppearance()
    {
        if (_shadowRenderer == null) return;
        // The texture is white, so this color tints it, and the texture's own alpha falloff is
        // multiplied by shadowAlpha.
        _shadowRenderer.color = new Color(shadowColor.r, shadowColor.g, shadowColor.b, shadowAlpha);

        // Resolve sorting layer: use override if set, otherwise match parent sprite renderers
        string resolvedLayer = sortingLayerOverride;
        if (string.IsNullOrEmpty(resolvedLayer))
        {
            // GetComponentInChildren checks this object first and returns the first match, which
            // can be the shadow's own renderer. In that case, or when there is none, the layer
            // falls back to "Default".
            var parentRenderer = GetComponentInChildren<SpriteRenderer>();
            if (parentRenderer != null && parentRenderer != _shadowRenderer)
            {
                resolvedLayer = parentRenderer.sortingLayerName;
            }
            else
            {
                resolvedLayer = "Default";
            }
        }
        _shadowRenderer.sortingLayerName = resolvedLayer;
        // The same fixed order applies on whatever layer was chosen. The default of -1 puts the
        // shadow behind same-layer sprites at order 0 or higher.
        _shadowRenderer.sortingOrder = sortingOrder;
    }

    public virtual void SetAlpha(float alpha)
    {
        // Stored so later UpdateShadowAppearance calls keep this alpha. Sorting and sprite aren't
        // touched.
        shadowAlpha = alpha;
        if (_shadowRenderer != null)
        {
            _shadowRenderer.color = new Color(shadowColor.r, shadowColor.g, shadowColor.b, shadowAlpha);
        }
    }

    protected static Texture2D GenerateEllipseTexture(int width, int height, float softness)
    {
        var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture.name = $"{SharedSpriteName}_Texture";
        texture.filterMode = FilterMode.Bilinear;
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.hideFlags = HideFlags.HideAndDontSave;

        float centerX = width * 0.5f;
        float centerY = height * 0.5f;

        Color[] pixels = new Color[width * height];

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Maps pixel positions to roughly -1..1. With 64 pixels the center is 32, so x=0
                // gives -1 and x=63 gives 0.96875.
                float dx = (x - centerX) / centerX;
                float dy = (y - centerY) / centerY;
                float distSq = dx * dx + dy * dy;

                if (distSq <= 1f)
                {
                    // Alpha ends up as (1 - r)^softness: 1 at the center and 0 at the rim. At r =
                    // 0.5 it is 0.5 with softness 1 and about 0.35 with softness 1.5, so higher
                    // values fade sooner.
                    float dist = 1f - Mathf.Sqrt(distSq);
                    // Use dist directly for feathered edges (higher = more blur)
                    dist = Mathf.Pow(dist, softness);
                    pixels[y * width + x] = new Color(1f, 1f, 1f, dist);
                }
                else
                {
                    // Pixels outside the unit circle are fully transparent, so the square corners
                    // never show.
                    pixels[y * width + x] = Color.clear;
                }
            }
        }

        texture.SetPixels(pixels);
        // Apply uploads the pixel array to the GPU; SetPixels alone doesn't change what renders.
        texture.Apply();
        return texture;
    }

    protected virtual void CleanupShadow()
    {
        if (_shadowObject != null)
        {
            // Always uses DestroyImmediate, and both references are cleared so the next
            // EnsureShadowExists creates a fresh child.
            DestroyImmediate(_shadowObject);
            _shadowObject = null;
            _shadowRenderer = null;
        }
    }
}
