using System.Collections.Generic;
using UnityEngine;

[ExecuteAlways]
public class BoatContourRippleField : MonoBehaviour
{
    private const int MaxContourPoints = 32;
    private const int AndroidMaxContourPoints = 4;
    private const float AndroidContourUpdateInterval = 0.15f;
    private const float AndroidMaxBoundsPadding = 1f;

    [Header("References")]
    [SerializeField] private BoatWaterContact waterContact;
    [SerializeField] private SpriteRenderer rippleRenderer;
    [SerializeField] private SpriteRenderer hullSprite;
    [SerializeField] private Material rippleMaterialTemplate;
    [SerializeField] private float zOffset;

    [Header("Field Layout")]
    [SerializeField] private bool autoFitToHull = true;
    [SerializeField] private float boundsPadding = 0.8f;

    [Header("Contour")]
    [SerializeField, Min(2)] private int maxContourPoints = 16;
    [SerializeField, Min(0.05f)] private float segmentBreakDistance = 0.45f;

    private readonly List<Vector3> _contactPoints = new List<Vector3>();
    private readonly List<Vector3> _segmentPoints = new List<Vector3>();
    private readonly Vector4[] _shaderPoints = new Vector4[MaxContourPoints];

    private MaterialPropertyBlock _propertyBlock;
    private Material _runtimeMaterial;
    private Sprite _fallbackSprite;
    private Material _lastMaterialTemplate;
    private int _cachedPointCount;
    private float _nextAndroidContourUpdateTime;
    private bool _hasCachedContour;

    private void OnEnable()
    {
        _hasCachedContour = false;
        CacheReferences();
        EnsureRendererResources();
        UpdateField();
    }

    private void LateUpdate()
    {
        UpdateField();
    }

    private void OnDisable()
    {
        if (_runtimeMaterial != null)
        {
            DestroyResource(_runtimeMaterial);
            _runtimeMaterial = null;
        }

        if (_fallbackSprite != null)
        {
            DestroyResource(_fallbackSprite);
            _fallbackSprite = null;
        }
    }

    private static void DestroyResource(Object target)
    {
        if (Application.isPlaying)
        {
            Destroy(target);
        }
        else
        {
            DestroyImmediate(target);
        }
    }

    private void OnValidate()
    {
        maxContourPoints = Mathf.Clamp(maxContourPoints, 2, MaxContourPoints);
        boundsPadding = Mathf.Max(0f, boundsPadding);
        segmentBreakDistance = Mathf.Max(0.05f, segmentBreakDistance);
    }

    private void UpdateField()
    {
        CacheReferences();

        if (waterContact == null || rippleRenderer == null)
        {
            return;
        }

        EnsureRendererResources();
        UpdateRendererBounds();
        UpdateContourProperties();
    }

    private void CacheReferences()
    {
        if (waterContact == null)
        {
            waterContact = GetComponent<BoatWaterContact>();
        }

        if (hullSprite == null)
        {
            hullSprite = GetComponent<SpriteRenderer>();
        }

        if (rippleRenderer == null)
        {
            rippleRenderer = FindRippleRenderer();
        }
    }

    private void EnsureRendererResources()
    {
        if (rippleRenderer == null)
        {
            return;
        }

        if (_runtimeMaterial != null && _lastMaterialTemplate != rippleMaterialTemplate)
        {
            DestroyResource(_runtimeMaterial);
            _runtimeMaterial = null;
        }

        Material targetMaterial = rippleMaterialTemplate;
        if (targetMaterial == null)
        {
            if (_runtimeMaterial == null)
            {
                Shader rippleShader = Shader.Find("ILS/BoatContourRipple");
                if (rippleShader == null)
                {
                    return;
                }

                _runtimeMaterial = new Material(rippleShader)
                {
                    hideFlags = HideFlags.HideAndDontSave
                };
            }

            targetMaterial = _runtimeMaterial;
        }

        _lastMaterialTemplate = rippleMaterialTemplate;
        if (rippleRenderer.sharedMaterial != targetMaterial)
        {
            rippleRenderer.sharedMaterial = targetMaterial;
        }

        if (rippleRenderer.sprite == null)
        {
            rippleRenderer.sprite = GetFallbackSprite();
        }

        if (_propertyBlock == null)
        {
            _propertyBlock = new MaterialPropertyBlock();
        }
    }

    private void UpdateRendererBounds()
    {
        if (!autoFitToHull || rippleRenderer == null || hullSprite == null)
        {
            return;
        }

        Bounds bounds = hullSprite.bounds;
        Vector3 center = bounds.center;
        center.z = rippleRenderer.transform.position.z + zOffset;
        rippleRenderer.transform.position = center;
        rippleRenderer.transform.localRotation = Quaternion.identity;

        float effectiveBoundsPadding = GetEffectiveBoundsPadding();
        rippleRenderer.transform.localScale = new Vector3(
            bounds.size.x + effectiveBoundsPadding * 2f,
            bounds.size.y + effectiveBoundsPadding * 2f,
            1f);
    }

