// Stand-in for UnityEngine.Collision2D (Unity 2D physics): what an OnCollision*2D message receives. The
// physics engine is not rebuilt: the host or a test makes one with Engine.CreateCollision2D and sends it.
namespace UnityEngine
{
    public class Collision2D
    {
        internal Collision2D(Collider2D collider, Collider2D otherCollider)
        {
            this.collider = collider;
            this.otherCollider = otherCollider;
        }

        /// <summary>The collider of the other object (the one this object ran into).</summary>
        public Collider2D collider { get; }

        /// <summary>The collider of the object that receives the message.</summary>
        public Collider2D otherCollider { get; }

        public GameObject gameObject => collider != null ? collider.gameObject : null;

        public Transform transform => collider != null ? collider.transform : null;
    }
}
