// Stand-in for UnityEngine.Physics2D (Unity 2D physics): scene queries without a simulation. The colliders
// searched are the enabled Collider2D components on active objects of the loaded scenes; each is tested by its
// shape (points, circles) or its world bounds (boxes, rays), filtered by layer mask (bit 1 << layer) or by a
// ContactFilter2D.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        /// <summary>Every layer but Ignore Raycast (layer 2).</summary>
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>Colliders read their transforms directly here, so there is nothing to sync.</summary>
        public static void SyncTransforms()
        {
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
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
        /// only. A ray starting inside a collider hits it at distance 0.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            bool hasDirection = direction.sqrMagnitude > 1e-12f;
            Vector2 dir = hasDirection ? direction.normalized : Vector2.zero;
            RaycastHit2D nearest = default;
            foreach (var collider in Query(layerMask))
            {
                float t;
                if (collider.ContainsPoint(origin))
                {
                    t = 0f;
                }
                else
                {
                    Bounds b = collider.bounds;
                    if (!hasDirection || !RayBox(origin, dir, new Vector2(b.min.x, b.min.y), new Vector2(b.max.x, b.max.y), out t) || t > distance)
                    {
                        continue;
                    }
                }
                if (nearest.collider == null || t < nearest.distance)
                {
                    nearest = new RaycastHit2D(collider, t);
                }
            }
            return nearest;
        }

        /// <summary>Live colliders on the layers of the mask.</summary>
        private static IEnumerable<Collider2D> Query(int layerMask)
        {
            foreach (var collider in LiveColliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) != 0)
                {
                    yield return collider;
                }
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

        /// <summary>Slab test of a ray (unit direction) against a box; gives the entry distance. A ray starting
        /// inside the box does not count.</summary>
        internal static bool RayBox(Vector2 origin, Vector2 dir, Vector2 min, Vector2 max, out float distance)
        {
            distance = 0f;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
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
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                }
                tMin = Mathf.Max(tMin, t1);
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
            return true;
        }
    }
}