    private void UpdateContourProperties()
    {
        bool androidLiteMode = IsAndroidLiteMode();
        if (!androidLiteMode || !_hasCachedContour || Time.unscaledTime >= _nextAndroidContourUpdateTime)
        {
            waterContact.CollectContactPoints(_contactPoints);

            float effectiveSegmentBreakDistance = GetEffectiveSegmentBreakDistance();
            ExtractLongestSegment(_contactPoints, _segmentPoints, effectiveSegmentBreakDistance);
            DownsampleSegment(_segmentPoints, _shaderPoints, GetEffectiveMaxContourPoints(), out _cachedPointCount);
            _hasCachedContour = true;

            if (androidLiteMode)
            {
                _nextAndroidContourUpdateTime = Time.unscaledTime + AndroidContourUpdateInterval;
            }
        }

        rippleRenderer.GetPropertyBlock(_propertyBlock);
        _propertyBlock.SetInt("_ContourPointCount", _cachedPointCount);
        _propertyBlock.SetVectorArray("_ContourPoints", _shaderPoints);
        _propertyBlock.SetFloat("_RippleTime", GetPreviewTime());
        _propertyBlock.SetFloat("_AndroidLite", androidLiteMode ? 1f : 0f);
        rippleRenderer.SetPropertyBlock(_propertyBlock);
    }

    private float GetPreviewTime()
    {
        return Application.isPlaying ? Time.time : Time.realtimeSinceStartup;
    }

    private void ExtractLongestSegment(List<Vector3> orderedPoints, List<Vector3> results, float breakDistance)
    {
        results.Clear();
        if (orderedPoints.Count == 0)
        {
            return;
        }

        int bestStart = 0;
        int bestEnd = 0;
        int currentStart = 0;
        float bestLength = -1f;
        float currentLength = 0f;

        for (int index = 1; index < orderedPoints.Count; index++)
        {
            float segmentLength = Vector2.Distance(orderedPoints[index - 1], orderedPoints[index]);
            if (segmentLength > breakDistance)
            {
                if (currentLength > bestLength)
                {
                    bestLength = currentLength;
                    bestStart = currentStart;
                    bestEnd = index - 1;
                }

                currentStart = index;
                currentLength = 0f;
                continue;
            }

            currentLength += segmentLength;
        }

        if (currentLength > bestLength)
        {
            bestStart = currentStart;
            bestEnd = orderedPoints.Count - 1;
        }

        for (int index = bestStart; index <= bestEnd; index++)
        {
            results.Add(orderedPoints[index]);
        }
    }

    private void DownsampleSegment(List<Vector3> source, Vector4[] target, int pointLimit, out int pointCount)
    {
        pointCount = Mathf.Min(source.Count, pointLimit, MaxContourPoints);

        for (int index = 0; index < MaxContourPoints; index++)
        {
            target[index] = Vector4.zero;
        }

        if (pointCount <= 0)
        {
            return;
        }

        if (pointCount == 1)
        {
            target[0] = source[0];
            return;
        }

        for (int index = 0; index < pointCount; index++)
        {
            float t = index / (float)(pointCount - 1);
            int sourceIndex = Mathf.RoundToInt(Mathf.Lerp(0f, source.Count - 1, t));
            target[index] = source[sourceIndex];
        }
    }

    private Sprite GetFallbackSprite()
    {
        if (_fallbackSprite != null)
        {
            return _fallbackSprite;
        }

        Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp,
            hideFlags = HideFlags.HideAndDontSave
        };

        texture.SetPixel(0, 0, Color.white);
        texture.Apply();

        _fallbackSprite = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 1f);
        _fallbackSprite.hideFlags = HideFlags.HideAndDontSave;
        _fallbackSprite.name = "BoatContourRipple_White";
        return _fallbackSprite;
    }

    private float GetEffectiveSegmentBreakDistance()
    {
        float effectiveBreakDistance = Mathf.Max(0.05f, segmentBreakDistance);
        if (waterContact == null)
        {
            return effectiveBreakDistance;
        }

        // Keep neighboring contour points connected at the waterline
        // outline's sample spacing.
        float minConnectedDistance = waterContact.OutlineSampleSpacing * 1.5f;
        return Mathf.Max(effectiveBreakDistance, minConnectedDistance);
    }

    private int GetEffectiveMaxContourPoints()
    {
        int maxPoints = Mathf.Clamp(maxContourPoints, 2, MaxContourPoints);
        if (!IsAndroidLiteMode())
        {
            return maxPoints;
        }

        return Mathf.Min(maxPoints, AndroidMaxContourPoints);
    }

    private float GetEffectiveBoundsPadding()
    {
        float padding = Mathf.Max(0f, boundsPadding);
        if (!IsAndroidLiteMode())
        {
            return padding;
        }

        return Mathf.Min(padding, AndroidMaxBoundsPadding);
    }

    private static bool IsAndroidLiteMode()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        return true;
#else
        return false;
#endif
    }

    private SpriteRenderer FindRippleRenderer()
    {
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>(true);
        for (int index = 0; index < renderers.Length; index++)
        {
            SpriteRenderer candidate = renderers[index];
            if (candidate == null || candidate == hullSprite)
            {
                continue;
            }

            if (candidate.sharedMaterial != null &&
                candidate.sharedMaterial.shader != null &&
                candidate.sharedMaterial.shader.name == "ILS/BoatContourRipple")
            {
                return candidate;
            }
        }

        for (int index = 0; index < renderers.Length; index++)
        {
            SpriteRenderer candidate = renderers[index];
            if (candidate != null && candidate != hullSprite)
            {
                return candidate;
            }
        }

        return null;
    }
}
