// Stand-in for MoreMountains.TopDownEngine.AIActionMoveTowardsTarget2D (MoreMountains TopDownEngine): the chase action.
// Plain: holds its settings.
namespace MoreMountains.TopDownEngine
{
    public class AIActionMoveTowardsTarget2D : AIAction
    {
        public float MinimumXDistance = 1f;
    }
}
