/*
 * Holds a sliding surface's current direction asset; derived classes can override how a new
 * direction is set.
 */
using UnityEngine;

namespace _16BitRemnants.Scripts.SlidingSurface
{
    public class SlidingSurface : MonoBehaviour
    {
        [Tooltip("settings for sliding surface")]
        public SurfaceDirectionSO SurfaceDirection;

        protected SurfaceDirectionSO _initialSurfaceDirection;

        public virtual void SetNewSurfaceDirection(SurfaceDirectionSO direction)
        {
            SurfaceDirection = direction;
        }
    }
}
