/*
 * Launches a TopDownEngine projectile once by setting its 2D rigidbody velocity, instead of moving
 * it every frame, and can halt it after timeThrowing seconds. OnEnable clears the launch flag, so
 * a re-enabled projectile is thrown again.
 */
using MoreMountains.TopDownEngine;
using UnityEngine;

public class ThrownProjectiles : Projectile
{
    [Header("Settings")]
    [SerializeField]
    protected float timeThrowing;
    protected Vector2 _throwingForce;
    protected bool _forceApplied;
    protected override void Initialization()
    {
        base.Initialization();
        _rigidBody2D = GetComponent<Rigidbody2D>();
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        _forceApplied = false;
    }
    public override void Movement()
    {
        if (!_forceApplied)
        {
            // A zero direction leaves the flag unset, so the launch is retried on the next
            // Movement call.
            if (Direction != Vector3.zero)
            {
                _throwingForce = (Vector2)(Direction * Speed);
                _rigidBody2D.velocity = _throwingForce;
                _forceApplied = true;
                // A zero or negative timeThrowing lets the projectile keep its velocity.
                if (timeThrowing > 0)
                {
                    Invoke(nameof(Throwing), timeThrowing);
                }
            }
        }
    }
    protected virtual void Throwing()
    {
        // Only the velocity is zeroed; the rigidbody keeps simulating afterwards.
        _rigidBody2D.velocity = Vector3.zero;
    }
}
