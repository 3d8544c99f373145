/*
 * Moves a visual transform with idle bobbing and rocking that grow stronger as a sampled transform
 * moves. Awake records the visual's starting local pose and the sample's world position. It can
 * also randomize frequencies and phase so several boats fall out of step. Each LateUpdate turns
 * the sample's frame-to-frame speed into a smoothed 0–1 movement factor, which scales bob height,
 * sideways sway and a velocity-driven tilt. All offsets are applied on top of the recorded base
 * pose, so nothing builds up between frames.
 */
using UnityEngine;

public class BoatPropMotion : MonoBehaviour
{
    [Header("Idle Motion")]
    [SerializeField]
    private float bobAmplitude = 0.04f;
    
    [SerializeField]
    private float bobFrequency = 1.15f;
    
    [SerializeField]
    private float rockAngle = 3f;
    
    [SerializeField]
    private float rockFrequency = 0.9f;
    
    [Header("Movement Response")]
    [SerializeField]
    private float movementAmplitudeMultiplier = 0.45f;
    
    [SerializeField]
    private float movementTiltMultiplier = 7f;
    
    [SerializeField]
    private float swayAmplitude = 0.02f;
    
    [SerializeField]
    private float swayFrequency = 1.7f;
    
    [SerializeField]
    private float speedForMaxEffect = 1.5f;
    
    [Header("Pixel Snap")]
    [SerializeField]
    private bool snapToPixelGrid = true;
    
    [SerializeField]
    private float pixelsPerUnit = 16f;
    
    [Header("Variation")]
    [SerializeField]
    private bool randomizeOnAwake = true;
    
    [SerializeField]
    private Vector2 bobFrequencyRange = new Vector2(0.9f, 1.35f);
    
    [SerializeField]
    private Vector2 rockFrequencyRange = new Vector2(0.75f, 1.15f);
    
    [SerializeField]
    private Vector2 phaseOffsetRange = new Vector2(0f, Mathf.PI * 2f);
    
    [Header("References")]
    [SerializeField]
    private Transform visualRoot;
    
    [SerializeField]
    private Transform movementSample;
    
    /// <summary>
    /// Resolved references, which fall back to this object's transform when the serialized ones are
    /// empty.
    /// </summary>
    private Transform _visualRoot;
    private Transform _movementSample;
    private Vector3 _baseLocalPosition;
    private Quaternion _baseLocalRotation;
    private Vector3 _lastWorldPosition;
    private float _phase;
    private float _smoothedSpeed;

    private void Awake()
    {
        _visualRoot = (visualRoot != null) ? visualRoot : transform;
        _movementSample = (movementSample != null) ? movementSample : transform;
        _baseLocalPosition = _visualRoot.localPosition;
        _baseLocalRotation = _visualRoot.localRotation;
        _lastWorldPosition = _movementSample.position;

        if (randomizeOnAwake)
        {
            // Multiplies the inspector frequency in place. For example, 1.15 with a factor of 1.2
            // becomes 1.38 for the rest of the object's life.
            bobFrequency *= Random.Range(bobFrequencyRange.x, bobFrequencyRange.y);
            rockFrequency *= Random.Range(rockFrequencyRange.x, rockFrequencyRange.y);
        }

        _phase = randomizeOnAwake ? Random.Range(phaseOffsetRange.x, phaseOffsetRange.y) : 0f;
    }

    private void LateUpdate()
    {
        // The floor keeps the speed division finite on a zero-length frame.
        float dt = Mathf.Max(Time.deltaTime, 0.0001f);
        Vector3 worldPosition = _movementSample.position;
        Vector3 worldDelta = worldPosition - _lastWorldPosition;
        float speed = worldDelta.magnitude / dt;
        _lastWorldPosition = worldPosition;

        // Frame-rate independent exponential smoothing. At 60 fps the weight is about 0.095, so a
        // sudden change in speed shows up over several frames.
        _smoothedSpeed = Mathf.Lerp(_smoothedSpeed, speed, 1f - Mathf.Exp(-6f * dt));
        // Example: a smoothed speed of 0.75 with speedForMaxEffect 1.5 gives 0.5, so the bob
        // amplitude becomes 0.04 × (1 + 0.5 × 0.45) ≈ 0.049.
        float movementT = Mathf.Clamp01(_smoothedSpeed / Mathf.Max(speedForMaxEffect, 0.001f));

        float bob = Mathf.Sin(Time.time * bobFrequency + _phase) * bobAmplitude;
        bob *= 1f + movementT * movementAmplitudeMultiplier;

        float sway = Mathf.Cos(Time.time * swayFrequency + (_phase * 0.7f)) * swayAmplitude * movementT;
        float idleRock = Mathf.Sin(Time.time * rockFrequency + (_phase * 1.17f)) * rockAngle;
        // Uses the raw horizontal velocity clamped to ±1, so the tilt is at most
        // ±movementTiltMultiplier degrees before it is scaled by movementT.
        float movementTilt = Mathf.Clamp(worldDelta.x / dt, -1f, 1f) * movementTiltMultiplier;
        float rockAngleFinal = idleRock + movementTilt * movementT;

        Vector3 localPosition = _baseLocalPosition + new Vector3(sway, bob, 0f);
        // Snaps to whole pixels. For example, 0.049 units at 16 pixels per unit is 0.78 pixels,
        // which rounds to 1 pixel, or 0.0625 units.
        if (snapToPixelGrid && pixelsPerUnit > 0f)
        {
            localPosition.x = Mathf.Round(localPosition.x * pixelsPerUnit) / pixelsPerUnit;
            localPosition.y = Mathf.Round(localPosition.y * pixelsPerUnit) / pixelsPerUnit;
        }

        _visualRoot.localPosition = localPosition;
        _visualRoot.localRotation = _baseLocalRotation * Quaternion.Euler(0f, 0f, rockAngleFinal);
    }
}
