// Stand-in for UnityEngine.Rigidbody2D (Unity 2D physics): holds the body's state. There is no solver: each
// frame a simulated, non-static body with a velocity is moved by velocity * Time.deltaTime (and turned by
// angularVelocity) by a hidden runner; forces change the velocity directly; MovePosition moves at once.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        private static readonly List<Rigidbody2D> s_moving = new List<Rigidbody2D>();
        private Vector2 _velocity;
        private float _angularVelocity;

        public Vector2 velocity
        {
            get { return _velocity; }
            set
            {
                _velocity = value;
                TrackIfMoving();
            }
        }

        public float angularVelocity
        {
            get { return _angularVelocity; }
            set
            {
                _angularVelocity = value;
                TrackIfMoving();
            }
        }

        public float gravityScale { get; set; } = 1f;

        public float mass { get; set; } = 1f;

        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;

        public bool isKinematic
        {
            get { return bodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public bool simulated { get; set; } = true;

        /// <summary>World position of the body (its transform's x/y).</summary>
        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>World rotation about z in degrees.</summary>
        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set { transform.rotation = Quaternion.Euler(0f, 0f, value); }
        }

        public void MovePosition(Vector2 position)
        {
            this.position = position;
        }

        public void MoveRotation(float angle)
        {
            rotation = angle;
        }

        /// <summary>Impulse: velocity += force / mass. Force: velocity += force * Time.fixedDeltaTime / mass.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic)
            {
                return;
            }
            float m = mass > 0f ? mass : 1f;
            velocity += mode == ForceMode2D.Impulse ? force / m : force * (Time.fixedDeltaTime / m);
        }

        private void TrackIfMoving()
        {
            if ((_velocity.sqrMagnitude > 0f || _angularVelocity != 0f) && !s_moving.Contains(this))
            {
                s_moving.Add(this);
                Rigidbody2DRunner.Ensure();
            }
        }

        /// <summary>Moves every simulated, non-static body with a velocity by one frame's worth of it.</summary>
        internal static void StepAll(float dt)
        {
            foreach (var body in s_moving.ToArray())
            {
                if (body == null)
                {
                    s_moving.Remove(body);
                    continue;
                }
                if (body._velocity.sqrMagnitude == 0f && body._angularVelocity == 0f)
                {
                    s_moving.Remove(body);
                    continue;
                }
                if (!body.simulated || body.bodyType == RigidbodyType2D.Static || !body.gameObject.activeInHierarchy)
                {
                    continue;
                }
                body.position += body._velocity * dt;
                if (body._angularVelocity != 0f)
                {
                    body.rotation += body._angularVelocity * dt;
                }
            }
        }
    }
}
