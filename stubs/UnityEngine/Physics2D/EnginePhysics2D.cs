// Part of the engine stand-in's entry points for the host and tests (never called from src): what the 2D
// physics engine would hand to collision messages.
namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>Makes the Collision2D that the object owning ownCollider receives when it runs into
        /// otherCollider; send it with Send(go, "OnCollisionEnter2D", collision).</summary>
        public static Collision2D CreateCollision2D(Collider2D otherCollider, Collider2D ownCollider)
        {
            return new Collision2D(otherCollider, ownCollider);
        }
    }
}
