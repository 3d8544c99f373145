/*
 * Simulates a hanging rope from an anchor Transform to a boat Transform as a chain of points, and
 * draws it through a LineRenderer. LateUpdate advances the simulation in fixed steps. Each step
 * pins the anchor end, eases the far end toward the boat, moves the inner points by damped Verlet
 * integration with gravity, and then pulls neighbouring points back to one segment length.
 * InitializeRope rebuilds the point arrays and the segment length. It runs on Awake, on OnEnable
 * and, during play, on every inspector change.
 */
using UnityEngine;

namespace _16BitRemnants.Scripts.RopeAnchor
{
    [RequireComponent(typeof(LineRenderer))]
    public class SimpleAnchoredRope2D : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Transform anchorPoint;
        [SerializeField] private Transform boatPoint;

        [Header("Shape")]
        [SerializeField] private int segmentCount = 6;
        [SerializeField] private float ropeLength = 1.8f;
        [SerializeField] private float slack = 0.3f;
        [SerializeField] private float gravity = 12f;
        [SerializeField] private int solverIterations = 6;

        [Header("Motion")]
        [SerializeField] private float followStrength = 14f;
        [SerializeField] private float velocityDamping = 0.985f;
        [SerializeField] private float simulationRate = 30f;

        [Header("Pixel Snap")]
        [SerializeField] private bool snapToPixelGrid = true;
        [SerializeField] private float pixelsPerUnit = 16f;
        [SerializeField] private LineRenderer lineRenderer;

        /// <summary>
        /// Each point's velocity is implied by the gap between its current and previous position,
        /// so both arrays must keep the same length.
        /// </summary>
        private Vector3[] _currentPositions;
        private Vector3[] _previousPositions;
        /// <summary>
        /// Set only by InitializeRope, so moving the ends apart later does not change it.
        /// </summary>
        private float _segmentLength;
        private float _simulationTimer;

        private void Awake()
        {
            if (lineRenderer == null)
            {
                lineRenderer = GetComponent<LineRenderer>();
            }

            InitializeRope();
        }

        private void OnEnable()
        {
            InitializeRope();
        }

        private void LateUpdate()
        {
            if (anchorPoint == null || boatPoint == null || lineRenderer == null)
            {
                return;
            }

            // With simulationRate 30 a step is about 0.0333 s. A 0.05 s frame runs one step and
            // carries about 0.0167 s into the next frame, while a long frame runs as many steps as
            // fit.
            float fixedStep = 1f / Mathf.Max(simulationRate, 1f);
            _simulationTimer += Time.deltaTime;

            while (_simulationTimer >= fixedStep)
            {
                Simulate(fixedStep);
                _simulationTimer -= fixedStep;
            }

            Render();
        }

        private void InitializeRope()
        {
            int pointCount = Mathf.Max(2, segmentCount + 1);
            _currentPositions = new Vector3[pointCount];
            _previousPositions = new Vector3[pointCount];

            Vector3 anchorPosition = anchorPoint != null ? anchorPoint.position : transform.position;
            Vector3 boatPosition = boatPoint != null ? boatPoint.position : transform.position;
            // The rope is never shorter than ropeLength. Anchor and boat 1.0 apart with slack 0.3
            // give 1.3, so 1.8 is used, and 6 segments make each one 0.3 long.
            float startDistance = Mathf.Max(Vector3.Distance(anchorPosition, boatPosition) + slack, ropeLength);
            _segmentLength = startDistance / (pointCount - 1);

            for (int pointIndex = 0; pointIndex < pointCount; pointIndex++)
            {
                float normalizedPosition = pointIndex / (float)(pointCount - 1);
                Vector3 worldPoint = Vector3.Lerp(anchorPosition, boatPosition, normalizedPosition);
                // The sine sag is zero at both ends and equal to slack at the middle.
                worldPoint.y -= Mathf.Sin(normalizedPosition * Mathf.PI) * slack;

                _currentPositions[pointIndex] = worldPoint;
                _previousPositions[pointIndex] = worldPoint;
            }

            if (lineRenderer != null)
            {
                lineRenderer.positionCount = pointCount;
            }
        }

