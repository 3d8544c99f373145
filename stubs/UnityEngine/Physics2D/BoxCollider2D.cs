// Stand-in for UnityEngine.BoxCollider2D (Unity 2D physics): a rectangle of the given size around the offset,
// turned and scaled by the transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        public float edgeRadius { get; set; }

        internal override float CollectWorldOutline(List<Vector2> points)
        {
            Vector2 h = size * 0.5f;
            points.Add(WorldPoint(new Vector2(-h.x, -h.y)));
            points.Add(WorldPoint(new Vector2(h.x, -h.y)));
            points.Add(WorldPoint(new Vector2(h.x, h.y)));
            points.Add(WorldPoint(new Vector2(-h.x, h.y)));
            return edgeRadius * WorldRadiusScale;
        }

        internal override bool ContainsPoint(Vector2 point)
        {
            Vector2 local = LocalPoint(point);
            Vector3 s = transform.lossyScale;
            float rx = edgeRadius / Mathf.Max(Mathf.Abs(s.x), 1e-6f);
            float ry = edgeRadius / Mathf.Max(Mathf.Abs(s.y), 1e-6f);
            return Mathf.Abs(local.x) <= size.x * 0.5f + rx + 1e-5f && Mathf.Abs(local.y) <= size.y * 0.5f + ry + 1e-5f;
        }
    }
}
