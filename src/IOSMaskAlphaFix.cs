using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
[RequireComponent(typeof(Image))]
public class IOSMaskAlphaFix : MonoBehaviour
{
    [Tooltip("Alpha value to apply to the mask Image color on iOS builds. 0.02 is a common sweet spot.")]
    [Range(0f, 0.1f)]
    public float iosAlpha = 0.02f;

    [Tooltip("Re-apply the fix every frame (use only if another script/animation changes this Image color).")]
    public bool forceEveryFrame = false;

    [Tooltip("Apply the fix when the object becomes enabled.")]
    public bool applyOnEnable = true;

    [Tooltip("For testing in Editor: apply the iOS alpha even in the Editor.")]
    public bool simulateInEditor = false;

    Image _img;
    Color _originalColor;
    bool _originalSaved;

    /// <summary>
    /// The color is captured once in Awake. Color changes made later by other code are undone in
    /// OnDisable.
    /// </summary>
    void Awake()
    {
        _img = GetComponent<Image>();
        _originalColor = _img.color;
        _originalSaved = true;
    }

    void OnEnable()
    {
        if (applyOnEnable)
            ApplyIfNeeded();
    }

    void Update()
    {
        if (forceEveryFrame)
            ApplyIfNeeded();
    }

    /// <summary>
    /// Restores the color from Awake so the lowered alpha does not stay once the component is off.
    /// </summary>
    void OnDisable()
    {
        if (_originalSaved)
            _img.color = _originalColor;
    }

    /// <summary>
    /// Applies on iOS, or while simulateInEditor is set. Turning it off leaves any alpha already applied
    /// until the component is disabled.
    /// </summary>
    void ApplyIfNeeded()
    {
        if (Application.platform != RuntimePlatform.IPhonePlayer && !simulateInEditor)
            return;

        ApplyIOSAlpha();
    }

    void ApplyIOSAlpha()
    {
        Color c = _img.color;

        // Only bother if it's currently about "fully on" mask (prevents weirdness if another script uses lower alpha)
        if (c.a > 0.5f || simulateInEditor)
        {
            // The value is clamped to 0..1 even though the inspector range is 0..0.1, because the
            // field is public and can be set from code.
            c.a = Mathf.Clamp01(iosAlpha);
            _img.color = c;
        }
    }
}
