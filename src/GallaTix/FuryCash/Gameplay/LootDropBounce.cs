/*
 * Animates a freshly dropped loot item: it slides outward in a given or random direction, hops in
 * shrinking arcs and comes to rest, with its flat movement stopped short by colliders on a chosen
 * mask. PlayDrop caches the sibling pickup and attraction components and starts one coroutine.
 * That coroutine switches pickup off, pushes the item out of any collider it spawned in, runs the
 * slide and bounce frame by frame, then switches pickup back on after an extra wait. Attraction
 * components on the object are told to hold their motion for the animation and their attraction a
 * little longer.
 */
using System.Collections;
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    [DisallowMultipleComponent]
    public class LootDropBounce : MonoBehaviour
    {
        [Header("Scatter")]
        [SerializeField] private float minScatterDistance = 0.35f;
        [SerializeField] private float maxScatterDistance = 0.75f;
        [SerializeField] private float scatterDuration = 0.22f;

        [Header("Bounce")]
        [SerializeField] private int bounceCount = 2;
        [SerializeField] private float bounceHeight = 0.2f;
        [SerializeField] private float settleDuration = 0.35f;

        [Header("Collision")]
        [SerializeField] private LayerMask collisionMask;
        [SerializeField] private float collisionSkin = 0.02f;
        [SerializeField] private int overlapProbeSteps = 12;

        [Header("Pickup Lock")]
        [SerializeField] private float pickupLockDuration = 0.75f;
        [SerializeField] private float attractionLockDuration = 1f;

        private ItemPicker[] _itemPickers;
        private PickableItem[] _pickableItems;
        private CollectableFloatAttract[] _floatAttractors;
        private Collider2D _movementCollider;
        private Coroutine _animationRoutine;
        private ContactFilter2D _collisionFilter;
        /// <summary>
        /// Shared by every instance to avoid allocating per query; casts and overlaps report at
        /// most eight colliders each.
        /// </summary>
        private static readonly RaycastHit2D[] CastResults = new RaycastHit2D[8];
        private static readonly Collider2D[] OverlapResults = new Collider2D[8];

        /// <summary>
        /// False from the start of a drop until the pickup components are switched back on after
        /// the lock wait.
        /// </summary>
        public bool IsPickupUnlocked { get; private set; } = true;

        public void PlayDrop(Vector2 direction)
        {
            PlayDrop(direction, minScatterDistance, maxScatterDistance);
        }

        /// <summary>
        /// Passing one value as both bounds makes the scatter distance fixed.
        /// </summary>
        public void PlayDrop(Vector2 direction, float scatterDistance)
        {
            PlayDrop(direction, scatterDistance, scatterDistance);
        }

        public void PlayDrop(Vector2 direction, float minDistance, float maxDistance)
        {
            // Restarting mid-drop stops the old routine; the new one keeps pickup off and switches
            // it back on when it finishes.
            if (_animationRoutine != null)
            {
                StopCoroutine(_animationRoutine);
            }

            CacheComponents();
            _animationRoutine = StartCoroutine(PlayDropRoutine(direction, minDistance, maxDistance));
        }

        private IEnumerator PlayDropRoutine(Vector2 direction, float minDistance, float maxDistance)
        {
            IsPickupUnlocked = false;
            SetPickupEnabled(false);
            RefreshCollisionFilter();

            Vector3 startPosition = transform.position;
            // Near-zero directions get a random one; the zero check below covers a zero-length
            // random sample.
            Vector2 scatterDirection = direction.sqrMagnitude > 0.0001f
                ? direction.normalized
                : Random.insideUnitCircle.normalized;

            if (scatterDirection == Vector2.zero)
            {
                scatterDirection = Vector2.right;
            }

            startPosition = ResolveInitialOverlap(startPosition, scatterDirection);
            Vector3 currentFlatPosition = startPosition;
            transform.position = currentFlatPosition;

            // Swapped bounds are put in order and negatives become zero, so min 0.8 with max 0.4
            // picks from 0.4 to 0.8.
            float clampedMinDistance = Mathf.Max(0f, Mathf.Min(minDistance, maxDistance));
            float clampedMaxDistance = Mathf.Max(0f, Mathf.Max(minDistance, maxDistance));
            float scatterDistance = Random.Range(clampedMinDistance, clampedMaxDistance);

            Vector3 endPosition = startPosition + (Vector3)(scatterDirection * scatterDistance);

            // With the defaults this is 0.22 + 0.35 = 0.57 seconds, and attraction stays locked
            // for 0.57 + 1 = 1.57 seconds.
            float totalDuration = Mathf.Max(0.01f, scatterDuration + settleDuration);
            LockMotion(totalDuration);
            LockAttraction(totalDuration + attractionLockDuration);

            float elapsed = 0f;

            while (elapsed < totalDuration)
            {
                elapsed += Time.deltaTime;

                // The slide completes after scatterDuration; the rest of the loop only plays out
                // the bounce. EaseOutCubic front-loads the slide, so halfway through it the item
                // has covered 87.5 percent of the distance.
                float scatterProgress = EaseOutCubic(
                    Mathf.Clamp01(elapsed / Mathf.Max(0.01f, scatterDuration)));
                Vector3 desiredFlatPosition = Vector3.LerpUnclamped(startPosition, endPosition, scatterProgress);
                // Collision is resolved on the flat path only, so the bounce offset added below
                // never takes part in the casts.
                currentFlatPosition = MoveWithCollision(currentFlatPosition, desiredFlatPosition);

                float normalizedTime = Mathf.Clamp01(elapsed / totalDuration);
                float decay = 1f - normalizedTime;
                // The absolute sine gives bounceCount arches over the whole duration, shrunk
                // linearly to zero; with the defaults, a quarter of the way in the lift is 1 * 0.2
                // * 0.75 = 0.15.
                float bounce = Mathf.Abs(Mathf.Sin(normalizedTime * bounceCount * Mathf.PI)) * bounceHeight * decay;

                transform.position = new Vector3(currentFlatPosition.x, currentFlatPosition.y + bounce, startPosition.z);
                yield return null;
            }

            // A last collision-checked move toward the end point with no bounce offset, so the
            // item rests on its flat position.
            Vector3 resolvedFinalPosition = MoveWithCollision(
                currentFlatPosition,
                new Vector3(endPosition.x, endPosition.y, startPosition.z));
            transform.position = resolvedFinalPosition;

            // Pickup stays disabled for this extra time after landing.
            if (pickupLockDuration > 0f)
            {
                yield return new WaitForSeconds(pickupLockDuration);
            }

            SetPickupEnabled(true);
            IsPickupUnlocked = true;

            _animationRoutine = null;
        }

        private void CacheComponents()
        {
            _itemPickers = GetComponents<ItemPicker>();
            _pickableItems = GetComponents<PickableItem>();
            _floatAttractors = GetComponents<CollectableFloatAttract>();
            _movementCollider = GetComponent<Collider2D>();
            RefreshCollisionFilter();
        }

        private void LockAttraction(float duration)
        {
            if (_floatAttractors == null)
            {
                return;
            }

            for (int i = 0; i < _floatAttractors.Length; i++)
            {
                if (_floatAttractors[i] != null)
                {
                    // The attraction lock runs longer than the motion lock, covering the animation
                    // plus attractionLockDuration.
                    _floatAttractors[i].LockAttraction(duration);
                }
            }
        }

        private void LockMotion(float duration)
        {
            if (_floatAttractors == null)
            {
                return;
            }

            for (int i = 0; i < _floatAttractors.Length; i++)
            {
                if (_floatAttractors[i] != null)
                {
                    _floatAttractors[i].LockMotion(duration);
                }
            }
        }

        private void SetPickupEnabled(bool enabled)
        {
            if (_itemPickers != null)
            {
                for (int i = 0; i < _itemPickers.Length; i++)
                {
                    if (_itemPickers[i] != null)
                    {
                        // Disabling both picker and pickable components keeps the item from being
                        // collected while it is moving.
                        _itemPickers[i].enabled = enabled;
                    }
                }
            }

            if (_pickableItems != null)
            {
                for (int i = 0; i < _pickableItems.Length; i++)
                {
                    if (_pickableItems[i] != null)
                    {
                        _pickableItems[i].enabled = enabled;
                    }
                }
            }
        }

        /// <summary>
        /// An empty mask turns off collision handling, because both the overlap escape and the
        /// movement cast return early.
        /// </summary>
        private bool HasCollisionMask => collisionMask.value != 0;

        private static float EaseOutCubic(float t)
        {
            t = Mathf.Clamp01(t);
            float inverse = 1f - t;
            return 1f - (inverse * inverse * inverse);
        }

        private void RefreshCollisionFilter()
        {
            _collisionFilter = new ContactFilter2D
            {
                useLayerMask = HasCollisionMask,
                useTriggers = false
            };
            _collisionFilter.SetLayerMask(collisionMask);
        }

        private Vector3 ResolveInitialOverlap(Vector3 startPosition, Vector2 preferredDirection)
        {
            if (_movementCollider == null || !HasCollisionMask)
            {
                return startPosition;
            }

            // The transform is moved to each test spot because overlap queries use the collider's
            // actual pose. It is put back before returning so that only the caller sets the final
            // position.
            Vector3 originalPosition = transform.position;
            transform.position = startPosition;

            if (!HasBlockingOverlap())
            {
                transform.position = originalPosition;
                return startPosition;
            }

            // The search reaches at least the largest scatter distance; with the defaults, 0.75
            // over 12 steps gives distances of 0.0625, 0.125 and so on.
            float maxLiftDistance = Mathf.Max(
                maxScatterDistance,
                minScatterDistance,
                collisionSkin);
            Vector2 lateral = new Vector2(-preferredDirection.y, preferredDirection.x);
            // At each distance, straight ahead is tried first, then the two diagonals, the two
            // sides, and finally straight back.
            Vector2[] directions =
            {
                preferredDirection,
                (preferredDirection + lateral).normalized,
                (preferredDirection - lateral).normalized,
                lateral,
                -lateral,
                -preferredDirection
            };

            int steps = Mathf.Max(1, overlapProbeSteps);

            for (int step = 1; step <= steps; step++)
            {
                float distance = maxLiftDistance * step / steps;

                for (int directionIndex = 0; directionIndex < directions.Length; directionIndex++)
                {
                    Vector2 direction = directions[directionIndex];
                    if (direction == Vector2.zero)
                    {
                        continue;
                    }

                    Vector3 candidate = startPosition + (Vector3)(direction * distance);
                    transform.position = candidate;

                    if (!HasBlockingOverlap())
                    {
                        transform.position = originalPosition;
                        return candidate;
                    }
                }
            }

            transform.position = originalPosition;
            // If every probe is blocked, the item stays where it spawned.
            return startPosition;
        }

        private Vector3 MoveWithCollision(Vector3 currentPosition, Vector3 desiredPosition)
        {
            if (_movementCollider == null || !HasCollisionMask)
            {
                return desiredPosition;
            }

            Vector2 movement = desiredPosition - currentPosition;
            float distance = movement.magnitude;

            if (distance <= Mathf.Epsilon)
            {
                return desiredPosition;
            }

            Vector2 direction = movement / distance;
            // The collider's shape is cast one skin further than the move, so a collider just
            // beyond the target still stops it short.
            int hitCount = _movementCollider.Cast(
                direction,
                _collisionFilter,
                CastResults,
                distance + collisionSkin);

            if (hitCount <= 0)
            {
                return desiredPosition;
            }

            float allowedDistance = distance;

            for (int i = 0; i < hitCount; i++)
            {
                if (CastResults[i].collider == null)
                {
                    continue;
                }

                // Each hit allows travel up to one skin before it: moving 0.1 toward a hit at 0.05
                // with skin 0.02 allows 0.03.
                float hitDistance = Mathf.Max(0f, CastResults[i].distance - collisionSkin);
                allowedDistance = Mathf.Min(allowedDistance, hitDistance);
            }

            if (allowedDistance <= 0f)
            {
                // When already within a skin of a collider, the item stays put for this frame.
                return currentPosition;
            }

            return currentPosition + (Vector3)(direction * allowedDistance);
        }

        private bool HasBlockingOverlap()
        {
            if (_movementCollider == null)
            {
                return false;
            }

            // Transform changes made earlier in this frame are pushed to physics first; otherwise
            // the overlap test would use the collider's old pose.
            Physics2D.SyncTransforms();
            int overlapCount = _movementCollider.OverlapCollider(_collisionFilter, OverlapResults);

            for (int i = 0; i < overlapCount; i++)
            {
                if (OverlapResults[i] != null)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
