// Stand-in for UnityEngine.CircleCollider2D (Unity 2D physics): a circle of the given radius around the object,
// the radius scaled by the larger of the transform's x/y scales.
using System.Collections.Generic;

namespace UnityEngine
{
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        private Vector2 WorldCentre => transform.position;

        private float WorldRadius => Mathf.Abs(radius) * WorldRadiusScale;

        internal override void CollectWorldOutline(List<Vector2> points)
        {
            Vector2 r = new Vector2(WorldRadius, WorldRadius);
            points.Add(WorldCentre - r);
            points.Add(WorldCentre + r);
        }

        internal override bool ContainsPoint(Vector2 point)
        {
            float r = WorldRadius;
            return (point - WorldCentre).sqrMagnitude <= r * r + 1e-6f;
        }

        internal override bool OverlapsCircle(Vector2 centre, float otherRadius)
        {
            float r = WorldRadius + otherRadius;
            return (centre - WorldCentre).sqrMagnitude <= r * r;
        }
    }
}
