// Stand-in for UnityEngine.Collision2D (Unity 2D physics): what an OnCollision*2D message receives. The
// physics engine is not rebuilt: the host or a test makes one with Engine.CreateCollision2D and sends it.
namespace UnityEngine
{
    public class Collision2D
    {
        public Collision2D()
        {
        }

        internal Collision2D(Collider2D collider, Collider2D otherCollider, Vector2 relativeVelocity)
        {
            this.collider = collider;
            this.otherCollider = otherCollider;
            this.relativeVelocity = relativeVelocity;
        }

        /// <summary>The collider of the other object (the one this object ran into).</summary>
        public Collider2D collider { get; }

        /// <summary>The collider of the object that receives the message.</summary>
        public Collider2D otherCollider { get; }

        public Vector2 relativeVelocity { get; }

        public GameObject gameObject => collider != null ? collider.gameObject : null;

        public Transform transform => collider != null ? collider.transform : null;

        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;

        public Rigidbody2D otherRigidbody => otherCollider != null ? otherCollider.attachedRigidbody : null;
    }
}
