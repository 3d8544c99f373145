// Stand-in for UnityEngine.EdgeCollider2D (Unity 2D physics): a line through local points, thickened by
// edgeRadius.
using System.Collections.Generic;

namespace UnityEngine
{
    public class EdgeCollider2D : Collider2D
    {
        public float edgeRadius { get; set; }

        public Vector2[] points { get; set; } = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        private float WorldEdgeRadius => edgeRadius * WorldRadiusScale;

        internal override void CollectWorldOutline(List<Vector2> outline)
        {
            Vector2 r = new Vector2(WorldEdgeRadius, WorldEdgeRadius);
            foreach (var p in points)
            {
                Vector2 world = transform.TransformPoint(p);
                outline.Add(world - r);
                outline.Add(world + r);
            }
        }

        internal override bool ContainsPoint(Vector2 point)
        {
            return DistanceTo(point) <= WorldEdgeRadius + 1e-5f;
        }

        internal override bool OverlapsCircle(Vector2 centre, float radius)
        {
            return DistanceTo(centre) <= WorldEdgeRadius + radius;
        }

        /// <summary>Distance from a world point to the nearest segment of the line.</summary>
        private float DistanceTo(Vector2 point)
        {
            float best = ((Vector2)transform.TransformPoint(points[0]) - point).magnitude;
            for (int i = 1; i < points.Length; i++)
            {
                Vector2 a = transform.TransformPoint(points[i - 1]);
                Vector2 b = transform.TransformPoint(points[i]);
                Vector2 ab = b - a;
                float len = ab.sqrMagnitude;
                float t = len > 0f ? Mathf.Clamp01(Vector2.Dot(point - a, ab) / len) : 0f;
                best = Mathf.Min(best, (a + ab * t - point).magnitude);
            }
            return best;
        }
    }
}
