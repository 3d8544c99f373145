// Stand-in for UnityEngine.RaycastHit2D (Unity 2D physics): what a raycast or cast hit and how far along.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        internal RaycastHit2D(Collider2D collider, float distance)
        {
            this.collider = collider;
            this.distance = distance;
        }

        public Collider2D collider { get; }

        public float distance { get; }
    }
}
