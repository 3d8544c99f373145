using System;
using UnityEngine;

/// <summary>
/// Sways a built hanging bridge. RefreshRestState records the rest pose; every frame the planks
/// (segments) are moved sideways by a sine wave that runs along the span, held still at both
/// anchors, and the rope pieces (visual segments) follow at their normalized positions scaled by
/// their multipliers. With wholeBridgeRock the whole deck also swings and tilts together. The
/// idle values apply while nobody is on the bridge; the player values while a HeightLayerZone
/// reports a player on it (blended over a short time).
/// </summary>
public class HangingBridgeSway : MonoBehaviour
{
    /// <summary>
    /// Seconds to blend between the idle and the player sway.
    /// </summary>
    private const float PlayerBlendTime = 0.35f;

    [Serializable]
    public class SwaySegment
    {
        public Transform transform;
        [Range(0f, 1f)] public float normalizedPosition;
        public float amplitudeMultiplier = 1f;
        public float rotationMultiplier = 1f;
    }

    public Transform[] segments;
    public SwaySegment[] visualSegments;

    [Header("Wave")]
    public float idleAmplitude = 0.04f;
    public float playerAmplitude = 0.12f;
    public float idleFrequency = 1.2f;
    public float playerFrequency = 1.8f;
    public float waveCycles = 1.5f;

    [Header("Whole Bridge Rock")]
    public bool wholeBridgeRock = true;
    public float idleRockAmplitude = 0.015f;
    public float playerRockAmplitude = 0.06f;
    public float idleRockFrequency = 0.7f;
    public float playerRockFrequency = 1.1f;
    public float rockRotationDegrees = 1.5f;

    private Vector3[] _segmentRestPositions = new Vector3[0];
    private Quaternion[] _segmentRestRotations = new Quaternion[0];
    private Vector3[] _visualRestPositions = new Vector3[0];
    private Quaternion[] _visualRestRotations = new Quaternion[0];
    private Vector3 _swayDirection = Vector3.up;
    private bool _hasRestState;
    private int _playersOnBridge;
    private float _playerBlend;
    private float _wavePhase;
    private float _rockPhase;

    public bool IsPlayerOnBridge => _playersOnBridge > 0;

    /// <summary>
    /// Records where every plank and rope piece rests, and the sideways direction of the span
    /// (perpendicular to the line from the first to the last plank).
    /// </summary>
    public void RefreshRestState()
    {
        segments ??= new Transform[0];
        visualSegments ??= new SwaySegment[0];

        _segmentRestPositions = new Vector3[segments.Length];
        _segmentRestRotations = new Quaternion[segments.Length];
        for (int i = 0; i < segments.Length; i++)
        {
            if (segments[i] == null)
                continue;
            _segmentRestPositions[i] = segments[i].localPosition;
            _segmentRestRotations[i] = segments[i].localRotation;
        }

        _visualRestPositions = new Vector3[visualSegments.Length];
        _visualRestRotations = new Quaternion[visualSegments.Length];
        for (int i = 0; i < visualSegments.Length; i++)
        {
            Transform target = visualSegments[i]?.transform;
            if (target == null)
                continue;
            _visualRestPositions[i] = target.localPosition;
            _visualRestRotations[i] = target.localRotation;
        }

        _swayDirection = ComputeSwayDirection();
        _hasRestState = true;
    }

    /// <summary>
    /// A player stepped onto the bridge (HeightLayerZone).
    /// </summary>
    public void AddPlayerOnBridge()
    {
        _playersOnBridge++;
    }

    /// <summary>
    /// A player left the bridge (HeightLayerZone).
    /// </summary>
    public void RemovePlayerOnBridge()
    {
        _playersOnBridge = Mathf.Max(0, _playersOnBridge - 1);
    }

