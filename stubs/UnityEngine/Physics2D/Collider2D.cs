// Stand-in for UnityEngine.Collider2D (Unity 2D physics): a shape on a GameObject. Nothing is simulated; the
// shape gives world bounds (from the transform position, rotation and lossyScale) that the overlap, touch,
// cast and raycast queries of Physics2D test.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        /// <summary>The Rigidbody2D on this object or the nearest parent that has one.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var body = t.gameObject.GetComponent<Rigidbody2D>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        /// <summary>World-space axis-aligned box around the shape.</summary>
        public Bounds bounds
        {
            get
            {
                var points = new List<Vector2>();
                CollectWorldOutline(points);
                Vector2 min = points[0];
                Vector2 max = points[0];
                foreach (var p in points)
                {
                    min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
                    max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
                }
                var result = new Bounds();
                result.SetMinMax(new Vector3(min.x, min.y, transform.position.z), new Vector3(max.x, max.y, transform.position.z));
                return result;
            }
        }

        /// <summary>Whether the world point lies inside the shape.</summary>
        public bool OverlapPoint(Vector2 point)
        {
            return ContainsPoint(point);
        }

        /// <summary>Whether both colliders are enabled on active objects and their bounds intersect.</summary>
        public bool IsTouching(Collider2D collider)
        {
            if (collider == null || collider == this || !isActiveAndEnabled || !collider.isActiveAndEnabled
                || Engine.IsAsset(gameObject) || Engine.IsAsset(collider.gameObject))
            {
                return false;
            }
            return Physics2D.Intersects2D(bounds, collider.bounds);
        }

        /// <summary>Fills results with the live colliders (other than this one) that pass the filter and
        /// whose bounds intersect this collider's bounds; returns how many were written.</summary>
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            Bounds own = bounds;
            int count = 0;
            foreach (var other in Physics2D.LiveColliders())
            {
                if (count >= results.Length)
                {
                    break;
                }
                if (other == this || !contactFilter.Accepts(other) || !Physics2D.Intersects2D(own, other.bounds))
                {
                    continue;
                }
                results[count++] = other;
            }
            return count;
        }

        /// <summary>Sweeps this collider's bounds along direction for up to distance and fills results with
        /// the colliders hit, nearest first. Colliders that already overlap at the start, this collider and
        /// colliders on the same Rigidbody2D are left out.</summary>
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance)
        {
            if (direction.sqrMagnitude < 1e-12f)
            {
                return 0;
            }
            Vector2 dir = direction.normalized;
            Bounds own = bounds;
            Vector2 half = new Vector2(own.extents.x, own.extents.y);
            Vector2 origin = new Vector2(own.center.x, own.center.y);
            Rigidbody2D ownBody = attachedRigidbody;
            var hits = new List<RaycastHit2D>();
            foreach (var other in Physics2D.LiveColliders())
            {
                if (other == this || !contactFilter.Accepts(other))
                {
                    continue;
                }
                if (ownBody != null && other.attachedRigidbody == ownBody)
                {
                    continue;
                }
                Bounds target = other.bounds;
                if (Physics2D.Intersects2D(own, target))
                {
                    continue;
                }
                // Sweeping a box against a box is a ray from the centre against the target grown by the half size.
                Vector2 min = new Vector2(target.min.x - half.x, target.min.y - half.y);
                Vector2 max = new Vector2(target.max.x + half.x, target.max.y + half.y);
                if (Physics2D.RayBox(origin, dir, min, max, out float t) && t <= distance)
                {
                    hits.Add(new RaycastHit2D(other, t));
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int count = Mathf.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++)
            {
                results[i] = hits[i];
            }
            return count;
        }

        /// <summary>Adds world points whose bounding box is the shape's. A bare collider is a point at its
        /// object.</summary>
        internal virtual void CollectWorldOutline(List<Vector2> points)
        {
            points.Add(transform.position);
        }

        /// <summary>Exact point test of the shape; the base tests the bounds.</summary>
        internal virtual bool ContainsPoint(Vector2 point)
        {
            Bounds b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }

        /// <summary>Whether a world circle touches the shape; the base tests the bounds.</summary>
        internal virtual bool OverlapsCircle(Vector2 centre, float radius)
        {
            Bounds b = bounds;
            float x = Mathf.Clamp(centre.x, b.min.x, b.max.x);
            float y = Mathf.Clamp(centre.y, b.min.y, b.max.y);
            float dx = centre.x - x;
            float dy = centre.y - y;
            return dx * dx + dy * dy <= radius * radius;
        }

        /// <summary>The larger of the absolute x/y world scales, used for radii.</summary>
        internal float WorldRadiusScale
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            }
        }
    }
}
