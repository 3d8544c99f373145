// Stand-in for UnityEngine.Rigidbody2D (Unity 2D physics): holds the body's state. There is no solver: each
// frame a body with a velocity is moved by velocity * Time.deltaTime by a hidden runner; impulses change the
// velocity directly; MovePosition moves at once.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        private static readonly List<Rigidbody2D> s_moving = new List<Rigidbody2D>();
        private Vector2 _velocity;

        public Vector2 velocity
        {
            get { return _velocity; }
            set
            {
                _velocity = value;
                if (_velocity.sqrMagnitude > 0f && !s_moving.Contains(this))
                {
                    s_moving.Add(this);
                    Rigidbody2DRunner.Ensure();
                }
            }
        }

        public float angularVelocity { get; set; }

        public float gravityScale { get; set; } = 1f;

        /// <summary>World position of the body (its transform's x/y).</summary>
        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void MovePosition(Vector2 position)
        {
            this.position = position;
        }

        /// <summary>An impulse on a body of mass 1: velocity += force.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            velocity += force;
        }

        /// <summary>Moves every body with a velocity on an active object by one frame's worth of it.</summary>
        internal static void StepAll(float dt)
        {
            foreach (var body in s_moving.ToArray())
            {
                if (body == null || body._velocity.sqrMagnitude == 0f)
                {
                    s_moving.Remove(body);
                    continue;
                }
                if (body.gameObject.activeInHierarchy)
                {
                    body.position += body._velocity * dt;
                }
            }
        }
    }
}
