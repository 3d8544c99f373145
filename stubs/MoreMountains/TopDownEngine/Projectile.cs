// Stand-in for MoreMountains.TopDownEngine.Projectile (MoreMountains TopDownEngine): a pooled projectile that moves in
// its direction at its speed each frame and damages what it touches through its DamageOnTouch.
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    /// <summary>
    /// Moves by its transform in FixedUpdate, where Time.deltaTime is the fixed step: Speed 10 at a
    /// 0.02 s step moves 0.2 units. Rigidbody2D is fetched but never used, and OnEnable restores
    /// the speed read in Awake.
    /// </summary>
    public class Projectile : MonoBehaviour
    {
        [Header("Movement")]
        public float Speed = 0f;
        public Vector3 Direction = Vector3.left;

        protected DamageOnTouch _damageOnTouch;
        protected Rigidbody2D _rigidBody2D;
        protected float _initialSpeed;

        protected virtual void Awake()
        {
            _initialSpeed = Speed;
            Initialization();
        }

        protected virtual void Initialization()
        {
            _damageOnTouch = GetComponent<DamageOnTouch>();
            _rigidBody2D = GetComponent<Rigidbody2D>();
        }

        protected virtual void OnEnable()
        {
            Speed = _initialSpeed;
        }

        protected virtual void FixedUpdate()
        {
            Movement();
        }

        /// <summary>Moves the projectile along its direction.</summary>
        public virtual void Movement()
        {
            transform.position += Direction * Speed * Time.deltaTime;
        }

        public virtual void SetDirection(Vector3 newDirection, Quaternion newRotation, bool spawnerIsFacingRight = true)
        {
            Direction = newDirection;
            transform.rotation = newRotation;
        }

        public virtual void SetOwner(GameObject newOwner)
        {
            if (_damageOnTouch == null)
            {
                _damageOnTouch = GetComponent<DamageOnTouch>();
            }
            if (_damageOnTouch != null)
            {
                _damageOnTouch.Owner = newOwner;
            }
        }

        public virtual void SetDamage(float minDamage, float maxDamage)
        {
            if (_damageOnTouch == null)
            {
                _damageOnTouch = GetComponent<DamageOnTouch>();
            }
            if (_damageOnTouch != null)
            {
                _damageOnTouch.MinDamageCaused = minDamage;
                _damageOnTouch.MaxDamageCaused = maxDamage;
            }
        }
    }
}
