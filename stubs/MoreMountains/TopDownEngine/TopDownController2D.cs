// Stand-in for MoreMountains.TopDownEngine.TopDownController2D (MoreMountains TopDownEngine): the 2D mover. Obstacle
// detection is a plain holder: DetectObstacles leaves the detected colliders as the host or a test set them.
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class TopDownController2D : TopDownController
    {
        public GameObject DetectedObstacleLeft;
        public GameObject DetectedObstacleRight;
        public GameObject DetectedObstacleUp;
        public GameObject DetectedObstacleDown;

        /// <summary>Looks for obstacles around the controller (no physics here: the detected obstacles are kept as set).</summary>
        public virtual void DetectObstacles(float distance, Vector3 offset)
        {
        }

        /// <summary>Sets the movement from a 2D vector.</summary>
        public virtual void SetMovement(Vector2 movement)
        {
            CurrentMovement = movement;
        }
    }
}
