/*
 * Each LateUpdate publishes two global shader vectors. One is this object's world position; the
 * other holds the last significant movement direction in xy and this frame's movement distance in
 * z. Running in LateUpdate means the delta is measured after every Update call of the frame.
 */
namespace GallaTix.FuryCash.Gameplay
{
    using UnityEngine;

    // Simple per-frame broadcaster so any grass shader can derive an interactive displacement
    // direction from the player's actual movement vector (no collider plumbing required).
    [DisallowMultipleComponent]
    public class GrassPlayerTracker : MonoBehaviour
    {
        private static readonly int PlayerWorldPosID = Shader.PropertyToID("_PlayerWorldPos");
        private static readonly int PlayerMoveDirID = Shader.PropertyToID("_PlayerMoveDir");

        [SerializeField] private float minimumMovementDelta = 0.0005f;

        private Vector3 _lastPosition;
        /// <summary>
        /// The direction is kept across frames, so it survives standing still; it starts pointing
        /// right.
        /// </summary>
        private Vector2 _lastMoveDirection = Vector2.right;

        private void OnEnable()
        {
            // Resetting on enable makes the first frame after re-enabling report no jump.
            _lastPosition = transform.position;
            PushGlobals(Vector2.zero);
        }

        private void LateUpdate()
        {
            var currentPosition = transform.position;
            var frameDelta = (Vector2)(currentPosition - _lastPosition);

            // Squared lengths are compared to avoid a square root. Shorter moves keep the old
            // direction, but their magnitude is still pushed.
            if (frameDelta.sqrMagnitude >= minimumMovementDelta * minimumMovementDelta)
            {
                _lastMoveDirection = frameDelta.normalized;
            }

            PushGlobals(frameDelta);
            _lastPosition = currentPosition;
        }

        private void PushGlobals(Vector2 frameDelta)
        {
            Shader.SetGlobalVector(PlayerWorldPosID, transform.position);
            Shader.SetGlobalVector(PlayerMoveDirID, new Vector4(_lastMoveDirection.x, _lastMoveDirection.y, frameDelta.magnitude, 0f));
        }
    }
}
