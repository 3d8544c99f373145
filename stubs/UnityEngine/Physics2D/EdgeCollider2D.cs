// Stand-in for UnityEngine.EdgeCollider2D (Unity 2D physics): a line through local points, thickened by
// edgeRadius.
using System.Collections.Generic;

namespace UnityEngine
{
    public class EdgeCollider2D : Collider2D
    {
        private Vector2[] _points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public float edgeRadius { get; set; }

        public Vector2[] points
        {
            get { return (Vector2[])_points.Clone(); }
            set { _points = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public int pointCount => _points.Length;

        internal override float CollectWorldOutline(List<Vector2> points)
        {
            foreach (var p in _points)
            {
                points.Add(WorldPoint(p));
            }
            return edgeRadius * WorldRadiusScale;
        }

        internal override bool ContainsPoint(Vector2 point)
        {
            return DistanceTo(point) <= edgeRadius * WorldRadiusScale + 1e-5f;
        }

        internal override bool OverlapsCircle(Vector2 centre, float radius)
        {
            return DistanceTo(centre) <= edgeRadius * WorldRadiusScale + radius;
        }

        private float DistanceTo(Vector2 point)
        {
            if (_points.Length == 0)
            {
                return float.PositiveInfinity;
            }
            float best = (WorldPoint(_points[0]) - point).magnitude;
            for (int i = 1; i < _points.Length; i++)
            {
                Vector2 a = WorldPoint(_points[i - 1]);
                Vector2 b = WorldPoint(_points[i]);
                Vector2 ab = b - a;
                float len = ab.sqrMagnitude;
                float t = len > 0f ? Mathf.Clamp01(Vector2.Dot(point - a, ab) / len) : 0f;
                best = Mathf.Min(best, (a + ab * t - point).magnitude);
            }
            return best;
        }
    }
}