    private void Update()
    {
        if (!_hasRestState)
            return;

        float deltaTime = Time.deltaTime;
        _playerBlend = Mathf.MoveTowards(_playerBlend, IsPlayerOnBridge ? 1f : 0f, deltaTime / PlayerBlendTime);

        float amplitude = Mathf.Lerp(idleAmplitude, playerAmplitude, _playerBlend);
        float frequency = Mathf.Lerp(idleFrequency, playerFrequency, _playerBlend);
        // The phases advance by frequency times time, so a change of frequency never jumps the wave.
        _wavePhase += 2f * Mathf.PI * frequency * deltaTime;

        float rockOffset = 0f;
        float rockTilt = 0f;
        if (wholeBridgeRock)
        {
            float rockAmplitude = Mathf.Lerp(idleRockAmplitude, playerRockAmplitude, _playerBlend);
            float rockFrequency = Mathf.Lerp(idleRockFrequency, playerRockFrequency, _playerBlend);
            _rockPhase += 2f * Mathf.PI * rockFrequency * deltaTime;
            float rock = Mathf.Sin(_rockPhase);
            rockOffset = rockAmplitude * rock;

            // The tilt reaches rockRotationDegrees at the strongest rock amplitude.
            float strongest = Mathf.Max(Mathf.Abs(idleRockAmplitude), Mathf.Abs(playerRockAmplitude));
            float share = strongest > 0f ? Mathf.Abs(rockAmplitude) / strongest : 0f;
            rockTilt = rockRotationDegrees * share * rock;
        }

        for (int i = 0; i < segments.Length && i < _segmentRestPositions.Length; i++)
        {
            if (segments[i] == null)
                continue;

            float position = segments.Length > 1 ? (float)i / (segments.Length - 1) : 0.5f;
            float offset = GetOffset(position, amplitude, rockOffset);
            segments[i].localPosition = _segmentRestPositions[i] + _swayDirection * offset;
            segments[i].localRotation = _segmentRestRotations[i] * Quaternion.Euler(0f, 0f, rockTilt);
        }

        for (int i = 0; i < visualSegments.Length && i < _visualRestPositions.Length; i++)
        {
            SwaySegment segment = visualSegments[i];
            if (segment == null || segment.transform == null)
                continue;

            float offset = GetOffset(segment.normalizedPosition, amplitude, rockOffset) * segment.amplitudeMultiplier;
            segment.transform.localPosition = _visualRestPositions[i] + _swayDirection * offset;
            segment.transform.localRotation = _visualRestRotations[i] * Quaternion.Euler(0f, 0f, rockTilt * segment.rotationMultiplier);
        }
    }

    /// <summary>
    /// Back to the rest pose, so a disabled or removed sway leaves the bridge straight.
    /// </summary>
    private void OnDisable()
    {
        if (!_hasRestState)
            return;

        for (int i = 0; i < segments.Length && i < _segmentRestPositions.Length; i++)
        {
            if (segments[i] == null)
                continue;
            segments[i].localPosition = _segmentRestPositions[i];
            segments[i].localRotation = _segmentRestRotations[i];
        }

        for (int i = 0; i < visualSegments.Length && i < _visualRestPositions.Length; i++)
        {
            Transform target = visualSegments[i]?.transform;
            if (target == null)
                continue;
            target.localPosition = _visualRestPositions[i];
            target.localRotation = _visualRestRotations[i];
        }
    }

    /// <summary>
    /// Sideways offset at a point of the span (0 start, 1 end): the travelling wave plus the rock,
    /// both scaled by sin(position·π) so the anchors stay still.
    /// </summary>
    private float GetOffset(float position, float amplitude, float rockOffset)
    {
        float envelope = Mathf.Sin(Mathf.Clamp01(position) * Mathf.PI);
        float wave = Mathf.Sin(_wavePhase - 2f * Mathf.PI * waveCycles * position);
        return envelope * (amplitude * wave + rockOffset);
    }

    private Vector3 ComputeSwayDirection()
    {
        Transform first = null;
        Transform last = null;
        int firstIndex = -1;
        int lastIndex = -1;
        for (int i = 0; i < segments.Length; i++)
        {
            if (segments[i] == null)
                continue;
            if (first == null)
            {
                first = segments[i];
                firstIndex = i;
            }
            last = segments[i];
            lastIndex = i;
        }

        if (first == null || firstIndex == lastIndex)
            return Vector3.up;

        Vector3 span = _segmentRestPositions[lastIndex] - _segmentRestPositions[firstIndex];
        span.z = 0f;
        if (span.sqrMagnitude < 0.000001f)
            return Vector3.up;

        span.Normalize();
        return new Vector3(-span.y, span.x, 0f);
    }
}
