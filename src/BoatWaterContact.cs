/*
 * Finds where a moving hull touches water and sends those spots to a BoatRippleEmitter as
 * staggered bursts. Each Update first emits any queued ripples that are due. It then measures the
 * sampled transform's speed and checks three thresholds: speed, time since the last burst, and
 * distance from the last burst position. Once all three pass, it gathers anchors and queues a new
 * burst. Anchors come from walking the hull sprite's physics outline in world space and keeping
 * samples inside nearby water colliders and the optional mask. The ordered samples are split into
 * runs at large gaps, and a few evenly spread points are taken from each run.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatWaterContact : MonoBehaviour
{
    [Header("Water Detection")]
    [SerializeField]
    private LayerMask waterLayers = 1 << 4;

    [SerializeField]
    private bool includeTriggers = true;

    [SerializeField, Min(0.02f)]
    private float outlineSampleSpacing = 0.14f;

    [Header("Emission")]
    [SerializeField, Min(0f)]
    private float minDistanceBetweenRipples = 0.35f;

    [SerializeField, Min(0.01f)]
    private float burstInterval = 0.2f;

    [SerializeField, Min(0f)]
    private float minSpeedToEmit = 0.025f;

    [SerializeField, Min(0.05f)]
    private float anchorSpacing = 0.6f;

    [SerializeField, Min(1)]
    private int maxAnchorsPerSegment = 4;

    [SerializeField]
    private Vector2 anchorDelayRange = new Vector2(0.04f, 0.14f);

    [SerializeField, Min(1f)]
    private float segmentGapMultiplier = 2.4f;

    /// <summary>
    /// Buffer for the non-allocating overlap query. Only the first 64 hits of a query are read.
    /// </summary>
    private readonly Collider2D[] _overlapBuffer = new Collider2D[64];
    private readonly List<Collider2D> _waterColliders = new List<Collider2D>();
    private readonly List<Vector2> _shapeBuffer = new List<Vector2>();
    private readonly List<Vector3> _contactPoints = new List<Vector3>();
    private readonly List<Vector3> _emissionAnchors = new List<Vector3>();
    private readonly List<ScheduledEmission> _scheduledEmissions = new List<ScheduledEmission>();
    /// <summary>
    /// Negative infinity lets the first burst pass the interval check at once.
    /// </summary>
    private float _lastEmitTime = float.NegativeInfinity;

    [Header("References")]
    [SerializeField]
    private BoatRippleEmitter rippleEmitter;

    [SerializeField]
    private SpriteRenderer hullSprite;

    [SerializeField]
    private Transform movementSample;

    [SerializeField]
    private Collider2D contactMask;

    private Vector3 _lastMovementPosition;
    private Vector3 _lastEmitPosition;

    private void Awake()
    {
        if (rippleEmitter == null)
        {
            rippleEmitter = GetComponent<BoatRippleEmitter>();
        }

        if (hullSprite == null)
        {
            hullSprite = GetComponent<SpriteRenderer>();
        }

        if (movementSample == null)
        {
            movementSample = transform;
        }

        // Both positions start at the object's start position. The first frame's speed is measured
        // from there, and the first burst waits until the object has moved
        // minDistanceBetweenRipples away from it.
        Vector3 initial = movementSample.position;
        _lastMovementPosition = initial;
        _lastEmitPosition = initial;
    }

    private void Update()
    {
        if (!Application.isPlaying || rippleEmitter == null)
        {
            return;
        }

        // Flushing before the checks lets queued ripples keep firing on frames where no new burst
        // is allowed.
        FlushScheduledEmissions();

        Vector3 position = (movementSample != null) ? movementSample.position : transform.position;
        float dt = Mathf.Max(Time.deltaTime, 0.0001f);
        float speed = (position - _lastMovementPosition).magnitude / dt;
        _lastMovementPosition = position;

        if (speed < minSpeedToEmit)
        {
            return;
        }

        if (Time.time < _lastEmitTime + burstInterval)
        {
            return;
        }

        // Compared in 2D, so Z is ignored.
        if (Vector2.Distance(position, _lastEmitPosition) < minDistanceBetweenRipples)
        {
            return;
        }

        // Anchors are gathered only after the cheap checks pass, because gathering queries physics
        // and samples the whole outline.
        CollectEmissionAnchors(_emissionAnchors);
        if (_emissionAnchors.Count == 0)
        {
            return;
        }

        QueueEmissionBurst(_emissionAnchors);
        // The time and position are recorded only when a burst was actually queued.
        _lastEmitTime = Time.time;
        _lastEmitPosition = position;
    }

    public void CollectContactPoints(List<Vector3> results)
    {
        results.Clear();

        if (hullSprite == null || hullSprite.sprite == null)
        {
            return;
        }

        // Without a physics shape there is no outline to sample.
        if (hullSprite.sprite.GetPhysicsShapeCount() == 0)
        {
            return;
        }

        CollectWaterColliders(_waterColliders);
        if (_waterColliders.Count == 0)
        {
            return;
        }

        // Example: an edge 0.5 long with spacing 0.14 gets ceil(3.57) = 4 intervals, giving five
        // samples at t = 0, 0.25, 0.5, 0.75 and 1. The minimum gap between kept points is
        // max(0.07, 0.025) = 0.07.
        float sampleSpacing = Mathf.Max(0.02f, outlineSampleSpacing);
        float minPointDistance = Mathf.Max(sampleSpacing * 0.5f, 0.025f);
        float minPointDistanceSq = minPointDistance * minPointDistance;
        Sprite sprite = hullSprite.sprite;
        int shapeCount = sprite.GetPhysicsShapeCount();

        for (int shapeIndex = 0; shapeIndex < shapeCount; shapeIndex++)
        {
            _shapeBuffer.Clear();
            sprite.GetPhysicsShape(shapeIndex, _shapeBuffer);
            if (_shapeBuffer.Count < 2)
            {
                continue;
            }

            for (int pointIndex = 0; pointIndex < _shapeBuffer.Count; pointIndex++)
            {
                Vector3 startPoint = TransformHullPoint(_shapeBuffer[pointIndex]);
                // The modulo wraps the last vertex back to the first, so the polygon's closing
                // edge is sampled too.
                Vector3 endPoint = TransformHullPoint(_shapeBuffer[(pointIndex + 1) % _shapeBuffer.Count]);
                float edgeLength = Vector2.Distance(startPoint, endPoint);
                int sampleCount = Mathf.Max(1, Mathf.CeilToInt(edgeLength / sampleSpacing));

                // The inclusive bound samples both ends of each edge. The corner shared with the
                // next edge is then dropped as a near duplicate.
                for (int sampleIndex = 0; sampleIndex <= sampleCount; sampleIndex++)
                {
                    Vector3 candidate = Vector3.Lerp(startPoint, endPoint, sampleIndex / (float)sampleCount);
                    if (!PointInsideWater(candidate))
                    {
                        continue;
                    }

                    if (!PointInsideMask(candidate))
                    {
                        continue;
                    }

                    // Rejects a candidate that lies within minPointDistance of any kept point,
                    // including points from earlier shapes.
                    if (HasNearbyPoint(results, candidate, minPointDistanceSq))
                    {
                        continue;
                    }

                    results.Add(candidate);
                }
            }
        }
    }

    public BoatRippleEmitter RippleEmitter => rippleEmitter;

    public float PreviewBurstInterval => Mathf.Max(0.01f, burstInterval);

    public float OutlineSampleSpacing => Mathf.Max(0.02f, outlineSampleSpacing);

    public void CollectEmissionAnchors(List<Vector3> results)
    {
        results.Clear();

        CollectContactPoints(_contactPoints);
        if (_contactPoints.Count == 0)
        {
            return;
        }

        // Example with the defaults: max(0.6 × 2.4, 0.14 × 2.4) = 1.44, so neighbouring contact
        // points more than 1.44 apart start a new run.
        float breakDistance = Mathf.Max(anchorSpacing * segmentGapMultiplier, outlineSampleSpacing * segmentGapMultiplier);
        int segmentStart = 0;

        // Relies on the contact points being in outline order. Reaching the index one past the end
        // closes the last run.
        for (int index = 1; index <= _contactPoints.Count; index++)
        {
            bool endOfSegment = index == _contactPoints.Count;
            if (!endOfSegment)
            {
                float gap = Vector2.Distance(_contactPoints[index - 1], _contactPoints[index]);
                endOfSegment = gap > breakDistance;
            }

            if (endOfSegment)
            {
                AppendSegmentAnchors(_contactPoints, segmentStart, index - 1, results);
                segmentStart = index;
            }
        }
    }

    public void CollectWaterColliders(List<Collider2D> results)
    {
        results.Clear();

        if (hullSprite == null)
        {
            return;
        }

        Bounds bounds = hullSprite.bounds;
        // Expanding the sprite bounds by max(2 × spacing, 0.1), which is 0.28 by default, catches
        // water colliders just outside the hull.
        bounds.Expand(Mathf.Max(outlineSampleSpacing * 2f, 0.1f));

        ContactFilter2D contactFilter = new ContactFilter2D
        {
            useLayerMask = true,
            layerMask = waterLayers,
            useTriggers = includeTriggers
        };

        int count = Physics2D.OverlapBox(bounds.center, bounds.size, 0f, contactFilter, _overlapBuffer);

        for (int index = 0; index < count; index++)
        {
            Collider2D candidate = _overlapBuffer[index];
            if (candidate == null)
            {
                continue;
            }

            // Only box and polygon colliders are kept, and other collider types are skipped.
            if (!(candidate is BoxCollider2D) && !(candidate is PolygonCollider2D))
            {
                continue;
            }

            if (!includeTriggers && candidate.isTrigger)
            {
                continue;
            }

            // The Contains check keeps a collider from being listed twice.
            if (!results.Contains(candidate))
            {
                results.Add(candidate);
            }
        }
    }

    private Vector3 TransformHullPoint(Vector2 localPoint)
    {
        // Mirrors the sprite-space outline to match SpriteRenderer flipping before converting it
        // to world space. Flipping does not show up in the transform.
        if (hullSprite.flipX)
        {
            localPoint.x = -localPoint.x;
        }

        if (hullSprite.flipY)
        {
            localPoint.y = -localPoint.y;
        }

        return hullSprite.transform.TransformPoint(localPoint);
    }

    private bool PointInsideWater(Vector2 point)
    {
        for (int index = 0; index < _waterColliders.Count; index++)
        {
            Collider2D collider = _waterColliders[index];
            if (collider != null && collider.OverlapPoint(point))
            {
                return true;
            }
        }

        return false;
    }

    private bool PointInsideMask(Vector2 point)
    {
        // When no mask is assigned, every point is accepted.
        return contactMask == null || contactMask.OverlapPoint(point);
    }

    private void QueueEmissionBurst(List<Vector3> anchors)
    {
        float emitTime = Time.time;

        for (int index = 0; index < anchors.Count; index++)
        {
            // Delays add up, so anchors fire one after another. With the default range, the third
            // anchor fires between 0.12 and 0.42 seconds after the burst.
            emitTime += Random.Range(anchorDelayRange.x, anchorDelayRange.y);
            _scheduledEmissions.Add(new ScheduledEmission
            {
                Position = anchors[index],
                EmitTime = emitTime
            });
        }
    }

    private void FlushScheduledEmissions()
    {
        // Iterating backwards keeps RemoveAt from shifting entries that have not been visited yet.
        for (int index = _scheduledEmissions.Count - 1; index >= 0; index--)
        {
            if (_scheduledEmissions[index].EmitTime > Time.time)
            {
                continue;
            }

            rippleEmitter.Emit(_scheduledEmissions[index].Position);
            _scheduledEmissions.RemoveAt(index);
        }
    }

    private void AppendSegmentAnchors(List<Vector3> orderedPoints, int startIndex, int endIndex, List<Vector3> results)
    {
        int pointCount = endIndex - startIndex + 1;
        if (pointCount <= 0)
        {
            return;
        }

        float arcLength = 0f;
        for (int index = startIndex + 1; index <= endIndex; index++)
        {
            arcLength += Vector2.Distance(orderedPoints[index - 1], orderedPoints[index]);
        }

        // Example: a run 1.3 long gives floor(1.3 / 0.6) + 1 = 3 anchors, capped at
        // maxAnchorsPerSegment. A run 0.4 long gives one.
        int anchorCount = Mathf.Clamp(Mathf.FloorToInt(arcLength / Mathf.Max(anchorSpacing, 0.05f)) + 1, 1, maxAnchorsPerSegment);

        if (anchorCount == 1)
        {
            // A single anchor uses the middle point by index. A one-point run uses that point.
            int centerIndex = startIndex + (pointCount / 2);
            results.Add(orderedPoints[centerIndex]);
            return;
        }

        for (int anchorIndex = 0; anchorIndex < anchorCount; anchorIndex++)
        {
            float t = anchorIndex / (float)(anchorCount - 1);
            // Anchors are spread by index rather than by distance. A run from index 0 to 10 with
            // three anchors picks 0, 5 and 10.
            int sourceIndex = Mathf.RoundToInt(Mathf.Lerp(startIndex, endIndex, t));
            sourceIndex = Mathf.Clamp(sourceIndex, startIndex, endIndex);
            results.Add(orderedPoints[sourceIndex]);
        }
    }

    private static bool HasNearbyPoint(List<Vector3> points, Vector3 candidate, float minDistanceSq)
    {
        for (int index = 0; index < points.Count; index++)
        {
            if ((points[index] - candidate).sqrMagnitude <= minDistanceSq)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A pending ripple position and the Time.time at which it is due.
    /// </summary>
    private struct ScheduledEmission
    {
        public Vector3 Position;
        public float EmitTime;
    }
}
