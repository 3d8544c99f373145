// Stand-in for UnityEngine.BoxCollider2D (Unity 2D physics): a rectangle of the given size around the object,
// turned and scaled by the transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override void CollectWorldOutline(List<Vector2> points)
        {
            Vector2 h = size * 0.5f;
            points.Add(transform.TransformPoint(new Vector3(-h.x, -h.y, 0f)));
            points.Add(transform.TransformPoint(new Vector3(h.x, -h.y, 0f)));
            points.Add(transform.TransformPoint(new Vector3(h.x, h.y, 0f)));
            points.Add(transform.TransformPoint(new Vector3(-h.x, h.y, 0f)));
        }

        internal override bool ContainsPoint(Vector2 point)
        {
            Vector3 local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
            return Mathf.Abs(local.x) <= size.x * 0.5f + 1e-5f && Mathf.Abs(local.y) <= size.y * 0.5f + 1e-5f;
        }
    }
}
