// Stand-in for MoreMountains.TopDownEngine.GoToLevelEntryPoint (MoreMountains TopDownEngine): a level exit, found by
// its type; activated, it sends the player to the level named LevelName.
namespace MoreMountains.TopDownEngine
{
    public class GoToLevelEntryPoint : FinishLevel
    {
    }
}
