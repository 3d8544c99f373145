// Stand-in for UnityEngine.RaycastHit2D (Unity 2D physics): what a raycast or cast hit; converts to false
// when nothing was hit.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        private readonly Collider2D _collider;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance, float fraction, Vector2 centroid)
        {
            _collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
            this.fraction = fraction;
            this.centroid = centroid;
        }

        public Collider2D collider => _collider;

        public Rigidbody2D rigidbody => _collider != null ? _collider.attachedRigidbody : null;

        public Transform transform => _collider != null ? _collider.transform : null;

        public Vector2 point { get; set; }

        public Vector2 normal { get; set; }

        public Vector2 centroid { get; set; }

        public float distance { get; set; }

        public float fraction { get; set; }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit._collider != null;
        }
    }
}
