// Stand-in for UnityEngine.Physics2D (Unity 2D physics): scene queries without a simulation. The colliders
// searched are the enabled Collider2D components on active objects of the loaded scenes; each is tested by its
// shape (points, circles) or its world bounds (boxes, rays), filtered by layer mask (bit 1 << layer) and by
// whether triggers are wanted.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        /// <summary>Whether queries without a ContactFilter2D report trigger colliders.</summary>
        public static bool queriesHitTriggers { get; set; } = true;

        /// <summary>Whether a ray that starts inside a collider reports it (at distance 0).</summary>
        public static bool queriesStartInColliders { get; set; } = true;

        /// <summary>Colliders read their transforms directly here, so there is nothing to sync.</summary>
        public static void SyncTransforms()
        {
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            foreach (var collider in Query(layerMask))
            {
                if (collider.ContainsPoint(point))
                {
                    return collider;
                }
            }
            return null;
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            var results = new List<Collider2D>();
            foreach (var collider in Query(layerMask))
            {
                if (collider.ContainsPoint(point))
                {
                    results.Add(collider);
                }
            }
            return results.ToArray();
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            foreach (var collider in Query(layerMask))
            {
                if (collider.OverlapsCircle(point, radius))
                {
                    return collider;
                }
            }
            return null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            var results = new List<Collider2D>();
            foreach (var collider in Query(layerMask))
            {
                if (collider.OverlapsCircle(point, radius))
                {
                    results.Add(collider);
                }
            }
            return results.ToArray();
        }

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            Bounds box = BoxBounds(point, size, angle);
            foreach (var collider in Query(layerMask))
            {
                if (Intersects2D(box, collider.bounds))
                {
                    return collider;
                }
            }
            return null;
        }

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            Bounds box = BoxBounds(point, size, angle);
            var results = new List<Collider2D>();
            foreach (var collider in Query(layerMask))
            {
                if (Intersects2D(box, collider.bounds))
                {
                    results.Add(collider);
                }
            }
            return results.ToArray();
        }

        /// <summary>Fills results with the colliders that pass the filter and touch the box; returns the count.</summary>
        public static int OverlapBox(Vector2 point, Vector2 size, float angle, ContactFilter2D contactFilter, Collider2D[] results)
        {
            Bounds box = BoxBounds(point, size, angle);
            int count = 0;
            foreach (var collider in LiveColliders())
            {
                if (count >= results.Length)
                {
                    break;
                }
                if (contactFilter.Accepts(collider) && Intersects2D(box, collider.bounds))
                {
                    results[count++] = collider;
                }
            }
            return count;
        }

        /// <summary>The nearest collider along the ray within distance. A zero direction tests the origin point
        /// only. A ray starting inside a collider hits it at distance 0 (queriesStartInColliders).</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = RaycastSorted(origin, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : default;
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastSorted(origin, direction, distance, layerMask).ToArray();
        }

        private static List<RaycastHit2D> RaycastSorted(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            bool hasDirection = direction.sqrMagnitude > 1e-12f;
            Vector2 dir = hasDirection ? direction.normalized : Vector2.zero;
            foreach (var collider in Query(layerMask))
            {
                if (collider.ContainsPoint(origin))
                {
                    if (queriesStartInColliders || !hasDirection)
                    {
                        hits.Add(new RaycastHit2D(collider, origin, hasDirection ? -dir : Vector2.zero, 0f, 0f, origin));
                    }
                    continue;
                }
                if (!hasDirection)
                {
                    continue;
                }
                Bounds b = collider.bounds;
                if (RayBox(origin, dir, new Vector2(b.min.x, b.min.y), new Vector2(b.max.x, b.max.y), out float t, out Vector2 normal) && t <= distance)
                {
                    Vector2 point = origin + dir * t;
                    float fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance;
                    hits.Add(new RaycastHit2D(collider, point, normal, t, fraction, point));
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        /// <summary>Live colliders that pass a layer mask and the queriesHitTriggers switch.</summary>
        private static IEnumerable<Collider2D> Query(int layerMask)
        {
            foreach (var collider in LiveColliders())
            {
                if (collider.isTrigger && !queriesHitTriggers)
                {
                    continue;
                }
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                yield return collider;
            }
        }

        /// <summary>Enabled colliders on active objects of the loaded scenes (prefabs left out).</summary>
        internal static List<Collider2D> LiveColliders()
        {
            var results = new List<Collider2D>();
            foreach (var obj in Engine.FindObjects(typeof(Collider2D), false))
            {
                var collider = (Collider2D)obj;
                if (collider.enabled)
                {
                    results.Add(collider);
                }
            }
            return results;
        }

        internal static bool IsLive(Collider2D collider)
        {
            return collider != null && collider.isActiveAndEnabled && !Engine.IsAsset(collider.gameObject);
        }

        /// <summary>Whether two boxes overlap in x and y (z is ignored).</summary>
        internal static bool Intersects2D(Bounds a, Bounds b)
        {
            return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y;
        }

        /// <summary>Axis-aligned box around a box of the given size turned by angle degrees.</summary>
        private static Bounds BoxBounds(Vector2 centre, Vector2 size, float angle)
        {
            float radians = angle * Mathf.Deg2Rad;
            float c = Mathf.Abs(Mathf.Cos(radians));
            float s = Mathf.Abs(Mathf.Sin(radians));
            float w = size.x * c + size.y * s;
            float h = size.x * s + size.y * c;
            return new Bounds(new Vector3(centre.x, centre.y, 0f), new Vector3(w, h, 0f));
        }

        /// <summary>Slab test of a ray (unit direction) against a box; gives the entry distance and the face
        /// normal. A ray starting inside the box does not count.</summary>
        internal static bool RayBox(Vector2 origin, Vector2 dir, Vector2 min, Vector2 max, out float distance, out Vector2 normal)
        {
            distance = 0f;
            normal = Vector2.zero;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            Vector2 entryNormal = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y;
                float d = axis == 0 ? dir.x : dir.y;
                float lo = axis == 0 ? min.x : min.y;
                float hi = axis == 0 ? max.x : max.y;
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - o) / d;
                float t2 = (hi - o) / d;
                float sign = -1f;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                    sign = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    entryNormal = axis == 0 ? new Vector2(sign, 0f) : new Vector2(0f, sign);
                }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (tMin < 0f || float.IsNegativeInfinity(tMin))
            {
                return false;
            }
            distance = tMin;
            normal = entryNormal;
            return true;
        }
    }
}
