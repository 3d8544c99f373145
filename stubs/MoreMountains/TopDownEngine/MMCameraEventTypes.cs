// Stand-in for MoreMountains.TopDownEngine.MMCameraEventTypes (MoreMountains TopDownEngine): camera requests.
namespace MoreMountains.TopDownEngine
{
    public enum MMCameraEventTypes
    {
        SetTargetCharacter,
        StartFollowing,
        RefreshPosition,
        RefreshAutoFocus
    }
}