        private void Simulate(float deltaTime)
        {
            if (_currentPositions == null || _currentPositions.Length < 2)
            {
                return;
            }

            Vector3 anchorPosition = anchorPoint.position;
            Vector3 boatPosition = boatPoint.position;
            _currentPositions[0] = anchorPosition;
            _previousPositions[0] = anchorPosition;

            int lastPointIndex = _currentPositions.Length - 1;
            // The easing factor depends on the step length: followStrength 14 and a 1/30 s step
            // give 1 - e^-0.467, about 0.37, so the end moves roughly 37% of the way to the boat
            // per step.
            Vector3 targetPosition = Vector3.Lerp(_currentPositions[lastPointIndex], boatPosition, 1f - Mathf.Exp(-followStrength * deltaTime));
            _currentPositions[lastPointIndex] = targetPosition;
            // Matching previous to current gives both ends zero velocity.
            _previousPositions[lastPointIndex] = targetPosition;

            // Gravity enters as a Verlet displacement of g·dt²: 12 × (1/30)² is about 0.0133 units
            // per step.
            Vector3 gravityOffset = Vector3.down * gravity * deltaTime * deltaTime;

            for (int pointIndex = 1; pointIndex < lastPointIndex; pointIndex++)
            {
                Vector3 position = _currentPositions[pointIndex];
                Vector3 velocity = (position - _previousPositions[pointIndex]) * velocityDamping;
                Vector3 nextPosition = position + velocity + gravityOffset;

                _previousPositions[pointIndex] = position;
                _currentPositions[pointIndex] = nextPosition;
            }

            for (int solveStep = 0; solveStep < solverIterations; solveStep++)
            {
                // The ends are re-pinned before each pass, so every pass of corrections starts
                // from the fixed endpoints.
                _currentPositions[0] = anchorPosition;
                _currentPositions[lastPointIndex] = targetPosition;

                for (int segmentIndex = 0; segmentIndex < lastPointIndex; segmentIndex++)
                {
                    Vector3 pointA = _currentPositions[segmentIndex];
                    Vector3 pointB = _currentPositions[segmentIndex + 1];
                    Vector3 difference = pointB - pointA;
                    float distance = difference.magnitude;

                    // Near-coincident points are skipped, because normalising their difference
                    // would divide by almost zero.
                    if (distance <= 0.0001f)
                    {
                        continue;
                    }

                    // A positive error means the segment is too long, so the correction pulls its
                    // points together; a negative error pushes them apart.
                    float error = distance - _segmentLength;
                    Vector3 correction = (difference / distance) * error;

                    // The first and last segments move only their inner point, by the full
                    // correction, since their outer point is pinned. Inner segments split the
                    // correction half and half.
                    if (segmentIndex == 0)
                    {
                        _currentPositions[segmentIndex + 1] -= correction;
                        continue;
                    }

                    if (segmentIndex + 1 == lastPointIndex)
                    {
                        _currentPositions[segmentIndex] += correction;
                        continue;
                    }

                    _currentPositions[segmentIndex] += correction * 0.5f;
                    _currentPositions[segmentIndex + 1] -= correction * 0.5f;
                }
            }
        }

        private void Render()
        {
            if (_currentPositions == null || lineRenderer == null)
            {
                return;
            }

            for (int pointIndex = 0; pointIndex < _currentPositions.Length; pointIndex++)
            {
                Vector3 renderedPoint = _currentPositions[pointIndex];

                // Snapping changes only the drawn points, not the simulation. With 16 pixels per
                // unit, x = 1.03 becomes round(16.48) / 16 = 1.0.
                if (snapToPixelGrid && pixelsPerUnit > 0f)
                {
                    renderedPoint.x = Mathf.Round(renderedPoint.x * pixelsPerUnit) / pixelsPerUnit;
                    renderedPoint.y = Mathf.Round(renderedPoint.y * pixelsPerUnit) / pixelsPerUnit;
                }

                lineRenderer.SetPosition(pointIndex, renderedPoint);
            }
        }

        private void OnValidate()
        {
            segmentCount = Mathf.Max(1, segmentCount);
            ropeLength = Mathf.Max(0.1f, ropeLength);
            slack = Mathf.Max(0f, slack);
            solverIterations = Mathf.Max(1, solverIterations);
            simulationRate = Mathf.Max(1f, simulationRate);

            if (lineRenderer == null)
            {
                lineRenderer = GetComponent<LineRenderer>();
            }

            // Outside play mode only the clamps apply; in play mode the rope restarts from its
            // initial shape.
            if (Application.isPlaying)
            {
                InitializeRope();
            }
        }
    }
}
